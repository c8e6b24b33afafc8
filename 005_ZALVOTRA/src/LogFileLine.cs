/*
 * Holds one line of text from a log file together with that file's name and the line's number, all
 * set once by the constructor.
 */
namespace ZALVOTRA
{
    internal class LogFileLine
    {                        
        internal string LogFileName = null;
        internal string LogFileLineString = null;
        internal uint LogFileLineNumber = 0;

        internal LogFileLine(string logFileName, string logFileLineString, uint logFileLineNumber)
        {
            LogFileName = logFileName;
            LogFileLineString = logFileLineString;
            LogFileLineNumber = logFileLineNumber;
        }       

    } // End of LogFileLine

}
