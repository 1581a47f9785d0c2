/*
 * Writes diagnostic messages as separate UTF-8 files under LocalApplicationData\jalrira\TopLogs,
 * one new GUID-named .top file per message, and lists those files oldest first. Every message is
 * prefixed with the static Venue and User values and a UTC timestamp. The exception overload
 * flattens an exception into text, and it and the shorter overloads all end in the four-argument
 * writer. Writing is skipped while the log folder is missing, and GetDirectoryFiles is the method
 * here that creates it.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;

namespace RenvoVel.Helpers
{
    public static class Logger
    {
        /// <summary>
        /// All the log files will be saved in this path
        /// </summary>
        private static string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "jalrira\\");
        /// <summary>
        /// Logs go to LocalApplicationData under jalrira\TopLogs\.
        /// </summary>
        private static string LogFileFolder = Path.Combine(AppFolder, "TopLogs\\"); 
        /// <summary>
        /// Written as-is into every message; a null value adds nothing to the text.
        /// </summary>
        public static string User { get; set; }

        public static string Venue { get; set; }
        /// <summary>
        /// Only Error and Warning are named in the written text; LogMessage adds no label.
        /// </summary>
        public enum eMessageType
        {
            LogMessage,
            Error,
            Warning
        }

        private static int MAX_TIME_STAMP_LENGTH = 20;


        /// <summary>
        /// Write Environment.Exception information to log file
        /// </summary>
        /// <param name="MessageTitle">String message title</param>
        /// <param name="Ex">Environment.Exception object</param>
        internal static void WriteMessage(string MessageTitle, Exception Ex)
        {
            // Exceptions are always logged as Error, including the null case below.
            const Logger.eMessageType messageType = Logger.eMessageType.Error;
            if (Ex == null)
            {
                WriteMessage("Exception information not found.", messageType);
                return;
            }

            String sMessage = MessageTitle + "\n Exception information: " + Environment.NewLine + Ex.Message;

            // Includes the messages of at most two nested inner exceptions; deeper ones and the
            // inner stack traces are left out.
            if (Ex.InnerException != null)
            {
                sMessage += "Inner exception: " + Environment.NewLine + Ex.InnerException.Message;

                if (Ex.InnerException.InnerException != null)
                {
                    sMessage += "Inner exception: " + Environment.NewLine + Ex.InnerException.InnerException.Message;
                }
            }

            sMessage = sMessage + "\n Stack trace: " + Environment.NewLine + Ex.StackTrace;
            WriteMessage(sMessage, messageType);
        }
        /// <summary>
        /// Write message to log files
        /// </summary>
        /// <param name="messageToLog">string message to log in log file</param>
        /// <param name="messageType">Message type - log message/error/warning</param>
        public static void WriteMessage(string messageToLog, Logger.eMessageType messageType, string functionName, string parametersValues)
        {
            // If TopLogs does not exist, nothing is written and nothing is created.
            if(!Directory.Exists(LogFileFolder)) return;
            string timeStamp, messageToWrite;

            var date = DateTimeOffset.UtcNow;
            // DateTimeOffset.ToString uses the current culture's format and includes the +00:00
            // offset.
            timeStamp = date.ToString();

            // Example: Venue "A", User "B", a Warning "x" from function "Load" with params "id=3"
            // gives "Venue: A, User: B, <time> - Warning *** x In Load Params : id=3".
            messageToWrite = "Venue: " + Venue + ", User: " + User + ", " +  timeStamp + " - ";

            if (messageType != eMessageType.LogMessage)
            {
                messageToWrite += messageType.ToString();
            }

          messageToWrite =  messageToWrite + " *** " + messageToLog;

          // The shorter overloads pass empty strings, which leave out the function and parameter
          // parts.
          if(functionName!=String.Empty){
              messageToWrite = messageToWrite + " In " + functionName;
          }

          if (parametersValues != String.Empty)
          {
              messageToWrite = messageToWrite + " Params : " + parametersValues;
          }

            //write message 
            File.WriteAllText(Path.Combine(LogFileFolder, Guid.NewGuid() + ".top"), messageToWrite, Encoding.UTF8);    
            
        }
        /// <summary>
        /// Shorthand for messages with no function name or parameters.
        /// </summary>
        public static void WriteMessage(string messageToLog, Logger.eMessageType messageType)
        {
            Logger.WriteMessage(messageToLog, messageType, String.Empty, String.Empty);
        }
        public static void WriteMessage(string messageToLog)
        {
            Logger.WriteMessage(messageToLog, Logger.eMessageType.LogMessage);
        }
        /// <summary>
        /// The method returns a list of all log files.
        /// </summary>
        public static System.Collections.Generic.List<string> GetDirectoryFiles()
        {

           // A missing folder is created here and an empty list returned; from then on
           // WriteMessage can write.
           if(!Directory.Exists(LogFileFolder))
           {
               Directory.CreateDirectory(LogFileFolder);
               return new System.Collections.Generic.List<string>();
           }
           
           var directory = new DirectoryInfo(LogFileFolder);
           var files = directory.GetFiles("*.top");

           // Sorted oldest first by file creation time; FullName gives absolute paths.
           var logFiles = files.OrderBy(x => x.CreationTime)
            .Select(x => x.FullName)
            .ToList();
           return logFiles;
        }

    }
}
