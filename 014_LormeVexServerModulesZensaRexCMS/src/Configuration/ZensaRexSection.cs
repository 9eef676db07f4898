using System.ComponentModel;
using System.Configuration;
using log4net;

namespace LormeVexServer.Modules.ZensaRex.CMS.Configuration
{
    /// <summary>
    /// ZensaRex configuration section
    /// </summary>
    public class ZensaRexSection : ConfigurationSection
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ZensaRexSection));

        /// <summary>
        /// Returns the section, or default configuration if it fails to load.
        /// </summary>
        public static ZensaRexSection GetSection()
        {
            try
            {
                // A missing section makes the "as" cast yield null rather than a default instance,
                // so callers must still check for null.
                return ConfigurationManager.GetSection("episerverModules/episerver.zensaRex") as ZensaRexSection;
            }
            catch (ConfigurationErrorsException e)
            {
                // Only a malformed section falls back to defaults; the caller then behaves as if
                // polling were off.
                log.Error("Failed to load configuration for ZensaRex. Using default configuration.", e);
                return new ZensaRexSection();
            }
        }

        /// <summary>
        /// Whether visits should be polled from the database instead of pushed on each hit.
        /// </summary>
        [ConfigurationProperty("usePolling", IsRequired = false, DefaultValue = false)]
        public bool UsePolling
        {
            get { return (bool)this["usePolling"]; }
        }

        /// <summary>
        /// The polling interval in seconds.
        /// </summary>
        [IntegerValidator(MinValue = 1)]
        [ConfigurationProperty("pollingInterval", IsRequired = false, DefaultValue = 10)]
        public int PollingInterval
        {
            // The validator rejects zero and negatives, so the polling timer interval is at least
            // 1000 ms.
            get { return (int)this["pollingInterval"]; }
        }
    }
}
