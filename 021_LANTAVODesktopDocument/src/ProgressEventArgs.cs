using System;

namespace LANTAVO.Desktop.Document
{
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Percentage as decimal; TransmissionStatus carries the byte counts it is derived from.
        /// </summary>
        public decimal Percentage { get; set; }

        public TransmissionStatus TransmissionStatus { get; set; }
    }
}
