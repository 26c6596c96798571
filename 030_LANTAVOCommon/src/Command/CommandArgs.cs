using System.Collections.Generic;

namespace LANTAVO.Common.Command
{
    /// <summary>
    /// Container for parsed command-line arguments
    /// </summary>
    public class CommandArgs
    {
        /// <summary>
        /// The command-line arguments where both the key and the value are
        /// provided.
        /// </summary>
        public Dictionary<string, string> ArgPairs
        {
            // Keys are compared case-sensitively, and a switch given twice makes Parse throw on
            // Add.
            get { return mArgPairs; }
        }

        /// <summary>
        /// The parameter arguments.  These arguments are not provided as
        /// key/value pairs, rather they are standalone.
        /// </summary>
        public List<string> Params
        {
            get { return mParams; }
        }

        /// <summary>
        /// Both collections are created once and only exposed through getters, so callers fill them
        /// in place and never replace them.
        /// </summary>
        private Dictionary<string, string> mArgPairs = new Dictionary<string, string>();
        private List<string> mParams = new List<string>();
    }
}
