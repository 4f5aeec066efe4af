/*
 * Drives the fund-file import page over HTTP and checks the voucher rows it writes to
 * trans_cashbankvouchers. Import fetches the page, then posts it back with the uploaded file, a
 * November 2026 date range and bank BK002. Vouchers reads every voucher in insertion order, so
 * each test counts rows before importing and reads its new rows from that index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Xunit;

public class FundFileImportTests
{
    const string Page = "/management/Closingrateiframe.aspx";
    const string Bank = "BK002 - ICICI Bank Clearing [000405012345]";

    static string Import(Site site, string fileName, byte[] file)
    {
        string page = site.Get(Page);
        var fields = new Dictionary<string, string>
        {
            ["dtfrom"] = "01-11-2026", ["dtTo"] = "30-11-2026", ["ddlBank"] = "BK002", ["txtBank_hidden"] = Bank, ["BtnSave"] = "Import",
        };
        return site.Post(Page, page, fields, "BK01File", fileName, file).Content.ReadAsStringAsync().Result;
    }

    static DataTable Vouchers()
    {
        return new DBEngine(Site.Database).GetDataTable("trans_cashbankvouchers",
            "CashBank_BankAccount, CashBank_BankName, CashBank_TransactionDate, CashBank_VoucherType, CashBank_Amount, CashBank_SettlementNumber, CashBank_BRS, CashBank_CompanyID, CashBank_FinYear",
            "1=1 order by CashBank_ID");
    }

    [Fact]
    public void ListsTheClearingBanksOfTheCompanyAndSegment()
    {
        string page = new Site().Get(Page);
        Assert.Contains("<option value=\"BK001\">BK001 - HDFC Bank Clearing [50200012345678]</option>", page);
        Assert.Contains("<option value=\"BK002\">" + Bank + "</option>", page);
        Assert.DoesNotContain("BK003", page);
    }

    [Fact]
    public void ImportRecordsTheLinesInRangeAsVouchersOfTheChosenBank()
    {
        int before = Vouchers().Rows.Count;
        string page = Import(new Site(), "sample-fundfile.txt", File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../db/sample-fundfile.txt")));
        Assert.Contains("alert('Import Successfully!')", page);
        DataTable vouchers = Vouchers();
        Assert.Equal(before + 3, vouchers.Rows.Count);
        string[] expected = { "2026-11-02 R 125000.00 2026211", "2026-11-03 P 48250.50 2026212", "2026-11-17 R 9875.25 2026223" };
        for (int i = 0; i < 3; i++)
        {
            DataRow v = vouchers.Rows[before + i];
            Assert.Equal(expected[i], ((DateTime)v[2]).ToString("yyyy-MM-dd") + " " + v[3] + " " + v[4] + " " + v[5]);
            // With the default Site the vouchers fall inside the year, so BRS (column 6) is 0, and
            // each one carries the chosen bank's code and label, company COR0001 and 2026-2027.
            Assert.Equal(new object[] { "BK002", Bank, 0, "COR0001", "2026-2027" }, new[] { v[0], v[1], v[6], v[7], v[8] });
        }
        // After the import, neither the temporary SQL-files folder nor src/Upload may keep a copy
        // of the uploaded file.
        Assert.Empty(Directory.GetFiles("/tmp/program-sqlfiles", "sample-fundfile*"));
        Assert.Empty(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Upload"), "sample-fundfile*"));
    }

    [Fact]
    public void VouchersOutsideTheFinYearAreLeftForBankReconciliation()
    {
        int before = Vouchers().Rows.Count;
        Import(new Site(2025), "outside.txt", Encoding.ASCII.GetBytes("05-11-2026 PAY-IN   2026215   1000.00\n"));
        DataTable vouchers = Vouchers();
        Assert.Equal(before + 1, vouchers.Rows.Count);
        // Column 6 is CashBank_BRS. With 2025 passed to Site, the November 2026 voucher gets 1
        // instead of 0.
        Assert.Equal(1, vouchers.Rows[before][6]);
    }

    [Fact]
    public void ShortLinesAreSkippedAndAFailedImportShowsItsError()
    {
        int before = Vouchers().Rows.Count;
        // Of the three lines only the full first one becomes a voucher. The lines "1" and
        // "12-11-2026" are too short and are skipped, so the count rises by one.
        string page = Import(new Site(), "short.txt", Encoding.ASCII.GetBytes("02-11-2026 PAYOUT   2026211     125000.00\n1\n12-11-2026\n"));
        Assert.Contains("alert('Import Successfully!')", page);
        Assert.Equal(before + 1, Vouchers().Rows.Count);
        // This amount holds a letter O, so the import fails and the count stays at before + 1.
        page = Import(new Site(), "mistyped.txt", Encoding.ASCII.GetBytes("02-11-2026 PAYOUT   2026211     12500O.00\n"));
        Assert.Contains("<br>Error importing. Please try again", page);
        Assert.Equal(before + 1, Vouchers().Rows.Count);
    }

    [Fact]
    public void WithoutASessionThePageSignsOff()
    {
        Assert.Contains("<script>SignOff();</script>", new Site(signedIn: false).Get(Page));
    }
}
