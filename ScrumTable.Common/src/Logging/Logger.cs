using System;
using log4net;

namespace ScrumTable.Common.Logging
{
    /// <summary>
    /// Writes log messages of the category T through log4net.
    /// </summary>
    public class Logger<T>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(T));

        protected Logger()
        {
        }

        public static void Debug(object message)
        {
            Log.Debug(message);
        }

        public static void Info(object message)
        {
            Log.Info(message);
        }

        public static void Info(object message, Exception exception)
        {
            Log.Info(message, exception);
        }

        public static void InfoFormat(string format, params object[] args)
        {
            Log.InfoFormat(format, args);
        }

        public static void Warn(object message)
        {
            Log.Warn(message);
        }

        public static void Warn(object message, Exception exception)
        {
            Log.Warn(message, exception);
        }

        public static void WarnFormat(string format, params object[] args)
        {
            Log.WarnFormat(format, args);
        }

        public static void Error(object message)
        {
            Log.Error(message);
        }

        public static void Error(object message, Exception exception)
        {
            Log.Error(message, exception);
        }

        /// <summary>
        /// Logs the start message, runs the action and logs the end message once it returned.
        /// </summary>
        public static void SurroundInfo(string startMessage, string endMessage, Action action)
        {
            PreCondition.AssertNotNull(action, "action");

            Log.Info(startMessage);
            action();
            Log.Info(endMessage);
        }
    }

    /// <summary>
    /// The category of log messages that belong to no class of their own.
    /// </summary>
    public sealed class Logger
    {
        private Logger() { }
    }
}
