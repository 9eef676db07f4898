<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.MyCard" %>
<div class="mycard"><asp:HyperLink ID="hlMyCard" runat="server"><asp:Image ID="imgPortrait" runat="server" /> <asp:Literal ID="litName" runat="server" /></asp:HyperLink></div>
