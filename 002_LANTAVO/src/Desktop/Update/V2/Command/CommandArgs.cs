/*
 * Holds a parse result: ArgPairs maps each switch name to its value, and Params keeps the other
 * tokens in input order.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.Update.V2.Command
{
    class CommandArgs
    {
        public Dictionary<string, string> ArgPairs
        {
            get { return mArgPairs; }
        }
        private Dictionary<string, string> mArgPairs = new Dictionary<string, string>();

        public List<string> Params
        {
            get { return mParams; }
        }
        private List<string> mParams = new List<string>();
    }
}
