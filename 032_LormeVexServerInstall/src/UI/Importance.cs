using System;
using System.Windows.Forms;
using LormeVexServer.Install.Xml;

namespace LormeVexServer.Install.UI
{
    public enum Importance
    {
        Normal,
        High,
        /// <summary>
        /// Has the same value as High, so the two compare equal.
        /// </summary>
        [Obsolete("Use High instead")]
        Important = Importance.High,
        /// <summary>
        /// Has the same value as High, so a warning is shown in red on the summary page.
        /// </summary>
        Warning = Importance.High
    }
}
