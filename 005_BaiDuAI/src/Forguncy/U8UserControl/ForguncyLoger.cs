/*
 * Appends one line made of a timestamp, a location tag and a message to a fixed file, and silently
 * ignores any failure to write it.
 */
using System;
using System.IO;
using System.Timers;

namespace Forguncy.U8UserControl
{
    class ForguncyLoger
    {
        public static void WriteLog(string location, string logInfo)
        {
            try
            {
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string text = $"{time} {location} {logInfo}\r\n";
                File.AppendAllText("C:\\Fgc_Log.txt", text); //日志存储位置，不要动这个路径
            }
            catch
            {
            }
        }
    }
}
