using System;
using System.Globalization;
using System.IO;

namespace pelvatec.App_Code
{
    /// <summary>
    /// Appends to pelvatec.log in the application folder.
    /// </summary>
    public sealed class Logger
    {
        private readonly string _logFilePath = AppDomain.CurrentDomain.BaseDirectory + "pelvatec.log";

        /// <summary>
        /// withTime puts the time in front of the message, and endLine ends the line after it.
        /// </summary>
        public void Log(string message, bool withTime, bool endLine)
        {
            if (withTime)
            {
                message = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ", CultureInfo.InvariantCulture) + message;
            }
            if (endLine)
            {
                message += Environment.NewLine;
            }
            File.AppendAllText(_logFilePath, message);
        }
    }
}
