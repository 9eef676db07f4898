/*
 * Holds the visitor view models in two lists, Online and History, and moves each model between
 * them by activity. AddOrUpdate brings a visitor into Online, reusing its model from History if it
 * has one, then calls Update so the model takes the visitor's page and time. NodeLoaded re-adds
 * visitors that were waiting for a page, and ClearInactiveVisitors ages quiet visitors out in two
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.Models
{
    /// <summary>
    /// The visitors online, and those gone quiet (History). A visitor moves to History after
    /// App.MoveToHistoryAfter minutes without a hit, and leaves it after App.RemoveFromHistoryAfter.
    /// </summary>
    public class VisitorsViewModel : ViewModelBase
    {
        public VisitorsViewModel()
        {
            Online = new ObservableCollection<VisitorViewModel>();
            History = new ObservableCollection<VisitorViewModel>();
        }

        public ObservableCollection<VisitorViewModel> Online { get; private set; }

        public ObservableCollection<VisitorViewModel> History { get; private set; }

        public void AddOrUpdate(IEnumerable<Visitor> visitors)
        {
            foreach (Visitor visitor in visitors)
            {
                AddOrUpdate(visitor);
            }
        }

        public void AddOrUpdate(Visitor visitor)
        {
            // Online is searched first, then History. A model found in History is moved to the end
            // of Online, and a visitor seen for the first time gets a new model appended there.
            VisitorViewModel model = Online.FirstOrDefault(v => v.Id == visitor.Id);
            if (model == null)
            {
                model = History.FirstOrDefault(v => v.Id == visitor.Id);
                if (model != null)
                {
                    History.Remove(model);
                }
                else
                {
                    model = new VisitorViewModel(visitor);
                }
                Online.Add(model);
            }
            // Update runs on every call, for new and returning models alike, so LastActivity is
            // notified for each hit.
            model.Update();
        }

        public void Update(VisitorInfo info)
        {
            foreach (VisitorViewModel model in Online.Concat(History).Where(v => v.Id == info.VisitorId))
            {
                model.DomainName = info.DomainName;
            }
        }

        /// <summary>
        /// A page came in: visitors waiting for it are put on the tree again.
        /// </summary>
        public void NodeLoaded(string nodeId)
        {
            // ToList copies the matches first because the loop removes from and adds to Online
            // while going through them. The remove and add move each model to the end of the list
            // before Update gives it its page.
            foreach (VisitorViewModel model in Online.Where(v => v.CurrentNode == null && v.Visitor.CurrentNodeId == nodeId).ToList())
            {
                Online.Remove(model);
                Online.Add(model);
                model.Update();
            }
        }

        public void ClearInactiveVisitors()
        {
            DateTime moveBefore = DateTime.Now.AddMinutes(-App.MoveToHistoryAfter);
            DateTime removeBefore = DateTime.Now.AddMinutes(-App.RemoveFromHistoryAfter);
            // Online is aged before History, so a visitor quiet longer than both limits leaves in
            // one call. For example, with limits of 5 and 30 minutes, a visitor last active 40
            // minutes ago moves to History in the first loop and is removed from it in the second.
            foreach (VisitorViewModel model in Online.Where(v => v.LastActivity < moveBefore).ToList())
            {
                Online.Remove(model);
                History.Add(model);
            }
            foreach (VisitorViewModel model in History.Where(v => v.LastActivity < removeBefore).ToList())
            {
                History.Remove(model);
            }
        }
    }
}
