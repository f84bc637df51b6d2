/*
 * Declares leveled logging from Debug through Fatal, each level with a plain form and a
 * format-arguments form, plus checks for whether each level is enabled.
 */
using System;

namespace Zalmeto.Core.Plugins.Logging
{
    public interface ILogger
    {
        /// <summary>
        /// A call with only a message binds to the string-only overload, because an exact match
        /// beats a params method in expanded form.
        /// </summary>
        void Debug(string message, params Object[] args);
        void Debug(string message);

        void Info(string message, params Object[] args);
        void Info(string message);

        void Warn(string message, params Object[] args);
        void Warn(string message);

        void Error(string message, params Object[] args);
        void Error(string message);

        void Fatal(string message, params Object[] args);
        void Fatal(string message);

        Boolean IsDebugEnabled();
        Boolean IsInfoEnabled();
        Boolean IsWarnEnabled();
        Boolean IsErrorEnabled();
        Boolean IsFatalEnabled();
    }
}
