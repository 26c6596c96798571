/*
 * Data shapes for greeting texts. Each Greeting holds a category, content text and language.
 * GreetingListResponse adds a list of these greetings to the fields it inherits from ResponseBase,
 * so one response can carry many greetings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using LANTAVO.Desktop.RestfulService;


namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Greeting
    /// </summary>
    public class Greeting
    {
        /// <summary>
        /// Category
        /// </summary>
        public string Category{ get;  set; }

        /// <summary>
        /// Content
        /// </summary>
        public string Content{ get;  set; }

        /// <summary>
        /// Language
        /// </summary>
        public string Language{ get;  set; }
    }

    public class GreetingListResponse : ResponseBase
    {
        public List<Greeting> GreetingList { get; set; }
    }
}
