/*
 * Adds no members to ResponseBase and serves only as a distinct response type.
 */
namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KnowledgeBasePutResponse : ResponseBase
    {
    }
}
