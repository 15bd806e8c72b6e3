using System;
using System.IO;

namespace IxbeVio.Common
{
    /// <summary>
    /// Nothing is written while LoggingEnabled is false, which is the default. Write errors are
    /// caught, so logging does not raise to callers.
    /// </summary>
    static class Log
    {
        private enum MessageType { None, Info, Warning, Error };        

        public static bool LoggingEnabled = false;

        //---- Controls the output to the IxbeVio log
        public static void WriteInfoToMainLog(string sourceClass, 
            string sourceMethod, string message)
        {
            if (! LoggingEnabled) return;

            WriteToMainLog(MessageType.Info, 
                sourceClass, 
                sourceMethod, message);
        }
        public static void WriteWarningToMainLog(string sourceClass, 
            string sourceMethod, string message)
        {
            if (! LoggingEnabled) return;

            WriteToMainLog(MessageType.Warning, 
                sourceClass, 
                sourceMethod, message);
        }
        public static void WriteErrorToMainLog(string sourceClass, 
            string sourceMethod, string message)
        {
            if (! LoggingEnabled) return;

            WriteToMainLog(MessageType.Error, 
                sourceClass, 
                sourceMethod, message);
        }

        private static void WriteToMainLog(MessageType messageType, 
            string sourceClass, string sourceMethod, string message)
        {            
            //Path for the main-log file
            string loggingPath = Util.GetWorkingDirectory() +
				@"Log\IxbeVioLog.txt";

            //Compile the message which should be stored in the log file
            string logMessage;

            try
            {
                string mType = "";

                switch(messageType)
                {
                    case MessageType.Info:
                        mType = " INFO ";
                        break;
                    case MessageType.Warning:
                        mType = " WARNING ";
                        break;
                    case MessageType.Error:
                        mType = " ERROR ";
                        break;
                }

                // Each entry is a level header, the local time, Class.Method, then the message.
                // MessageType.None leaves the level empty, giving "========".
                logMessage = "====" + mType + "====\r\n" + DateTime.Now.ToString() + "\r\n" +
                    sourceClass + "." + sourceMethod + "\r\n" + message;

                //Log
                WriteToLog(loggingPath, logMessage);
            }
            catch (Exception) {}
        }

        //---- Log controlcenter server dev-log info
        public static void WriteToDevLog(string message)
        {
            // The dev log obeys the same switch and goes through the same raw writer, without a
            // level or timestamp.
            if (! LoggingEnabled) return;

            string path = Util.GetWorkingDirectory() +
                @"Log\DevLog.txt";
            WriteToLog(path, message);
        }
                
        //---- "Raw" write-to-log method
        private static void WriteToLog(string path, string message)
        {
            string extra = string.Empty;
            try
            {                
                // The creation header is prepended only when the file does not exist yet.
                if (!File.Exists(path))
                    extra = "\r\n--- Log created: " + DateTime.Now.ToString() + " ---\r\n\r\n";

                // FileMode.Append creates the file but not the Log folder, which must already
                // exist under the working directory.
                FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(fs);
                m_streamWriter.WriteLine(extra + message);
                m_streamWriter.Close();
            }
            catch (Exception exception)
            {
				// Errors reach only the console, so a missing folder or locked file drops the
				// entry without notice.
				Console.Write(exception.Message);
            }
        }

        internal static void WriteToConsole(string message)
        {
        }
    }
}
