/*
 * Plain data holder pairing one title string with subtitle text held as a list of string lists.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;

namespace LANTAVO.Desktop.ExportExcel
{
    public class ExcelTitle
    {
        public string Title { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns it.
        /// </summary>
        public List<List<string>> SubTitle { get; set; }
    }
}
