/*
 * Mirrors each message to an NLog logger and to the console, at debug, warning or error level.
 */
using System;
using NLog;

namespace Velvotro.Sync
{
    class Log
    {
        /// <summary>
        /// Shared by every call; GetCurrentClassLogger names it after this class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void Debug(string message)
        {
            Logger.Debug(message);
            Console.WriteLine(message);
        }

        public static void Error(Exception exception, string message)
        {
            Logger.Error(exception, message);
            // The console gets the exception's message first, then the caller's message.
            Console.WriteLine(exception.Message);
            Console.WriteLine(message);
        }

        public static void Warn(string message)
        {
            Logger.Warn(message);
            Console.WriteLine(message);
        }
    }
}
