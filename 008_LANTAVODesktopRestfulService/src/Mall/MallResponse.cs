/*
 * Plain ResponseBase with no extra fields, used by calls whose answer needs only the base members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class MallResponse : ResponseBase
    {
        public MallResponse() : base() { }
    }
}
