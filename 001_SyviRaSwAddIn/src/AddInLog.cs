/*
 * Appends timestamped, level-tagged lines to a fixed file in the user's temp folder. Every public
 * method goes through Write, which serialises appends under one lock and swallows any I/O failure.
 */
using System;
using System.IO;

namespace SyviRa.SwAddIn
{
    /// <summary>
    /// Logger mínimo a fichero. El log vive en %TEMP%.
    /// </summary>
    internal static class AddInLog
    {
        public static readonly string FilePath =
            Path.Combine(Path.GetTempPath(), "syvira-swaddin.log");

        private static readonly object Gate = new();

        public static void Info(string message) => Write("INFO", message);
        public static void Warn(string message) => Write("WARN", message);
        public static void Error(string message) => Write("ERR ", message);

        /// <summary>
        /// Packs the exception's type, message and stack trace into a single entry; the stack trace
        /// starts on a new line.
        /// </summary>
        public static void Error(string message, Exception ex)
            => Write("ERR ", $"{message} | {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");

        private static void Write(string level, string message)
        {
            try
            {
                // The lock keeps lines from concurrent callers in this process from interleaving
                // in the file.
                lock (Gate)
                    File.AppendAllText(FilePath,
                        $"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
            catch
            {
                // El logging no debe romper nunca el add-in
            }
        }
    }
}
