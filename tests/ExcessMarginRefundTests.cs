/*
 * Requests the refund popup for a client, a statement and a stock type, then checks the stock
 * rows, which alternate White and #fff0f5 backgrounds, and the total beneath them.
 */
using System.Text.RegularExpressions;
using Xunit;

public class ExcessMarginRefundTests
{
    const string Page = "/management/AuthorizeExcessMarginRefundPopUp.aspx";

    [Fact]
    public void ShowsTheStocksOfTheAskedTypeWithTheirTotal()
    {
        string page = new Site().Get(Page + "?Clientid=C0001&MainId=1&obj=POOL");
        var rows = Regex.Matches(page, "<tr style=\"background-color: (White|#fff0f5) ;text-align:center\">(.*?)</tr>");
        Assert.Equal(2, rows.Count);
        Assert.Equal("White", rows[0].Groups[1].Value);
        Assert.Equal("#fff0f5", rows[1].Groups[1].Value);
        string cells = "<td align=\"right\" style=\"nowrap=nowrap;\">";
        Assert.Contains("RELIANCE INDUSTRIES LTD", rows[0].Value);
        Assert.Contains(cells + "2450.50</td>" + cells + "20.00</td>" + cells + "1,96,040.00</td>", rows[0].Value);
        Assert.Contains("SUNRISE AGRO LTD (UNLISTED)<td  >&nbsp;</td>", rows[1].Value);
        Assert.Contains(cells + "62,875.00</td>", rows[1].Value);
        Assert.DoesNotContain("TATA CONSULTANCY", page);
        // The total is the two rows' values added: 1,96,040.00 + 62,875.00 = 2,58,915.00.
        Assert.Contains("<b>Total&nbsp;: </b>&nbsp;&nbsp;2,58,915.00", page);
    }

    [Fact]
    public void StatementWithoutStocksOfTheTypeDrawsNoTable()
    {
        string page = new Site().Get(Page + "?Clientid=C0002&MainId=2&obj=MARGIN");
        // For the MARGIN statement the display div comes back empty, with no table in it.
        Assert.Contains("<div id=\"display\"></div>", page);
    }
}
