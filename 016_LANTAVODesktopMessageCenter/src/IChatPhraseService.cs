/*
 * Declares asynchronous REST operations over quick phrases. They cover listing phrases for a user
 * or by content, adding phrases, updating or deleting them by id, adding sort categories and sort
 * lists, updating a sort, and fetching greetings by language. Each method takes a token and
 * returns a RestSharp response typed with the body it deserializes.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.MessageCenter
{
    public interface IChatPhraseService
    {
        Task<IRestResponse<QuickPhraseListResponse>> GetQuickPhraseList(string userId, string token);
        Task<IRestResponse<QuickPhrase>> updateById(long id, string token, string content);
        Task<IRestResponse<QuickPhrase>> addQuickPhrase(string token, QuickPhrase quickPhraseString);
        Task<IRestResponse<QuickPhrase>> addQuickPhraseSortList(string token, QuickPhraseSortListResponse quickPhraseString);
        Task<IRestResponse<QuickPhraseListResponse>> GetQuickPhraseListByContent(string userId, string content, string token);
        Task<IRestResponse<QuickPhrase>> addQuickPhraseSort(string token, QuickPhraseSort quickPhraseString);
        Task<IRestResponse<QuickPhrase>> deleteById(long id, string token);
        Task<IRestResponse<QuickPhraseSort>> updatePhraseSort(string token, QuickPhraseSort quickPhraseString);

        Task<IRestResponse<GreetingListResponse>> GetGreetingList(string language, string token);
    }
}
