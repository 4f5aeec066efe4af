<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_MONTHLYDISCLOSURE" %>
<%@ Register Assembly="WebStubs" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head>
    <title>Monthly Disclosure Of Client Funding</title>
    <script type="text/javascript">
        var lastRow;
        function SignOff() { location.href = '../SignIn.axd'; }
        function Page_Load() { document.getElementById('display').style.display = 'none'; }
        function display() { document.getElementById('display').style.display = 'block'; }
        function NoRecord() { alert('No Record Found!'); }
        function heightlight(id) {
            if (lastRow) lastRow.style.backgroundColor = lastRow.id.split('&')[1];
            lastRow = document.getElementById(id);
            lastRow.style.backgroundColor = '#ffe4b5';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        Date <dxe:ASPxDateEdit ID="dtFor" runat="server" />
        Month <asp:DropDownList ID="ddlMonth" runat="server" />
        Obligation above <input id="txtAmnt" runat="server" type="text" value="0" />
        <asp:Button ID="btn_show" runat="server" Text="Show" OnClick="btn_show_Click" />
        Export <asp:DropDownList ID="ddlExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlExport_SelectedIndexChanged">
            <asp:ListItem Text="" Value="" />
            <asp:ListItem Text="Excel" Value="E" />
            <asp:ListItem Text="PDF" Value="P" />
        </asp:DropDownList>
        <asp:Button ID="btngenerate" runat="server" Text="Generate File" OnClick="btngenerate_Click" />
        <div id="display" runat="server"></div>
    </form>
</body>
</html>
