<%@ Page Language="C#" AutoEventWireup="true" Inherits="CaldaBex.Install" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>安装 CaldaBex</title>
</head>
<body>
    <h1>安装 CaldaBex 社区</h1>
    <form id="postForm" runat="server">
        <p>管理员帐号：<asp:TextBox ID="admUid" runat="server" /></p>
        <p>管理员密码：<asp:TextBox ID="admPwd" runat="server" TextMode="Password" /></p>
        <p>管理员昵称：<asp:TextBox ID="admNick" runat="server" /></p>
        <p>管理员邮箱：<asp:TextBox ID="admMail" runat="server" /></p>
        <p><asp:Button ID="btnInstall" runat="server" Text="安装" OnClick="btnInstall_Click" /></p>
        <p><asp:Label ID="msg" runat="server" /></p>
    </form>
</body>
</html>
