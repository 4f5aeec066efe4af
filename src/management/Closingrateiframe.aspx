<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_Closingrateiframe" %>
<%@ Register Assembly="WebStubs" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Import Exchange Fund File</title>
    <script type="text/javascript">
        function SignOff() { location.href = '../SignIn.axd'; }
        function height() { if (window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px'; }
        function SetBankName() { var d = document.getElementById('ddlBank'); document.getElementById('txtBank_hidden').value = d.selectedIndex < 0 ? '' : d.options[d.selectedIndex].text; }
    </script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:Panel ID="Panelmain" runat="server">
            <asp:Label ID="importstatus" runat="server" ForeColor="Red" /><br />
            From <dxe:ASPxDateEdit ID="dtfrom" runat="server" />
            To <dxe:ASPxDateEdit ID="dtTo" runat="server" /><br />
            Bank <asp:DropDownList ID="ddlBank" runat="server" /><br />
            <asp:TextBox ID="txtBank_hidden" runat="server" style="display:none" />
            <asp:HiddenField ID="hdnChk" runat="server" />
            File <asp:FileUpload ID="BK01File" runat="server" />
            <asp:Button ID="BtnSave" runat="server" Text="Import" OnClientClick="SetBankName()" OnClick="BtnSave_Click" />
        </asp:Panel>
    </form>
</body>
</html>
