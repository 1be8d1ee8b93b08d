<%@ Page Language="C#" AutoEventWireup="true" Inherits="CaldaBex.Update" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>升级 CaldaBex 数据库</title>
</head>
<body>
    <h1>升级 CaldaBex 数据库</h1>
    <form id="postForm" runat="server">
        <p>系统数据库版本：<asp:Label ID="currVer" runat="server" /></p>
        <p><asp:Button ID="btnUpdate" runat="server" Text="升级数据库" OnClick="btnUpdate_Click" /></p>
        <p><asp:Label ID="msg" runat="server" /></p>
    </form>
</body>
</html>
