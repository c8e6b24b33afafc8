/*
 * Writes timestamped messages to the console and appends them to a log file in a Log folder under
 * the current directory. Both DoLog overloads format a line and pass it to Log.
 */
using System;
using System.IO;

namespace ElsaVio
{
	internal class Logger
	{
		private static string Path = Directory.GetCurrentDirectory() + @"\Log\";

		private static string LogFile = "ElsaVioLog.txt";

		internal static void DoLog(string p)
		{
			// Millisecond padded to three digits, e.g. 7 becomes "007"; the clock is read once, so
			// the milliseconds belong to the second shown.
			DateTime now = DateTime.Now;
			Log(now + ":" + now.Millisecond.ToString("D3") + ": " + p);
		}

		internal static void DoLog(string p, Exception e)
		{
			DateTime now = DateTime.Now;
			Log(string.Concat(new object[] { now, ":", now.Millisecond.ToString("D3"), ": ", p, ": ", ExceptionToString(e) }));
		}

		private static void Log(string str)
		{
			Console.WriteLine(str);
			str += Environment.NewLine;
			Directory.CreateDirectory(Path);
			// Once the file passes 100,000,000 bytes it is deleted before the append, so a new
			// file starts and earlier entries are lost.
			if (File.Exists(Path + LogFile) && new FileInfo(Path + LogFile).Length > 100000000L)
			{
				File.Delete(Path + LogFile);
			}
			try
			{
				File.AppendAllText(Path + LogFile, str);
			}
			catch (Exception exception)
			{
				// Only a failed append is caught and reported on the console; errors from creating
				// the folder or deleting the file reach the caller.
				Console.WriteLine("Kunne ikke logge: " + str + "\n" + ExceptionToString(exception));
			}
		}

		private static string ExceptionToString(Exception e)
		{
			return e.Message + " " + e.Source + " " + e.StackTrace;
		}
	}
}
