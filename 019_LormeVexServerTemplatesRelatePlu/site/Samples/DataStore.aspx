<%@ Page Language="C#" %>
<%@ Import Namespace="LormeVexServer.Sample.DynamicDataStoreEntity" %>
<script runat="server">
    // The dynamic data store sample: CMS page entities added, read, changed (on a writable clone),
    // removed and listed through CMSPageEntityHandler (?action=add|get|update|remove|list|find).
    string Show(CMSPageEntity entity)
    {
        return entity == null ? "none" : string.Format("id={0} page={1} language={2} work={3} status={4} readonly={5}",
            entity.ID, entity.PageGuid, entity.PageLanguage, entity.PageWorkID, entity.Status, entity.IsReadOnly);
    }

    string Result
    {
        get
        {
            CMSPageEntityHandler handler = CMSPageEntityHandler.Instance;
            int id;
            int.TryParse(Request.QueryString["id"], out id);
            switch (Request.QueryString["action"])
            {
                case "add":
                    return Show(handler.AddEntity(new CMSPageEntity(new Guid(Request.QueryString["page"]), Request.QueryString["language"], int.Parse(Request.QueryString["work"]))));
                case "get":
                    return Show(handler.GetEntity(id));
                case "update":
                    CMSPageEntity stored = handler.GetEntity(id);
                    try
                    {
                        stored.Status = (LormeVexServer.Common.EntityStatus)Enum.Parse(typeof(LormeVexServer.Common.EntityStatus), Request.QueryString["status"]);
                        return "changed the stored entity itself";
                    }
                    catch (InvalidOperationException)
                    {
                        CMSPageEntity clone = (CMSPageEntity)stored.CreateWritableClone();
                        clone.Status = (LormeVexServer.Common.EntityStatus)Enum.Parse(typeof(LormeVexServer.Common.EntityStatus), Request.QueryString["status"]);
                        handler.UpdateEntity(clone);
                        return "read-only; changed a clone: " + Show(handler.GetEntity(id));
                    }
                case "remove":
                    handler.RemoveEntity(handler.GetEntity(id));
                    return "removed; " + Show(handler.GetEntity(id));
                case "find":
                    return Show(LormeVexServer.DataFactory.Instance.GetPage(new LormeVexServer.Core.PageReference(id)).GetCMSPageEntity());
                default:
                    return string.Join("\n", handler.Entities().Select(e => Show(e)).ToArray());
            }
        }
    }
</script>
<%@ Import Namespace="System.Linq" %>
<!DOCTYPE html>
<html><head><title>Dynamic data store sample</title></head>
<body><h1>Dynamic data store sample</h1><pre id="result"><%: Result %></pre></body></html>
