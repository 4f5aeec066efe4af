using System.Web.UI.WebControls;

public partial class management_frmNsdlClients_NomineePOA
{
    protected TextBox txtID;
    protected TextBox txtName;
    protected TextBox txtPOADetail;
    protected TextBox txtActivationDate;
    protected TextBox txtNomineeGuardianType;
    protected TextBox memoNomineeGuardianName;
    protected TextBox memoMinorNomineeGuardianName;
    protected TextBox txtMinorGuardianDOB;
    protected TextBox txtMinorNomineeDOB;
    protected TextBox memoMinorNomineeGuardianAddress;
}
