/*
 * Logs the start and stop of an audio session with the remote service. The start call posts the
 * token, audioId, roomId and both user ids, and the stop call posts only the token and audioId.
 * Both use the non-generic RestAsyncExecuter, so callers get a plain IRestResponse with no typed
 * body, and nothing is kept between the two calls.
 */
using System.Threading.Tasks;
using RestSharp;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Audio.Implement
{
    public class AudioLogServce : IAudioLogService
    {
        public Task<IRestResponse> SaveAudioStartLog(string accessToken, string audioId, string roomId, string fromUserId, string toUserId)
        {
            var url = LANTAVO.Common.ApplicationParameter.RemoteServiceApi + "/api/audio/start";

            var nameValues = new Dictionary<string, string>();
            nameValues.Add( "accessToken", accessToken );
            nameValues.Add( "audioId", audioId );
            nameValues.Add( "roomId", roomId );
            nameValues.Add( "fromUserId", fromUserId );
            nameValues.Add( "toUserId", toUserId );
            var restAsyncExecuter = new RestAsyncExecuter( url );
            return restAsyncExecuter.ExecutePostQueryParamTask( nameValues );
        }
        
        public Task<IRestResponse> SaveAudioStopLog(string accessToken, string audioId)
        {
            // The stop request carries no room or user ids, so audioId is the only value besides
            // the token that it shares with the start request.
            var url = LANTAVO.Common.ApplicationParameter.RemoteServiceApi + "/api/audio/Stop";

            var nameValues = new Dictionary<string, string>();
            nameValues.Add( "accessToken", accessToken );
            nameValues.Add( "audioId", audioId );
            var restAsyncExecuter = new RestAsyncExecuter(url);
            return restAsyncExecuter.ExecutePostQueryParamTask( nameValues );
        }
    }
}
