/*
 * Every writeLine overload passes on to the four-argument one. It fills in level normal, or error
 * when only an exception is given, and type Application. The level and type only label the line;
 * nothing here filters by them, so every call prints.
 */
using System;

namespace EVVOVANTools
{
    public enum ErrorLevel
    {
        /// <summary>
        /// Names are used as they stand; values that differ only in case are distinct.
        /// </summary>
        verbose, Verbose, debug, Debug, Lowest, low, light, information, info, Info, Message, Normal, normal, OUTPUT,
        minor, medium, Alert, ALERT, high, heavy, error, Error, ERROR, email, Critical, critical, emergency, Fatal
    }

    public enum ErrorType
    {
        Application, BRILAVEL, Best_Case, Data, Functional, Message, Trace, database, debug, xml
    }

    /// <summary>
    /// Writes one line on the console: time, level, type and message, then the exception's text.
    /// </summary>
    public class Debug
    {
        private static readonly object consoleLock = new object();

        public static void writeLine(String message)
        {
            writeLine(message, ErrorLevel.normal, ErrorType.Application, null);
        }

        public static void writeLine(String message, Exception exception)
        {
            writeLine(message, ErrorLevel.error, ErrorType.Application, exception);
        }

        public static void writeLine(String message, ErrorLevel level)
        {
            writeLine(message, level, ErrorType.Application, null);
        }

        public static void writeLine(String message, ErrorLevel level, Exception exception)
        {
            writeLine(message, level, ErrorType.Application, exception);
        }

        public static void writeLine(String message, ErrorLevel level, ErrorType type)
        {
            writeLine(message, level, type, null);
        }

        public static void writeLine(String message, ErrorLevel level, ErrorType type, Exception exception)
        {
            // Day-first date and 24-hour time, followed by the enum names as declared, for example
            // "[Fatal] [Application]".
            String line = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " [" + level + "] [" + type + "] " + message;
            if (exception != null)
            {
                // Exception.ToString adds the exception's type, message and stack trace.
                line += " " + exception.ToString();
            }
            // The lock makes writeLine calls from several threads take turns on the console.
            lock (consoleLock)
            {
                Console.WriteLine(line);
            }
        }
    }
}
