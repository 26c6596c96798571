using System;
using System.Linq;

namespace LANTAVO.Desktop.Update.V2.Command
{
    class CommandLine
    {
        //Command Format:
        /*
        "param1 param2"
        -arg1
        -arg2=
        -arg3=value3
        -arg4 value4
        -arg5 "value5-1 value5-2"
        -arg6"value6" 
        */
        public static CommandArgs Parse(string[] args)
        {
            // Tokens arrive already split by the runtime, so a quoted "param1 param2" stays one
            // param.
            char[] EqualChars = { '=' };
            char[] ArgTags = { '-', '/' };

            CommandArgs ca = new CommandArgs();
            // Starts at -1 because NextToken increments before reading, so the first call reads
            // args[0].
            int ii = -1;
            string s = NextToken(args, ref ii);
            while (s != null)
            {
                if (IsArg(s))
                {
                    // All leading '-' and '/' and all trailing '=' are stripped: "--x=" becomes
                    // "x", and "/y" becomes "y".
                    string arg = s.TrimStart(ArgTags).TrimEnd(EqualChars);
                    string value = null;
                    if (arg.Contains("="))
                    {
                        // Only the first '=' splits, so "-a=b=c" gives key "a" and value "b=c".
                        string[] arr = arg.Split(EqualChars, 2);
                        if ((arr.Length == 2) && (arr[1] != string.Empty))
                        {
                            arg = arr[0];
                            value = arr[1];
                        }
                    }

                    // Without an inline value the next token is used. Another switch, or the end
                    // of input, makes the value "true". A lone "=" is skipped, and a leading '='
                    // is trimmed, so "-a =b" gives "b".
                    while (value == null)
                    {
                        string nextToken = NextToken(args, ref ii);
                        if (nextToken != null)
                        {
                            if (IsArg(nextToken))
                            {
                                // Steps back so the outer loop reads this switch again as its own
                                // entry.
                                ii--;
                                value = "true";
                            }
                            else if (nextToken != "=")
                                value = nextToken.TrimStart(EqualChars);
                        }
                        else
                        {
                            value = "true";
                        }
                    }

                    ca.ArgPairs.Add(arg, value);
                }
                else if (s != string.Empty)//Params
                {
                    ca.Params.Add(s);
                }
                s = NextToken(args, ref ii);
            }
            return ca;
        }

        static bool IsArg(string arg)
        {
            // Any token starting with '-' or '/' counts as a switch. A value such as "-1" must
            // therefore be attached with '=', as in "-a=-1".
            return arg.StartsWith("-") || arg.StartsWith("/");
        }

        /// <summary>
        /// Advances ii to the next non-blank argument and returns it trimmed. Past the end it
        /// returns null and leaves ii at args.Length.
        /// </summary>
        static string NextToken(string[] args, ref int ii)
        {
            ii++;
            while (ii < args.Length)
            {
                string s = args[ii].Trim();
                if (s != string.Empty)
                {
                    return s;
                }
                ii++;
            }
            return null;
        }
    }
}
