/*
 * Carries the reply of the associative-word lookups: suggested completions plus the input they
 * answer.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    /// <summary>
    /// 联想词返回的内容
    /// </summary>
    public class AssociativeWordsGetResponse : ResponseBase
    {
        public List<String> SuggestPrefix { get; set; }
        public String UserInput { get; set; }
    }
}
