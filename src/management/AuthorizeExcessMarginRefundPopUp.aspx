<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_AuthorizeExcessMarginRefundPopUp" %>
<!DOCTYPE html>
<html>
<head><title>Excess Margin Refund: Stocks</title></head>
<body>
    <div id="display" runat="server"></div>
</body>
</html>
