/*
 * Exports a DataTable to a new .xlsx file through the Open XML SDK, optionally preceded by a
 * one-row title and a block of subtitle rows. A caller either stores the inputs with ExcelData and
 * then runs PrintExcel with a BackgroundWorker, or calls the public CreateExcelDocument overload
 * directly with its own arguments. Both paths add a workbook part, one worksheet and a fixed
 * stylesheet, then write title, subtitles and table from top to bottom while a running row index
 * decides where each block starts. Progress goes to the worker at fixed percentages. A
 * cancellation request raises OperationCanceledException, which the private path logs, reports in
 * a message box and turns into a false result.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows;

namespace LANTAVO.Desktop.ExportExcel {

    /// <summary>
    /// Keeps one export's inputs in fields between ExcelData and PrintExcel; a later ExcelData call
    /// overwrites them.
    /// </summary>
    public class ExcelOperation {

        private ExcelTitle _excelTitle;
        private DataTable _excelContent;
        private string _excelFilePath;

        /// <summary>
        /// Set in ExcelData: true only for a non-null, non-empty title.
        /// </summary>
        private bool _printTitle;
        /// <summary>
        /// True whenever the subtitle list is non-null, even when it is empty; an empty list then
        /// writes no rows and moves the row index by zero.
        /// </summary>
        private bool _printSubTitle;

        /// <summary>
        /// Set by PrintExcel and read by every progress and cancellation check, including those
        /// inside the table writer, so it stays set after PrintExcel returns.
        /// </summary>
        private BackgroundWorker _backgroundWorker;

        public ExcelOperation() { }

        /// <summary>
        /// Must run before PrintExcel, because the private CreateExcelDocument reads only the
        /// fields set here. A null title object turns off both heading blocks and skips the
        /// remaining checks.
        /// </summary>
        public void ExcelData(ExcelTitle excelTitle, DataTable excelContent, string excelFilePath) {
            _excelTitle = excelTitle;
            _excelContent = excelContent;
            _excelFilePath = excelFilePath;
            if (_excelTitle == null) {
                _printTitle = false;
                _printSubTitle = false;
                return;
            }
            if (_excelTitle.Title == null || _excelTitle.Title == "") {
                _printTitle = false;
            }
            else {
                _printTitle = true;
            }
            // Unlike the title, an empty subtitle list still counts as present here.
            if (_excelTitle.SubTitle == null) {
                _printSubTitle = false;
            }
            else {
                _printSubTitle = true;
            }
        }

        /// <summary>
        /// Called at each stage with a fixed percentage (65, 70, 75, 80, 100). With no worker it
        /// does nothing; with a pending cancellation it throws instead of reporting, so control
        /// leaves through the nearest catch in CreateExcelDocument.
        /// </summary>
        private void SetWorkerProgress(int progressInt) {
            if (_backgroundWorker == null) {
                return;
            }
            if (_backgroundWorker.CancellationPending) {
                throw new OperationCanceledException();
            }
            _backgroundWorker.ReportProgress(progressInt);
        }

        /// <summary>
        /// export excel
        /// </summary>
        public bool PrintExcel(BackgroundWorker backgroundWorker) {
            // Stored in the field so the writer methods can report progress without taking the
            // worker as a parameter.
            _backgroundWorker = backgroundWorker;
            try {
                return CreateExcelDocument();
            }
            catch (Exception ex) {
                LogHelper.ExceptionLog("IssuePrintToExcel", "IssuePrintToExcelERROR", ex);
                SetWorkerProgress(100);
                // This code runs on the worker's thread, so the message box is sent to the UI
                // thread through the application dispatcher; its text is looked up by resource key
                // at that moment.
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    ScpMessageBox.Show((Application.Current.TryFindResource("IssuePrintToExcelERROR01") as string), MessageBoxImage.Asterisk);
                }));
                return false;
            }
        }

        /// <summary>
        /// Works only from the fields set by ExcelData. Two catch levels split the failures: the
        /// outer one covers creating the file, and its message starts with the file path; the inner
        /// one covers building the sheet, including a cancellation raised by SetWorkerProgress.
        /// </summary>
        private bool CreateExcelDocument() {
            // Only the empty string returns false without a message; a null path goes on to
            // SpreadsheetDocument.Create and ends in the outer catch.
            if (_excelFilePath == "") {
                return false;
            }
            try {
                SpreadsheetDocument spreadsheet = SpreadsheetDocument.Create(_excelFilePath, SpreadsheetDocumentType.Workbook);
                using (spreadsheet) {
                    // CreateExcelSheet adds the workbook part to the same document and returns it,
                    // so both using blocks wrap one package.
                    SpreadsheetDocument workbookDocument = CreateExcelSheet(spreadsheet);
                    using (workbookDocument) {
                        try {
                            //1.新增worksheet
                            WorksheetPart newWorksheetPart = workbookDocument.WorkbookPart.AddNewPart<WorksheetPart>();
                            newWorksheetPart.Worksheet = new Worksheet();
                            newWorksheetPart.Worksheet.AppendChild(new SheetData());
                            //2.新增樣式
                            WorkbookStylesPart workbookStylesPart = workbookDocument.WorkbookPart.AddNewPart<WorkbookStylesPart>();
                            // The stylesheet is in place before any cell is written, since each
                            // cell's StyleIndex points into its CellFormats list.
                            workbookStylesPart.Stylesheet = GenerateStyleSheet();
                            workbookStylesPart.Stylesheet.Save();
                            // Sheet rows are 1-based; columnIndex 0 maps to column A.
                            uint rowIndex = 1;
                            int columnIndex = 0;
                            if (_printTitle) {
                                SetWorkerProgress(65);
                                if (_backgroundWorker != null && _backgroundWorker.CancellationPending) {
                                    return false;
                                }
                                //3.產生Title
                                WriteTitleToExcelWorksheet(_excelTitle.Title, rowIndex, columnIndex, newWorksheetPart);
                                // The title takes exactly one row, so the next block starts one
                                // row lower.
                                rowIndex = (_excelTitle.Title == null) ? rowIndex : (rowIndex + 1);
                            }
                            if (_printSubTitle) {
                                SetWorkerProgress(70);
                                if (_backgroundWorker != null && _backgroundWorker.CancellationPending) {
                                    return false;
                                }
                                //4.產生SubTitle
                                WriteSubTitleToExcelWorksheet(_excelTitle.SubTitle, rowIndex, columnIndex, newWorksheetPart);
                                // Example: a title in row 1 leaves rowIndex at 2; two subtitle
                                // lines fill rows 2 and 3 and rowIndex becomes 4, where the table
                                // header goes, with data from row 5.
                                rowIndex = (_excelTitle.SubTitle == null) ? rowIndex : (uint)(rowIndex + _excelTitle.SubTitle.Count);
                            }
                            //5.產生TABLE
                            WriteDataTableToExcelWorksheet(_excelContent, rowIndex, newWorksheetPart);
                            // The worksheet is saved before it is listed in Sheets; the Sheet
                            // entry links to it by relationship id.
                            newWorksheetPart.Worksheet.Save();
                            //6.產生內容
                            workbookDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
                            // SheetId is 1 because the workbook holds just this one sheet; the tab
                            // takes the DataTable's name, or Sheet1 when it has none.
                            workbookDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>().AppendChild(new Sheet() {
                                Id = workbookDocument.WorkbookPart.GetIdOfPart(newWorksheetPart),
                                SheetId = 1,
                                Name = string.IsNullOrEmpty(_excelContent.TableName) ? "Sheet1" : _excelContent.TableName
                            });
                            workbookDocument.WorkbookPart.Workbook.Save();
                            // If the table writer stopped early on cancellation, this call finds
                            // the request still pending and throws, so the inner catch returns
                            // false instead of true.
                            SetWorkerProgress(100);
                        }
                        catch (Exception ex) {
                            LogHelper.ExceptionLog("IssuePrintToExcel", "IssuePrintToExcelERROR", ex);
                            SetWorkerProgress(100);
                            Application.Current.Dispatcher.Invoke(new Action(() => {
                                ScpMessageBox.Show((Application.Current.TryFindResource("IssuePrintToExcelERROR01") as string), MessageBoxImage.Asterisk);
                            }));
                            return false;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex) {
                LogHelper.ExceptionLog("IssuePrintToExcel", "IssuePrintToExcelERROR", ex);
                SetWorkerProgress(100);
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    // This message puts the file path in front of a different resource text from
                    // the one used for sheet-building failures.
                    ScpMessageBox.Show(_excelFilePath + Application.Current.TryFindResource("IssuePrintToExcelERROR02"), MessageBoxImage.Asterisk);
                }));
                return false;
            }
        }

        private string ReplaceLowOrderASCIICharacters(string text) {
            //C0 Control 
            //請勿使用XML不支援的特殊字元 
            StringBuilder strBuilder = new StringBuilder();
            foreach (char cData in text) {
                int iIndex = cData;
                if ((0x0 <= iIndex && iIndex <= 0x8) || (0xB <= iIndex && iIndex <= 0xC) || (0xE <= iIndex && iIndex <= 0x1F)) {
                    // The format string has no placeholder, so the code point argument is not used
                    // and a single space is appended.
                    strBuilder.AppendFormat(" ", iIndex);
                }
                else {
                    strBuilder.Append(cData);
                }
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Same steps as the private CreateExcelDocument but from its parameters, with no message
        /// boxes, no title or subtitle flags and no cancellation checks of its own; any exception,
        /// including one from a null excelTitle, gives false. The table writer still reads
        /// _backgroundWorker, so a worker left by an earlier PrintExcel call reports progress here
        /// too.
        /// </summary>
        public bool CreateExcelDocument(ExcelTitle excelTitle, DataTable excelContent, string excelFilePath) {
            if (excelFilePath == "") {
                return false;
            }
            try {
                using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Create(excelFilePath, SpreadsheetDocumentType.Workbook)) {
                    using (SpreadsheetDocument workbookDocument = CreateExcelSheet(spreadsheet)) {
                        //1.新增worksheet
                        WorksheetPart newWorksheetPart = workbookDocument.WorkbookPart.AddNewPart<WorksheetPart>();
                        newWorksheetPart.Worksheet = new Worksheet();
                        newWorksheetPart.Worksheet.AppendChild(new SheetData());
                        //2.新增樣式
                        WorkbookStylesPart workbookStylesPart = workbookDocument.WorkbookPart.AddNewPart<WorkbookStylesPart>();
                        workbookStylesPart.Stylesheet = GenerateStyleSheet();
                        workbookStylesPart.Stylesheet.Save();
                        uint rowIndex = 1;
                        int columnIndex = 0;
                        //3.產生Title
                        WriteTitleToExcelWorksheet(excelTitle.Title, rowIndex, columnIndex, newWorksheetPart);
                        // Here an empty title string skips the write but still moves the row index
                        // on, leaving row 1 blank.
                        rowIndex = (excelTitle.Title == null) ? rowIndex : (rowIndex + 1);
                        //4.產生SubTitle
                        WriteSubTitleToExcelWorksheet(excelTitle.SubTitle, rowIndex, columnIndex, newWorksheetPart);
                        rowIndex = (excelTitle.SubTitle == null) ? rowIndex : (uint)(rowIndex + excelTitle.SubTitle.Count);
                        //5.產生TABLE
                        WriteDataTableToExcelWorksheet(excelContent, rowIndex, newWorksheetPart);
                        newWorksheetPart.Worksheet.Save();
                        //6.產生內容
                        workbookDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
                        workbookDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>().AppendChild(new Sheet() {
                            Id = workbookDocument.WorkbookPart.GetIdOfPart(newWorksheetPart),
                            SheetId = 1,
                            Name = string.IsNullOrEmpty(excelContent.TableName) ? "Sheet1" : excelContent.TableName
                        });
                        workbookDocument.WorkbookPart.Workbook.Save();
                    }
                }
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Builds the fixed stylesheet whose CellFormats indexes 1, 2 and 3 are the styleIndex
        /// values passed to AppendTextCell: 1 for title and subtitle cells, 2 for table headers, 3
        /// for table content. The children go in the order the schema requires: Fonts, Fills,
        /// Borders, CellFormats.
        /// </summary>
        private static Stylesheet GenerateStyleSheet() {
            // Font 0 is the default; 1 is black and 2 is white, all 12 pt Times New Roman.
            Fonts fonts = new Fonts(
                new Font(new FontSize() { Val = 12 }, new FontName() { Val = "Times New Roman" }),
                new Font(new FontSize() { Val = 12 }, new Color() { Rgb = "000000" }, new FontName() { Val = "Times New Roman" }),
                new Font(new FontSize() { Val = 12 }, new Color() { Rgb = "FFFFFF" }, new FontName() { Val = "Times New Roman" })
            );
            // The first two fills are the pair spreadsheet readers reserve as defaults, so custom
            // fills start at index 2.
            Fills fills = new Fills(
                //FillId=0  (Default)
                new Fill(new PatternFill() { PatternType = PatternValues.None }),
                //FillId=1  (Default)
                new Fill(new PatternFill() { PatternType = PatternValues.Gray125 }),
                //FillId=2  Blue Title
                new Fill(
                    new PatternFill(
                    new ForegroundColor { Rgb = HexBinaryValue.FromString("99CCFF") }
                    ) { PatternType = PatternValues.Solid }
                ),
                //FillId=3  Gradient
                new Fill(
                    new GradientFill(
                        new GradientStop(new Color() { Rgb = HexBinaryValue.FromString("99CCFF") }) { Position = 0 },
                        new GradientStop(new Color() { Rgb = HexBinaryValue.FromString("000000") }) { Position = 1 }
                    ) { Degree = 90 }
                )
            );
            // Border 1 draws thin lines on all four edges in automatic color and is used by header
            // and content cells.
            Borders borders = new Borders(
                //BorderId=0  (Default)
                new Border(),
                //BorderId=1  thin, solid borders on all edges
                new Border(new LeftBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                    new RightBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                    new TopBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                    new BottomBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                    new DiagonalBorder())
            );
            CellFormats cellFormats = new CellFormats(
                //FormatId=0  (Default)
                new CellFormat(),
                //FormatId=1  (Label Type1:每排Top第一Cell Title)
                new CellFormat(new Alignment() { Horizontal = HorizontalAlignmentValues.Left, Vertical = VerticalAlignmentValues.Center }) {
                    FontId = 1, FillId = 0, BorderId = 0, ApplyBorder = true
                },
                //FormatId=2  (Label Type2:每排Top第二以後Cell Title)
                new CellFormat(new Alignment() { Horizontal = HorizontalAlignmentValues.Left, Vertical = VerticalAlignmentValues.Center }) {
                    // Header cells get white text on the vertical gradient from light blue to
                    // black, with thin borders.
                    FontId = 2, FillId = 3, BorderId = 1, ApplyFill = true
                },
                //FormatId=3  (Content Type1:Content規格 break Text to multiple lines(\r\n))
                new CellFormat(new Alignment() { WrapText = true, Horizontal = HorizontalAlignmentValues.Left, Vertical = VerticalAlignmentValues.Center }) {
                    // Content cells wrap text, so embedded line breaks show as separate lines in
                    // one cell.
                    FontId = 1, FillId = 0, BorderId = 1, ApplyBorder = true
                }   
            );
            return new Stylesheet(fonts, fills, borders, cellFormats);
        }

        /// <summary>
        /// Adds the workbook part to the given document and returns that same document, or null if
        /// adding it throws.
        /// </summary>
        private SpreadsheetDocument CreateExcelSheet(SpreadsheetDocument spreadsheet) {
            try {
                spreadsheet.AddWorkbookPart();
                spreadsheet.WorkbookPart.Workbook = new Workbook();
            }
            catch {
                return null;
            }
            return spreadsheet;
        }

        /// <summary>
        /// Writes the title as a single cell with style 1 at the given row and column; a null or
        /// empty title creates no row. Example: columnIndex 0 and rowIndex 1 give cell reference
        /// A1.
        /// </summary>
        private void WriteTitleToExcelWorksheet(string title, uint rowIndex, int columnIndex, WorksheetPart worksheetPart) {
            if (title == null || title == "") {
                return;
            }
            SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            Row newRow = new Row() {
                RowIndex = rowIndex
            };
            sheetData.Append(newRow);
            AppendTextCell(GetExcelColumnName(columnIndex) + rowIndex.ToString(), title, newRow, 1);
        }

        /// <summary>
        /// Each inner list becomes one sheet row, its strings placed left to right from
        /// columnIndex, and rowIndex moves once per inner list, matching the caller's advance by
        /// the list count. An empty inner list still adds an empty row.
        /// </summary>
        private void WriteSubTitleToExcelWorksheet(System.Collections.Generic.List<System.Collections.Generic.List<string>> subTitleList, uint rowIndex, int columnIndex, WorksheetPart worksheetPart) {
            if (subTitleList == null) {
                return;
            }
            int newColumnIndex = columnIndex;
            SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            foreach (var subTitleColumn in subTitleList) {
                // Reset so each subtitle row starts again at the given column.
                newColumnIndex = columnIndex;
                Row newRow = new Row() {
                    RowIndex = rowIndex
                };
                sheetData.Append(newRow);
                foreach (var subTitleCell in subTitleColumn) {
                    AppendTextCell(GetExcelColumnName(newColumnIndex) + rowIndex.ToString(), subTitleCell, newRow, 1);
                    newColumnIndex++;
                }
                rowIndex++;
            }
        }

        /// <summary>
        /// Writes a header row of column names with style 2 at rowIndex, then one row per DataRow
        /// below it with style 3, and sets every column to width 25. A pending cancellation stops
        /// the loops and returns with the rows written so far; the caller then meets the request at
        /// its next SetWorkerProgress.
        /// </summary>
        private void WriteDataTableToExcelWorksheet(DataTable dt, uint rowIndex, WorksheetPart worksheetPart) {
            if (dt == null) {
                return;
            }
            SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            string cellValue = "";
            int dtColumns = dt.Columns.Count;
            // Column letters are worked out once and reused for every row.
            string[] arrColumnName = new string[dtColumns];
            for (int j = 0; j < dtColumns; j++) {
                arrColumnName[j] = GetExcelColumnName(j);
            }
            Row headerRow = new Row() {
                RowIndex = rowIndex
            };
            sheetData.Append(headerRow);
            SetWorkerProgress(75);
            // Construct header
            Columns columns = new Columns();
            for (int j = 0; j < dtColumns; j++) {
                if (_backgroundWorker != null && _backgroundWorker.CancellationPending) {
                    return;
                }
                DataColumn c = dt.Columns[j];
                AppendTextCell(arrColumnName[j] + rowIndex.ToString(), c.ColumnName, headerRow, 2);
                // Min and Max are 1-based column numbers, so j = 0 covers column A alone.
                Column column = new Column {
                    Min = (uint)(j + 1),
                    Max = (uint)(j + 1),
                    Width = 25,   //這是寬度設定
                    CustomWidth = true,
                    BestFit = true
                };
                columns.Append(column);
            }
            // The schema places cols before sheetData inside a worksheet, so the list is inserted
            // ahead of it rather than appended.
            worksheetPart.Worksheet.InsertBefore(columns, sheetData);
            SetWorkerProgress(80);
            // Insert the contents
            foreach (DataRow dr in dt.Rows) {
                // The header took the starting row, so the first data row sits one below it.
                rowIndex++;
                Row newExcelRow = new Row() {
                    RowIndex = rowIndex,
                    CustomHeight = false
                };
                sheetData.Append(newExcelRow);
                for (int j = 0; j < dtColumns; j++) {
                    if (_backgroundWorker != null && _backgroundWorker.CancellationPending) {
                        return;
                    }
                    // Every value is written as text through ToString; DBNull becomes an empty
                    // string.
                    cellValue = dr.ItemArray[j].ToString();
                    AppendTextCell(arrColumnName[j] + rowIndex.ToString(), cellValue, newExcelRow, 3);
                }
            }
        }

        /// <summary>
        /// Maps a 0-based index to letters: below 26 a single letter, otherwise two letters from
        /// the quotient and remainder by 26. Example: 27 / 26 = 1 gives 'A' + 1 - 1 = 'A', and 27 %
        /// 26 = 1 gives 'B', so "AB". The two-letter form covers indexes 26 to 701, AA to ZZ.
        /// </summary>
        private string GetExcelColumnName(int columnIndex) {
            if (columnIndex < 26) {
                return ((char)('A' + columnIndex)).ToString();
            }
            char firstChar = (char)('A' + columnIndex / 26 - 1);
            char secondChar = (char)('A' + columnIndex % 26);

            return string.Format("{0}{1}", firstChar, secondChar);
        }

        /// <summary>
        /// Every cell gets the String data type, so numbers and dates arrive as text too; the value
        /// has its disallowed control characters replaced before it goes into the CellValue.
        /// </summary>
        private void AppendTextCell(string cellReference, string cellStringValue, Row excelRow, uint styleIndex) {
            //Add a new Excel Cell to our Row 
            Cell cell = new Cell { CellReference = cellReference, DataType = CellValues.String, StyleIndex = styleIndex };
            CellValue cellValue = new CellValue(ReplaceLowOrderASCIICharacters(cellStringValue));
            cell.Append(cellValue);
            excelRow.Append(cell);
        }
    }
}
