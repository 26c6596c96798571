/*
 * The base Parse returns null; derived parsers override it to build a Command.
 */
using LANTAVO.Common.Command;

namespace LANTAVO.Desktop.Core.Command
{
    public abstract class CommandParserBase    
    {
        public virtual Command Parse(string commandString)
        {
            return null;
        }
    }
}
