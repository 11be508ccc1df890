using System;

namespace Peldera.Infra
{
    /// <summary>
    /// A value that may be absent; reading Value of an empty instance throws.
    /// </summary>
    public readonly struct Maybe<T>
    {
        private readonly T _value;

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("Maybe has no value");

        private Maybe(T value)
        {
            _value = value;
            HasValue = true;
        }

        public static Maybe<T> None => default;

        public static Maybe<T> Set(T value) => new Maybe<T>(value);
    }
}
