/*
 * Lists a forum's rooms in a repeater, sorted by header ignoring case when the listing filter is
 * alphabetical and in stored order otherwise. Each room's count of active topics is looked up on
 * its own.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using LormeVexServer.Community.Forum;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ForumUserControls
{
    /// <summary>
    /// The rooms of a forum, by name (alphabetical listing) or as stored, with their topic counts.
    /// </summary>
    public partial class Rooms : ListingBoxControlBase
    {
        protected Repeater rptRooms;

        public Forum CurrentForum { get; set; }

        public override void DataBind()
        {
            RoomCollection rooms = CurrentForum == null ? new RoomCollection() : CurrentForum.Rooms;
            // Headers "beta" and "Alpha" show as Alpha, beta; with no forum set, an empty list is
            // bound.
            rptRooms.DataSource = ListingBoxFilter == ListingType.Alphabetical ? rooms.OrderBy(r => r.Header, StringComparer.OrdinalIgnoreCase).ToList() : rooms.ToList();
            rptRooms.DataBind();
        }

        protected string GetTopicCount(RoomBase room)
        {
            int total;
            // Asks for one topic on page one only to get the total through the out parameter; this
            // runs once for each room shown.
            ForumHandler.Instance.GetTopics(new RoomCollection { room }, Common.EntityStatus.Active, 1, 1, out total);
            return total.ToString();
        }
    }
}
