/*
 * Runs a stored procedure for a chosen month, report date and obligation amount, and shows its
 * client funding rows grouped by date, with per-date subtotals, a last-group total and a grand
 * total. The page can also export that summary to Excel or PDF, or write the leading result tables
 * to a comma-separated batch file, record it and send it for download. btn_show_Click must run
 * first in the page's life: procedure() puts the DataSet in ViewState under "dataset", and
 * htmlsummary() puts the export table under "EXPORTSUMMARY". export() and fn_FUNDINGREPORT() read
 * those entries back on later postbacks instead of querying again. Every button and dropdown
 * handler returns at once when the "userid" session entry is missing.
 */
using System;
using System.Data;
using System.Configuration;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using ClsDropDownlistNameSpace;
using System.IO;
using CrystalDecisions.Shared;

public partial class management_MONTHLYDISCLOSURE : System.Web.UI.Page
{
    /// <summary>
    /// Formatting helper, used for the date edit format and for every money string the grid and
    /// export table show.
    /// </summary>
    Converter oconverter = new Converter();
    /// <summary>
    /// Database helper bound to the default connection string; it supplies the server date and runs
    /// the segment and company lookups.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Export helper that turns dtExport plus the header and footer tables into an Excel or PDF
    /// output in export().
    /// </summary>
    ExcelFile objExcel = new ExcelFile();
    /// <summary>
    /// Shared result set: procedure() fills it, and htmlsummary(), export() and fn_FUNDINGREPORT()
    /// reload it from ViewState.
    /// </summary>
    DataSet ds = new DataSet();
    /// <summary>
    /// Flat copy of the on-screen grid: htmlsummary() builds it and export() reads it back from
    /// ViewState.
    /// </summary>
    DataTable dtExport = new DataTable();
    DataTable dtReportHeader = new DataTable();
    DataTable dtReportFooter = new DataTable();

    /// <summary>
    /// Path of the generated batch file relative to the application root; fn_FUNDINGREPORT() sets
    /// it and DownloadFile() uses it.
    /// </summary>
    string savefilepath;
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session still lets the page render; only the client-side SignOff script is
        // queued.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");
        // Month and date controls are filled only on the first request, so postbacks keep what the
        // user chose.
        if (!IsPostBack)
        {
            monthbind();
            date();
        }
    }
    /// <summary>
    /// Sets the date picker's edit format from the converter and defaults its value to the database
    /// server's current date.
    /// </summary>
    private void date()
    {
        dtFor.EditFormatString = oconverter.GetDateFormat("Date");
        string[] currentDate;
        // Takes the server date's formatted strings for the current culture; the third one is
        // parsed back into a DateTime for the picker.
        currentDate = oDBEngine.GetDate().GetDateTimeFormats();
        dtFor.Value = Convert.ToDateTime(currentDate[2]);
    }
    /// <summary>
    /// Fills the month dropdown with twelve entries and preselects the month before the server's
    /// current month.
    /// </summary>
    private void monthbind()
    {

        // A new DateTimeFormatInfo is culture-independent, so the month names do not change with
        // the thread culture.
        DateTimeFormatInfo mfi = new DateTimeFormatInfo();
        for (int i = 1; i < 13; i++)
        {
            ListItem list = new ListItem();
            list.Text = mfi.GetMonthName(i);
            // Values are always two digits ("01" to "12"), which is the form later sent to the
            // stored procedure as @month.
            if (i >= 10)
            {
                list.Value = i.ToString();
            }
            else
            {
                list.Value = "0" + i.ToString();
            }
            ddlMonth.Items.Add(list);
        }

        // Previous month, wrapping January to December: a January server date gives 1 - 1 = 0,
        // which becomes 12 and selects "12"; a May date gives 4 and selects "04".
        int month = oDBEngine.GetDate().Month - 1;
        if (month == 0)
        {
            month = 12;
        }
        if (month >= 10)
        {
            ddlMonth.SelectedValue = month.ToString().Trim();
        }
        else
        {
            ddlMonth.SelectedValue = "0" + month.ToString().Trim();
        }
    }

    /// <summary>
    /// Show button: loads the report data, unless the session has expired.
    /// </summary>
    protected void btn_show_Click(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            return;
        }
        procedure();
    }
    /// <summary>
    /// Calls Sp_MONTHLYDISCLOSURE with values from the session and the form, then either renders
    /// the summary or calls the client-side NoRecord script.
    /// </summary>
    private void procedure()
    {
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[Sp_MONTHLYDISCLOSURE]";
            cmd.CommandType = CommandType.StoredProcedure;
            // Each session entry read here must exist; a missing one throws, and a non-numeric
            // usersegid fails the Int32 conversion.
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@companyid", Session["LastCompany"].ToString().Trim());
            // The picker value and the raw text of the amount box are passed as they are; their
            // conversion to SQL types is left to the parameter handling.
            cmd.Parameters.AddWithValue("@reportdate", dtFor.Value);
            cmd.Parameters.AddWithValue("@finyear", HttpContext.Current.Session["LastFinYear"].ToString().Trim());
            cmd.Parameters.AddWithValue("@month", ddlMonth.SelectedItem.Value.ToString().Trim());
            cmd.Parameters.AddWithValue("@obligationamnt", txtAmnt.Value);
            cmd.Parameters.AddWithValue("@exchsegment", HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim());
            // The connection is never opened here; SqlDataAdapter.Fill opens it and closes it
            // again.
            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            // A timeout of 0 lets the command wait without limit.
            cmd.CommandTimeout = 0;
            // Reset drops the tables and schema of any earlier run, so table positions 0 to 3
            // always refer to this call's results.
            ds.Reset();
            da.Fill(ds);
            da.Dispose();
            // The empty check looks at table 0, while htmlsummary() renders table 2 and reads
            // table 3, so those tables must also be present when table 0 has rows.
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Kept in ViewState so export and file generation on later postbacks reuse this
                // result without running the procedure again.
                this.ViewState["dataset"] = ds;
                htmlsummary();
                ScriptManager.RegisterStartupScript(this, this.GetType(), "display", "display();", true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "NoRecord", "NoRecord();", true);
            }

        }
    }

    /// <summary>
    /// Bracketed segment name written by SEGMENTNAME() and placed in the export title; it stays
    /// null when the lookup finds nothing.
    /// </summary>
    string SEGMENT = null;

    /// <summary>
    /// Builds the HTML grid from table 2 and, row for row, the export table, then writes the HTML
    /// into the display element and saves the export table in ViewState.
    /// </summary>
    private void htmlsummary()
    {
        ds = (DataSet)this.ViewState["dataset"];
        string str = string.Empty;
        // Character 34 is the double quote, so this writes border="1" and class="gridcellleft".
        str = "<table width=\"100%\" border=" + Convert.ToChar(34) + 1 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
        // The title row spans all 13 grid columns: Party Name takes two and the other eleven
        // headings take one each.
        str += "<tr><td align=\"left\" colspan=13 style=\"color:Blue;\">Report For Month :<b>" + ddlMonth.SelectedItem.Text.ToString().Trim() + "</b> Year : <b>" + HttpContext.Current.Session["LastFinYear"] + "</b></td></tr>";
        str += "<tr style=\"background-color: #DBEEF3;\">";
        str += "<td align=\"center\" colspan=2 style=\"font-size:smaller;\"><b>Party Name</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>UCC</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Obligation</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Ledger Baln.</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Unutilised Cash Mrgn.</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Obl. Funding</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Institution Obl.</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Institution Obl. Funding</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Mrgn. Appl</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Mrgn Dep.</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Mrgn. Funding</b></td>";
        str += "<td align=\"center\" style=\"font-size:smaller;\"><b>Total Funding</b></td></tr>";

        // The export table has 12 columns, one per heading; Party Name does not need a span here.
        dtExport = new DataTable();
        dtExport.Clear();
        dtExport.Columns.Add("Party Name", System.Type.GetType("System.String"));
        dtExport.Columns.Add("UCC", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Obligation", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Ledger Baln.", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Unutilised Cash Mrgn.", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Obl. Funding", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Institution Obl.", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Institution Obl. Funding", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Mrgn. Appl", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Mrgn Dep.", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Mrgn. Funding", System.Type.GetType("System.String"));
        dtExport.Columns.Add("Total Funding", System.Type.GetType("System.String"));
        // Counts client rows across all dates; it drives row ids and the alternating colours,
        // starting at 1 for the first row.
        int icounter = 0;
        string ldate = null;
        // TOTAL* values are the running sums for the current date group, and MAINTOTAL* values
        // collect all group sums into the grand total.
        decimal TOTALOBLI = 0;
        decimal TOTALLEDGER = 0;
        decimal TOTALUNUTILIZED = 0;
        decimal TOTALOBLFUNDINGAMNT = 0;
        decimal TOTALINSTITUTIONOBL = 0;
        decimal TOTALINSTOBLFUNDIAMNT = 0;
        decimal TOTALAPPLMERGEAMNT = 0;
        decimal TOTALMERGEAMNT = 0;
        decimal TOTALMERGEFUNDIAMNT = 0;
        decimal TOTALFUNDIAMNT = 0;
        decimal MAINTOTALOBLIGATION = 0;
        decimal MAINTOTALLEDGER = 0;
        decimal MAINTOTALUNUTILIZED = 0;
        decimal MAINTOTALOBLFUNDINGAMNT = 0;
        decimal MAINTOTALINSTITUTIONOBL = 0;
        decimal MAINTOTALINSTOBLFUNDIAMNT = 0;
        decimal MAINTOTALAPPLMERGEAMNT = 0;
        decimal MAINTOTALMERGEAMNT = 0;
        decimal MAINTOTALMERGEFUNDIAMNT = 0;
        decimal MAINTOTALFUNDIAMNT = 0;
        // Table 2 must arrive ordered by DATE: a new group starts whenever the DATE text differs
        // from the previous row's.
        for (int p = 0; p < ds.Tables[2].Rows.Count; p++)
        {
            if (ldate != ds.Tables[2].Rows[p]["DATE"].ToString())
            {
                // A subtotal is emitted only if the ten running sums add up to something other
                // than zero; on the first row ldate is null and every sum is 0, so no subtotal
                // comes before the first date heading.
                if (TOTALOBLI + TOTALLEDGER + TOTALUNUTILIZED + TOTALOBLFUNDINGAMNT + TOTALINSTITUTIONOBL + TOTALINSTOBLFUNDIAMNT + TOTALAPPLMERGEAMNT + TOTALMERGEAMNT + TOTALMERGEFUNDIAMNT + TOTALFUNDIAMNT != 0)
                {

                    str += "<tr>";
                    str += "<td style=\"color:maroon;\" colspan=2 style=\"font-size:smaller;\"><b>Total :</b></td>";
                    str += "<td>&nbsp;</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal((TOTALOBLI))) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALLEDGER)) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALUNUTILIZED)) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALOBLFUNDINGAMNT)) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALINSTITUTIONOBL)) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALINSTOBLFUNDIAMNT)) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALAPPLMERGEAMNT)) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALMERGEAMNT)) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALMERGEFUNDIAMNT)) + "</td>";
                    str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALFUNDIAMNT)) + "</td>";
                    str += "</tr>";

                    // The same subtotal goes into the export table as a "Total :" row with blank
                    // UCC.
                    DataRow dr = dtExport.NewRow();
                    dr["Party Name"] = "Total :";
                    dr["Obligation"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal((TOTALOBLI)));
                    dr["Ledger Baln."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALLEDGER));
                    dr["Unutilised Cash Mrgn."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALUNUTILIZED));
                    dr["Obl. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALOBLFUNDINGAMNT));
                    dr["Institution Obl."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALINSTITUTIONOBL));
                    dr["Institution Obl. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALINSTOBLFUNDIAMNT));
                    dr["Mrgn. Appl"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALAPPLMERGEAMNT));
                    dr["Mrgn Dep."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALMERGEAMNT));
                    dr["Mrgn. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALMERGEFUNDIAMNT));
                    dr["Total Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALFUNDIAMNT));
                    dtExport.Rows.Add(dr);

                    // Worked example: obligations 100 and 50 on the first date and 30 on the
                    // second. At the switch, the "Total :" row shows 150 and MAINTOTALOBLIGATION
                    // becomes 150; the end of the loop adds the last group's 30, so the grand
                    // total is 180.
                    MAINTOTALOBLIGATION += TOTALOBLI;
                    MAINTOTALLEDGER += TOTALLEDGER;
                    MAINTOTALUNUTILIZED += TOTALUNUTILIZED;
                    MAINTOTALOBLFUNDINGAMNT += TOTALOBLFUNDINGAMNT;
                    MAINTOTALINSTITUTIONOBL += TOTALINSTITUTIONOBL;
                    MAINTOTALINSTOBLFUNDIAMNT += TOTALINSTOBLFUNDIAMNT;
                    MAINTOTALAPPLMERGEAMNT += TOTALAPPLMERGEAMNT;
                    MAINTOTALMERGEAMNT += TOTALMERGEAMNT;
                    MAINTOTALMERGEFUNDIAMNT += TOTALMERGEFUNDIAMNT;
                    MAINTOTALFUNDIAMNT += TOTALFUNDIAMNT;

                    // Group sums restart at zero so the next date's subtotal covers only its own
                    // rows.
                    TOTALOBLI = 0;
                    TOTALLEDGER = 0;
                    TOTALUNUTILIZED = 0;
                    TOTALOBLFUNDINGAMNT = 0;
                    TOTALINSTITUTIONOBL = 0;
                    TOTALINSTOBLFUNDIAMNT = 0;
                    TOTALAPPLMERGEAMNT = 0;
                    TOTALMERGEAMNT = 0;
                    TOTALMERGEFUNDIAMNT = 0;
                    TOTALFUNDIAMNT = 0;
                }

                // Date heading row spanning the full grid; a matching row is added to the export
                // table.
                str += "<tr style=\"background-color: lavender ;text-align:left\"><td colspan=13><b>Date :</b>&nbsp;&nbsp;" + ds.Tables[2].Rows[p]["DATE"] + "</td>";
                str += "</tr>";

                DataRow DrTemp = dtExport.NewRow();
                DrTemp["Party Name"] = "Date :" + ds.Tables[2].Rows[p]["DATE"];
                DrTemp["UCC"] = "Test";
                dtExport.Rows.Add(DrTemp);
            }
            // Updated after the group check, so the comparison above always uses the previous
            // row's date.
            ldate = ds.Tables[2].Rows[p]["DATE"].ToString();
            icounter++;

            DataRow dr1 = dtExport.NewRow();



            // The row id joins the counter and the row colour with '&', and the click handler gets
            // that id; the same colour is also set as the background.
            str += "<tr id=\"tr_id" + icounter + "&" + GetRowColor(icounter) + "\" onclick=heightlight(this.id) style=\"background-color: " + GetRowColor(icounter) + " ;text-align:center\">";
            str += "<td align=\"left\" colspan=2 style=\"font-size:smaller;\">" + ds.Tables[2].Rows[p]["CLIENTNAME"].ToString() + "</td>";
            dr1["Party Name"] = ds.Tables[2].Rows[p]["CLIENTNAME"].ToString();
            str += "<td align=\"left\" style=\"font-size:smaller;\">" + ds.Tables[2].Rows[p]["UCC"].ToString() + "</td>";
            dr1["UCC"] = ds.Tables[2].Rows[p]["UCC"].ToString();

            // Each amount column follows one pattern: a DBNull value gives an empty cell, adds
            // nothing to the sum and leaves the export cell empty. Otherwise the value is parsed
            // to decimal, shown with the grid formatter, added to the group sum and stored with
            // formatmoneyinUs, a different formatter from the one the grid uses.
            if (ds.Tables[2].Rows[p]["Obligation"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["Obligation"].ToString())) + "</td>";
                TOTALOBLI = TOTALOBLI + Convert.ToDecimal(ds.Tables[2].Rows[p]["Obligation"].ToString());
                dr1["Obligation"] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["Obligation"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["Ledger"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["Ledger"].ToString())) + "</td>";
                TOTALLEDGER = TOTALLEDGER + Convert.ToDecimal(ds.Tables[2].Rows[p]["Ledger"].ToString());
                dr1["Ledger Baln."] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["Ledger"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["Unutilised"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["Unutilised"].ToString())) + "</td>";
                TOTALUNUTILIZED = TOTALUNUTILIZED + Convert.ToDecimal(ds.Tables[2].Rows[p]["Unutilised"].ToString());
                dr1["Unutilised Cash Mrgn."] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["Unutilised"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["ObligationFunding"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["ObligationFunding"].ToString())) + "</td>";
                TOTALOBLFUNDINGAMNT = TOTALOBLFUNDINGAMNT + Convert.ToDecimal(ds.Tables[2].Rows[p]["ObligationFunding"].ToString());
                dr1["Obl. Funding"] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["ObligationFunding"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["InstitutionObl"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["InstitutionObl"].ToString())) + "</td>";
                TOTALINSTITUTIONOBL = TOTALINSTITUTIONOBL + Convert.ToDecimal(ds.Tables[2].Rows[p]["InstitutionObl"].ToString());
                dr1["Institution Obl."] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["InstitutionObl"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["InstitutionOblFunding"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["InstitutionOblFunding"].ToString())) + "</td>";
                TOTALINSTOBLFUNDIAMNT = TOTALINSTOBLFUNDIAMNT + Convert.ToDecimal(ds.Tables[2].Rows[p]["InstitutionOblFunding"].ToString());
                dr1["Institution Obl. Funding"] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["InstitutionOblFunding"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["APPLMARGIN"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["APPLMARGIN"].ToString())) + "</td>";
                TOTALAPPLMERGEAMNT = TOTALAPPLMERGEAMNT + Convert.ToDecimal(ds.Tables[2].Rows[p]["APPLMARGIN"].ToString());
                dr1["Mrgn. Appl"] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["APPLMARGIN"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["MARGINDEP"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["MARGINDEP"].ToString())) + "</td>";
                TOTALMERGEAMNT = TOTALMERGEAMNT + Convert.ToDecimal(ds.Tables[2].Rows[p]["MARGINDEP"].ToString());
                dr1["Mrgn Dep."] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["MARGINDEP"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["MARGINFUNDING"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["MARGINFUNDING"].ToString())) + "</td>";
                TOTALMERGEFUNDIAMNT = TOTALMERGEFUNDIAMNT + Convert.ToDecimal(ds.Tables[2].Rows[p]["MARGINFUNDING"].ToString());
                dr1["Mrgn. Funding"] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["MARGINFUNDING"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }

            if (ds.Tables[2].Rows[p]["totalfunding"] != System.DBNull.Value)
            {
                str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[p]["totalfunding"].ToString())) + "</td>";
                TOTALFUNDIAMNT = TOTALFUNDIAMNT + Convert.ToDecimal(ds.Tables[2].Rows[p]["totalfunding"].ToString());
                dr1["Total Funding"] = oconverter.formatmoneyinUs(Convert.ToDecimal(ds.Tables[2].Rows[p]["totalfunding"].ToString()));
            }
            else
            {
                str += "<td>&nbsp;</td>";
            }


            str += "</tr>";

            // Added after all eleven cells, so the export table keeps the same row order as the
            // HTML: subtotal, date heading, then client rows.
            dtExport.Rows.Add(dr1);

        }

        // Closing total for the last date group. Unlike the subtotals inside the loop, it is
        // written even when all its sums are zero.
        str += "<tr>";
        str += "<td style=\"color:maroon;\" colspan=2 style=\"font-size:smaller;\"><b>Total</b></td>";
        str += "<td>&nbsp;</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal((TOTALOBLI))) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALLEDGER)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALUNUTILIZED)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALOBLFUNDINGAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALINSTITUTIONOBL)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALINSTOBLFUNDIAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALAPPLMERGEAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALMERGEAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALMERGEFUNDIAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALFUNDIAMNT)) + "</td>";
        str += "</tr>";

        // Folds the last group into the grand totals; the loop only folds a group in when the next
        // date starts.
        MAINTOTALOBLIGATION += TOTALOBLI;
        MAINTOTALLEDGER += TOTALLEDGER;
        MAINTOTALUNUTILIZED += TOTALUNUTILIZED;
        MAINTOTALOBLFUNDINGAMNT += TOTALOBLFUNDINGAMNT;
        MAINTOTALINSTITUTIONOBL += TOTALINSTITUTIONOBL;
        MAINTOTALINSTOBLFUNDIAMNT += TOTALINSTOBLFUNDIAMNT;
        MAINTOTALAPPLMERGEAMNT += TOTALAPPLMERGEAMNT;
        MAINTOTALMERGEAMNT += TOTALMERGEAMNT;
        MAINTOTALMERGEFUNDIAMNT += TOTALMERGEFUNDIAMNT;
        MAINTOTALFUNDIAMNT += TOTALFUNDIAMNT;

        //****** Main Total

        str += "<tr>";
        str += "<td style=\"color:maroon;\" colspan=2 style=\"font-size:smaller;\"><b>Grand Total</b></td>";
        str += "<td>&nbsp;</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal((MAINTOTALOBLIGATION))) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALLEDGER)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALUNUTILIZED)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALOBLFUNDINGAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALINSTITUTIONOBL)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALINSTOBLFUNDIAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALAPPLMERGEAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALMERGEAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALMERGEFUNDIAMNT)) + "</td>";
        str += "<td align=\"right\" style=\"font-size:smaller;\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALFUNDIAMNT)) + "</td>";
        str += "</tr>";

        // Summary line from the first row of table 3; this throws if table 3 has no rows.
        str += "<tr><td align=\"left\" colspan=13 style=\"color:Blue;\">Maximum Funding amount: Rs.<b>" + ds.Tables[3].Rows[0]["TOTALAMNTS"].ToString() + " </b>on<b> " + ds.Tables[3].Rows[0]["maxdate"].ToString() + "</b> Unique Number Of Funding Clients: <b>" + ds.Tables[3].Rows[0]["UNIQUECLIENTS"].ToString() + "</b></td></tr>";

        str += "</table>";
        display.InnerHtml = str;

        // Export rows for the last group total and the grand total, added after every detail row
        // so they come last.
        DataRow dr2 = dtExport.NewRow();
        dr2["Party Name"] = "Total";
        dr2["Obligation"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal((TOTALOBLI)));
        dr2["Ledger Baln."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALLEDGER));
        dr2["Unutilised Cash Mrgn."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALUNUTILIZED));
        dr2["Obl. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALOBLFUNDINGAMNT));
        dr2["Institution Obl."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALINSTITUTIONOBL));
        dr2["Institution Obl. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALINSTOBLFUNDIAMNT));
        dr2["Mrgn. Appl"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALAPPLMERGEAMNT));
        dr2["Mrgn Dep."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALMERGEAMNT));
        dr2["Mrgn. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALMERGEFUNDIAMNT));
        dr2["Total Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(TOTALFUNDIAMNT));

        DataRow dr3 = dtExport.NewRow();
        dr3["Party Name"] = "Grand Total";
        dr3["Obligation"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal((MAINTOTALOBLIGATION)));
        dr3["Ledger Baln."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALLEDGER));
        dr3["Unutilised Cash Mrgn."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALUNUTILIZED));
        dr3["Obl. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALOBLFUNDINGAMNT));
        dr3["Institution Obl."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALINSTITUTIONOBL));
        dr3["Institution Obl. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALINSTOBLFUNDIAMNT));
        dr3["Mrgn. Appl"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALAPPLMERGEAMNT));
        dr3["Mrgn Dep."] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALMERGEAMNT));
        dr3["Mrgn. Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALMERGEFUNDIAMNT));
        dr3["Total Funding"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(MAINTOTALFUNDIAMNT));


        dtExport.Rows.Add(dr2);
        dtExport.Rows.Add(dr3);
        this.ViewState["EXPORTSUMMARY"] = dtExport;
    }


    /// <summary>
    /// Looks up the display name of the user's last segment for the current company and stores it
    /// in SEGMENT in square brackets.
    /// </summary>
    private void SEGMENTNAME()
    {
        // The derived table gives each company exchange a Comp label: the exchange short name
        // joined to the segment id with '-', or exch_membershiptype when that join is null. Only
        // labels that match the segment name of userlastsegment are kept, and quotes in the
        // company id are doubled before it is placed in the SQL text.
        DataTable SEGDT = oDBEngine.GetDataTable("(select exch_compId,exch_internalId,isnull((select exh_shortName from tbl_master_Exchange where exh_cntId=tbl_master_companyExchange.exch_exchId)+'-'+exch_segmentId,exch_membershiptype) as Comp from tbl_master_companyExchange where exch_compid='" + Session["LastCompany"].ToString().Replace("'", "''") + "') as D", "*", "Comp in(select seg_name from tbl_master_segment where seg_id=" + Convert.ToInt32(Session["userlastsegment"].ToString()) + ")");
        if (SEGDT.Rows.Count > 0)
        {
            // Column index 2 is Comp, the third column of the derived table; only the first
            // matching row is used.
            SEGMENT = "[" + SEGDT.Rows[0][2].ToString() + "]";
        }
    }

    /// <summary>
    /// Builds header and footer tables for the saved export table and hands them to the Excel or
    /// PDF exporter, depending on the export dropdown.
    /// </summary>
    private void export()
    {
        // Needs the DataSet and EXPORTSUMMARY saved by an earlier Show; without them the ViewState
        // reads return null.
        ds = (DataSet)this.ViewState["dataset"];
        SEGMENT = null;
        SEGMENTNAME();
        dtExport = (DataTable)this.ViewState["EXPORTSUMMARY"];
        SEGMENTNAME();
        dtReportHeader = new DataTable();
        dtReportFooter = new DataTable();
        // Company name lookup by internal id; the header line below assumes at least one row comes
        // back.
        DataTable DT = oDBEngine.GetDataTable("tbl_master_company", "cmp_Name", " cmp_internalId='" + Session["LastCompany"].ToString().Replace("'", "''") + "'");

        // Header rows in order: company name, report title with segment, month and year, then
        // three blank rows.
        dtReportHeader.Columns.Add(new DataColumn("Header", typeof(string)));
        DataRow dr = dtReportHeader.NewRow();
        dr[0] = DT.Rows[0][0].ToString();
        dtReportHeader.Rows.Add(dr);

        DataRow dr5 = dtReportHeader.NewRow();
        // When SEGMENTNAME() finds no match, SEGMENT is null and the title shows nothing after
        // "Segment".
        dr5[0] = "Monthly Disclosure Of Client Funding:Segment " + SEGMENT + "  Report For Month :" + ddlMonth.SelectedItem.Text.ToString().Trim() + " Year : " + HttpContext.Current.Session["LastFinYear"] + "";
        dtReportHeader.Rows.Add(dr5);

        DataRow dr1 = dtReportHeader.NewRow();
        dtReportHeader.Rows.Add(dr1);

        DataRow dr2 = dtReportHeader.NewRow();
        dtReportHeader.Rows.Add(dr2);

        DataRow dr6 = dtReportHeader.NewRow();
        dtReportHeader.Rows.Add(dr6);


        //Footer
        dtReportFooter.Columns.Add(new DataColumn("Footer", typeof(string)));

        // Footer rows in order: two blank rows, the end-of-report marker, then the same maximum
        // funding line the HTML shows from table 3.
        DataRow drf1 = dtReportFooter.NewRow();
        dtReportFooter.Rows.Add(drf1);

        DataRow drf2 = dtReportFooter.NewRow();
        dtReportFooter.Rows.Add(drf2);
        DataRow drf3 = dtReportFooter.NewRow();
        drf3[0] = "* * *  End Of Report * * *   ";
        dtReportFooter.Rows.Add(drf3);

        DataRow drf4 = dtReportFooter.NewRow();
        drf4[0] = "Maximum Funding amount: Rs." + ds.Tables[3].Rows[0]["TOTALAMNTS"].ToString() + " on " + ds.Tables[3].Rows[0]["maxdate"].ToString() + " Unique Number Of Funding Clients:" + ds.Tables[3].Rows[0]["UNIQUECLIENTS"].ToString() + "";
        dtReportFooter.Rows.Add(drf4);

        // "E" exports to Excel and "P" to PDF; any other dropdown value produces no export.
        if (ddlExport.SelectedItem.Value == "E")
        {
            objExcel.ExportToExcelforExcel(dtExport, "Monthly Disclosure Of Client Funding", "Grand Total", dtReportHeader, dtReportFooter);
        }
        else if (ddlExport.SelectedItem.Value == "P")
        {
            objExcel.ExportToPDF(dtExport, "Monthly Disclosure Of Client Funding", "Grand Total", dtReportHeader, dtReportFooter);
        }
    }

    /// <summary>
    /// Alternating row colour: even counters get #fff0f5 and odd ones White, so the first client
    /// row (counter 1) is white.
    /// </summary>
    protected string GetRowColor(int i)
    {
        if (i % 2 == 0)
        {
            return "#fff0f5";
        }
        else
        {
            return "White";
        }
    }
    /// <summary>
    /// Runs the export as soon as the export dropdown changes, provided the session is still
    /// active.
    /// </summary>
    protected void ddlExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            return;
        }
        export();
    }

    /// <summary>
    /// Sends the file at savefilepath as an attachment; nothing happens if the file does not exist.
    /// </summary>
    protected void DownloadFile()
    {
        // The path is resolved one level above the page's folder, which matches where
        // fn_FUNDINGREPORT() writes the file.
        string strpath = Server.MapPath("..\\" + savefilepath);
        FileInfo fi = new FileInfo(strpath);
        if (fi.Exists)
        {
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + fi.Name);

            Response.AddHeader("Content-Length", fi.Length.ToString());
            Response.ContentType = "application/octet-stream";
            // Flush sends the headers before the file body; Response.End then stops the request so
            // no page markup follows the file.
            Response.Flush();
            Response.WriteFile(fi.FullName);
            Response.End();
        }
    }
    /// <summary>
    /// Absolute file path for the batch file written by fn_FUNDINGREPORT(), built alongside the
    /// relative savefilepath.
    /// </summary>
    string path;
    /// <summary>
    /// Writes a comma-separated batch file from the saved result set, records it with
    /// sp_Insert_ExportFiles, then sends it to the browser.
    /// </summary>
    private void fn_FUNDINGREPORT()
    {
        ds = (DataSet)this.ViewState["dataset"];
        // The file name comes from the first row of table 0 as filetype_BatchDate.TBatchNumber;
        // for example, filetype A, BatchDate B and BatchNumber 7 give A_B.T7. The relative form is
        // stored in the database and used by DownloadFile().
        savefilepath = "ExportFiles/FUNDINGREPORT/" + ds.Tables[0].Rows[0]["filetype"].ToString() + '_' + ds.Tables[0].Rows[0]["BatchDate"].ToString() + '.' + "T" + ds.Tables[0].Rows[0]["BatchNumber"].ToString();
        path = Server.MapPath("../ExportFiles/FUNDINGREPORT/") + ds.Tables[0].Rows[0]["filetype"].ToString() + '_' + ds.Tables[0].Rows[0]["BatchDate"].ToString() + '.' + "T" + ds.Tables[0].Rows[0]["BatchNumber"].ToString();
        
        // Creates both folder levels if they are missing, so StreamWriter does not fail on a
        // missing directory.
        if (!Directory.Exists(Server.MapPath("../ExportFiles")))
        {
            Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
        }
        if (!Directory.Exists(Server.MapPath("../ExportFiles/FUNDINGREPORT")))
        {
            Directory.CreateDirectory(Server.MapPath("../ExportFiles/FUNDINGREPORT"));
        }
        // Passing false overwrites an existing file with the same name instead of appending to it.
        using (StreamWriter outputFile = new StreamWriter(path, false))
        {
            int count;
            int i;
            // Writes every table except the last two; with the four tables the summary uses, that
            // means tables 0 and 1.
            for (count = 0; count < ds.Tables.Count - 2; count++)
            {
                int icount = ds.Tables[count].Columns.Count;
                foreach (DataRow dr7 in ds.Tables[count].Rows)
                {
                    // Fields are joined by commas and null fields stay empty but keep their
                    // separator: (A, null, C) gives "A,,C", and (A, B, null) gives "A,B,". Values
                    // are written as their plain text.
                    for (i = 0; i < icount; i++)
                    {
                        if (!Convert.IsDBNull(dr7[i]))
                        {
                            if (i == icount - 1)
                            {
                                outputFile.Write(dr7[i]);
                            }
                            else
                            {
                                outputFile.Write(dr7[i] + ",");
                            }
                        }
                        else if (i != icount - 1)
                        {
                            outputFile.Write(",");
                        }
                    }
                    // One line per data row; tables follow each other with no separator or header
                    // line.
                    outputFile.Write(outputFile.NewLine);
                }
            }
        }
        string connectionstring = ConfigurationSettings.AppSettings["DBConnectionDefault"];
        using (SqlConnection connect = new SqlConnection(connectionstring))
        {
            connect.Open();
            SqlCommand cmd;
            // Records the file's segment, a fixed file type, filetype name, user, batch number and
            // relative path after the file has been fully written.
            cmd = new SqlCommand("[sp_Insert_ExportFiles]", connect);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@segid", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@file_type", "FUNDINGREPORT");
            cmd.Parameters.AddWithValue("@file_name", ds.Tables[0].Rows[0]["filetype"].ToString());
            cmd.Parameters.AddWithValue("@userid", HttpContext.Current.Session["userid"]);
            cmd.Parameters.AddWithValue("@batch_number", ds.Tables[0].Rows[0]["BatchNumber"].ToString());
            cmd.Parameters.AddWithValue("@file_path", savefilepath);
            cmd.CommandTimeout = 0;

            cmd.ExecuteNonQuery();
            connect.Close();
        }
        // The file is sent only after it is written and recorded, so the download always comes
        // from the finished file.
        DownloadFile();
    }
    /// <summary>
    /// Generate button: builds the batch file and sends it, unless the session has expired.
    /// </summary>
    protected void btngenerate_Click(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            return;
        }
        fn_FUNDINGREPORT();
    }
}
