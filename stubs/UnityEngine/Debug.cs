// Stand-in for the Unity engine (UnityEngine): Debug and its logger. Messages go to Console.Out without a
// prefix, and nothing is written while Debug.logger.logEnabled is false.
using System;

namespace UnityEngine {

    public enum LogType {
        Error,
        Warning,
        Log,
        Exception
    }

    public class Logger {

        private static readonly object s_Lock = new object();

        public bool logEnabled { get; set; } = true;

        /// <summary>
        /// Unlike Unity, logType is ignored: every type prints to standard output as a plain line.
        /// </summary>
        public void Log(LogType logType, object message) {
            if(!logEnabled) {
                return;
            }
            string text = message == null ? "Null" : message.ToString();
            lock(s_Lock) {
                Console.Out.WriteLine(text);
            }
        }

        public void LogException(Exception exception) {
            Log(LogType.Exception, exception);
        }
    }

    public static class Debug {

        private static readonly Logger s_Logger = new Logger();

        public static Logger logger {
            get { return s_Logger; }
        }

        public static void Log(object message) {
            s_Logger.Log(LogType.Log, message);
        }

        public static void LogWarning(object message) {
            s_Logger.Log(LogType.Warning, message);
        }

        public static void LogError(object message) {
            s_Logger.Log(LogType.Error, message);
        }

        public static void LogException(Exception exception) {
            s_Logger.LogException(exception);
        }

        /// <summary>
        /// Empty here; Unity clears the developer console.
        /// </summary>
        public static void ClearDeveloperConsole() { }
    }
}
