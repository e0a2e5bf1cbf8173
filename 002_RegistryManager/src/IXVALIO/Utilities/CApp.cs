using System;
using System.Windows.Forms ;

namespace IXVALIO.Utilities
{
    /// <summary>
    /// The fields are static, so building a second instance replaces the name, key and version for
    /// every caller.
    /// </summary>
    public sealed class CApp
    {
        private static string applicationName = "";
        private static string applicationKey = "";
        private static string applicationVersion = "";
        public CApp(string appName, string appKey, string appVersion)
        {
            applicationName = appName;
            applicationKey = appKey;
            applicationVersion = appVersion;
        }
        public  void AppAbout()
        {
            string s = "";
            s += string.Format("{0}\n", applicationName);
            s += string.Format("Version {0}\n", applicationVersion);
            s += "Developed by Sam Sample\n\n";
            s += "Copyright Examplesoft 2008\n";
            s += "   www.examplesoft.example\n";
            string s1 = "";
            s1 += string.Format("About {0}", applicationName);
            MessageBox.Show(s, s1);
        }
        public void AppExit()
        {
            Application.Exit();
            return;
        }
        /// <summary>
        /// Returns at once and shows nothing; calls to it have no effect.
        /// </summary>
        public  static void DBGMSG(string s)
        {
            return;
        }
    }

    /// <summary>
    /// Same behaviour as the Registry_Manager wait cursor: wait cursor on construction, default
    /// cursor on Dispose.
    /// </summary>
    public class CWaitCursor : IDisposable
    {
        public CWaitCursor()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            return;
        }
        public void Dispose()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return;
        }
    }
}
