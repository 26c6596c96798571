/*
 * String constants naming the event types of a streamed reply, from start through answer,
 * knowledge base and plugin use, references, failed and done. They are const, so their values are
 * compiled into callers, and changing one means rebuilding those callers.
 */
namespace LANTAVO.Desktop.RestfulService.StreamReply.Model
{

    public static class StreamEventEnum
    {
        public const string Start = "start";
        public const string Answer = "answer";
        public const string AutoExecute = "autoExecute";
        public const string UseKnowledgeBase = "use_knowledge_base";
        public const string UsePlugin = "use_plugin";
        public const string References = "references";
        public const string Failed = "failed";
        public const string Done = "done";
    }
}
