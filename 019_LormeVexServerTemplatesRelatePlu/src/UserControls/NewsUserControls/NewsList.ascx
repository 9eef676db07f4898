<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.NewsUserControls.NewsList" %>
<%@ Register TagPrefix="uc" TagName="CMSPageList" Src="~/Templates/RelatePlus/UserControls/CMSPageListControl.ascx" %>
<div class="newslist"><uc:CMSPageList ID="ucPageList" runat="server" /></div>
