/*
 * Declares one asynchronous call whose RestSharp response wraps ChatFileImage in ResponseBaseV2.
 */
using System.Threading.Tasks;

using RestSharp;

namespace LANTAVO.Desktop.RestfulService.ChatFile
{
    public interface IChatFileService
    {
        Task<IRestResponse<ResponseBaseV2<ChatFileImage>>> GetChatFileImageMsg(string token, string productCode, string serviceRegion);
    }
}
