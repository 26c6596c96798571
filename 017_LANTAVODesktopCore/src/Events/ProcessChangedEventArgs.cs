/*
 * Internal progress event data: stage, description, integer percent and a Finish flag; Percent is
 * a plain property, so nothing keeps it within 0 to 100.
 */
using System;
using System.Windows;

namespace LANTAVO.Desktop.Core.Events
{
    internal class ProcessChangedEventArgs : EventArgs
    {
        public bool Finish
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Stage
        {
            get;
            set;
        }

        public int Percent
        {
            get;
            set;
        }
    }
}
