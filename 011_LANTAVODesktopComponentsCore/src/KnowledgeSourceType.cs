/*
 * Knowledge sources; SCP, SIM and PAD are 0 to 2, and the rest count on from 3.
 */
namespace LANTAVO.Desktop.Components.Core
{
    public enum KnowledgeSourceType
    {
        SCP = 0,
        SIM = 1,
        PAD = 2,
        KCCCommonKnowledgeSource,
        Internal,
        ExternalLinked,
        Article,
        kb,
    }
}
