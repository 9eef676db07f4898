// Stand-in for the third-party Ajax control library: the star rating control. It renders one link a
// star (filled up to CurrentRating); a click posts the page back with the star's number, which
// becomes CurrentRating and is handed to the Changed event. Read-only shows the stars without links.

using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class RatingEventArgs : EventArgs
    {
        public RatingEventArgs(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The number of the star clicked, as text.
        /// </summary>
        public string Value { get; private set; }
    }

    public class Rating : WebControl, IPostBackEventHandler
    {
        public Rating()
            : base(HtmlTextWriterTag.Span)
        {
        }

        public int CurrentRating
        {
            get { return ViewState["CurrentRating"] == null ? 0 : (int)ViewState["CurrentRating"]; }
            set { ViewState["CurrentRating"] = value; }
        }

        public int MaxRating
        {
            get { return ViewState["MaxRating"] == null ? 5 : (int)ViewState["MaxRating"]; }
            set { ViewState["MaxRating"] = value; }
        }

        public bool ReadOnly
        {
            get { return ViewState["ReadOnly"] != null && (bool)ViewState["ReadOnly"]; }
            set { ViewState["ReadOnly"] = value; }
        }

        /// <summary>
        /// AutoPostBack is stored but never read here: every star link posts the page back. The
        /// toolkit's Rating posts back only when AutoPostBack is true, and otherwise sends the
        /// rating by a client callback.
        /// </summary>
        public bool AutoPostBack { get; set; }

        /// <summary>
        /// StarCssClass and WaitingStarCssClass are never used in rendering here, whereas the
        /// toolkit's control applies them to its stars.
        /// </summary>
        public string StarCssClass { get; set; }
        public string FilledStarCssClass { get; set; }
        public string EmptyStarCssClass { get; set; }
        public string WaitingStarCssClass { get; set; }

        public event EventHandler<RatingEventArgs> Changed;

        public void RaisePostBackEvent(string eventArgument)
        {
            if (ReadOnly)
            {
                return;
            }
            CurrentRating = int.Parse(eventArgument, CultureInfo.InvariantCulture);
            if (Changed != null)
            {
                Changed(this, new RatingEventArgs(eventArgument));
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rating");
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int star = 1; star <= MaxRating; star++)
            {
                string text = star <= CurrentRating ? "\u2605" : "\u2606";
                string css = star <= CurrentRating ? FilledStarCssClass : EmptyStarCssClass;
                if (ReadOnly || Page == null)
                {
                    writer.Write("<span class=\"" + css + "\">" + text + "</span>");
                }
                else
                {
                    string number = star.ToString(CultureInfo.InvariantCulture);
                    writer.Write("<a href=\"javascript:" + Page.ClientScript.GetPostBackEventReference(this, number).Replace("\"", "&quot;") +
                        "\" class=\"" + css + "\" title=\"" + number + "\">" + text + "</a>");
                }
            }
        }
    }
}
