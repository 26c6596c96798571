/*
 * Turns a raw argument array into a CommandArgs by walking it one token at a time. Tokens starting
 * with '-' or '/' become switches. A switch takes its value from an '=' suffix or from the next
 * token, or it gets "true". Every other token goes into Params. Parse and NextToken share one
 * index, and Parse steps it back by one to re-read a switch it peeked at.
 */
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
            char[] EqualChars = { '=' };
            char[] ArgTags = { '-', '/' };

            CommandArgs commandArgs = new CommandArgs();
            // Starts at -1 because NextToken increments before reading, so the first call looks at
            // args[0].
            int index = -1;
            string token = NextToken(args, ref index);
            while (token != null)
            {
                if (IsArg(token))
                {
                    // Strips every leading '-' or '/' and every trailing '=': "--name=" and
                    // "/name" both give "name".
                    string arg = token.TrimStart(ArgTags).TrimEnd(EqualChars);
                    string value = null;
                    if (arg.Contains("="))
                    {
                        // Splits at the first '=' only: "-a=b=c" gives key "a" and value "b=c".
                        string[] arr = arg.Split(EqualChars, 2);
                        if ((arr.Length == 2) && (arr[1] != string.Empty))
                        {
                            arg = arr[0];
                            value = arr[1];
                        }
                    }

                    // No value came from the switch itself, as with "-arg4 value4" or "-arg2=", so
                    // the loop looks ahead until it settles one.
                    while (value == null)
                    {
                        // A lone "=" token is skipped and a leading '=' is dropped from a value
                        // token, so "-k = v" and "-k =v" both give k=v.
                        string nextToken = NextToken(args, ref index);
                        if (nextToken != null)
                        {
                            if (IsArg(nextToken))
                            {
                                // Steps back so the outer NextToken returns this switch again,
                                // while the current switch becomes a flag with value "true".
                                index--;
                                value = "true";
                            }
                            else if (nextToken != "=")
                                value = nextToken.TrimStart(EqualChars);
                        }
                        else
                        {
                            // Input ended right after the switch, so it is a flag.
                            value = "true";
                        }
                    }

                    // Dictionary.Add throws ArgumentException when the same switch name repeats,
                    // and keys compare case-sensitively, so "-A" and "-a" are separate entries.
                    commandArgs.ArgPairs.Add(arg, value);
                }
                else if (token != string.Empty)//Params
                {
                    commandArgs.Params.Add(token);
                }
                token = NextToken(args, ref index);
            }
            return commandArgs;
        }

        static bool IsArg(string arg)
        {
            // By this test a negative number such as "-5" or a path such as "/tmp" counts as a
            // switch, not a param.
            return arg.StartsWith("-") || arg.StartsWith("/");
        }

        /// <summary>
        /// Advances index to the next non-blank argument and returns it trimmed. Past the end it
        /// returns null and leaves index at args.Length.
        /// </summary>
        static string NextToken(string[] args, ref int index)
        {
            index++;
            while (index < args.Length)
            {
                string token = args[index].Trim();
                if (token != string.Empty)
                {
                    return token;
                }
                index++;
            }
            return null;
        }
    }
}
