/*
 * Builds a report from DataTables and streams it to the current HTTP response, either as an HTML
 * table in an .xls file or as a PDF. Both exports lay out the same parts in the same order. The
 * first column of each header row runs across the full width, then come one heading cell per data
 * column, the data rows, and the first column of each footer row. Each export builds its bytes in
 * memory and passes them to Send, which drops earlier buffered output and ends the response, so an
 * export must be a request's last step.
 */
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using iTextSharp.text;
using iTextSharp.text.pdf;

/// <summary>
/// Sends a report to the browser as a download named after its title: the header rows, the column
/// headings, the data rows (the one whose first cell is totalLabel in bold) and the footer rows.
/// </summary>
public class ExcelFile
{
    /// <summary>
    /// As an HTML table in an .xls file, which Excel and LibreOffice open as a spreadsheet.
    /// </summary>
    public void ExportToExcelforExcel(DataTable data, string title, string totalLabel, DataTable header, DataTable footer)
    {
        int columns = data.Columns.Count;
        StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table border=\"1\">");
        foreach (DataRow row in header.Rows)
        {
            sb.Append("<tr><td colspan=\"" + columns + "\"><b>" + HttpUtility.HtmlEncode(row[0].ToString()) + "</b></td></tr>");
        }
        sb.Append("<tr>");
        foreach (DataColumn column in data.Columns)
        {
            sb.Append("<td><b>" + HttpUtility.HtmlEncode(column.ColumnName) + "</b></td>");
        }
        sb.Append("</tr>");
        foreach (DataRow row in data.Rows)
        {
            // The match is on exact, case-sensitive text, so every row whose first cell reads
            // totalLabel is bolded, not only one; a DBNull first cell reads as empty text.
            bool bold = row[0].ToString() == totalLabel;
            sb.Append("<tr>");
            foreach (object cell in row.ItemArray)
            {
                sb.Append(bold ? "<td><b>" + HttpUtility.HtmlEncode(cell.ToString()) + "</b></td>" : "<td>" + HttpUtility.HtmlEncode(cell.ToString()) + "</td>");
            }
            sb.Append("</tr>");
        }
        foreach (DataRow row in footer.Rows)
        {
            sb.Append("<tr><td colspan=\"" + columns + "\">" + HttpUtility.HtmlEncode(row[0].ToString()) + "</td></tr>");
        }
        sb.Append("</table></body></html>");
        Send(Encoding.UTF8.GetBytes(sb.ToString()), "application/vnd.ms-excel", title + ".xls");
    }

    public void ExportToPDF(DataTable data, string title, string totalLabel, DataTable header, DataTable footer)
    {
        Font plain = FontFactory.GetFont(FontFactory.HELVETICA, 7);
        Font bold = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 7);
        int columns = data.Columns.Count;
        // Cells fill the table left to right and wrap after the given number of cells, so a header
        // or footer cell spanning all columns takes a row of its own.
        PdfPTable table = new PdfPTable(columns);
        table.WidthPercentage = 100;
        foreach (DataRow row in header.Rows)
        {
            table.AddCell(new PdfPCell(new Phrase(row[0].ToString(), bold)) { Colspan = columns, Border = 0 });
        }
        foreach (DataColumn column in data.Columns)
        {
            table.AddCell(new Phrase(column.ColumnName, bold));
        }
        foreach (DataRow row in data.Rows)
        {
            Font font = row[0].ToString() == totalLabel ? bold : plain;
            foreach (object cell in row.ItemArray)
            {
                table.AddCell(new Phrase(cell.ToString(), font));
            }
        }
        foreach (DataRow row in footer.Rows)
        {
            table.AddCell(new PdfPCell(new Phrase(row[0].ToString(), plain)) { Colspan = columns, Border = 0 });
        }
        MemoryStream pdf = new MemoryStream();
        Document document = new Document(PageSize.A4.Rotate(), 20, 20, 20, 20);
        PdfWriter.GetInstance(document, pdf);
        // The document must be closed before ToArray so that the writer has flushed the finished
        // file into the stream.
        document.Open();
        document.Add(table);
        document.Close();
        Send(pdf.ToArray(), "application/pdf", title + ".pdf");
    }

    static void Send(byte[] body, string contentType, string fileName)
    {
        HttpResponse response = HttpContext.Current.Response;
        // Clear drops page output buffered so far, so the body holds only the file, and End then
        // stops the request.
        response.Clear();
        response.ContentType = contentType;
        response.AddHeader("Content-Disposition", "attachment;filename=\"" + fileName + "\"");
        response.BinaryWrite(body);
        response.End();
    }
}
