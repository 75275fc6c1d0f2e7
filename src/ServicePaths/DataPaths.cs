/*
 * Builds the folders the program reads and writes: a shared data folder taken from the
 * application's common data path, and an export folder under the current user's documents. Both
 * paths end with a backslash.
 */
using System;
using System.Windows.Forms;

namespace ServicePaths
{
	internal class DataPaths
	{
		static private string product = "\\Synergy";
		static private string sAppName = AppDomain.CurrentDomain.FriendlyName.Remove( AppDomain.CurrentDomain.FriendlyName.LastIndexOf('.') );
		
		#region Returns the path to the AppData folder of the "All Users" profile, tail "\"
            internal static string AppData
			{
				get
				{
					// Cutting after the last backslash drops the final path segment and keeps the
					// separator. For example, C:\ProgramData\A\B\1.0 becomes C:\ProgramData\A\B\.
					return Application.CommonAppDataPath.Remove(Application.CommonAppDataPath.LastIndexOf('\\') + 1);
				}
			}
		#endregion

        #region Returns the path to the Export folder in the current user's Documents folder, tail "\"
            internal static string ExportData
            {
                get
                {
                    // The trailing backslash lets callers append a file name directly.
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + product + "\\Export\\";
                }
            }
		#endregion
	}
}
