/*
 * Declares asynchronous REST calls for version notes: one lists the notes for a platform and one
 * fetches a single note by id.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.VersionNotes
{
    /// <summary>
    /// 版本记录
    /// </summary>
	public interface IVersionNotesService
	{
        Task<IRestResponse<BaseResponse<VersionNotesResponse>>> GetVersionNotesList(string platformId, string sid, string accessToken);
        /// <summary>
        /// Takes the same sid and accessToken pair as the list call. The body is typed as a single
        /// VersionNotesInfo rather than a VersionNotesResponse.
        /// </summary>
        Task<IRestResponse<BaseResponse<VersionNotesInfo>>> GetVersionNotesDetail(string id, string sid, string accessToken);
    }
}
