/*
 * Tests the monthly client-funding disclosure page over HTTP against last month's data: the
 * on-screen report, its Excel and PDF exports, the generated file with its batch number, and
 * sign-off without a session. Show posts the page back with the Show button and a two-digit month.
 * PostBack posts an already shown page either as a change of ddlExport or as a click on the named
 * button.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using Xunit;

public class MonthlyDisclosureTests
{
    const string Page = "/management/MONTHLYDISCLOSURE.aspx";
    /// <summary>
    /// This is the first day of last month. With today at 15 March, AddDays(1 - 15) gives 1 March
    /// and AddMonths(-1) gives 1 February; Day1 and Day2 are that month's third and fourth days.
    /// </summary>
    static readonly DateTime LastMonth = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(-1);
    static readonly string Day1 = LastMonth.AddDays(2).ToString("dd-MM-yyyy"), Day2 = LastMonth.AddDays(3).ToString("dd-MM-yyyy");
    /// <summary>
    /// Passes LastMonth's year, or the year before when LastMonth falls in January to March:
    /// February 2026 gives 2025, and April 2026 gives 2026.
    /// </summary>
    readonly Site site = new Site(LastMonth.Month >= 4 ? LastMonth.Year : LastMonth.Year - 1);

    string Show(DateTime month, Site by = null)
    {
        by = by ?? site;
        var fields = new Dictionary<string, string>
        {
            ["dtFor"] = DateTime.Today.ToString("dd-MM-yyyy"), ["ddlMonth"] = month.ToString("MM"), ["txtAmnt"] = "0", ["btn_show"] = "Show", ["ddlExport"] = "",
        };
        return by.Post(Page, by.Get(Page), fields).Content.ReadAsStringAsync().Result;
    }

    HttpResponseMessage PostBack(string page, string target, string export = "")
    {
        var fields = new Dictionary<string, string> { ["ddlMonth"] = LastMonth.ToString("MM"), ["txtAmnt"] = "0", ["ddlExport"] = export };
        // The dropdown posts back through __EVENTTARGET, while a button counts as clicked when a
        // field with its name is posted.
        if (target == "ddlExport") fields["__EVENTTARGET"] = target; else fields[target] = "x";
        return site.Post(Page, page, fields);
    }

    [Fact]
    public void ShowDrawsTheFundedClientsByDateWithTotals()
    {
        string page = Show(LastMonth);
        string cell = "<td align=\"right\" style=\"font-size:smaller;\">";
        Assert.Contains("<b>Date :</b>&nbsp;&nbsp;" + Day1, page);
        Assert.Contains("Rahul Mehta</td><td align=\"left\" style=\"font-size:smaller;\">RM001</td>" + cell + "5,00,000.00</td>" + cell + "2,00,000.00</td>"
            + cell + "50,000.00</td>" + cell + "2,50,000.00</td>" + cell + "0.00</td>" + cell + "0.00</td>" + cell + "1,20,000.00</td>" + cell + "1,00,000.00</td>"
            + cell + "20,000.00</td>" + cell + "2,70,000.00</td>", page);
        Assert.Contains("<b>Total :</b></td><td>&nbsp;</td>" + cell + "6,50,000.00</td>", page);
        Assert.Contains(cell + "3,20,000.00</td></tr><tr style=\"background-color: lavender ;text-align:left\"><td colspan=13><b>Date :</b>&nbsp;&nbsp;" + Day2, page);
        Assert.Contains(cell + "4,00,000.00</td>" + cell + "3,24,999.50</td>" + cell + "0.00</td>" + cell + "0.00</td>" + cell + "0.00</td>" + cell + "5,49,999.00</td>", page);
        Assert.Contains(cell + "20,000.25</td>" + cell + "29,999.75</td>" + cell + "29,999.75</td>", page);
        Assert.Contains("<b>Total</b></td><td>&nbsp;</td>" + cell + "3,80,000.00</td>", page);
        // Grand totals add the two dates' totals: 6,50,000.00 + 3,80,000.00 = 10,30,000.00 in the
        // first amount column, and 3,20,000.00 + 5,79,998.75 = 8,99,998.75 in the last.
        Assert.Contains(cell + "5,79,998.75</td></tr><tr><td style=\"color:maroon;\" colspan=2 style=\"font-size:smaller;\"><b>Grand Total</b></td><td>&nbsp;</td>" + cell + "10,30,000.00</td>", page);
        Assert.Contains(cell + "8,99,998.75</td></tr>", page);
        // The maximum is the second date's last-column total, 5,79,998.75, printed here without
        // grouping.
        Assert.Contains("Maximum Funding amount: Rs.<b>579998.75 </b>on<b> " + Day2 + "</b> Unique Number Of Funding Clients: <b>2</b>", page);
        Assert.DoesNotContain("Sanjay Gupta", page);
        Assert.Contains("display();", page);
    }

    [Fact]
    public void MonthWithoutDataGivesNoRecord()
    {
        string page = Show(LastMonth.AddMonths(-1));
        Assert.Contains("NoRecord();", page);
        Assert.DoesNotContain("Grand Total", page);
    }

    [Fact]
    public void ExportsTheReportToExcelAndPdf()
    {
        string page = Show(LastMonth);
        HttpResponseMessage excel = PostBack(page, "ddlExport", "E");
        Assert.Equal("Monthly Disclosure Of Client Funding.xls", excel.Content.Headers.ContentDisposition.FileName.Trim('"'));
        string sheet = excel.Content.ReadAsStringAsync().Result;
        Assert.Contains("<b>Sample Securities Pvt Ltd</b>", sheet);
        Assert.Contains("Monthly Disclosure Of Client Funding:Segment [NSE-CM]  Report For Month :" + LastMonth.ToString("MMMM"), sheet);
        Assert.Contains("<td><b>Party Name</b></td><td><b>UCC</b></td>", sheet);
        // In the sheet, Rahul Mehta's amount appears in US grouping (500,000.00), while the grand
        // total keeps Indian grouping (10,30,000.00).
        Assert.Contains("<td>Rahul Mehta</td><td>RM001</td><td>500,000.00</td>", sheet);
        Assert.Contains("<td><b>Grand Total</b></td><td><b></b></td><td><b>10,30,000.00</b></td>", sheet);
        Assert.Contains("Maximum Funding amount: Rs.579998.75 on " + Day2 + " Unique Number Of Funding Clients:2", sheet);

        HttpResponseMessage pdf = PostBack(page, "ddlExport", "P");
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf.Content.ReadAsByteArrayAsync().Result, 0, 4));
    }

    [Fact]
    public void GenerateSendsTheFileAndRecordsItWithTheNextBatchNumber()
    {
        string batchDate = DateTime.Today.ToString("ddMMyyyy");
        string first = PostBack(Show(LastMonth), "btngenerate").Content.ReadAsStringAsync().Result;
        string[] lines = first.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        // The file has one header line (FUNDING, today's date as ddMMyyyy, the batch number) and
        // then four client lines.
        Assert.Equal(5, lines.Length);
        Assert.Matches("^FUNDING," + batchDate + ",\\d+$", lines[0]);
        int batch = int.Parse(lines[0].Split(',')[2]);
        // Each client line is the date as ddMMyyyy, the client's code and four amounts.
        Assert.Equal(LastMonth.AddDays(2).ToString("ddMMyyyy") + ",PN002,50000.00,0.00,0.00,50000.00", lines[1]);
        Assert.Equal(LastMonth.AddDays(3).ToString("ddMMyyyy") + ",RM001,0.00,0.00,29999.75,29999.75", lines[4]);

        string second = PostBack(Show(LastMonth), "btngenerate").Content.ReadAsStringAsync().Result;
        Assert.StartsWith("FUNDING," + batchDate + "," + (batch + 1) + "\n", second);
        DataTable files = new DBEngine(Site.Database).GetDataTable("tbl_trans_ExportFiles", "batch_number, file_path",
            "file_type='FUNDINGREPORT' and batch_number>=" + batch + " order by batch_number");
        // Rows[1] is the second batch's record because the rows are read from batch upwards in
        // order.
        Assert.Equal("ExportFiles/FUNDINGREPORT/FUNDING_" + batchDate + ".T" + (batch + 1), files.Rows[1][1]);
    }

    [Fact]
    public void GenerateKeepsTheColumnsOfAClientWithoutUcc()
    {
        using (var db = new SqlConnection(Site.Database))
        {
            db.Open();
            // The funding date works out to the tenth day of last month, matching
            // LastMonth.AddDays(9), and the client's UCC is null.
            new SqlCommand("insert into tbl_master_client values ('NU001', 'Nita Udani', null); insert into trans_clientfunding values ('NU001', 'COR0001', 1, "
                + "date_trunc('month', current_date) - interval '1 month' + interval '9 days', 1000, 0, 0, 0, 0, 0)", db).ExecuteNonQuery();
            try
            {
                string file = PostBack(Show(LastMonth), "btngenerate").Content.ReadAsStringAsync().Result;
                // The missing UCC leaves an empty field between the date and the amounts, so the
                // line keeps the same number of columns as the others.
                Assert.Contains("\n" + LastMonth.AddDays(9).ToString("ddMMyyyy") + ",,1000.00,0.00,0.00,1000.00", file);
            }
            finally
            {
                // The inserted client and funding rows are removed even when the assertion fails,
                // so they do not leak into the other tests' totals.
                new SqlCommand("delete from trans_clientfunding where cf_clientid = 'NU001'; delete from tbl_master_client where cnt_internalId = 'NU001'", db).ExecuteNonQuery();
            }
        }
    }

    [Fact]
    public void WithoutASessionShowSignsOff()
    {
        Assert.Contains("<script>SignOff();</script>", Show(LastMonth, new Site(signedIn: false)));
    }
}
