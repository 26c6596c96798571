/*
 * Exports a three-row DataTable with a title and two subtitle rows to an .xlsx file, then reads
 * the file back with the OpenXml SDK. The constructor hands the title, the table and the path to
 * ExcelOperation.ExcelData. Each test then calls PrintExcel with a BackgroundWorker whose progress
 * reports are collected in order. ReadCells opens the written file read-only and keys each cell by
 * its reference, such as B4, so the tests can check position, text, style and type. Dispose
 * deletes the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LANTAVO.Desktop.ExportExcel;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>022: a DataTable exported to .xlsx as the issue list does it (ExcelData, then PrintExcel on a worker), read back with OpenXml.</summary>
    public class ExportExcelTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "lantavo-excel-" + Guid.NewGuid().ToString("N") + ".xlsx");
        private readonly List<int> _progress = new List<int>();
        /// <summary>
        /// Cancellation has to be enabled on the worker because the cancel test calls CancelAsync
        /// on it while PrintExcel is running.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        private readonly ExcelOperation _excel = new ExcelOperation();

        public ExportExcelTests()
        {
            _worker.ProgressChanged += (s, e) => _progress.Add(e.ProgressPercentage);
            var table = new DataTable("Issues");
            table.Columns.Add("Id");
            table.Columns.Add("Description");
            table.Rows.Add("1001", "first line\nsecond line");
            table.Rows.Add("1002", "bell\u0007and\u001Funit separator");
            // A DBNull value comes out as an empty string cell, not as a missing cell.
            table.Rows.Add("1003", DBNull.Value);
            // The first subtitle row has two strings, filling A2 and B2, and the second has one,
            // filling only A3.
            var title = new ExcelTitle
            {
                Title = "Issue report",
                SubTitle = new List<List<string>> { new List<string> { "Service code:", "SC1" }, new List<string> { "Total 3 cases" } }
            };
            // The file at this path is only inspected after PrintExcel has run.
            _excel.ExcelData(title, table, _path);
        }

        public void Dispose()
        {
            File.Delete(_path);
        }

        private Dictionary<string, Cell> ReadCells(out Sheet sheet, out Worksheet worksheet)
        {
            using (var doc = SpreadsheetDocument.Open(_path, false))
            {
                // Single makes the read fail if the export writes anything other than exactly one
                // sheet.
                sheet = doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single();
                worksheet = ((WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id)).Worksheet;
                // ToDictionary throws on a duplicate reference, so a cell written twice would fail
                // the read.
                return worksheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value);
            }
        }

        [Fact]
        public void PrintExcel_WritesTitleSubtitlesHeaderAndRowsAsText_ReportingEachStep()
        {
            Assert.True(_excel.PrintExcel(_worker));

            // There are five progress reports. Cancelling on 75 leaves no header row in the file,
            // which shows that 75 is reported before the header is written.
            Assert.Equal(new[] { 65, 70, 75, 80, 100 }, _progress);
            Sheet sheet;
            Worksheet worksheet;
            var cells = ReadCells(out sheet, out worksheet);
            Assert.Equal("Issues", sheet.Name.Value);
            // Row 1 holds the title, rows 2 and 3 the subtitles, row 4 the column header and rows
            // 5 to 7 the data.
            Assert.Equal(new[] { "A1", "A2", "B2", "A3", "A4", "B4", "A5", "B5", "A6", "B6", "A7", "B7" }, cells.Keys);
            Assert.Equal("Issue report", cells["A1"].CellValue.Text);
            Assert.Equal("SC1", cells["B2"].CellValue.Text);
            Assert.Equal("Total 3 cases", cells["A3"].CellValue.Text);
            Assert.Equal("Description", cells["B4"].CellValue.Text);
            // Header cells carry style index 2, which sets them apart from data cells.
            Assert.Equal(2u, cells["B4"].StyleIndex.Value);
            Assert.Equal("first line\nsecond line", cells["B5"].CellValue.Text);
            Assert.Equal("bell and unit separator", cells["B6"].CellValue.Text);
            Assert.Equal(string.Empty, cells["B7"].CellValue.Text);
            // Every cell is typed as a string, so ids such as 1001 stay text rather than becoming
            // numbers.
            Assert.All(cells.Values, c => Assert.Equal(CellValues.String, c.DataType.Value));
            // Each of the two columns gets a fixed width of 25.
            Assert.Equal(new[] { 25d, 25d }, worksheet.Descendants<Column>().Select(c => c.Width.Value));
        }

        [Fact]
        public void PrintExcel_CancelledAtTheHeader_ThrowsOperationCanceled_AndTheFileHasNoTableRows()
        {
            // This handler is added after the constructor's handler, so 75 is recorded before
            // cancellation is requested.
            _worker.ProgressChanged += (s, e) => { if (e.ProgressPercentage == 75) _worker.CancelAsync(); };

            Assert.Throws<OperationCanceledException>(() => _excel.PrintExcel(_worker));

            Assert.Equal(new[] { 65, 70, 75 }, _progress);
            Sheet sheet;
            Worksheet worksheet;
            var cells = ReadCells(out sheet, out worksheet);
            // The title and subtitle cells written before the cancellation remain in the saved
            // file.
            Assert.Equal(new[] { "A1", "A2", "B2", "A3" }, cells.Keys);
            Assert.Empty(worksheet.Descendants<Column>());
        }

        [Fact]
        public void PrintExcel_OfATableWithoutAName_GivesTheSheetAName()
        {
            var table = new DataTable();
            table.Columns.Add("Id");
            table.Rows.Add("1001");
            var excel = new ExcelOperation();
            // With a null title the header takes row 1, so the first data value ends up in A2.
            excel.ExcelData(null, table, _path);

            Assert.True(excel.PrintExcel(_worker));

            Sheet sheet;
            Worksheet worksheet;
            Assert.Equal("1001", ReadCells(out sheet, out worksheet)["A2"].CellValue.Text);
            Assert.False(string.IsNullOrEmpty(sheet.Name.Value));
        }
    }
}
