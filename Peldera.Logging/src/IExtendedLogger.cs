using System;

namespace Peldera.Logging.Abstractions.Interfaces
{
    /// <summary>
    /// Logger whose calls take a message, an optional exception and an optional data object that is
    /// written along with the message.
    /// </summary>
    public interface IExtendedLogger
    {
        void Debug(string message, object data);
        void Debug(string message, Exception exception = null, object data = null);

        void Info(string message, object data);
        void Info(string message, Exception exception = null, object data = null);

        void Warning(string message, Exception exception = null, object data = null);

        void Error(string message, Exception exception = null, object data = null);
    }
}
