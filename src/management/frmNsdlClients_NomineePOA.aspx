<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_frmNsdlClients_NomineePOA" %>
<!DOCTYPE html>
<html>
<head><title>NSDL Client: POA and Nominee</title></head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><td>POA ID</td><td><asp:TextBox ID="txtID" runat="server" ReadOnly="true" /></td></tr>
            <tr><td>POA Name</td><td><asp:TextBox ID="txtName" runat="server" ReadOnly="true" /></td></tr>
            <tr><td>POA Detail</td><td><asp:TextBox ID="txtPOADetail" runat="server" ReadOnly="true" /></td></tr>
            <tr><td>Activation Date</td><td><asp:TextBox ID="txtActivationDate" runat="server" ReadOnly="true" /></td></tr>
            <tr><td>Nominee/Guardian</td><td><asp:TextBox ID="txtNomineeGuardianType" runat="server" ReadOnly="true" /></td></tr>
            <tr><td>Nominee/Guardian Name</td><td><asp:TextBox ID="memoNomineeGuardianName" runat="server" TextMode="MultiLine" ReadOnly="true" /></td></tr>
            <tr><td>Minor Nominee's Guardian Name</td><td><asp:TextBox ID="memoMinorNomineeGuardianName" runat="server" TextMode="MultiLine" ReadOnly="true" /></td></tr>
            <tr><td>Minor Guardian DOB</td><td><asp:TextBox ID="txtMinorGuardianDOB" runat="server" ReadOnly="true" /></td></tr>
            <tr><td>Minor Nominee DOB</td><td><asp:TextBox ID="txtMinorNomineeDOB" runat="server" ReadOnly="true" /></td></tr>
            <tr><td>Minor Nominee's Guardian Address</td><td><asp:TextBox ID="memoMinorNomineeGuardianAddress" runat="server" TextMode="MultiLine" ReadOnly="true" /></td></tr>
        </table>
    </form>
</body>
</html>
