/*
 * Stores the worker's health in one text file next to the application and reads it back as a
 * StatusResult. The file holds either the literal "ok" or an error text with a timestamp. A named
 * system mutex makes writes and reads take turns across processes, so a writer in one process and
 * a reader in another never touch the file at the same time. A missing file reads as Ok. If the
 * mutex isn't obtained within two seconds, a save is skipped silently and a read reports an error.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace RalvoNex.LoaderWorkerFileLogService
{
    public class LoaderWorkerFileLogService
    {
        private const string FILE_NAME_LOG_FILE = "LoaderWorkerFileLog.txt";
        private const string LOG_FILE_OK = "ok";
        private const string LOG_FILE_MUTEX = "LoaderWorkerFileLogServiceMUTEX";
        private const string MUTEX_TIMEOUT_ERROR = "Mutex timeout error on read file";
        /// <summary>
        /// Save and read both wait this long; on timeout a save is dropped without any notice to
        /// the caller.
        /// </summary>
        private const int MUTEX_TIMEOUT_IN_MILISECOND = 2000;

        public static void SaveStatusOkToFile()
        {            
            SaveStatusToFile(Status.Ok);
        }
        public static void SaveStatusErrorToFile(string information)
        {
            // The stored text is the given information, then " : ", then the local time of the
            // call in the default string format.
            SaveStatusToFile(Status.Error, $"{information} : {DateTime.Now}");
        }

        private static void SaveStatusToFile(Status status, string information = null)
        {
            Mutex mutex = null;
            var hasHandle = false;
            try
            {
                MutexSecurity mSec = new MutexSecurity();
                // Granting Synchronize and Modify to the World SID lets processes running under
                // other accounts open, wait on and release the same named mutex.
                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.Synchronize | MutexRights.Modify,
                    AccessControlType.Allow);
                mSec.AddAccessRule(rule);
                mutex = new Mutex(false, LOG_FILE_MUTEX, out _, mSec);
                try
                {
                    hasHandle = mutex.WaitOne(MUTEX_TIMEOUT_IN_MILISECOND, false);
                }
                catch (AbandonedMutexException)
                {                    
                    // An abandoned mutex still passes ownership to this thread, so the write goes
                    // ahead and the mutex must be released afterwards.
                    hasHandle = true;
                }
                if (hasHandle)
                {
                    var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,FILE_NAME_LOG_FILE);
                    if (status== Status.Ok)
                    {
                        File.WriteAllText(filePath, LOG_FILE_OK);
                    }else if (status== Status.Error)
                    {
                        File.WriteAllText(filePath, information);
                    }
                }
            }
            finally
            { 
                // Release only when owned, because releasing a mutex this thread doesn't hold
                // throws; the handle is disposed either way.
                if (hasHandle)
                    mutex?.ReleaseMutex();                
                mutex?.Dispose();
            }
        }
        public static StatusResult ReadStatusFromFile()
        {
            Mutex mutex = null;
            var hasHandle = false;
            try
            {
                MutexSecurity mSec = new MutexSecurity();
                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.Synchronize | MutexRights.Modify,
                    AccessControlType.Allow);
                mSec.AddAccessRule(rule);
                mutex = new Mutex(false, LOG_FILE_MUTEX, out _, mSec);
                try
                {
                    hasHandle = mutex.WaitOne(MUTEX_TIMEOUT_IN_MILISECOND, false);
                }
                catch (AbandonedMutexException)
                {
                    hasHandle = true;
                }
                if (hasHandle)
                {
                    var filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME_LOG_FILE);
                    // No file yet means no status has been recorded, and that is reported as Ok.
                    if (!File.Exists(filepath))
                        return new StatusResult() { Status = Status.Ok };
                    // Trimming keeps surrounding whitespace from turning a stored "ok" into an
                    // error.
                    var fileContent = File.ReadAllText(filepath).Trim();
                    if (fileContent == LOG_FILE_OK)
                    {
                        return new StatusResult() {Status = Status.Ok};
                    }
                    else
                    {
                        // Any other content, including an empty file, is returned as the error
                        // message.
                        return new StatusResult() { Status = Status.Error, Message = fileContent };
                    }
                }
                else
                {
                    // A timeout is reported as an error, not as the last known status.
                    return new StatusResult() { Status = Status.Error, Message = MUTEX_TIMEOUT_ERROR };
                }
            }
            finally
            {
                if (hasHandle)
                    mutex?.ReleaseMutex();
                mutex?.Dispose();
            }
        }        
        public class StatusResult
        {
            public Status Status { get; set; }
            public string Message { get; set; }
            /// <summary>
            /// For Ok this returns the same "ok" marker the file stores and ignores Message.
            /// </summary>
            public string GetMessage() {
                if (Status == Status.Ok)
                    return LOG_FILE_OK;
                return Message;
            }
        }        
    }
    public enum Status
    {
        Ok,
        Error
    }
}
