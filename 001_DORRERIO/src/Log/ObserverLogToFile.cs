/*
 * Appends each event as one line to the file given at construction, opening and closing the file
 * on every call and creating a missing directory once before retrying.
 */
using System.IO;

namespace DORRERIO.Log
{
    public class ObserverLogToFile : ILog
    {
        private string _fileName;

        public ObserverLogToFile(string fileName)
        {
            _fileName = fileName;
        }

        public void Log(object sender, LogEventArgs e)
        {
            string msg = "[" + e.Date + "] " + e.SeverityString + ": " + e.Message;

            FileStream logFileStream;

            try
            {
                logFileStream = new FileStream(_fileName, FileMode.Append);
            }
            catch (DirectoryNotFoundException)
            {
                // Only a missing directory is retried; any other open error, or a second failure
                // here, reaches the caller.
                Directory.CreateDirectory(new FileInfo(_fileName).DirectoryName);
                logFileStream = new FileStream(_fileName, FileMode.Append);
            }
            StreamWriter fileWriter = new StreamWriter(logFileStream);

            try
            {
                fileWriter.WriteLine(msg);
            }
            catch
            {
                //do nothing, if there's an error on the log file, we can't say anything
            }
            finally {
                try
                {
                    // Closing the writer flushes the line and closes the underlying stream.
                    fileWriter.Close();
                }
                catch { }
            }

        }
    }
}
