/*
 * Declares calls that log the start of an audio session, with its room and both user ids, and its
 * stop, by audio id alone.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Audio
{
    public interface IAudioLogService
    {
        Task<IRestResponse> SaveAudioStartLog(string accessToken, string audioId,
            string roomId, string fromUserId, string toUserId);
        Task<IRestResponse> SaveAudioStopLog(string accessToken, string audioId);
    }
}
