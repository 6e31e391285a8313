/*
 * Adapts Aquiles logging to the ILogger interface by formatting every call into one line handed to
 * Globals.DefaultLogger. Each short overload adds a null exception and forwards to its
 * three-argument form, which picks the severity and a text label. Null messages and exceptions
 * become empty strings, so callers may pass either as null.
 */
using System;
using System.Threading;
using GALVELIA.Common;
using Aquiles;

namespace GALVELIA.DataProvider.Cassandra
{
    public class Logger : ILogger
    {
        #region ILogger Members
        /// <summary>
        /// Slots are local time, managed thread id, level label, class name, message text and
        /// exception text, e.g. "… - [7] - [info][Repo] saved - " when no exception is given.
        /// </summary>
        private const string Messageformat = "{0} - [{1}] - [{2}][{3}] {4} - {5}";
        /// <summary>
        /// Passing null leaves the last slot of the line empty rather than failing.
        /// </summary>
        public void Fatal(string className, object message)
        {
            Fatal(className, message, null);
        }

        /// <summary>
        /// Fatal has no level of its own here, so it goes out at MajorEnum.Error and only the
        /// "fatal" label marks it.
        /// </summary>
        public void Fatal(string className, object message, Exception exception)
        {
            Globals.DefaultLogger(MajorEnum.Error, MinorEnum.Unknown, Messageformat, DateTime.Now, Thread.CurrentThread.ManagedThreadId, "fatal", className, message == null ? string.Empty : message.ToString(), exception == null ? string.Empty : exception.ToString());
        }

        public void Error(string className, object message)
        {
            Error(className, message, null);
        }

        public void Error(string className, object message, Exception exception)
        {
            Globals.DefaultLogger(MajorEnum.Warn, MinorEnum.Unknown, Messageformat, DateTime.Now, Thread.CurrentThread.ManagedThreadId, "warning", className, message == null ? string.Empty : message.ToString(), exception == null ? string.Empty : exception.ToString());
        }

        public void Warn(string className, object message)
        {
            Warn(className, message, null);
        }

        public void Warn(string className, object message, Exception exception)
        {
            Globals.DefaultLogger(MajorEnum.Warn, MinorEnum.Unknown, Messageformat, DateTime.Now, Thread.CurrentThread.ManagedThreadId, "warning", className, message == null ? string.Empty : message.ToString(), exception == null ? string.Empty : exception.ToString());
        }

        public void Info(string className, object message)
        {
            Info(className, message, null);
        }

        public void Info(string className, object message, Exception exception)
        {
            Globals.DefaultLogger(MajorEnum.Info, MinorEnum.Unknown, Messageformat, DateTime.Now, Thread.CurrentThread.ManagedThreadId, "info", className, message == null ? string.Empty : message.ToString(), exception == null ? string.Empty : exception.ToString());
        }

        /// <summary>
        /// Routes through Info, so entries from this overload carry the "info" label, not "trace".
        /// </summary>
        public void Trace(string className, object message)
        {
            Info(className, message);
        }

        /// <summary>
        /// Uses the Info severity but the "trace" label, so only the text tells these apart from
        /// Info entries.
        /// </summary>
        public void Trace(string className, object message, Exception exception)
        {
            Globals.DefaultLogger(MajorEnum.Info, MinorEnum.Unknown, Messageformat, DateTime.Now, Thread.CurrentThread.ManagedThreadId, "trace", className, message == null ? string.Empty : message.ToString(), exception == null ? string.Empty : exception.ToString());
        }

        public void Debug(string className, object message)
        {
            Debug(className, message, null);
        }

        /// <summary>
        /// Exception.ToString() puts the type, message and stack trace into the final slot.
        /// </summary>
        public void Debug(string className, object message, Exception exception)
        {
            Globals.DefaultLogger(MajorEnum.Debug, MinorEnum.Unknown, Messageformat, DateTime.Now, Thread.CurrentThread.ManagedThreadId, "debug", className, message == null ? string.Empty : message.ToString(), exception == null ? string.Empty : exception.ToString());
        }
        #endregion
    }
}
