<%@ Page Title="Home" Language="C#" MasterPageFile="~/Site.Master" Inherits="TestEzAPI._Default" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Welcome to TestEzAPI</h2>
    <p>Send a sample order on the <a href="1webTest.aspx">order test page</a>.</p>
</asp:Content>
