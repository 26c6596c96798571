namespace LANTAVO.Common.Command
{
    public class CommandLine
    {
        /// <summary>
        /// Parses the command line arguments passed into the specified application.
        /// </summary>
        /// <param name="args">The strings received from the command line.</param>
        /// <returns>The command line entered organized as provided, valueless
        /// args, key/value pairs, and missing args.</returns>
        public static CommandArgs Parse(string[] args)
        {
            // Splits only on the first '=', so in "/a=b=c" the key is "a" and the value is "b=c".
            char[] tokenSplitters = new char[] { '=' };

            char[] ArgsToTrim = new char[] { '-', '/' };

            CommandArgs parms = new CommandArgs();

            int argIndex = -1;

            string token = NextToken(args, ref argIndex);

            // Iterate through each token on the command line...
            while (token != null)
            {
                if (IsArg(token))
                {
                    // Leading dashes and slashes are removed, so "--x", "-x" and "/x" all give key
                    // "x"; a trailing '=' is dropped too.
                    string key = token.TrimStart(ArgsToTrim).TrimEnd(tokenSplitters);
                    string value = null;

                    // If there is no value specified immediately after an '=' sign,
                    // then check to see if there is a value by parsing the key.
                    if (key.Contains("="))
                    {
                        string[] keyVal = key.Split(tokenSplitters, 2);
                        // When nothing follows the '=', the key keeps its text and the value is
                        // looked for in the next tokens.
                        if ((2 == keyVal.Length) && (string.Empty != keyVal[1]))
                        {
                            key = keyVal[0];
                            value = keyVal[1];
                        }
                    }

                    // Find the value of the this key-->value pair.  Values are
                    // specified after the '=' sign and immediately following the
                    // key without spaces between the '=' and the key or the '='
                    // and the value.

                    // Tokens may get pushed back...
                    while (value == null)
                    {
                        token = NextToken(args, ref argIndex);

                        if (token != null)
                        {
                            if (IsArg(token)) // next prefix arg
                            {
                                // Set the last argument counter back so that the current
                                // token can be re-evaluated in the next iteration.
                                argIndex--;
                                // A switch followed by another switch is a flag and gets "true".
                                value = "true";
                            }
                            else if (token != "=")
                            {
                                // Last token wasn't an '=' but a key/value pair is next on the
                                // list.  The value was provided to a previous command-line arg.
                                value = token.TrimStart(tokenSplitters);
                            }
                        }
                        else if (argIndex == args.Length)
                        {
                            // We are at the end of the args list
                            value = "true";
                            // NextToken leaves argIndex equal to args.Length at the end, so a
                            // switch at the end becomes a flag.
                            break;
                        }
                    }
                    // Add throws ArgumentException when the same key shows up twice.
                    parms.ArgPairs.Add(key, value);
                }
                else
                {
                    // Parameter.  Add a value with no key.
                    if (token != string.Empty)
                    {
                        parms.Params.Add(token);
                    }
                }

                token = NextToken(args, ref argIndex);
            }

            return parms;
        }

        /// <summary>
        /// A command line switch identifier?
        /// </summary>
        /// <param name="arg">Token being tested</param>
        /// <returns>True if the argument is a command line switch prefixed switch
        /// (e.g. /t or -t)</returns>
        private static bool IsArg(string arg)
        {
            return arg.StartsWith("-") || arg.StartsWith("/");
        }

        /// <summary>
        /// Parse out the next token and increment the index to that token.
        /// </summary>
        /// <param name="args">Command line as an array of arguments</param>
        /// <param name="ii">Current command line index</param>
        /// <returns>Next argument within the args array</returns>
        private static string NextToken(string[] args, ref int ii)
        {
            // Empty and whitespace-only entries are skipped; the index is left on the token
            // returned, or on args.Length when none remain.
            ii++;
            while (ii < args.Length)
            {
                string token = args[ii].Trim();
                if (token != string.Empty)
                {
                    return token;
                }
                else
                {
                    ii++;
                }
            }
            return null;
        }

    }
}
