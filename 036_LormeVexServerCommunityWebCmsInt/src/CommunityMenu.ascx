<%@ Control Language="C#" AutoEventWireup="true" Inherits="LormeVexServer.Community.Web.CmsIntegration.CommunityMenu" %>
<%@ Register TagPrefix="ComponentArt" Namespace="LormeVexServer.Common.ComponentArt.Web.UI" Assembly="LormeVexServer.Common" %>
<ComponentArt:TreeView id="treeViewSettings" runat="server" />
