<%@ WebHandler Language="C#" Class="LormeVexServer.Community.ImageGallery.ThumbnailHandler" %>
