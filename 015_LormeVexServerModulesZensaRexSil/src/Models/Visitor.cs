/*
 * Holds one visitor of the visualiser; the constructor fixes its id, name and number, while
 * referrer, address, page and last activity stay settable so they can be updated later.
 */
using System;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.Models
{
    /// <summary>
    /// A visitor as the visualiser knows it: numbered, with its address, page and last activity.
    /// </summary>
    public class Visitor
    {
        public Visitor(string id, string name, Node currentNode, DateTime lastActivity, int number, string referrer)
        {
            Id = id;
            Name = name;
            CurrentNode = currentNode;
            LastActivity = lastActivity;
            Number = number;
            Referrer = referrer;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public int Number { get; private set; }

        public string Referrer { get; set; }

        /// <summary>
        /// The constructor takes no address, so this stays null until it is set.
        /// </summary>
        public string IP { get; set; }

        public DateTime LastActivity { get; set; }

        public Node CurrentNode { get; set; }
    }
}
