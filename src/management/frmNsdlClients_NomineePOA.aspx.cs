/*
 * Fills a read-only page with one NSDL beneficiary account's power-of-attorney and
 * nominee/guardian details, keyed by the Id query-string value. Page_Load resets the shared
 * parameter arrays and runs a stored procedure for the POA data. It then queries
 * master_nsdlclients directly for nominee data and copies the first row of each result into the
 * page's controls. A section stays empty when its query returns no rows.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DevExpress.Web.ASPxGridView;
using System.Data.Sql;
using System.Data.SqlClient;

public partial class management_frmNsdlClients_NomineePOA : System.Web.UI.Page
{
    /// <summary>
    /// Parallel arrays passed to SQLProcedures.SelectProcedureArr, where index i holds one
    /// parameter's name, type code and value.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);

    protected void Page_Load(object sender, EventArgs e)
    {
        // Reset before filling so that values from an earlier call are not sent with the
        // procedure.
        ClearArr();

        InputName[0] = "ben_acc_id";
        InputType[0] = "V";
        // The page expects an Id in the query string, and both queries use it as the account
        // identifier.
        InputValue[0] = Request.QueryString["Id"].ToString();

        DataTable dt = SQLProcedures.SelectProcedureArr("sp_ShowNsdlClients_NomineePOA", InputName, InputType, InputValue);

        // Single quotes in the id are doubled before it is embedded in the filter. SQL style 106
        // renders dates as "dd Mon yyyy". The indicator maps G to Guardian, N to Nominee and any
        // other value to null.
        DataTable tab = oDBEngine.GetDataTable("master_nsdlclients", "case when NsdlClients_NomineeIndicator='G' then 'Guardian' when NsdlClients_NomineeIndicator='N' then 'Nominee' end as NsdlClients_NomineeIndicator,rtrim(ltrim(NsdlClients_NomineeName))as NsdlClients_NomineeName,rtrim(ltrim(NsdlClients_MinorNomineeGuardianName))as NsdlClients_MinorNomineeGuardianName,convert(varchar,NsdlClients_MinorDOB,106)as NsdlClients_MinorDOB,convert(varchar,NsdlClients_MinorNomineeDOB,106)as NsdlClients_MinorNomineeDOB,( rtrim(ltrim(NsdlClients_MinorNomineeGuardianAdd1)) + ' ' +rtrim(ltrim(NsdlClients_MinorNomineeGuardianAdd2)) + ' ' +rtrim(ltrim(NsdlClients_MinorNomineeGuardianAdd3)) + ' ' +rtrim(ltrim(NsdlClients_MinorNomineeGuardianAdd4)) + ' ' +rtrim(ltrim(NsdlClients_MinorNomineeGuardianPinCode)) ) as NsdlClients_MinorNomineeGuardianAddress", "nSDLClients_BenAccountID='" + InputValue[0].Replace("'", "''") + "'");

        if (dt.Rows.Count > 0)
        {
            // Only the first row is shown even if the procedure returns several.
            txtID.Text = dt.Rows[0]["nsdlCorporatePOA_POAID"].ToString();
            txtName.Text = dt.Rows[0]["nsdlCorporatePOA_ShortName"].ToString();
            txtPOADetail.Text = dt.Rows[0]["nsdlCorporatePOA_Description"].ToString();
            // The stored date is parsed from its string form and shown as dd-MMM-yyyy, in the same
            // day-month-year order as the nominee dates.
            txtActivationDate.Text = Convert.ToDateTime(dt.Rows[0]["nsdlPOAMapping_POACreationdate"].ToString()).ToString("dd-MMM-yyyy");
        }
        if (tab.Rows.Count > 0)
        {
            txtNomineeGuardianType.Text = tab.Rows[0]["NsdlClients_NomineeIndicator"].ToString();
            memoNomineeGuardianName.Text = tab.Rows[0]["NsdlClients_NomineeName"].ToString();
            memoMinorNomineeGuardianName.Text = tab.Rows[0]["NsdlClients_MinorNomineeGuardianName"].ToString();
            txtMinorGuardianDOB.Text = tab.Rows[0]["NsdlClients_MinorDOB"].ToString();
            txtMinorNomineeDOB.Text = tab.Rows[0]["NsdlClients_MinorNomineeDOB"].ToString();
            memoMinorNomineeGuardianAddress.Text = tab.Rows[0]["NsdlClients_MinorNomineeGuardianAddress"].ToString();
        }
    }
    /// <summary>
    /// Sets the cleared slots of the three parameter arrays back to null with Array.Clear.
    /// </summary>
    public void ClearArr()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }
}
