/*
 * Builds an Excel workbook from an HTML report table and saves it to a given path, all on a
 * background thread that drives Excel through COM interop. exportToExcel reads every td cell of
 * the HTML in document order and places them on the worksheet row by row, using a fixed column
 * count. Along the way it turns embedded input values, colour-cube markup and line breaks into
 * plain cell text, and shades alternate data rows. Progress, errors and completion reach callers
 * through the three events, which are raised on the worker thread rather than the caller's. The
 * method returns as soon as the thread starts, so callers learn the outcome from the events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using HtmlAgilityPack;
using Microsoft.Office.Interop.Excel;
using System.Threading;
using System.Reflection;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace BatteryTester_BT2400HD
{
    class ExportToExcelCommand
    {
        /// <summary>
        /// Raised once at the end of an export that got past Excel startup, with true if the sheet
        /// was built and saved and false if building or saving threw.
        /// </summary>
        public delegate void didEndExportReportToExcel(Boolean bReceiveStatus);
        public event didEndExportReportToExcel didEndExportDate;

        /// <summary>
        /// Carries the exception message whenever starting Excel, building the sheet or saving
        /// fails; it may fire before the end event or, if Excel could not start, instead of it.
        /// </summary>
        public delegate void didErrorExportReportToExcel(string sMessage);
        public event didErrorExportReportToExcel didErrorExportDate;

        /// <summary>
        /// Receives a percentage each time a row is completed; see the formula in the loop.
        /// </summary>
        public delegate void didExportReportToExcelProgress(int iPercent);
        public event didExportReportToExcelProgress didExportProgressDate;

        /// <summary>
        /// sFilePath goes to SaveAs unchanged; sTmpHtml must hold the report as a table whose td
        /// cells, read in order, fill rows of Constance.TEST_REPORT_COLUMN_NUMBER cells each.
        /// </summary>
        public void exportToExcel(string sFilePath, string sTmpHtml)
        {
            // This catch only sees failures creating or starting the thread; anything thrown
            // inside the thread is handled by the thread's own catches.
            try
            {
                new Thread(() =>
                  {
                      // Fixes the culture for this thread so Excel calls and number formatting
                      // here do not depend on the machine's regional settings.
                      Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("EN-US");
                      Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("EN-US");

                      Microsoft.Office.Interop.Excel._Application oExcel = null;
                      Microsoft.Office.Interop.Excel._Workbook oWorkBook = null;
                      Microsoft.Office.Interop.Excel._Worksheet oWorkSheet = null;
                      Microsoft.Office.Interop.Excel.Range oRange = null;

                      bool bExportStatus = true;
                      try
                      {
                          // Creates the COM object for the fixed CLSID and casts it to the Excel
                          // Application interface; Excel stays hidden and alerts are off, so
                          // SaveAs later replaces an existing file without prompting.
                          oExcel = (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                          oExcel.Visible = false;
                          oExcel.DisplayAlerts = false;
                          oExcel.Workbooks.Add(Type.Missing);

                          oWorkBook = oExcel.Workbooks[1] as Microsoft.Office.Interop.Excel.Workbook;
                          oWorkBook.Activate();
                      }
                      catch (Exception ex)
                      {
                          Logger.e(ex.Message);
                          if (didErrorExportDate != null)
                          {
                              didErrorExportDate(ex.Message);
                          }
                          // If startup fails, the thread ends here: no end event is raised and the
                          // cleanup below is not reached.
                          return;
                      }

                      try
                      {
                          oWorkSheet = (Worksheet)oWorkBook.Worksheets[1];

                          DateTime time = DateTime.Now;
                          // Names the sheet from the current local time as
                          // year.month.day_hourminute, with month, day, hour and minute padded to
                          // two digits, so minute 5 becomes 05.
                          oWorkSheet.Name = string.Format("{0}.{1}.{2}_{3}{4}", time.Year, time.Month.ToString("D2"), time.Day.ToString("D2"), time.Hour.ToString("D2"), time.Minute.ToString("D2"));
                          oWorkSheet.Activate();

                          HtmlDocument htmlDoc = new HtmlDocument();
                          htmlDoc.LoadHtml(sTmpHtml);

                          // SelectNodes returns null when the HTML has no td elements; the foreach
                          // would then throw into the outer catch and the export reports failure.
                          var nodes = htmlDoc.DocumentNode.SelectNodes("//td");

                          // row is the 1-based Excel row; column is the position within the
                          // current HTML row, where position 0 is read but never written and
                          // positions 1 to TEST_REPORT_COLUMN_NUMBER - 1 go to the Excel columns
                          // of the same number.
                          int row = 1;
                          int column = 0;

                          foreach (var node in nodes)
                          {
                              if (column != 0)
                              {
                                  string content = node.InnerHtml;
                                  if (content.Contains(" value=\""))
                                  {
                                      // Takes the text between the first value=" and the last ">
                                      // so a cell holding an input with value="12.5" yields 12.5,
                                      // which is then HTML-decoded; the whole column is set to
                                      // text format first so Excel keeps it as written.
                                      int startIndex = content.IndexOf(" value=\"") + " value=\"".Length;
                                      int endIndex = content.LastIndexOf("\">");

                                      oRange = oWorkSheet.Range[oExcel.Cells[row, column], oExcel.Cells[row, column]];
                                      oRange.Select();
                                      oRange.EntireColumn.NumberFormat = "@";
                                      oExcel.Cells[row, column] = System.Net.WebUtility.HtmlDecode(content.Substring(startIndex, endIndex - startIndex));
                                  }
                                  else if (content.Contains("black") || content.Contains("white"))
                                  {
                                      // Treats the cell as six colour cubes: for each of
                                      // color_cube1 to color_cube6 it reads the five characters
                                      // that follow that input's background-color prefix.
                                      string[] result = new string[6];

                                      for (int i = 1; i < 7; i++)
                                      {
                                          string sKeyword = "<input name=\"color_cube" + i + "\" disabled=\"disabled\" type=\"text\" style=\"width:10px;height:10px;border-color:black;border-width:1px;background-color:";
                                          int keywordLength = sKeyword.Length;
                                          int startIndex = keywordLength + content.IndexOf(sKeyword);
                                          result[i - 1] = content.Substring(startIndex, 5);
                                      }

                                      string searchTerm = "white";
                                      // Counts cubes whose colour reads white, ignoring case; any
                                      // other five-character value counts as filled.
                                      IEnumerable<string> query = result.Where(word => word.ToLowerInvariant() == searchTerm.ToLowerInvariant());
                                      int whiteCubeCount = query.Count();

                                      string cubeResultString = null;

                                      // Writes the filled squares first, one per non-white cube,
                                      // then the hollow ones, so two white cubes give ■■■■□□
                                      // whatever their positions.
                                      for (int i = 0; i < 6; i++) result[i] = "□";
                                      for (int i = 0; i < 6 - whiteCubeCount; i++) result[i] = "■";
                                      for (int i = 0; i < 6; i++)
                                      {
                                          cubeResultString += result[i];
                                      }
                                      oExcel.Cells[row, column] = cubeResultString;

                                  }
                                  else if (node.InnerHtml.Contains("<br>"))
                                  {
                                      // Turning line breaks into a marker and then into spaces
                                      // keeps the cell text on one line; any literal | already in
                                      // the text also becomes a space.
                                      node.InnerHtml = node.InnerHtml.Replace("<br>", "|");

                                      oRange = oWorkSheet.Range[oExcel.Cells[row, column], oExcel.Cells[row, column]];
                                      oRange.Select();
                                      oRange.EntireColumn.NumberFormat = "@";
                                      oExcel.Cells[row, column] = node.InnerText.Replace("|", " ");
                                  }
                                  else
                                  {
                                      // Column 2 of data rows is left in General format so its row
                                      // number stays numeric; header cells are skipped here,
                                      // although later rows still set whole columns to text.
                                      if (row != 1 && column != 2)
                                      {
                                          oRange = oWorkSheet.Range[oExcel.Cells[row, column], oExcel.Cells[row, column]];
                                          oRange.Select();
                                          oRange.EntireColumn.NumberFormat = "@";
                                      }

                                      oExcel.Cells[row, column] = node.InnerText;
                                  }
                              }

                              // Runs after the column 2 cell is written: its text must parse as an
                              // integer or Convert.ToInt32 throws and the export fails; odd
                              // numbers shade columns 1 to TEST_REPORT_COLUMN_NUMBER - 1 of the
                              // row with the lighter grey, even numbers with the darker one.
                              if (row != 1 && column == 2) //從第 2 行起，已隔行變換顏色
                              {
                                  ColorConverter converter = new ColorConverter();

                                  oRange = oWorkSheet.Range[oExcel.Cells[row, 1], oExcel.Cells[row, Constance.TEST_REPORT_COLUMN_NUMBER - 1]];
                                  oRange.Select();

                                  int iRow = Convert.ToInt32(node.InnerText);

                                  if ((iRow + 1) % 2 == 0)
                                  {
                                      oRange.Interior.Color = System.Drawing.ColorTranslator.ToOle((Color)(converter.ConvertFromString("#e9e9e9")));
                                  }
                                  else
                                  {
                                      oRange.Interior.Color = System.Drawing.ColorTranslator.ToOle((Color)(converter.ConvertFromString("#d5d5d5")));
                                  }
                              }

                              // The last position of an HTML row ends the Excel row: progress is
                              // reported, column resets to the skipped position 0, and row
                              // advances.
                              if (column == Constance.TEST_REPORT_COLUMN_NUMBER - 1)
                              {
                                  if (didExportProgressDate != null)
                                  {
                                      // The integer division happens first: with 99 td nodes, (99
                                      // - 9) / 9 is 10, so finishing row 5 reports 5 / 10 * 100 =
                                      // 50; Convert.ToInt16 rounds the double to a whole percent.
                                      int progressPercentage = Convert.ToInt16((double)row / ((nodes.Count() - 9) / 9) * 100);
                                      didExportProgressDate(progressPercentage);
                                  }

                                  column = 0;
                                  row++;
                              }
                              else
                              {
                                  column = column + 1;
                              }

                              // Writes each cell's text to the console as a trace of the parse.
                              Console.WriteLine("Header: {0}", node.InnerText);
                          }

                          // Standard Header font and color (Black background, White font)
                          oRange = oWorkSheet.Range[oWorkSheet.Cells[1, 1], oWorkSheet.Cells[1, Constance.TEST_REPORT_COLUMN_NUMBER - 1]];
                          oRange.Select();
                          oRange.Font.Color = System.Drawing.ColorTranslator.ToOle(Color.White);
                          oRange.Font.Bold = true;
                          oRange.Interior.Color = System.Drawing.ColorTranslator.ToOle(Color.Black);

                          // Header columns autofill, all fonts in Excel is MS Gothic
                          oRange = oWorkSheet.Range[oWorkSheet.Cells[1, 1], oWorkSheet.Cells[row, Constance.TEST_REPORT_COLUMN_NUMBER]];
                          // After the loop row is one past the last completed row, so this range
                          // also covers one empty row, and it reaches column
                          // TEST_REPORT_COLUMN_NUMBER, one past the last written column.
                          oRange.Select();
                          oRange.Font.Name = "MS Gothic";
                          oRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                          oRange.Columns.AutoFit(); //欄位寬度自動變更
                          try
                          {
                              // Because alerts are off, an existing file at sFilePath is replaced
                              // without a prompt; xlNoChange leaves the workbook's access mode as
                              // it is.
                              oWorkBook.SaveAs(sFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                              Console.WriteLine("儲存文件於: " + Environment.NewLine + sFilePath);
                          }
                          catch (Exception ex)
                          {
                              // A failed save still reaches the cleanup and the end event, which
                              // then carries false.
                              bExportStatus = false;
                              Logger.e(ex.Message);
                              if (didErrorExportDate != null)
                              {
                                  didErrorExportDate(ex.Message);
                              }
                              Console.WriteLine("儲存檔案出錯，檔案可能正在使用" + Environment.NewLine + ex.Message);
                          }
                      }
                      catch (Exception ex)
                      {
                          // Any failure while filling or formatting the sheet lands here; the
                          // workbook is then closed unsaved below.
                          bExportStatus = false;
                          Logger.e(ex.Message);
                          if (didErrorExportDate != null)
                          {
                              didErrorExportDate(ex.Message);
                          }
                          Console.WriteLine("產生報表時出錯！" + Environment.NewLine + ex.Message);
                      }

                      // Closes without saving, since a successful save already happened above,
                      // then quits Excel and releases the application object so the hidden process
                      // can exit.
                      oWorkBook.Close(false, Type.Missing, Type.Missing);
                      oExcel.Quit();

                      Marshal.ReleaseComObject(oExcel);
                      oWorkBook = null;
                      oWorkSheet = null;
                      oRange = null;
                      oExcel = null;

                      // Forcing a collection and waiting for finalizers lets the remaining
                      // runtime-callable wrappers for the workbook, sheet and ranges release their
                      // COM references.
                      GC.Collect();
                      GC.WaitForPendingFinalizers();

                      if (didEndExportDate != null)
                      {
                          // Raised after cleanup, on this worker thread.
                          didEndExportDate(bExportStatus);
                      }
                  }).Start();
            }

            catch (Exception e)
            {
                Logger.e("error : reason = {0}", e.ToString());
            }
        }
    }
}
