<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Base.PageBase" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1>Videos</h1>
    <ul><li><a href="/Templates/RelatePlus/Pages/VideoPlayer.aspx?id=9&amp;videoId=1">Kite surfing</a></li><li><a href="/Templates/RelatePlus/Pages/VideoPlayer.aspx?id=9&amp;videoId=2">Raw footage</a></li></ul>
</asp:Content>
