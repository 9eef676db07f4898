/*
 * Shows a room's topics in the topics list control, using the topics and total count that the
 * caller sets before DataBind. The first topic's room ID is kept in view state. On a later
 * postback, a page change uses that ID to fetch the room's active topics again, newest first and
 * Limit to a page, and then rebinds. Limit is also kept in view state.
 */
using System;

using LormeVexServer.Community.Forum;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.UserControls.ForumUserControls;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.UserControls.NewsUserControls
{
    /// <summary>
    /// The newest topics of the room an article is associated with, in the topics list; after a
    /// change of the list (a topic removed) the room's topics are read again.
    /// </summary>
    public partial class RelatedTopics : UserControlBase
    {
        protected Topics ucTopics;

        public MessageCollection Topics { get; set; }

        public int TotalCount { get; set; }

        public int Limit
        {
            // Defaults to five when it was never set; being in view state, the page size survives
            // postbacks.
            get { return ViewState["limit"] == null ? 5 : (int)ViewState["limit"]; }
            set { ViewState["limit"] = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ucTopics.ItemsChanged += ucTopics_ItemsChanged;
        }

        public override void DataBind()
        {
            // With no topics no room ID is stored, and a later page change then has no room to
            // reload from.
            if (Topics != null && Topics.Count > 0)
                ViewState["roomId"] = Topics[0].Room.ID;
            ucTopics.PageSize = Limit;
            ucTopics.RoomTopics = Topics;
            ucTopics.TotalCount = TotalCount;
            ucTopics.DataBind();
        }

        private void ucTopics_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            if (ViewState["roomId"] == null)
                return;
            RoomBase room = ForumHandler.Instance.GetRoom((int)ViewState["roomId"]);
            int total;
            // Fetches only the requested page of Limit topics, sorted by creation date with the
            // newest first, and returns the count of all active topics in the room through total.
            Topics = ForumHandler.Instance.GetTopics(new RoomCollection { room }, LormeVexServer.Common.EntityStatus.Active, e.NewPageIndex, Limit, out total,
                new TopicSortOrder(TopicSortField.CreationDate, LormeVexServer.Common.Sorting.SortingDirection.Descending));
            TotalCount = total;
            ucTopics.PageNumber = e.NewPageIndex;
            DataBind();
        }
    }
}
