<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.NewsUserControls.RelatedTopics" %>
<%@ Register TagPrefix="uc" TagName="Topics" Src="~/Templates/RelatePlus/UserControls/ForumUserControls/Topics.ascx" %>
<div class="relatedtopics"><uc:Topics ID="ucTopics" runat="server" /></div>
