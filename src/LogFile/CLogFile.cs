/*
 * Appends timestamped lines to one log file in the shared application data folder and counts the
 * errors and warnings written. Each write opens and closes the file. A file over 50 MiB is moved
 * aside before the next line is written, so the log restarts empty.
 */
using System;
using System.IO;  

namespace LogFile
{
	internal static class CLogFile
	{
		private static string sAppName;
		private static string sLogFile;
		private static int iErrorCount;
		private static int iWarningCount;

		static CLogFile()
		{

			sAppName = AppDomain.CurrentDomain.FriendlyName.Remove( AppDomain.CurrentDomain.FriendlyName.LastIndexOf('.') );
	
			// Initialise counters

			iErrorCount = iWarningCount = 0;
			// DataPaths.AppData already ends with a backslash, and this path is fixed once per
			// process by the static constructor.
			sLogFile = ServicePaths.DataPaths.AppData + "\\Log.txt";
		}

		internal static void ClearCounts()
		{
			iErrorCount = iWarningCount = 0;
		}

		#region Public Properties
		internal static int	Errors 
		{
			get { return iErrorCount; }
		}
		internal static int Warnings
		{
			get { return iWarningCount; }
		}
		#endregion

		/// <summary>
		/// The counter rises only after WriteLine returns, so a write that throws is not counted.
		/// </summary>
		internal static void WriteError(string sText)
		{
			WriteLine(DateTime.Now.ToString( "G" ) + " Error: " +sText);
			iErrorCount++;
		}

		internal static void WriteWarning(string sText)
		{
			WriteLine(DateTime.Now.ToString( "G" ) + " Warning: " + sText);
			iWarningCount++;
		}

		internal static void WriteEntry(string sText)
		{
			WriteLine(DateTime.Now.ToString( "G" ) + " : " +sText);
		}

		private static void WriteLine(string sText)
		{
			StreamWriter sw = null;

			try
			{
				if( !File.Exists( sLogFile ) )
				{
					// No log file, create one

					sw = File.CreateText( sLogFile );
				}
				else
				{
					// Check the file size

					FileInfo fi = new FileInfo( sLogFile );

					// 52428800 bytes is 50 × 1024 × 1024. The check runs before writing, so the
					// file can go past the limit by one line.
					if( fi.Length > 52428800 )
					{
						// Move the log to old and create a new one

						File.Copy( sLogFile, sLogFile + ".old", true );
						// The copy above overwrites any earlier .old file, so only one previous
						// log is kept before this one is recreated empty.
						File.Delete( sLogFile );
						sw = File.CreateText( sLogFile );
					}
					else
					{
						// append to existing log file

						sw = File.AppendText( sLogFile );
					}
				}

				// Write entry to log file

				sw.WriteLine( sText );
				sw.Flush();
			}
			finally
			{
				// Closing in finally releases the file even when a write throws, and the exception
				// still reaches the caller.
				if( sw != null ) sw.Close();
			}
		}

		#region Properties
        internal static string Filename
		{
			get { return sLogFile; }
		}
	
		#endregion
	}
}
