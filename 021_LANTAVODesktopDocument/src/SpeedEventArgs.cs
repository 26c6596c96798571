using System;

namespace LANTAVO.Desktop.Document
{
    public class SpeedEventArgs : EventArgs
    {
        public double Speed { get; set; }

        public string Message { get; set; }

        public long TotalTime { get; set; }

        public TimeSpan SpentTime { get; set; }
    }
}
