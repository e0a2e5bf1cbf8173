/*
 * Holds an application's name, key and version in static fields, checks them through VCheck for a
 * trial period, shows an about box and exits; CWaitCursor sets the wait cursor for the lifetime of
 * a using block.
 */
using System;
using System.Windows.Forms;
using IXVALIO.Usage.Checker;

namespace IXVALIO.Utilities
	{
	public sealed class CApp
		{
		static String applicationName = "";
		static String applicationKey = "";
		static String applicationVersion = "";
		
		/// <summary>
		/// The fields are static, so each new instance overwrites the values that every other
		/// instance reads.
		/// </summary>
		public CApp (String appName, string appKey, string appVersion)
			{
			applicationName = appName;
			applicationKey = appKey;
			applicationVersion = appVersion;
			}

		public bool VApp (int nTrialDays)
			{
			String appName = applicationName;
			String appKey = applicationKey;
			VCheck vCheck = new VCheck (appName, appKey);
			bool b = vCheck.Validate (nTrialDays);
			return b;
			}

		public void AppAbout ()
			{
			String s = "";
			s += String.Format ("{0}\n", applicationName);
			s += String.Format ("Version {0}\n", applicationVersion);
			s += "Developed by Jane Doe\n\n";
			s += "Copyright Northwind Labs 2008\n";
			s += "   www.northwindlabs.example\n";
			String caption = "";
			caption += String.Format ("About {0}", applicationName);
			MessageBox.Show (s, caption);
			}

		public void AppExit ()
			{
			Application.Exit ();
			}

		public static void DBGMSG (String s)
			{
			return;
			}
		}


	public class CWaitCursor : IDisposable
		{
		public CWaitCursor ()
			{
			Cursor.Current = Cursors.WaitCursor;
			}

		/// <summary>
		/// Restores the default cursor, not whatever cursor was current before construction.
		/// </summary>
		public void Dispose ()
			{
			Cursor.Current = Cursors.Default;
			}

		}
	}
