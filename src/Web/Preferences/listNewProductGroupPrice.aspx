<%@ Page Language="C#" AutoEventWireup="true" CodeFile="listNewProductGroupPrice.aspx.cs" Inherits="Preferences_listNewProductGroupPrice" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Product Price Group</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Label ID="lbPermission" runat="server" />
        <asp:Panel ID="chkPermission" runat="server">
            Price Group Name: <asp:TextBox ID="txtPriceGroupName" runat="server" />
            Base on: <asp:DropDownList ID="ddListBaseOn" runat="server" />
            <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
            <asp:Button ID="btnEdit" runat="server" Text="Edit" OnClick="btnEdit_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
            <asp:Button ID="btnSaleMode" runat="server" Text="Add new sale mode" OnClick="btnSaleMode_Click" />
            <asp:Label ID="lbTable" runat="server" />
        </asp:Panel>
        <asp:Label ID="lbError" runat="server" />
    </form>
</body>
</html>
