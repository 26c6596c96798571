/*
 * Event data for a confirmation prompt: the message, the user's answer and whether a countdown
 * applies.
 */
using System;

namespace LANTAVO.Desktop.Update.V2
{
    class WorkConfirmEventArgs :EventArgs
    {
        public string Message { get; set; }

        public bool Confirmed { get; set; }

        private bool _countdown;

        public bool Countdown
        {
            get { return _countdown; }
            set { _countdown = value; }
        }
    }
}
