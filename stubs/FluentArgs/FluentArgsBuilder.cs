/*
 * Stand-in for the FluentArgs package, which no registry here serves: just the builder members
 * that CliConfigurationProvider calls. Parameters are declared one after another and handed to a
 * curried callback, the last-declared one first; Parse reads the arguments, converts each value
 * to its declared type and calls the callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FluentArgs
{
    /// <summary>
    /// What has been declared so far; shared by every builder of one chain.
    /// </summary>
    internal sealed class ArgsDefinition
    {
        public string Description { get; set; }
        public List<string> HelpFlags { get; } = new List<string>();
        public List<(string[] Names, Action Action)> GivenFlags { get; } = new List<(string[], Action)>();
        public List<ArgumentDefinition> Arguments { get; } = new List<ArgumentDefinition>();
    }

    internal sealed class ArgumentDefinition
    {
        public string[] Names { get; set; }
        public Type Type { get; set; }
        public string Description { get; set; }
        public bool IsFlag { get; set; }
        public bool IsRequired { get; set; }
        public object DefaultValue { get; set; }
    }

    public sealed class FluentArgsBuilder
    {
        private readonly ArgsDefinition _definition = new ArgsDefinition();

        private FluentArgsBuilder()
        {
        }

        public static FluentArgsBuilder New() => new FluentArgsBuilder();

        public FluentArgsBuilder RegisterDefaultHelpFlags()
        {
            _definition.HelpFlags.AddRange(new[] { "-h", "--help" });
            return this;
        }

        public FluentArgsBuilder WithApplicationDescription(string description)
        {
            _definition.Description = description;
            return this;
        }

        public GivenBuilder Given => new GivenBuilder(this, _definition);

        public ParameterBuilder<Action<string>, string> Parameter(params string[] names)
            => new ParameterBuilder<Action<string>, string>(_definition, names, false);
    }

    public sealed class GivenBuilder
    {
        private readonly FluentArgsBuilder _builder;
        private readonly ArgsDefinition _definition;

        internal GivenBuilder(FluentArgsBuilder builder, ArgsDefinition definition)
        {
            _builder = builder;
            _definition = definition;
        }

        public GivenFlagBuilder Flag(params string[] names) => new GivenFlagBuilder(_builder, _definition, names);
    }

    public sealed class GivenFlagBuilder
    {
        private readonly FluentArgsBuilder _builder;
        private readonly ArgsDefinition _definition;
        private readonly string[] _names;

        internal GivenFlagBuilder(FluentArgsBuilder builder, ArgsDefinition definition, string[] names)
        {
            _builder = builder;
            _definition = definition;
            _names = names;
        }

        /// <summary>
        /// Runs <paramref name="action"/> while parsing when the flag is present.
        /// </summary>
        public FluentArgsBuilder Then(Action action)
        {
            _definition.GivenFlags.Add((_names, action));
            return _builder;
        }
    }

    /// <summary>
    /// Declares one parameter; <typeparamref name="TCallback"/> is the callback type once it is added.
    /// </summary>
    public sealed class ParameterBuilder<TCallback, T>
    {
        private readonly ArgsDefinition _definition;
        private readonly ArgumentDefinition _argument;

        internal ParameterBuilder(ArgsDefinition definition, string[] names, bool isFlag)
        {
            _definition = definition;
            _argument = new ArgumentDefinition { Names = names, Type = typeof(T), IsFlag = isFlag };
        }

        public ParameterBuilder<TCallback, T> WithDescription(string description)
        {
            _argument.Description = description;
            return this;
        }

        public FluentArgsBuilder<TCallback> IsRequired()
        {
            _argument.IsRequired = true;
            return Add();
        }

        public FluentArgsBuilder<TCallback> IsOptional() => Add();

        public FluentArgsBuilder<TCallback> IsOptionalWithDefault(T defaultValue)
        {
            _argument.DefaultValue = defaultValue;
            return Add();
        }

        internal FluentArgsBuilder<TCallback> Add()
        {
            _definition.Arguments.Add(_argument);
            return new FluentArgsBuilder<TCallback>(_definition);
        }
    }

    public sealed class FlagBuilder<TCallback>
    {
        private readonly ParameterBuilder<TCallback, bool> _parameter;

        internal FlagBuilder(ParameterBuilder<TCallback, bool> parameter)
        {
            _parameter = parameter;
        }

        public FluentArgsBuilder<TCallback> WithDescription(string description)
            => _parameter.WithDescription(description).Add();
    }

    public sealed class FluentArgsBuilder<TCallback>
    {
        private readonly ArgsDefinition _definition;

        internal FluentArgsBuilder(ArgsDefinition definition)
        {
            _definition = definition;
        }

        public ParameterBuilder<Func<string, TCallback>, string> Parameter(params string[] names) => Parameter<string>(names);

        public ParameterBuilder<Func<T, TCallback>, T> Parameter<T>(params string[] names)
            => new ParameterBuilder<Func<T, TCallback>, T>(_definition, names, false);

        /// <summary>
        /// A flag is a bool parameter: true when present, false otherwise.
        /// </summary>
        public FlagBuilder<Func<bool, TCallback>> Flag(params string[] names)
            => new FlagBuilder<Func<bool, TCallback>>(new ParameterBuilder<Func<bool, TCallback>, bool>(_definition, names, true));

        public ArgsParser Call(TCallback callback) => new ArgsParser(_definition, (Delegate)(object)callback);
    }

    public sealed class ArgsParser
    {
        private readonly ArgsDefinition _definition;
        private readonly Delegate _callback;

        internal ArgsParser(ArgsDefinition definition, Delegate callback)
        {
            _definition = definition;
            _callback = callback;
        }

        /// <summary>
        /// True once the callback has run; false on an unknown switch, a switch without its value,
        /// a missing required parameter or a value that does not convert. The help flags print
        /// the usage and cancel the run.
        /// </summary>
        public bool Parse(string[] args)
        {
            if (args.Any(_definition.HelpFlags.Contains))
            {
                PrintHelp();
                throw new OperationCanceledException("Help was requested");
            }

            var given = new Dictionary<ArgumentDefinition, string>();
            for (var i = 0; i < args.Length; i++)
            {
                var givenFlag = _definition.GivenFlags.FirstOrDefault(g => g.Names.Contains(args[i]));
                if (givenFlag.Action != null)
                {
                    givenFlag.Action();
                    continue;
                }

                var argument = _definition.Arguments.FirstOrDefault(a => a.Names.Contains(args[i]));
                if (argument == null)
                {
                    Console.WriteLine($"Unknown argument: {args[i]}");
                    return false;
                }

                if (argument.IsFlag)
                {
                    given[argument] = bool.TrueString;
                }
                else if (i + 1 < args.Length)
                {
                    given[argument] = args[++i];
                }
                else
                {
                    Console.WriteLine($"Missing value of {args[i]}");
                    return false;
                }
            }

            var values = new List<object>();
            foreach (var argument in _definition.Arguments)
            {
                if (given.TryGetValue(argument, out var text))
                {
                    if (!TryConvert(text, argument.Type, out var value))
                    {
                        Console.WriteLine($"Invalid value of {argument.Names[0]}: {text}");
                        return false;
                    }

                    values.Add(value);
                }
                else if (argument.IsRequired)
                {
                    Console.WriteLine($"Missing required parameter {string.Join(", ", argument.Names)}");
                    return false;
                }
                else
                {
                    values.Add(argument.DefaultValue ?? (argument.Type.IsValueType ? Activator.CreateInstance(argument.Type) : null));
                }
            }

            object next = _callback;
            for (var i = values.Count - 1; i >= 0; i--)
            {
                next = ((Delegate)next).DynamicInvoke(values[i]);
            }

            return true;
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = text;
                return true;
            }

            if (type.IsEnum)
            {
                return Enum.TryParse(type, text, true, out value) && Enum.IsDefined(type, value);
            }

            try
            {
                value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        private void PrintHelp()
        {
            Console.WriteLine(_definition.Description);
            Console.WriteLine();
            foreach (var (names, _) in _definition.GivenFlags)
            {
                Console.WriteLine($"  {string.Join(", ", names)}");
            }

            foreach (var argument in _definition.Arguments)
            {
                var kind = argument.IsFlag ? "flag" : argument.IsRequired ? "required" : argument.DefaultValue != null ? $"optional, default: {argument.DefaultValue}" : "optional";
                Console.WriteLine($"  {string.Join(", ", argument.Names)} ({kind})");
                Console.WriteLine($"      {argument.Description}");
            }
        }
    }
}
