/*
 * Supplies program names to an autocomplete text box, filtered by prefix. The names come either
 * from a list passed to the constructor or from a knowledge-base service call for a product code.
 * Both paths drop duplicate names and store the result in _programs. GetSuggestions fills that
 * cache lazily with a blocking fetch the first time. Later calls filter the cached list without
 * calling the service again.
 */
using Org.BouncyCastle.Utilities.Collections;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.AutoCompleteTextBox.Editors;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANTAVO.Desktop.Client.Issue
{
    public class ProgramSelectionProvider : ISuggestionProvider
    {
        private const string LOG_NAME = "ProgramSelectionProvider";
        private List<ProgramSelectInfo> _programs;
        private List<ProgramSelectInfo> Infos => _programs;

        private string _productCode;
        private string productCode => _productCode;

        private IKnowledgeBaseService _knowledgeBaseSrv;
        /// <summary>
        /// Created on first access, so the constructors never need to supply a service.
        /// </summary>
        private IKnowledgeBaseService KnowledgeBaseSrv => _knowledgeBaseSrv ?? (_knowledgeBaseSrv = new KnowledgeBaseService());

        private string _filter;
        public ProgramSelectionProvider()
        {

        }

        /// <summary>
        /// Leaves _programs null, so the first GetSuggestions call fetches names for this product
        /// code.
        /// </summary>
        public ProgramSelectionProvider(string productCode)
        {
            _productCode = productCode;
        }

        /// <summary>
        /// Fills the cache up front, so GetSuggestions never calls the service. Only the first
        /// entry per ProgramName is kept: names A, B, A give A, B.
        /// </summary>
        public ProgramSelectionProvider(List<ErpProgramData> erpPrograms)
        {
            var hashset = new HashSet();
            _programs = new List<ProgramSelectInfo>();
            foreach (var erpProgram in erpPrograms)
            {
                var info = new ProgramSelectInfo();
                var displayName = erpProgram.ProgramName;
                if (hashset.Contains(displayName) == false)
                {
                    Infos.Add(new ProgramSelectInfo() { DisplayName = displayName });
                    hashset.Add(displayName);
                }
            }
        }

        /// <summary>
        /// In async mode the method returns whatever _programs held when the request was started,
        /// because the handlers that replace it may run later. Only the synchronous mode returns
        /// the list just fetched.
        /// </summary>
        private IEnumerable GetErpProgramName(string filter, bool isAsync = true)
        {
            bool isSuccess = false;
            // Holds the request context for the log messages; each handler appends its outcome
            // before logging.
            StringBuilder sbContent = new StringBuilder("productCode:");
            sbContent.Append(productCode);
            sbContent.Append("filter:");
            sbContent.Append(filter);
            var executer = new AsyncRequestExecuter<ResBase>()
            .ConfigureRequest(KnowledgeBaseSrv.GetErpProgram(filter, productCode))
           .UseResponseHander((res) =>
           {
               if (res == null)
               {
                   sbContent.Append(" fail, response is empty.");
                   LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), new System.Diagnostics.StackTrace().ToString());
               }
               else
               {
                   var status = res.Code;
                   // Any code other than "0" counts as failure and is logged with the server's
                   // error message.
                   if (status != "0")
                   {
                       sbContent.Append(" fail, code is ");
                       sbContent.Append(status);
                       LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), res.ErrMsg);
                   }
                   else
                   {
                       var info = new ProgramSelectInfo();
                       // Data is serialized back to JSON and read again to turn it into the typed
                       // response.
                       var json = JsonHelper.SerializeObject(res.Data);
                       var result = JsonHelper.DeserializeJsonToObject<ErpProgramGetResponse>(json);
                       var list = result.ErpPrograms;
                       List<ProgramSelectInfo> infos = new List<ProgramSelectInfo>();
                       var hashset = new HashSet();
                       foreach (var erpProgram in result.ErpPrograms)
                       {
                           var displayName = erpProgram.ProgramName;
                           if (hashset.Contains(displayName) == false)
                           {
                               infos.Add(new ProgramSelectInfo() { DisplayName = displayName });
                               hashset.Add(displayName);
                           }
                       }
                       // Replaces the whole cache rather than merging into it.
                       _programs = infos;
                       isSuccess = true;
                   }
               }
           })
           .Error((response) =>
          {
              var sb = new StringBuilder();
              if (response.ErrorException != null)
                  sb.AppendLine(response.ErrorException.ToString());
              sb.Append(response.Content);
              sbContent.Append(" error.");
              LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), sb.ToString());
          })
        .SetFinallyHandler(() =>
        {
            // On failure the cache becomes an empty list rather than null, so a later
            // GetSuggestions finds Infos set and does not request again.
            if (!isSuccess)
                _programs = new List<ProgramSelectInfo>();
        });
            if (isAsync)
                executer.Execute();
            else
                executer.ExecuteSynch(false);
            return _programs;
        }

        public IEnumerable GetSuggestions(string filter)
        {
            // An empty filter yields no suggestions and triggers no fetch.
            if (string.IsNullOrEmpty(filter))
            {
                return null;
            }
            if (Infos == null)
            {
                // Blocks on a fetch with an empty filter, to load the full list for the product
                // once.
                GetErpProgramName("", false);
            }
            if (Infos == null)
            {
                return null;
            }
            // Matches names that start with the upper-cased filter, case-sensitive on DisplayName.
            // For example, "ab" becomes "AB", which matches "ABC" but not "abc". Matches are
            // sorted by name.
            return Infos.Where(a => a.DisplayName.IndexOf(filter.ToUpper()) == 0).OrderBy(a => a.DisplayName).ToList();
        }
    }
}
