/*
 * A ComputerBoard with no hardware behind it. connect only logs an alert and reports success, and
 * disconnect does nothing.
 */
using System;
using Ixvavo.Core.Helpers.Misc;

namespace Ixvavo.Core.Models
{
    public class NoComputerBoard : ComputerBoard
    {
        protected override bool connect(Action<string> onBootProgress)
        {
            DebugLogHelper.printLog("IXVAVO", "No Computer Board was found. Running without it.", DebugLogHelper.LOG_TYPE.ALERT);
            return true;
        }

        protected override void disconnect() { }
    }
}
