// Stand-in for the product's sign-in, which is not here: copies the request's query values
// (userid, LastCompany, usersegid, ExchangeSegmentID, LastFinYear, FinYearStart, FinYearEnd,
// userlastsegment) into the session, then goes on to ReturnUrl where one is given.
using System.Web;
using System.Web.SessionState;

public class SignInHandler : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        foreach (string key in context.Request.QueryString)
        {
            context.Session[key] = context.Request.QueryString[key];
        }
        if (context.Request.QueryString["ReturnUrl"] != null)
        {
            context.Response.Redirect(context.Request.QueryString["ReturnUrl"]);
        }
        context.Response.Write("Signed in as user " + context.Session["userid"]);
    }
}
