using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;

public partial class management_MONTHLYDISCLOSURE
{
    protected ASPxDateEdit dtFor;
    protected DropDownList ddlMonth;
    protected HtmlInputText txtAmnt;
    protected Button btn_show;
    protected DropDownList ddlExport;
    protected Button btngenerate;
    protected HtmlGenericControl display;
}
