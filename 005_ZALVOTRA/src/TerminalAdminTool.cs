/*
 * Branches on sr.RequestType. SetUpdateFlag stores the update data in fields of this Terminal, and
 * GetUpdateFlag and GetUpdateFile copy those fields into sr, so they return what the last
 * SetUpdateFlag stored. The log branches walk the folder StaticPath\log\, and every branch appends
 * its elements to AccumulatedData. Names are given relative to that folder, so a name from
 * GetLogFileList or SearchLogFile can be sent back in GetSpecificLogFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZALVOTRA
{
    /// <summary>
    /// The service requests of the admin tool AlnoRia: the update flag and files (replied through
    /// ServiceResponse's builders), log search, log file list and log file transfer. The log
    /// replies follow the ServiceResponse as ZALVOTRALogFile elements, which Logger keeps out of
    /// the searchable logs, and a transferred file travels Base64-encoded in FileStream.
    /// </summary>
    partial class Terminal
    {
        /// <summary>Runs an admin tool request; any other request type changes nothing.</summary>
        private void processAdminToolRequest(string inputXML)
        {
            // Request types are compared ordinally and with case.
            if (sr.RequestType.Equals(EnumeratedValues.SetUpdateFlag))
            {
                DoUpdate = ParseHelper.ReadXMLValue("DoUpdate", inputXML) == "Y";
                // Values are stored in order, so a date that fails to parse throws after DoUpdate
                // is already set and leaves the later fields as they were.
                UpdateIntervalStart = DateTime.Parse(ParseHelper.ReadXMLValue("UpdateIntervalStart", inputXML));
                UpdateIntervalEnd = DateTime.Parse(ParseHelper.ReadXMLValue("UpdateIntervalEnd", inputXML));
                ZALVOTRAHash = ParseHelper.ReadXMLValue("ZALVOTRAHash", inputXML);
                ZALVOTRAFile = Convert.FromBase64String(ParseHelper.ReadXMLValue("ZALVOTRAFile", inputXML));
                DLLHash = ParseHelper.ReadXMLValue("DLLHash", inputXML);
                DLLFile = Convert.FromBase64String(ParseHelper.ReadXMLValue("DLLFile", inputXML));
            }
            else if (sr.RequestType.Equals(EnumeratedValues.GetUpdateFlag))
            {
                sr.DoUpdate = DoUpdate;
                sr.UpdateIntervalStart = UpdateIntervalStart;
                sr.UpdateIntervalEnd = UpdateIntervalEnd;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.GetUpdateFile))
            {
                sr.IntegrationType = IntegrationType;
                sr.ZALVOTRAHash = ZALVOTRAHash;
                sr.ZALVOTRAFile = ZALVOTRAFile;
                sr.DLLHash = DLLHash;
                sr.DLLFile = DLLFile;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.SearchLogFile))
            {
                string searchString = ParseHelper.ReadXMLValue("SearchString", inputXML);
                List<LogFileLine> found = new List<LogFileLine>();
                // Only *.log files are searched, in all subfolders; a file with another extension,
                // such as Other.txt, is never matched.
                foreach (string file in Directory.GetFiles(LogFolder(), "*.log", SearchOption.AllDirectories))
                {
                    // Each file is decoded as UTF-8 and split on '\n'; the trimmed '\r' below
                    // makes CRLF and LF files give the same lines.
                    string[] lines = Encoding.UTF8.GetString(ReadLogFile(file)).Split('\n');
                    // Line numbers start at 1: the first line, i = 0, is reported as 1.
                    for (uint i = 0; i < lines.Length; i++)
                    {
                        // Contains is ordinal and case-sensitive, and an empty search string
                        // matches every line.
                        if (lines[i].Contains(searchString))
                            found.Add(new LogFileLine(file.Substring(LogFolder().Length), lines[i].TrimEnd('\r'), i + 1));
                    }
                }
                foreach (LogFileLine line in found)
                {
                    AccumulatedData += "<ZALVOTRALogFile><LogFileName>" + line.LogFileName + "</LogFileName><LogFileLineNumber>" +
                        line.LogFileLineNumber + "</LogFileLineNumber><LogFileLineString>" + line.LogFileLineString + "</LogFileLineString></ZALVOTRALogFile>";
                }
                // NoData is the result when no line matched, and the return skips the Success at
                // the end.
                sr.OverallResult = found.Count > 0 ? EnumeratedValues.Success : EnumeratedValues.NoData;
                return;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.GetLogFileList))
            {
                // Unlike the search, "*" lists every file, whatever its extension.
                foreach (string file in Directory.GetFiles(LogFolder(), "*", SearchOption.AllDirectories))
                {
                    AccumulatedData += "<ZALVOTRALogFile><LogFileName>" + file.Substring(LogFolder().Length) + "</LogFileName></ZALVOTRALogFile>";
                }
            }
            else if (sr.RequestType.Equals(EnumeratedValues.GetSpecificLogFile))
            {
                string name = ParseHelper.ReadXMLValue("LogFileName", inputXML);
                // The name is appended to LogFolder(), and a file that does not exist throws from
                // ReadLogFile.
                AccumulatedData += "<ZALVOTRALogFile><LogFileName>" + name + "</LogFileName><FileStream>" +
                    Convert.ToBase64String(ReadLogFile(LogFolder() + name)) + "</FileStream></ZALVOTRALogFile>";
            }
            else
            {
                // An unknown type returns without touching sr.OverallResult.
                return;
            }
            // Each of the other branches that reaches this point reports Success.
            sr.OverallResult = EnumeratedValues.Success;
        }

        private static string LogFolder()
        {
            return EnumeratedValues.MapPath(EnumeratedValues.StaticPath + @"log\");
        }

        /// <summary>Reads a log file that Logger may be appending to at the same time.</summary>
        private static byte[] ReadLogFile(string path)
        {
            // FileShare.ReadWrite lets the file open while another handle still has it open for
            // writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                MemoryStream content = new MemoryStream();
                stream.CopyTo(content);
                return content.ToArray();
            }
        }
    }
}
