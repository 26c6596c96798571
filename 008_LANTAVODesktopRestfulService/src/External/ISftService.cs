using System.Threading.Tasks;

using RestSharp;
using LANTAVO.Desktop.RestfulService.External.Model;

namespace LANTAVO.Desktop.RestfulService.External
{
    /// <summary>
    /// External platform call. It sends the given Sft object and deserializes the reply into the
    /// same type.
    /// </summary>
    public interface ISftService
    {
        /// <summary>
        /// Posts the sft.
        /// </summary>
        /// <param name="ip">The ip.</param>
        /// <param name="lang">The lang.</param>
        /// <param name="stdDate">The STD date.</param>
        /// <returns></returns>
        Task<IRestResponse<Sft>> PostSFTPlatform(string ip, string lang, Sft stdDate);
    }
}
