// Stand-in for DevExpress's ASPxDateEdit, which can't be had here: a text box that reads its
// posted text as a DateTime with EditFormatString (null when blank) and writes Value with it.
using System;
using System.Globalization;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxDateEdit : TextBox
    {
        public string EditFormatString
        {
            get { return (string)ViewState["EditFormatString"] ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern; }
            set { ViewState["EditFormatString"] = value; }
        }

        public object Value
        {
            get { return Text.Trim() == "" ? null : (object)DateTime.ParseExact(Text.Trim(), EditFormatString, CultureInfo.InvariantCulture); }
            set { Text = value == null ? "" : ((DateTime)value).ToString(EditFormatString, CultureInfo.InvariantCulture); }
        }
    }
}
