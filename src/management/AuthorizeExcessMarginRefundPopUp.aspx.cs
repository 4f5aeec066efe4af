/*
 * Runs a stored procedure with the client id, main id and stock type taken from the query string,
 * and fills the page-level DataSet with its result. If the first result table has rows, it builds
 * an HTML table string row by row and assigns it to the display element's inner HTML. Rows
 * alternate background colours. The StocksValue column is summed into a total, which appears in a
 * bordered footer row. The query and rendering run only on the first request, not on postbacks.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.SessionState;
using System.Data.SqlClient;
using BusinessLogicLayer;

public partial class management_AuthorizeExcessMarginRefundPopUp : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Formats the Haircut, StocksValue and total cells through getFormattedvaluewithoriginalsign.
    /// </summary>
    Converter oconverter = new Converter();

    protected void Page_Load(object sender, EventArgs e)
    {
        // Postbacks skip both the stored procedure call and the HTML building.
        if (!IsPostBack)
        {
            procedure();
        }
    }


    private void procedure()
    {
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = con;
            myCommand.CommandText = "[Process_ExcessMarginRefundStatementAuthorizePopUp]";

            myCommand.CommandType = CommandType.StoredProcedure;
            // If Clientid, MainId or obj is absent from the query string, ToString throws before
            // the command runs.
            myCommand.Parameters.AddWithValue("@ClientId", Request.QueryString["Clientid"].ToString());
            myCommand.Parameters.AddWithValue("@MainId", Request.QueryString["MainId"].ToString());
            myCommand.Parameters.AddWithValue("@StockType", Request.QueryString["obj"].ToString());

            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = myCommand;
            // A timeout of zero lets ADO.NET wait for the procedure without any time limit.
            myCommand.CommandTimeout = 0;
            // Clears tables left from an earlier fill, so Tables[0] is always this call's result
            // set.
            ds.Reset();
            // Fill opens the closed connection itself and closes it again when done.
            da.Fill(ds);
            da.Dispose();

            // With zero rows, htmltable is not called and display is never assigned.
            if (ds.Tables[0].Rows.Count > 0)
            {
                htmltable(ds);
            }
        }
    }


    private void htmltable(DataSet ds)
    {
        string strData = string.Empty;
        // Convert.ToChar(34) is the double-quote character, so this emits border="1" while
        // cellpadding and cellspacing stay unquoted.
        strData = "<table width=\"100%\" border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
        strData += "<tr style=\"background-color: lavender;\">";

        strData += "<td align=\"center\" style=\"nowrap=nowrap;\" ><b>Account Name</b></td>";
        strData += "<td align=\"center\" style=\"nowrap=nowrap;\" ><b>Scrip Name</b></td>";
        strData += "<td align=\"center\" style=\"nowrap=nowrap;\" ><b>ISIN</b></td>";
        strData += "<td align=\"center\" style=\"nowrap=nowrap;\" ><b>Quantity</b></td>";
        strData += "<td align=\"center\" style=\"nowrap=nowrap;\" ><b>Rate</b></td>";
        strData += "<td align=\"center\" style=\"nowrap=nowrap;\" ><b>HairCut</b></td>";
        strData += "<td align=\"center\" style=\"nowrap=nowrap;\" ><b>Value</b></td></tr>";
        // Accumulates only rows whose StocksValue is not null; with no such rows the total stays
        // 0.
        Decimal totalValue = 0;

        int rowNo = 0;
        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
            rowNo++;
            // rowNo starts at 1, so the first data row is White, the second #fff0f5, and so on.
            strData = strData + "<tr style=\"background-color: " + GetRowColor(rowNo) + " ;text-align:center\">";
            if (ds.Tables[0].Rows[i]["AcName"] != DBNull.Value)
            {
                // Text columns are HTML-encoded before insertion; a null column becomes a
                // non-breaking-space cell instead.
                strData = strData + "<td align=\"left\" style=\"nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["AcName"]));
            }
            else { strData = strData + "<td >&nbsp;</td>"; }
            if (ds.Tables[0].Rows[i]["ScripName"] != DBNull.Value)
            {
                strData = strData + "<td align=\"left\" style=\"nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["ScripName"]));
            }
            else { strData = strData + "<td >&nbsp;</td>"; }
            if (ds.Tables[0].Rows[i]["ISIN"] != DBNull.Value)
            {
                strData = strData + "<td align=\"left\" style=\"nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["ISIN"]));
            }
            else { strData = strData + "<td  >&nbsp;</td>"; }
            if (ds.Tables[0].Rows[i]["Quantity"] != DBNull.Value)
            {
                strData = strData + "<td align=\"right\" style=\"nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["Quantity"]));
            }
            else { strData = strData + "<td >&nbsp;</td>"; }
            if (ds.Tables[0].Rows[i]["Price"] != DBNull.Value)
            {
                strData = strData + "<td align=\"right\" style=\"nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["Price"])) + "</td>";
            }
            else { strData = strData + "<td >&nbsp;</td>"; }
            if (ds.Tables[0].Rows[i]["Haircut"] != DBNull.Value)
            {
                // The value is converted to a string and then parsed as a decimal before
                // formatting.
                strData = strData + "<td align=\"right\" style=\"nowrap=nowrap;\">" + oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(ds.Tables[0].Rows[i]["Haircut"].ToString())) + "</td>";
            }
            else { strData = strData + "<td >&nbsp;</td>"; }
            if (ds.Tables[0].Rows[i]["StocksValue"] != DBNull.Value)
            {
                strData = strData + "<td align=\"right\" style=\"nowrap=nowrap;\">" + oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(ds.Tables[0].Rows[i]["StocksValue"].ToString())) + "</td>";
                // Adds the raw decimal, not the formatted text, so the total is unaffected by
                // display formatting.
                totalValue += Convert.ToDecimal(ds.Tables[0].Rows[i]["StocksValue"]);
            }
            else { strData = strData + "<td >&nbsp;</td>"; }
            strData = strData + "</tr>";
        }
        // Appends an empty spacer row, then opens a footer row whose single cell spans all seven
        // columns.
        strData += "<tr style=\"height:1px;background-color:White;\"><td colspan=7>&nbsp;</td></tr><tr style=\"background-color:White;\">";
        strData += "<td align=right colspan=7 align=right><div style=\"border: solid 1px balck;\">";
        strData += "<table width=\"100%\" border=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
        // Uses the same formatter as the Value cells, so the total matches their sign and number
        // style.
        strData = strData + "<tr><td align=\"right\" style=\"nowrap=nowrap;\"><b>Total&nbsp;: </b>" + "&nbsp;&nbsp;" + oconverter.getFormattedvaluewithoriginalsign(totalValue) + "</td></tr>";
        strData += "</table></div></td></tr>";
        strData += "</table>";
        display.InnerHtml = strData;

    }


    protected string GetRowColor(int i)
    {
        if (i % 2 == 0)
        {
            return "#fff0f5";
        }
        return "White";

    }


    /// <summary>
    /// Shared by procedure, which fills it, and htmltable, which reads its first table.
    /// </summary>
    private DataSet ds = new DataSet();
}
