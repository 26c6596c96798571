/*
 * Supplies autocomplete suggestions by asking the knowledge base service for message suggestions
 * that match the typed filter, product code, language and sid. The constructor starts an
 * asynchronous fetch with an empty filter. GetSuggestions returns null for an empty filter,
 * returns the cached list when the filter equals the last one that loaded successfully, and
 * otherwise runs a blocking request. The response, error and finally handlers in GetMsgSuggest
 * share the msgs field: a success replaces it with the new items, and any unsuccessful outcome
 * sets it to an empty list.
 */
using System.Collections;
using System.Collections.Generic;
using LANTAVO.Desktop.Components.AutoCompleteTextBox.Editors;

using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using System.Text;
using System.Diagnostics;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// Wraps one suggestion string; ToString returns it so the autocomplete control displays the
    /// plain text.
    /// </summary>
    public class ProgramSelectInfo
    {
        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class MsgSelectionProvider : ISuggestionProvider
    {
        /// <summary>
        /// Current suggestions, replaced as a whole by each request; null until a request's
        /// handlers have run.
        /// </summary>
        private List<ProgramSelectInfo> msgs;
        private string _productCode;
        private string _lang;
        private string _sid;
        /// <summary>
        /// Filter of the last successful load. It is set only on success, so a filter whose request
        /// failed is requested again the next time it is looked up.
        /// </summary>
        private string _filter;
        private const string LOG_NAME = "ProgramSelectionProvider";
        public List<ProgramSelectInfo> Infos
        {
            get { return msgs; }
        }

        public string productCode
        {
            get { return _productCode; }
        }

        public string sid
        {
            get { return _sid; }
        }

        public string lang
        {
            get { return _lang; }
        }
        private IKnowledgeBaseService _knowledgeBaseSrv;
        /// <summary>
        /// Creates the service on first use and reuses the same instance afterwards.
        /// </summary>
        private IKnowledgeBaseService KnowledgeBaseSrv
        {
            get
            {
                return _knowledgeBaseSrv ?? (_knowledgeBaseSrv = new KnowledgeBaseService());
            }
        }

        public MsgSelectionProvider(string productCode, string lang, string sid)
        {
            _productCode = productCode;
            _lang = lang;
            _sid = sid;
            // Fills the cache in the background and ignores the returned list. Because
            // GetSuggestions rejects an empty filter, this result is reachable only through Infos.
            GetMsgSuggest("", true);
        }
        private IEnumerable GetMsgSuggest(string filter, bool isAsync = true)
        {
            List<string> msgDatas;
            bool isSuccess = false;
            // Log prefix shared by all handlers, for example "productCode:P1filter:ab"; each
            // outcome appends its own suffix.
            StringBuilder sbContent = new StringBuilder("productCode:");
            sbContent.Append(productCode);
            sbContent.Append("filter:");
            sbContent.Append(filter);
            var executer = new AsyncRequestExecuter<AssociativeWordsGetResponse>()
                  .ConfigureRequest(KnowledgeBaseSrv.GetErpMsgSuggest(sid, filter, lang, productCode))
                  .UseResponseHander((AssociativeWordsGetResponse res) =>
                  {
                      if (res == null)
                      {
                          sbContent.Append(" fail, response is empty.");
                          LogHelper.ExceptionLog(LOG_NAME,
                              sbContent.ToString(),
                              new StackTrace().ToString());
                          return;
                      }

                      string code = res.Code;
                      // Any code other than "0" counts as failure and is logged together with the
                      // service's ErrMsg.
                      if (code != "0")
                      {
                          sbContent.Append(" fail, code is ");
                          sbContent.Append(code);
                          LogHelper.ExceptionLog(LOG_NAME,
                              sbContent.ToString(),
                              res.ErrMsg);
                          return;
                      }

                      msgDatas = res.SuggestPrefix;
                      // Builds a new list instead of clearing the old one, so a list already
                      // handed to a caller stays unchanged.
                      msgs = new List<ProgramSelectInfo>();
                      _filter = filter;
                      foreach (var m in msgDatas)
                      {
                          var info = new ProgramSelectInfo();
                          info.DisplayName = m;
                          this.Infos.Add(info);
                      }
                      isSuccess = true;
                  })
                  .Error(response =>
                  {
                      StringBuilder content = new StringBuilder();
                      var exception = response.ErrorException;
                      if (exception != null)
                      {
                          content.AppendLine(exception.ToString());
                      }
                      content.Append(response.Content);
                      sbContent.Append(" error.");
                      LogHelper.ExceptionLog(LOG_NAME,
                        sbContent.ToString(),
                        content.ToString());
                  })
                  .SetFinallyHandler(() =>
                  {
                      // When isSuccess is still false here, msgs becomes an empty list, so readers
                      // get a list instead of null or the previous data.
                      if (!isSuccess)
                      {
                          msgs = new List<ProgramSelectInfo>();
                      }
                  });
            if (isAsync)
            {
                executer.Execute();
            }
            else
            {
                executer.ExecuteSynch(false);
            }

            // Returns msgs as it stands when Execute or ExecuteSynch returns. On the asynchronous
            // path that can still be the previous list or null.
            return msgs;
        }

        public IEnumerable GetSuggestions(string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return null;

            // A filter different from the last successful one causes a blocking request; the same
            // filter reuses the cached list.
            if (filter != _filter)
            {
                return GetMsgSuggest(filter, false);
            }

            return this.Infos;
        }
    }
}
