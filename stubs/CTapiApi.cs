// Plain stand-in for CTapiApi, the wrapper around the phone's TAPI line. There is no phone line
// here: the members VCheck calls open and close nothing, and the line handle is a placeholder
// that the Cellcore stand-in (libCellcore.so) accepts.
using System;

namespace IXVALIO.Usage.Checker
{
    public class CTapiApi
    {
        public CTapiApi(IntPtr hWnd)
        {
        }

        public void Initialize()
        {
        }

        public IntPtr OpenLine(uint deviceId, uint privileges, uint mediaModes)
        {
            return new IntPtr(1);
        }

        public void CloseLine(IntPtr hLine)
        {
        }

        public void ShutDown()
        {
        }
    }
}
