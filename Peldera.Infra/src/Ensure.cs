/*
 * Guard helpers that check arguments or filesystem paths and throw the matching standard
 * exception; they keep no state and can be called in any order.
 */
using System;
using System.IO;

namespace Peldera.Infra
{
    /// <summary>
    /// Argument guards: each throws when its condition does not hold and returns otherwise.
    /// </summary>
    public static class Ensure
    {
        public static void NotNull<T>(string argumentName, T argument)
        {
            // For a non-nullable value type T this comparison is never true, so only reference and
            // nullable types can throw.
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static void NotNullOrWhitespace(string argumentName, string argument)
        {
            // Null, empty and whitespace-only strings all throw ArgumentException here, not
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(argument))
            {
                throw new ArgumentException("Value must not be null or whitespace", argumentName);
            }
        }

        public static void FileExists(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("File not found", filePath);
            }
        }

        public static void DirectoryExists(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException("Directory not found: " + directoryPath);
            }
        }
    }
}
