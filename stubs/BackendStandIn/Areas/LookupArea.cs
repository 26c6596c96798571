// Stand-in for the REST backend: the service region and language lists (user service), as seeded
// by the test with BackendStore.AddServiceRegion / AddLanguage.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class LookupArea : IArea
    {
        public void Register(BackendServer server)
        {
            server.Get("/userservice/api/GetServiceRegionList", r =>
                Reply.Ok(new JObject { ["serviceRegionInfoList"] = Rows(r, "serviceRegions") }));
            server.Get("/userservice/api/GetLanguageList", r =>
                Reply.Ok(new JObject { ["languageInfoList"] = Rows(r, "languages") }));
        }

        private static JArray Rows(BackendRequest request, string table)
        {
            return new JArray(request.Store.Table(table).All().Select(p => { var c = (JObject)p.DeepClone(); c.Remove("id"); return c; }));
        }
    }
}
