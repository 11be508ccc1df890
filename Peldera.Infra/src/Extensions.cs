/*
 * Independent extension helpers over sequences, strings, tasks, streams and dataflow blocks; none
 * keeps state or calls another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Peldera.Infra
{
    public static class Extensions
    {
        public static Maybe<T> FirstOrNone<T>(this IEnumerable<T> source)
        {
            // Stops at the first item; a null first item still yields a Maybe whose HasValue is
            // true.
            foreach (var item in source)
            {
                return Maybe<T>.Set(item);
            }

            return Maybe<T>.None;
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

        /// <summary>
        /// Unlike IsNullOrEmpty below, a null source throws from Any rather than counting as empty.
        /// </summary>
        public static bool None<T>(this IEnumerable<T> source) => !source.Any();

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool EqualsIgnoreCase(this string value, string other) =>
            string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Blocks until the task ends and rethrows its own exception rather than an AggregateException.
        /// </summary>
        public static void Await(this Task task) => task.GetAwaiter().GetResult();

        public static async Task<byte[]> ToBytesAsync(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Copies from the current position onward, so a partly read stream yields only its
                // remaining bytes.
                await stream.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> action)
        {
            foreach (var item in source)
            {
                // Each action is awaited before the next item, so actions run one at a time in
                // order.
                await action(item);
            }
        }

        public static Task CompleteAndWaitAsync(this IDataflowBlock block)
        {
            // Complete stops new input; the returned Completion ends after queued work drains or
            // the block faults.
            block.Complete();
            return block.Completion;
        }

        /// <summary>
        /// Calls <paramref name="function"/> until <paramref name="until"/> holds for its result or
        /// <paramref name="maxRetries"/> further calls were made, waiting <paramref name="interval"/>
        /// between calls; returns the last result.
        /// </summary>
        public static async Task<T> RunPeriodicUntilAsync<T>(this Func<Task<T>> function, TimeSpan interval,
            CancellationToken cancellationToken, Func<T, bool> until, int maxRetries)
        {
            var result = await function();
            // With maxRetries 3, function runs at most four times: once up front, then after each
            // of three delays; zero or a negative count gives one call. Cancellation throws from
            // the delay.
            for (var retry = 0; retry < maxRetries && !until(result); retry++)
            {
                await Task.Delay(interval, cancellationToken);
                result = await function();
            }

            return result;
        }
    }
}
