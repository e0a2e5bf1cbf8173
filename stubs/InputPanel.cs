// Plain stand-in for Microsoft.WindowsCE.Forms.InputPanel, the device's soft keyboard. A PC has
// its own keyboard, so Enabled only keeps what it is set to.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        private bool enabled;
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
    }
}
