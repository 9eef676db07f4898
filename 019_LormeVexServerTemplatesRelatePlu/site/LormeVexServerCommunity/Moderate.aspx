<%@ Page Language="C#" %>
<!DOCTYPE html>
<html><head><title>Community Moderate</title></head><body><h1>Community moderation mode</h1><p>The community's moderation tools are not part of this sample site.</p></body></html>
