/*
 * Imports an uploaded bank text file of pay-in and pay-out lines as cash/bank entries for the
 * clearing bank account chosen on the page. Page_Load checks the session, sets both date pickers
 * and binds the bank list from master_mainaccount for the session's company and segment. On save,
 * the upload is stored under SaveCSV and copied under SaveCSVsql. ReadFile keeps matching lines in
 * strBuilder, WriteNewFile writes them pipe-delimited to a "_part" file, and ImportFile hands that
 * file's path to SP_INSUP_BSEFUNDFILES and sends the returned rows as XML to
 * xmlCashBankInsertFor_MultipleDate. The working files are then deleted.
 */
using System;
using System.Configuration;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using EntityLayer.CommonELS;
using DataAccessLayer;
using System.IO;
using DevExpress.Web.ASPxEditors;

public partial class management_Closingrateiframe : System.Web.UI.Page
{
    protected HtmlHead Head1;
    protected Label importstatus;
    protected ASPxDateEdit dtfrom;
    protected ASPxDateEdit dtTo;
    protected FileUpload BK01File;
    protected DropDownList ddlBank;
    protected TextBox txtBank_hidden;
    protected HiddenField hdnChk;
    protected Button BtnSave;
    protected Panel Panelmain;
    protected HtmlForm form1;

    /// <summary>
    /// Parallel parameter arrays for SQLProcedures.SelectProcedureArr, where index i of each array
    /// describes one parameter; ImportFile fills only the first ten of the twenty slots.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    string FileName = string.Empty;
    string readline = string.Empty;
    /// <summary>
    /// Collects the lines that pass ReadFile's filter, each ending in a newline from AppendLine;
    /// WriteNewFile turns this text into the "_part" file.
    /// </summary>
    StringBuilder strBuilder = new StringBuilder();
    string txtNewFilePath = string.Empty;
    /// <summary>
    /// Built from the DBConnectionDefault app setting, the same connection string ImportFile opens
    /// directly for its second procedure call.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();
    /// <summary>
    /// Refilled on every Page_Load, postbacks included, so ImportFile's row check reflects the
    /// current session company and segment.
    /// </summary>
    DataTable dt2 = new DataTable();

    string datetime = "";
    string FromDate = "";
    string ToDate = "";

    string FinYearStart = "";
    string FinYearEnd = "";
    DateTime Currentdate = DateTime.MinValue;
    DateTime DStartDate = DateTime.MinValue;
    DateTime DEndTime = DateTime.MinValue;
    string strbankname = "";

    string uid;
    string path1;
    string path_uid;

    protected void Page_Load(object sender, EventArgs e)
    {
        // With no user in session the page only registers the client SignOff script and returns,
        // so neither the dates nor the bank list are loaded.
        if (Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }

        if (!IsPostBack)
        {
            date();
        }

        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");

        // The company value is quoted with apostrophes doubled, while the segment id is appended
        // unquoted. The display text is built as code, " - ", name, then the bank account number
        // in brackets.
        dt2 = oDBEngine.GetDataTable("master_mainaccount", "MainAccount_AccountCode,MainAccount_AccountCode+' - '+MainAccount_Name+' ['+MainAccount_BankAcNumber+']' as AccountNumber", "mainaccount_bankcashtype='Bank' and mainaccount_bankaccounttype='Clearing' and mainaccount_bankcompany='" + HttpContext.Current.Session["LastCompany"].ToString().Replace("'", "''") + "' and  mainaccount_exchangesegment=" + HttpContext.Current.Session["usersegid"].ToString().Trim());

        // Binding only on the first load keeps the user's dropdown selection on postback;
        // rebinding would reset it.
        if (!IsPostBack)
        {
            ddlBank.DataSource = dt2;
            ddlBank.DataTextField = "AccountNumber";
            ddlBank.DataValueField = "MainAccount_AccountCode";
            ddlBank.DataBind();
        }
    }

    private void date()
    {
        dtfrom.EditFormatString = oconverter.GetDateFormat("Date");
        // Both pickers start at the database server's current date; the round trip through
        // ToShortDateString drops the time part.
        dtfrom.Value = Convert.ToDateTime((oDBEngine.GetDate()).ToShortDateString());
        dtTo.EditFormatString = oconverter.GetDateFormat("Date");
        dtTo.Value = Convert.ToDateTime((oDBEngine.GetDate()).ToShortDateString());
    }

    protected void BtnSave_Click(object sender, EventArgs e)
    {
        try
        {
            // If any check fails nothing is imported and no message is set. A null date value
            // throws on ToString, which the catch below reports in importstatus.
            if (BK01File.PostedFile.ContentLength > 0 && ddlBank.SelectedValue != "" && dtfrom.Value.ToString() != "" && dtTo.Value.ToString() != "")
            {
                System.IO.Path.GetFullPath(BK01File.PostedFile.FileName);
                // GetFileName keeps only the name, dropping any client-side directory sent with
                // the upload.
                FileName = System.IO.Path.GetFileName(BK01File.PostedFile.FileName);
                // SaveCSV is joined by plain concatenation, so the setting must end with a path
                // separator for the file to land inside that folder.
                string FilePath1 = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);
                BK01File.PostedFile.SaveAs(FilePath1);

                FileInfo FICSV = new FileInfo(FilePath1);
                // The copy under SaveCSVsql is the one read by ReadFile; the filtered copy under
                // the same folder is the path later passed to the stored procedure.
                string FilePath2 = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);
                System.IO.File.Copy(FilePath1, FilePath2, true);

                if (IsValidFile(FICSV))
                {

                    using (StreamReader TFile = new StreamReader(FilePath2))
                    {
                        FileName = System.IO.Path.GetFileName(BK01File.PostedFile.FileName);
                        path_uid = FilePath2;
                        ReadFile(FilePath2);
                        // WriteNewFile sets newFName and txtNewFilePath, so it has to run before
                        // the next two lines, which read them.
                        WriteNewFile(FileName, uid);
                        // FilePath1 now names the filtered copy in SaveCSV, so the delete further
                        // down removes that copy; the original upload is removed through FICSV
                        // instead.
                        FilePath1 = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + newFName);
                        System.IO.File.Copy(txtNewFilePath, FilePath1, true);


                        FilePath2 = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);
                        // path1 resolves to the same location as txtNewFilePath, so this copy
                        // rewrites the "_part" file with its own contents from SaveCSV.
                        path1 = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], newFName);
                        System.IO.File.Copy(FilePath1, path1, true);
                        TFile.Dispose();
                        TFile.Close();
                        BK01File.FileContent.Dispose();
                    }

                    // Called after the using block has closed the readers on the copied file.
                    ImportFile(path1);
                    if (System.IO.File.Exists(FICSV.FullName))
                    {
                        System.IO.File.Delete(FICSV.FullName);
                    }
                    if (System.IO.File.Exists(FilePath1))
                    {
                        System.IO.File.Delete(FilePath1);
                    }
                    if (System.IO.File.Exists(path1))
                    {
                        System.IO.File.Delete(path1);
                    }
                    if (System.IO.File.Exists(FilePath2))
                    {
                        System.IO.File.Delete(FilePath2);
                    }

                }
            }
        }
        catch (Exception ex)
        {
            // The exception text is shown ahead of the generic retry message.
            importstatus.Text = ex.Message + "<br>";
            importstatus.Text += "Error importing. Please try again";
        }
    }

    private bool IsValidFile(FileInfo FICSV)
    {

        // Sets the status label and rejects the file when its full path is empty.
        if (FICSV.FullName.Length <= 0)
        {
            importstatus.Text = "No File Selected!";
            return false;
        }
        return true;
    }

    public void ClearArray()
    {
        // Each call clears Length - 1 elements from index 0, that is, indices 0 through 18 of the
        // 20-element arrays.
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }

    protected void ImportFile(string path1)
    {
        try
        {
            if (dt2 != null)
            {
                if (dt2.Rows.Count > 0)
                {
                    // The bank account code comes from the dropdown's value, while the bank name
                    // sent to the second procedure comes from txtBank_hidden.
                    strbankname = ddlBank.SelectedValue;
                    FromDate = dtfrom.Value.ToString();
                    ToDate = dtTo.Value.ToString();
                    ClearArray();
                    InputName[0] = "Module";
                    InputName[1] = "ModifyUser";
                    InputName[2] = "ExcSegmt";
                    InputName[3] = "ExchangeSegmentID";
                    InputName[4] = "CashBankAccount";
                    InputName[5] = "FilePath";
                    InputName[6] = "ExchangeTrades_CompanyID";
                    InputName[7] = "FinYear";
                    InputName[8] = "FromDate";
                    InputName[9] = "ToDate";


                    InputType[0] = "V";
                    InputType[1] = "I";
                    InputType[2] = "I";
                    InputType[3] = "I";
                    InputType[4] = "V";
                    InputType[5] = "V";
                    InputType[6] = "V";
                    InputType[7] = "V";
                    InputType[8] = "V";
                    InputType[9] = "V";

                    InputValue[0] = "InsertTradeData";
                    InputValue[1] = Session["userid"].ToString();
                    InputValue[2] = HttpContext.Current.Session["usersegid"].ToString().Trim();
                    InputValue[3] = HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim();
                    InputValue[4] = strbankname;
                    InputValue[5] = path1.Trim();
                    InputValue[6] = HttpContext.Current.Session["LastCompany"].ToString().Trim();
                    InputValue[7] = HttpContext.Current.Session["LastFinYear"].ToString().Trim();
                    InputValue[8] = FromDate;
                    InputValue[9] = ToDate;

                    // The upload path, user, segment, company, financial year and date range go to
                    // the procedure as one named parameter per index, with module
                    // "InsertTradeData".
                    DataTable dtTmpTrans = SQLProcedures.SelectProcedureArr("[SP_INSUP_BSEFUNDFILES]", InputName, InputType, InputValue);
                    if (dtTmpTrans.Rows.Count > 0)
                    {


                        // Only the first returned row's instrument date is used. Formatting it as
                        // yyyy-MM-dd and parsing it back drops any time part, so Currentdate
                        // compares by day.
                        if (dtTmpTrans.Rows[0]["CashBank_InstrumentDate1"].ToString() != "")
                        {
                            datetime = Convert.ToDateTime(dtTmpTrans.Rows[0]["CashBank_InstrumentDate1"].ToString()).ToString("yyyy-MM-dd");
                            Currentdate = Convert.ToDateTime(datetime);
                        }
                        else
                        {
                            datetime = "";
                        }

                        if (HttpContext.Current.Session["FinYearStart"].ToString() != "")
                        {
                            FinYearStart = Convert.ToDateTime(HttpContext.Current.Session["FinYearStart"].ToString()).ToString("yyyy-MM-dd");
                            DStartDate = Convert.ToDateTime(FinYearStart);
                        }
                        else
                        {
                            FinYearStart = "";
                        }

                        if (HttpContext.Current.Session["FinYearEnd"].ToString() != "")
                        {
                            FinYearEnd = Convert.ToDateTime(HttpContext.Current.Session["FinYearEnd"].ToString()).ToString("yyyy-MM-dd");
                            DEndTime = Convert.ToDateTime(FinYearEnd);
                        }
                        else
                        {
                            FinYearEnd = "";
                        }

                        // BRS is set only when all three dates were found; otherwise it keeps its
                        // default of 0. An instrument date equal to FinYearEnd gives 0, and one a
                        // day later gives 1.
                        if (Currentdate != DateTime.MinValue && DStartDate != DateTime.MinValue && DEndTime != DateTime.MinValue)
                        {
                            if ((Currentdate >= DStartDate) && (Currentdate <= DEndTime))
                            {
                                BRS = 0;
                            }
                            else
                            {
                                BRS = 1;
                            }
                        }

                        // The whole result table is passed to the second procedure as a single XML
                        // string.
                        string x = oconverter.ConvertDataTableToXML(dtTmpTrans);
                        string strConn2 = System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"];
                        using (SqlConnection conn = new SqlConnection(strConn2))
                        {
                            conn.Open();
                            SqlCommand cmd = new SqlCommand("xmlCashBankInsertFor_MultipleDate", conn);
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@cashBankData", x);
                            cmd.Parameters.AddWithValue("@createuser", Session["userid"].ToString());
                            cmd.Parameters.AddWithValue("@finyear", Session["LastFinYear"].ToString());
                            cmd.Parameters.AddWithValue("@compID", HttpContext.Current.Session["LastCompany"].ToString().Trim());
                            cmd.Parameters.AddWithValue("@CashBankName", txtBank_hidden.Text);
                            // When the first row had no instrument date, @TDate is sent as
                            // database null.
                            cmd.Parameters.AddWithValue("@TDate", datetime == "" ? (object)DBNull.Value : Convert.ToDateTime(datetime).ToString("yyyy-MM-dd"));
                            cmd.Parameters.AddWithValue("@BRS", BRS);
                            cmd.ExecuteNonQuery();
                            conn.Close();
                        }

                        // The success alert is registered only when the first procedure returned
                        // rows; an empty result produces no message.
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Import Successfully!');</script>");

                    }
                }


                else
                {
                    // Reached when dt2 exists but holds no rows, meaning no clearing bank account
                    // was found for this company and segment.
                    if (dt2.Rows.Count == 0 || dt2 == null)
                    {
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript3", "<script language='javascript'>alert('Please enter bank!');</script>");
                    }
                    else if (ddlBank.SelectedValue == "")
                    {
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript3", "<script language='javascript'>alert('Please enter bank!');</script>");
                    }

                    // The file check runs independently of the bank checks; when both fail, the
                    // alerts share the key "PageScript3", so only the first one registered
                    // appears.
                    if (BK01File.FileContent.Length == 0)
                    {
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript3", "<script language='javascript'>alert('Selected File Cannot Be Blank!');</script>");
                    }
                }
            }

        }
        catch (Exception ex)
        {
            importstatus.Text = ex.Message + "<br>";
            importstatus.Text += "Error importing. Please try again";
        }
    }

    protected void ReadFile(string txtFilePath)
    {
        int i = 0;
        // Two readers walk the same file line by line: TFile drives the loop and strReader
        // supplies the line examined. Each advances one line per pass, so they stay aligned.
        using (strReader = File.OpenText(txtFilePath))
        using (StreamReader TFile = new StreamReader(txtFilePath))
        {
            while (TFile.ReadLine() != null)
            {
                i += 1;
                readline = strReader.ReadLine();
                // Length 17 is the minimum for Substring(11, 6), since 11 + 6 = 17. A blank or
                // whitespace-only line is skipped before any substring is taken, and the first two
                // characters must parse as a number; for example "12" passes and "AB" does not.
                if ((CountNonSpaceChar(readline) != 0) && readline.Length >= 17 && IsNumeric(readline.Substring(0, 2)))
                {
                    if (readline.Substring(11, 6) == "PAYOUT" || readline.Substring(11, 6) == "PAY-IN")
                    {
                        strBuilder.AppendLine(readline);
                    }
                }
            }
            TFile.Dispose();
            TFile.Close();
            strReader.Dispose();
            strReader.Close();

        }

    }

    protected void WriteNewFile(string FName, string uid)
    {
        string output = null;
        // newFName is stored in the field because BtnSave_Click builds the later copy and delete
        // paths from it.
        newFName = FName + "_part";
        txtNewFilePath = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], newFName);
        try
        {
            // Any exception while creating or writing the file is caught and discarded, so the
            // caller goes on to copy txtNewFilePath either way.
            StreamWriter objSW = new StreamWriter(txtNewFilePath);
            output = strBuilder.ToString();

            // Repeated halving collapses any run of spaces to one. For example, six spaces become
            // three, then two, then one, so "A      B" ends as "A B" and then "A|B".
            while (output.IndexOf("  ") != -1)
            {
                output = output.Replace("  ", " ");
            }
            // Line breaks are not spaces, so each kept line stays on its own line. A leading or
            // trailing space on a line becomes a leading or trailing "|".
            output = output.Replace(" ", "|");
            objSW.Write(output);

            objSW.Close();
        }
        catch (Exception)
        {
        }
    }
    string newFName;

    private StreamReader strReader;

    /// <summary>
    /// Parses with Convert.ToDecimal after trimming and treats any exception as not numeric.
    /// </summary>
    public bool IsNumeric(string Value)
    {
        try
        {
            Convert.ToDecimal(Value.Trim());
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Counts characters for which Char.IsWhiteSpace is false; for "  A " the count is 1, so
    /// ReadFile only checks it against zero.
    /// </summary>
    private static int CountNonSpaceChar(string Value)
    {
        int CountOfNonSpaceChar = 0;
        foreach (var item in Value)
        {
            if (Char.IsWhiteSpace(item) == false)
            {
                CountOfNonSpaceChar++;
            }
        }
        return CountOfNonSpaceChar;

    }
    int BRS;
}
