/*
 * The typed Data hides the base one, but the base helpers still read object Data.
 */
using Newtonsoft.Json.Linq;

namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// 配合平台修改response，$.data，$.code，$.msg
    /// </summary>
    public class ResponseBaseV2<T> : ResponseBaseV2
    {
        public T Data { get; set; }
    }
}
