<%@ Control Language="C#" %>
<table class="recentlychangedpages">
    <thead><tr><th>Page</th><th>Status</th><th>Changed</th><th>By</th></tr></thead>
    <tbody><% Html.RenderPartial("RenderTableBody", Model); %></tbody>
</table>
