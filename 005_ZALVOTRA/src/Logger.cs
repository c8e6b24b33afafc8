/*
 * Logs each message to the console at once and queues a copy for a background thread that appends
 * it to a per-day, per-POS file. DoLog enqueues under a lock on the shared queue and starts the
 * writer on first use. WriteLogToDisc takes one element at a time and passes it to WriteToDisc,
 * which picks the folder and file, appends the line, then prunes dated folders and oversized fixed
 * files. Messages logged from inside WriteToDisc go back through DoLog onto the same queue and are
 * not written directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;

namespace ZALVOTRA
{
	public static class Logger
	{
		/// <summary>
		/// When this is false, WriteToDisc writes nothing and skips folder cleanup, so queued lines
		/// are discarded; only the size check on the fixed files still runs.
		/// </summary>
		public static bool DailyLog = true;
		/// <summary>
		/// A value of 0 or less turns folder cleanup off. A value of N keeps today's folder and the
		/// N-1 folders before it; with 3, today and the two previous days survive.
		/// </summary>
		public static int LogCleanUpAfterDays = 0;

		private static bool DoLogging = true;

		private static Queue<LogElement> LogQueue = new Queue<LogElement>();

		private static Thread writerThread = new Thread(WriteLogToDisc) { IsBackground = true };

		/// <summary>
		/// This is computed once, when Logger's static fields initialize, so a later change to
		/// StaticPath does not move the logs. On Linux the default becomes "C:/ZALVOTRA-EPS/log/".
		/// </summary>
		private static string dirPath = EnumeratedValues.MapPath(EnumeratedValues.StaticPath + @"log\");

		/// <summary>
		/// These three files are only checked for size in WriteToDisc; nothing in this class writes
		/// to them.
		/// </summary>
		private static string[] logFiles = new string[] { dirPath + @"POSTestClientLog.txt", dirPath + @"AlnoRiaLog.txt", dirPath + @"ZALVOTRAServiceLog.txt" };

		/// <summary>Writes the message to the console and queues it for writing to the log file</summary>
		/// <param name="str"></param>
		/// <param name="PosID"></param>
		/// <param name="traceType"></param>
		public static void DoLog(string str, string PosID, TraceType traceType)
		{
			// Any message containing one of these markers goes to Other.txt, whatever trace type
			// the caller passed.
			if(str.Contains("<FileStream>") || str.Contains("<ZALVOTRALogFile>") || str.Contains("GetPreviousResult"))
			{
				traceType = TraceType.NoSearch;
			}

			// The writer thread starts on the first call; the lock lets only one caller start it.
			lock(writerThread)
			{
				if(!writerThread.IsAlive)
				{
					writerThread.Start();
				}
			}

			if(DoLogging)
			{
				Console.WriteLine(str);

				lock(LogQueue)
				{
					LogQueue.Enqueue(new LogElement(str, PosID, traceType));
				}
			}
		}

		internal static void DoLog(string str, string PosID)
		{
			DoLog(str, PosID, TraceType.Default);
		}

		private static bool IsInsideFolder(string path, string baseFolder)
		{
			try
			{
				string fullBase = Path.GetFullPath(baseFolder);
				string fullPath = Path.GetFullPath(path);
				// The test is a case-insensitive prefix comparison of the resolved paths. A path
				// that cannot be resolved, for example one with invalid characters, counts as
				// outside.
				return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>Writes to log file using a queue and a thread from a driven by an enclosed lock</summary>
		private static void WriteLogToDisc()
		{
			// Runs forever
			while(true)
			{
				LogElement logE = null;
				if(DoLogging)
				{
					lock(LogQueue)
					{
						if(LogQueue.Count > 0)
						{
							logE = LogQueue.Dequeue();
						}
					}
				}

				if(logE != null)
				{
					WriteToDisc(logE);
				}

				// The loop takes at most one element per pass and then sleeps 5 ms, so it writes
				// at most about 200 lines per second, and a burst drains at that pace.
				Thread.Sleep(5);
			}
		}

		/// <summary>Writes a log message to disc in a folder per date and POS system; should only be called from its own thread or it may cause unsyncronized writes. Method also handles cleanup of expired logs</summary>
		/// <param name="logElement">the message to write to file</param>
		private static void WriteToDisc(LogElement logElement)
		{
			if(DailyLog)
			{
				DateTime now = DateTime.Now;

				//path
				string datePath = EnumeratedValues.MapPath(dirPath + now.Date.ToString("yyyy-MM-dd") + @"\");
				string logPath = EnumeratedValues.MapPath(datePath + logElement.PosID + @"\");
				// The POS ID becomes a folder name. An ID such as "..\other" resolves outside the
				// date folder, so that line goes to the date folder itself; a null ID concatenates
				// as empty and lands there too.
				if(!IsInsideFolder(logPath, datePath))
				{
					logPath = datePath;
				}

				//logfile
				Directory.CreateDirectory(logPath);

				// XML trace goes to XML.log, NoSearch to Other.txt, and everything else to
				// log.log.
				string logfile = "log.log";
				if(logElement.Trace == TraceType.XML)
				{
					logfile = "XML.log";
				}
				else if(logElement.Trace == TraceType.NoSearch)
				{
					logfile = "Other.txt";
				}
				try
				{
					using(StreamWriter sw = File.AppendText(logPath + logfile))
					{
						// The timestamp is DateTime's current-culture text plus ":" and the
						// milliseconds padded to three digits, so 7 ms is written as "007". Each
						// line ends with "\n" only.
						sw.Write(now + ":" + now.Millisecond.ToString().PadLeft(3, '0') + " " + logElement.Text + "\n");
					}
				}
				catch(Exception)
				{
					//handle exception here by enqueue the logline
					lock(LogQueue)
					{
						// A failed append puts the line back at the tail and returns before
						// cleanup. Lines queued meanwhile are written first, so file order can
						// change, and a lasting failure retries the line on every pass.
						LogQueue.Enqueue(new LogElement(logElement.Text, logElement.PosID, logElement.Trace));
					}
					return;
				}
			}

			//Cleanup dirs
			if(DailyLog && LogCleanUpAfterDays > 0)
			{
				try
				{
					bool deleteFolder = false;
					List<string> tempDirs = new List<string>(Directory.GetDirectories(dirPath));
					foreach(string dir in tempDirs)
					{
						string folderName = Path.GetFileName(dir);
						// The pattern accepts both yyyy-MM-dd and yyyyMMdd folder names; folders
						// with any other name are never touched.
						string pattern = @"^\d\d\d\d-?\d\d-?\d\d$";
						Match m = Regex.Match(folderName, pattern, RegexOptions.IgnoreCase);
						if(m.Success)
						{
							DateTime iteratorTime = DateTime.MinValue;
							try
							{
								// Parsing back today's date string gives today at midnight, which
								// is comparable with the parsed folder dates.
								iteratorTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
							}
							catch(Exception ex)
							{
								DoLog("iteratorTime " + ex.StackTrace + ex.Source + ex.Message, logElement.PosID, logElement.Trace);
							}

							DateTime folderDate = DateTime.MinValue;
							try
							{
								folderDate = DateTime.ParseExact(folderName.Replace("-", ""), "yyyyMMdd", CultureInfo.InvariantCulture);
							}
							catch(Exception ex)
							{
								DoLog("tempData error (tdir=" + folderName + ") " + ex.StackTrace + ex.Source + ex.Message, logElement.PosID, logElement.Trace);
							}

							if(iteratorTime.Equals(DateTime.MinValue) || folderDate.Equals(DateTime.MinValue))
							{
								DoLog("Parse error in LogCleanUp", logElement.PosID, logElement.Trace);
								// A parse failure returns from the whole method and skips the
								// remaining folders and the size check on the fixed files.
								return;
							}

							// The loop steps back one day at a time from today over N days and
							// stops at the first day equal to the folder's date.
							for(int i = 0; i < LogCleanUpAfterDays; i++)
							{
								if(iteratorTime.CompareTo(folderDate) == 0)
								{
									deleteFolder = true;
									break;
								}
								iteratorTime = iteratorTime.AddDays(-1);
							}
							// deleteFolder is true only when the folder's date was found among the
							// kept days. A folder not found, whether older or dated after today,
							// is deleted together with its contents.
							if(!deleteFolder)
							{
								try
								{
									Directory.Delete(dirPath + folderName, true);
								}
								catch(Exception ex)
								{
									DoLog("Could not delete: " + ex.StackTrace + " " + ex.Message, logElement.PosID, logElement.Trace);
								}

								// This line is logged after the attempt, whether or not the delete
								// succeeded.
								DoLog("Delete folder: " + dirPath + folderName, logElement.PosID, logElement.Trace);
							}
							deleteFolder = false;
						}
					}
				}
				catch(Exception ex)
				{
					DoLog("Clean cleanup error " + ex.StackTrace + ex.Source + ex.Message, logElement.PosID, logElement.Trace);
				}
			}

			//Cleanup files
			foreach(string logFile in logFiles)
			{
				if(File.Exists(logFile))
				{
					try
					{
						FileInfo fi = new FileInfo(logFile);
						// 20,000,000 bytes is about 19 MiB; a larger file is deleted whole, not
						// truncated.
						if(fi.Length > 20000000)
						{
							try
							{
								File.Delete(logFile);
							}
							catch(Exception)
							{
								Logger.DoLog("Could not delete " + logFile, logElement.PosID, logElement.Trace);
							}
						}
					}
					catch(Exception ex)
					{
						DoLog("Could not retreive fileinfo: " + ex.StackTrace + " " + ex.Message, logElement.PosID, logElement.Trace);
					}
				}
			}
		}
	}
}
