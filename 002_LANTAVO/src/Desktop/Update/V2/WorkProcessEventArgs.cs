/*
 * Progress data: the worker sends 30, 50, 80 and 100, and Finish is true only at 100.
 */
using System;

namespace LANTAVO.Desktop.Update.V2
{
    class WorkProcessEventArgs :EventArgs
    {
        public bool Finish { get; set; }
        public string Description { get; set; }
        public string Stage { get; set; }
        public int Percent { get; set; }
    }
}
