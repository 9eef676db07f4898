using System;
using System.Collections.Generic;

namespace LormeVexServer.Common.Gadgets.Models.AbuseReport {
    /// <summary>
    /// Provides methods for managing abuse report view settings
    /// </summary>
    public interface ISettingsManager {
        /// <summary>
        /// Validates gadget settings
        /// </summary>
        /// <param name="settings">Gadget settings</param>
        /// <param name="errors">The errors we may find during the validation.</param>
        /// <returns>True if no validation error occured</returns>
        bool IsValid(GadgetSettings settings, out IEnumerable<ValidationError> errors);

        /// <summary>
        /// Saves new settings
        /// </summary>
        /// <param name="settings">Gadget settings</param>
        void Save(GadgetSettings settings);

        /// <summary>
        /// Loads settings for specific gadget
        /// </summary>
        /// <param name="gadgetID">GadgetID</param>
        /// <returns>Gadget settings</returns>
        GadgetSettings Load(Guid gadgetID);

        /// <summary>
        /// Deletes all settings for a gadget
        /// </summary>
        void Delete(Guid gadgetID);
    }
}
