/*
 * Response whose Data, beside the ResponseBase fields, is a list of rows, each row a list of
 * strings.
 */
using System;
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 待办提醒响应
    /// </summary>
    public class RecordDateResponse:ResponseBase
    {
        public List<List<String>> Data
        {
            get;
            set;
        }
    }
}
