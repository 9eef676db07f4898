/*
 * Server controls that the templates render around and within their content: a titled box, a popup
 * panel, a numbered pager, a star rating and a list of linked tags. Settings kept in view state
 * survive postbacks once they are set. LinkedTags.Entity is a plain property and must be assigned
 * on every request before rendering. The pager writes its links as postback scripts. A click comes
 * back through RaisePostBackEvent, which stores the chosen page and raises CurrentPageChanged so
 * that the control owning the data can rebind.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Common.Tags;
using LormeVexServer.Data.Entity;
using LormeVexServer.Templates.RelatePlus.Pages.Base;

namespace LormeVexServer.Templates.RelatePlus.WebControls
{
    /// <summary>
    /// A box with a title around its content.
    /// </summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class TemplateBox : WebControl
    {
        public TemplateBox()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public string Title
        {
            get { return ViewState["Title"] as string; }
            set { ViewState["Title"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Only the class and id attributes are written; the class always begins with
            // templatebox, so CssClass "news" renders as "templatebox news".
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "templatebox" + (string.IsNullOrEmpty(CssClass) ? string.Empty : " " + CssClass));
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // The title is HTML-encoded, and a null title renders as an empty h2 ahead of the
            // child content.
            writer.Write("<h2>" + HttpUtility.HtmlEncode(Title) + "</h2>");
            base.RenderContents(writer);
        }
    }

    /// <summary>
    /// A box shown over the page; hidden until made visible.
    /// </summary>
    public class PopUp : Panel
    {
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The class is set to popup on every render, replacing any CssClass given in markup.
            CssClass = "popup";
            base.AddAttributesToRender(writer);
        }
    }

    public class Button : System.Web.UI.WebControls.Button
    {
    }

    public class ImageButton : System.Web.UI.WebControls.ImageButton
    {
    }

    public class PagerEventArgs : EventArgs
    {
        public PagerEventArgs(int newPageIndex)
        {
            NewPageIndex = newPageIndex;
        }

        public int NewPageIndex { get; private set; }
    }

    /// <summary>
    /// The numbers of the pages of a list (ItemCount items, PageSize a page); a click raises
    /// CurrentPageChanged with the page's number (from 1).
    /// </summary>
    public class Pager : WebControl, IPostBackEventHandler
    {
        public Pager()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public int PageSize
        {
            // A page size that was never set defaults to ten items a page.
            get { return ViewState["PageSize"] == null ? 10 : (int)ViewState["PageSize"]; }
            set { ViewState["PageSize"] = value; }
        }

        public int ItemCount
        {
            get { return ViewState["ItemCount"] == null ? 0 : (int)ViewState["ItemCount"]; }
            set { ViewState["ItemCount"] = value; }
        }

        public int CurrentPage
        {
            // Pages are numbered from 1, and that is also the default.
            get { return ViewState["CurrentPage"] == null ? 1 : (int)ViewState["CurrentPage"]; }
            set { ViewState["CurrentPage"] = value; }
        }

        public int PageCount
        {
            // This is ceiling division: 25 items at 10 a page gives (25 + 9) / 10 = 3 pages. No
            // items still gives 1 page, and a page size of zero or less gives 1 instead of
            // dividing by zero.
            get { return PageSize <= 0 ? 1 : Math.Max(1, (ItemCount + PageSize - 1) / PageSize); }
        }

        public event EventHandler<PagerEventArgs> CurrentPageChanged;

        public void RaisePostBackEvent(string eventArgument)
        {
            // The argument is the page number that RenderContents wrote into the link. CurrentPage
            // is stored before the event, so handlers already see the new page.
            int page = int.Parse(eventArgument, CultureInfo.InvariantCulture);
            CurrentPage = page;
            if (CurrentPageChanged != null)
                CurrentPageChanged(this, new PagerEventArgs(page));
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "pager");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // A single page needs no numbers, so the div is rendered empty.
            if (PageCount < 2)
                return;
            for (int page = 1; page <= PageCount; page++)
            {
                string number = page.ToString(CultureInfo.InvariantCulture);
                // The current page is plain text. Each other page's link holds the postback call
                // with its number as the argument, and the call's quotes are escaped to &quot; so
                // it fits inside the href attribute.
                if (page == CurrentPage)
                    writer.Write("<span class=\"current\">" + number + "</span> ");
                else
                    writer.Write("<a href=\"javascript:" + Page.ClientScript.GetPostBackEventReference(this, number).Replace("\"", "&quot;") + "\">" + number + "</a> ");
            }
        }
    }

    /// <summary>
    /// An average rating shown as stars, e.g. 3.5 as three stars and a half.
    /// </summary>
    public class AverageRate : WebControl
    {
        public AverageRate()
            : base(HtmlTextWriterTag.Span)
        {
        }

        public double Rate
        {
            get { return ViewState["Rate"] == null ? 0 : (double)ViewState["Rate"]; }
            set { ViewState["Rate"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "averagerate");
            // The title attribute shows the rate with one decimal, written in the invariant
            // culture.
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Rate.ToString("0.0", CultureInfo.InvariantCulture));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // With Rate 3.5, full is 3, so stars 1 to 3 are filled, star 4 gets the half character
            // because 0.5 reaches the threshold, and star 5 is empty. With 3.4, star 4 is empty.
            // Rates of 5 or more fill all five stars.
            int full = (int)Math.Floor(Rate);
            for (int star = 1; star <= 5; star++)
                writer.Write(star <= full ? "\u2605" : (star == full + 1 && Rate - full >= 0.5 ? "\u272D" : "\u2606"));
            writer.Write(" (" + Rate.ToString("0.0", CultureInfo.InvariantCulture) + ")");
        }
    }

    /// <summary>
    /// The tags of an entity, each a link to the search for it.
    /// </summary>
    public class LinkedTags : WebControl
    {
        public LinkedTags()
            : base(HtmlTextWriterTag.Span)
        {
        }

        public IEntity Entity { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "linkedtags");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (Entity == null)
                return;
            // Outside a template PageBase, every tag link falls back to "#".
            Pages.Base.PageBase page = Page as Pages.Base.PageBase;
            // Each tag name is URL-encoded for the search address, the whole address is
            // attribute-encoded, and the link text is HTML-encoded; the links are joined with
            // commas.
            writer.Write(string.Join(", ", TagHandler.Instance.GetTags(Entity).Select(t =>
                "<a href=\"" + HttpUtility.HtmlAttributeEncode(page == null ? "#" : page.GetSearchPageUrl(HttpUtility.UrlEncode(t.Name))) + "\">" + HttpUtility.HtmlEncode(t.Name) + "</a>").ToArray()));
        }
    }
}
