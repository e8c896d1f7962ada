using System;
using System.IO;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// Appends time-stamped lines to the system log (Constance.BATTERYTESTER_SYSTEM_LOGGER_FILE_NAME)
    /// and the console. Safe from any thread; never throws.
    /// </summary>
    public static class Logger
    {
        private static readonly object logLock = new object();

        public static void e(string sMessage, params object[] args)
        {
            write("E", sMessage, args);
        }

        public static void i(string sMessage, params object[] args)
        {
            write("I", sMessage, args);
        }

        private static void write(string sLevel, string sMessage, object[] args)
        {
            try
            {
                // Without args the message is not passed to string.Format, so a text that holds
                // braces, such as an exception message, is written as is.
                if (args != null && args.Length > 0)
                    sMessage = string.Format(sMessage, args);
                string sLine = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, sLevel, sMessage);
                Console.WriteLine(sLine);
                lock (logLock)
                {
                    Functions.createApplicationFolder();
                    File.AppendAllText(Constance.BATTERYTESTER_SYSTEM_LOGGER_FILE_NAME, sLine + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
