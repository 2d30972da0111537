<%@ Page Title="About" Language="C#" MasterPageFile="~/Site.Master" Inherits="TestEzAPI.About" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>About</h2>
    <p>TestEzAPI sends a sample order to the order API.</p>
</asp:Content>
