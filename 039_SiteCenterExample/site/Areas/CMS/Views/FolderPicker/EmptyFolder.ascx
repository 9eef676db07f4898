<%@ Control Language="C#" %>
<p class="folder-empty">This folder is empty.</p>
