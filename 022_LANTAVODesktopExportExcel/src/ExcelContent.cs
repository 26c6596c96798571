/*
 * Pairs a list of header strings with a DataTable; both properties start null until set.
 */
using System.Collections.Generic;
using System.Data;

namespace LANTAVO.Desktop.ExportExcel
{
    public class ExcelContent
    {
        public List<string> ContentHeader { get; set; }
        public DataTable Content { get; set; }
    }
}
