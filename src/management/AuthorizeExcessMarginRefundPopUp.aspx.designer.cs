public partial class management_AuthorizeExcessMarginRefundPopUp
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl display;
}
