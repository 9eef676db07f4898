<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.VideoUserControls.VideoPlayer" %>
<div class="videoplayer"><h2><asp:Literal ID="litTitle" runat="server" /></h2><asp:Literal ID="litPlayer" runat="server" /></div>
