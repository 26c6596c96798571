/*
 * Adds a ToKeyValuePairs extension to strings that returns a new, empty dictionary for any input.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.Update.V2.Command
{
    static class CommandStringExtension
    {
        public static Dictionary<string, string> ToKeyValuePairs(this string commandString)
        {
            return new Dictionary<string, string>();
        }
    }
}
