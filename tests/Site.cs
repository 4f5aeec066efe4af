using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// A browser on the site that ./start.sh serves, signed in through the sign-in stand-in unless told not to.
/// </summary>
public class Site
{
    public const string Root = "http://127.0.0.1:8080";
    public const string Database = "Data Source=127.0.0.1,14330;Initial Catalog=program;User ID=program;Password=program";
    readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

    public Site(int finYearStart = 2026, bool signedIn = true)
    {
        if (signedIn) Get("/SignIn.axd?userid=1&LastCompany=COR0001&usersegid=1&ExchangeSegmentID=1&userlastsegment=1&LastFinYear=" + finYearStart + "-" + (finYearStart + 1)
            + "&FinYearStart=" + finYearStart + "-04-01&FinYearEnd=" + (finYearStart + 1) + "-03-31");
    }

    public string Get(string path)
    {
        return client.GetStringAsync(Root + path).Result;
    }

    /// <summary>
    /// Posts the page's form as a browser does: its hidden fields, then the given fields and file.
    /// </summary>
    public HttpResponseMessage Post(string path, string page, Dictionary<string, string> fields, string fileField = null, string fileName = null, byte[] file = null)
    {
        var form = new MultipartFormDataContent();
        foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
        {
            if (!fields.ContainsKey(m.Groups[1].Value)) form.Add(new StringContent(WebUtility.HtmlDecode(m.Groups[2].Value)), m.Groups[1].Value);
        }
        foreach (var field in fields) form.Add(new StringContent(field.Value), field.Key);
        if (file != null) form.Add(new ByteArrayContent(file), fileField, fileName);
        return client.PostAsync(Root + path, form).Result;
    }

    /// <summary>
    /// The value of the page's text box or text area with this id.
    /// </summary>
    public static string Field(string page, string id)
    {
        var m = Regex.Match(page, "<input [^>]*id=\"" + id + "\"[^>]*>|<textarea [^>]*id=\"" + id + "\">\\r?\\n?([^<]*)<");
        Assert.True(m.Success, id + " is not on the page");
        return WebUtility.HtmlDecode(m.Groups[1].Value + Regex.Match(m.Value, "^<input [^>]*value=\"([^\"]*)\"").Groups[1].Value);
    }
}
