<%@ Control Language="C#" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages" %>
<% RecentlyChangedPagesData data = (RecentlyChangedPagesData)Model; %>
<form method="post" action="<%= Url.Action("SaveSettings", new { gadgetId = data.GadgetId }) %>">
    <p><label>Pages to show <input type="text" name="SmallNumberOfItems" value="<%= data.Settings.SmallNumberOfItems %>" /></label></p>
    <p><label>Pages to show when enlarged <input type="text" name="LargeNumberOfItems" value="<%= data.Settings.LargeNumberOfItems %>" /></label></p>
    <p><label><input type="checkbox" name="ShowCurrentUserDefault" value="true" <%= data.Settings.ShowCurrentUserDefault ? "checked=\"checked\"" : "" %> /> Show my changes first</label>
       <input type="hidden" name="ShowCurrentUserDefault" value="false" /></p>
    <input type="submit" value="Save" />
</form>
