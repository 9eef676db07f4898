<%@ Page Language="C#" %>
<!DOCTYPE html>
<html><head><title>Community Admin</title></head><body><h1>Community admin mode</h1><p>The community's administration tools are not part of this sample site.</p></body></html>
