<%@ Page Language="C#" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e) { Response.Redirect("~/Templates/RelatePlus/Pages/Start.aspx?id=1"); }
</script>
