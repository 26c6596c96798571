// Stand-in for the cloud chatbot SDK's Chat request and response (API version 2017-10-11): only the members
// the project calls.
using System.Collections.Generic;
using Aliyun.Acs.Core;

namespace Aliyun.Acs.Chatbot.Model.V20171011
{
    public class ChatRequest : AcsRequest<ChatResponse>
    {
        /// <summary>
        /// Only kept as a property here; the SDK's setter also adds it to the request's query
        /// parameters.
        /// </summary>
        public string Utterance { get; set; }

        public string InstanceId { get; set; }
    }

    public class ChatResponse : AcsResponse
    {
        public List<Chat_Message> Messages { get; set; }

        public class Chat_Message
        {
            public string Type { get; set; }

            public Chat_Text Text { get; set; }

            public Chat_Knowledge Knowledge { get; set; }

            public List<Chat_Recommend> Recommends { get; set; }
        }

        public class Chat_Text
        {
            public string Content { get; set; }

            public string AnswerSource { get; set; }
        }

        public class Chat_Knowledge
        {
            public string Title { get; set; }

            public string Content { get; set; }
        }

        public class Chat_Recommend
        {
            public string Title { get; set; }
        }
    }
}
