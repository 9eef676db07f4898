<%@ Page Language="C#" Inherits="LormeVexServer.PageBase" %>
<!DOCTYPE html>
<html>
<head><title>Page <%= CurrentPageLink %></title></head>
<body>
    <h1>Page <%= CurrentPageLink %></h1>
    <zensarex:VisitTracker runat="server" TrackingHandlerUrl="~/zensarex/track.gif" />
</body>
</html>
