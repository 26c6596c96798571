/*
 * Adds no members to ResponseBase; only its distinct type sets it apart.
 */
namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KnowledgeBaseSearchCountGetResponse : ResponseBase
    {
    }
}
