using System;
using System.Collections.Specialized;
using LormeVexServer.Enterprise;

namespace LormeVexServer.Install.CMS.Modules.Installers
{
    /// <summary>
    /// ImportLog is a serializable version of the LormeVexServer.Enterprise.ImportStatus object used internally by DataImporter
    /// during importing of lormevex data files.
    /// </summary>
    [Serializable]
    public class ImportLog
    {
        /// <summary>
        /// Starts with empty lists so callers can enumerate warnings and errors without null
        /// checks.
        /// </summary>
        public ImportLog()
        {
            Warnings = new StringCollection();
            Errors = new StringCollection();
        }

        /// <summary>
        /// Copies the importer's result id and log lists into this serializable object, which is
        /// what Import hands back.
        /// </summary>
        public ImportLog(DataImporter imporetr)
        {
            CopiedPageLinkID = imporetr.CopiedContentLink.ID;
            Warnings = imporetr.Log.Warnings;
            Errors = imporetr.Log.Errors;
        }

        public int CopiedPageLinkID { get; set; }
        public StringCollection Warnings { get; set; }
        public StringCollection Errors { get; set; }
    }
}
