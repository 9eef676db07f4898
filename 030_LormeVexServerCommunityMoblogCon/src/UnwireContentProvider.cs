/*
 * Turns an incoming MMS pull notification, given as XML, into an Mms object. It reads the sender
 * and routing fields from the pull element, downloads each listed content part over HTTP or HTTPS
 * into memory, and wraps each part as image, sound, video or text content. When a SMIL
 * presentation is present, the parts are reordered to follow its par elements. OnMessageReceived
 * runs ParseMmsXml and hands the result to the base class, while the remove and send events do
 * nothing here.
 */
using System;
using System.Collections;
using System.Web;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.DocumentArchive;

namespace LormeVexServer.Community.Moblog.ContentProviders.Unwire
{
  public class UnwireContentProvider : ContentProviderBase
  {
    #region Constants
    /// <summary>
    /// Text parts are decoded with this single-byte encoding whatever charset the content server
    /// reports.
    /// </summary>
    private const string TEXT_ENCODING = "ISO-8859-1";
    #endregion
		
    /// <summary>
    /// Constructor.
    /// </summary>
    public UnwireContentProvider() {}

    /// <summary>
    /// OnRemoveMessage event occurs when a message is removed.
    /// </summary>
    /// <param name="message">The deleted message.</param>
    public override void OnRemoveMessage(IMessage message) {}

    /// <summary>
    /// OnSendMessage event occurs when a message is sent.
    /// </summary>
    /// <param name="message">The en message that is sent.</param>
    public override void OnSendMessage(IMessage message) {}
	
    /// <summary>
    /// OnMessageReceived event occurs when a mms is received.
    /// </summary>
    /// <param name="mmsXml">Mms XML document.</param>
    /// <returns>The mms object.</returns>
    public Mms OnMessageReceived(XmlDataDocument mmsXml)
    {
      // The base handler's result is cast back to Mms, so it must return an Mms or an
      // InvalidCastException follows.
      return (Mms)base.OnMessageReceived(ParseMmsXml(mmsXml));
    }

    /// <summary>
    /// Parses the Mms XML.
    /// </summary>
    /// <param name="mmsXml">Mms XML document.</param>
    /// <returns>The Mms object.</returns>
    public Mms ParseMmsXml(XmlDataDocument mmsXml)
    {
      // Lookups use direct children, so pull must be a child of the document itself. A missing
      // pull, message or content element throws XmlException, while presentation is optional.
      XmlElement pullNode = (XmlElement)mmsXml.SelectSingleNode("child::pull");
      if (pullNode == null)
      {
        throw new XmlException("Missing pull element.");
      }

      XmlElement messageNode = (XmlElement)pullNode.SelectSingleNode("child::message");
      if (messageNode == null)
      {
        throw new XmlException("Missing message element.");
      }

      XmlElement presentationNode = (XmlElement)messageNode.SelectSingleNode("child::presentation");
      XmlElement contentNode = (XmlElement)messageNode.SelectSingleNode("child::content");
      if (contentNode == null)
      {
        throw new XmlException("Missing content element.");
      }

      // If any of these four elements is absent, SelectSingleNode returns null and InnerText
      // throws NullReferenceException rather than XmlException.
      string msisdn = pullNode.SelectSingleNode("child::msisdn").InnerText;
      string operatorName = pullNode.SelectSingleNode("child::operator").InnerText;
      string shortcode = pullNode.SelectSingleNode("child::shortcode").InnerText;
      string mediacode = pullNode.SelectSingleNode("child::mediacode").InnerText;

      string smil = null;
      if (presentationNode != null)
      {
        // The SMIL markup is kept as a string so it can be stored on the Mms and reparsed below.
        smil = presentationNode.InnerXml;
      }

      MmsContentCollection contentCollection = new MmsContentCollection();
      // Each child node is cast to XmlElement, so a comment node inside content would throw
      // InvalidCastException.
      foreach (XmlElement nodeContent in contentNode.ChildNodes)
      {
        IMmsContent content = null;

        // The name is URL-decoded so it can match the decoded src values looked up in ParseSmil. A
        // missing attribute gives an empty name.
        string contentName = HttpUtility.UrlDecode(nodeContent.GetAttribute("name"));
        string contentUri = nodeContent.InnerText;
        Uri contentLocation;
        // Only absolute http or https locations are fetched. Any other scheme, such as file,
        // aborts the whole parse.
        if (!Uri.TryCreate(contentUri, UriKind.Absolute, out contentLocation)
          || (contentLocation.Scheme != Uri.UriSchemeHttp && contentLocation.Scheme != Uri.UriSchemeHttps))
        {
          throw new XmlException("Invalid content location.");
        }
        // The part is copied into memory in 4096-byte chunks, so the response can be disposed
        // before the content objects read the data.
        Stream contentStream = new MemoryStream();
        using (WebResponse contentResponse = WebRequest.Create(contentLocation).GetResponse())
        using (Stream responseStream = contentResponse.GetResponseStream())
        {
          byte[] buffer = new byte[4096];
          int read;
          while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
          {
            contentStream.Write(buffer, 0, read);
          }
        }
        // Rewinding lets the Image, Document or StreamReader read from the first byte.
        contentStream.Position = 0;

        // Element names are compared case-insensitively. A part with any other name is still
        // downloaded but then dropped, because content stays null.
        if (string.Compare(nodeContent.Name, "image", true) == 0)
        {
          content = new MmsImageContent(contentName, new Image(contentName, "", contentStream));
        }
        else if (string.Compare(nodeContent.Name, "sound", true) == 0)
        {
          content = new MmsSoundContent(contentName, new Document(contentName, "", contentStream));
        }
        else if (string.Compare(nodeContent.Name, "video", true) == 0)
        {
          content = new MmsVideoContent(contentName, new Document(contentName, "", contentStream));
        }
        else if (string.Compare(nodeContent.Name, "text", true) == 0)
        {
          // The whole text part is read into a string at once.
          content = new MmsTextContent(contentName, new StreamReader(contentStream, Encoding.GetEncoding(TEXT_ENCODING)).ReadToEnd());
        }

        if (content != null)
        {
          contentCollection.Add(content);
        }
      }

      if (smil != null)
      {
        XmlDataDocument docSmil = new XmlDataDocument();
        // With no resolver, loading the SMIL string cannot fetch external DTDs or entities.
        docSmil.XmlResolver = null;
        docSmil.LoadXml(smil);

        // The SMIL order replaces the download order, so parts that no par element references are
        // left out of the result.
        contentCollection = ParseSmil(docSmil, contentCollection);
      }

      return new Mms(shortcode, mediacode, smil, new MessageRecipient(msisdn, operatorName), contentCollection);
    }

    /// <summary>
    /// Parses an SMIL XML.
    /// </summary>
    /// <param name="smilDoc">SMIL XML document.</param>
    /// <param name="content">Mms content collection.</param>
    /// <returns>The Mms content collection in presentation order.</returns>
    private MmsContentCollection ParseSmil(XmlDataDocument smilDoc, MmsContentCollection content)
    {
      // Parts are keyed by name, so when two parts share a name only the last one survives.
      Hashtable hashContent = new Hashtable();

      foreach (IMmsContent cont in content)
      {
        hashContent[cont.Name] = cont;
      }

      MmsContentCollection contentCollection = new MmsContentCollection();

      XmlElement smilNode = (XmlElement)smilDoc.SelectSingleNode("child::smil");
      if (smilNode == null)
      {
        throw new XmlException("Missing smil element.");
      }
      XmlElement bodyNode = (XmlElement)smilNode.SelectSingleNode("child::body");

      if (bodyNode == null)
      {
        throw new XmlException("Missing body element.");
      }
      XmlNodeList parNodes = bodyNode.SelectNodes("child::par");

      // Within each par, parts are added in text, image, audio, video order regardless of their
      // order in the markup, and only the first element of each kind counts. For example, a par
      // holding img src="a.jpg" followed by text src="t.txt" yields t.txt then a.jpg.
      foreach (XmlElement parNode in parNodes)
      {
        XmlElement imgNode = (XmlElement)parNode.SelectSingleNode("child::img");
        XmlElement audioNode = (XmlElement)parNode.SelectSingleNode("child::audio");
        XmlElement videoNode = (XmlElement)parNode.SelectSingleNode("child::video");
        XmlElement textNode = (XmlElement)parNode.SelectSingleNode("child::text");

        if (textNode != null)
        {
          string contName = HttpUtility.UrlDecode(textNode.GetAttribute("src"));
          if (contName != null)
          {
            // A src that names no downloaded part is skipped silently. A part referenced by
            // several par elements is added once for each reference.
            if (hashContent.Contains(contName))
            {
              contentCollection.Add((IMmsContent)hashContent[contName]);
            }
          }
        }
        if (imgNode != null)
        {
          string contName = HttpUtility.UrlDecode(imgNode.GetAttribute("src"));
          if (contName != null)
          {
            if (hashContent.Contains(contName))
            {
              contentCollection.Add((IMmsContent)hashContent[contName]);
            }
          }
        }
        if (audioNode != null)
        {
          string contName = HttpUtility.UrlDecode(audioNode.GetAttribute("src"));
          if (contName != null)
          {
            if (hashContent.Contains(contName))
            {
              contentCollection.Add((IMmsContent)hashContent[contName]);
            }
          }
        }
        if (videoNode != null)
        {
          string contName = HttpUtility.UrlDecode(videoNode.GetAttribute("src"));
          if (contName != null)
          {
            if (hashContent.Contains(contName))
            {
              contentCollection.Add((IMmsContent)hashContent[contName]);
            }
          }
        }
      }

      // If the body has no par elements, the returned collection is empty even when parts were
      // downloaded.
      return contentCollection;
    }
  }
}
