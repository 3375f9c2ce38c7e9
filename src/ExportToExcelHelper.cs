/*
 * Writes CSV text to an Excel workbook with a single worksheet and saves it at the given path, one
 * row per line and one cell per comma-separated field; the package is disposed once it has been
 * saved.
 */
using System;
using System.IO;
using OfficeOpenXml;

namespace ComputerUsageTracker
{
    public static class ExportToExcelHelper
    {
        /// <summary>
        /// Writes the CSV lines as the rows, and their comma-separated fields as the cells, of one
        /// worksheet.
        /// </summary>
        public static void ExportToExcel(string fileName, string csvText)
        {
            using (ExcelPackage package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Sheet1");
                // Only CRLF separates lines, and RemoveEmptyEntries drops blank lines, so rows
                // stay contiguous: "a,b\r\n\r\nc" gives row 1 = a | b and row 2 = c.
                string[] lines = csvText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int row = 0; row < lines.Length; row++)
                {
                    // Split on every comma with no quote handling, so each comma starts a new
                    // cell.
                    string[] fields = lines[row].Split(',');
                    for (int col = 0; col < fields.Length; col++)
                    {
                        // Worksheet cells are 1-based, so field col of line row lands at (row + 1,
                        // col + 1), and every value is stored as text.
                        sheet.Cells[row + 1, col + 1].Value = fields[col];
                    }
                }
                package.SaveAs(new FileInfo(fileName));
            }
        }
    }
}
