/*
 * Shows the Windows Forms wait cursor while an instance lives, for use in a using block; Dispose
 * restores the default cursor.
 */
using System;

namespace Registry_Manager
{
    public class CWaitCursor : IDisposable
    {
        public CWaitCursor()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        }
        public void Dispose()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
    }
}
