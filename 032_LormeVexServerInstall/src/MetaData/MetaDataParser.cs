using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Diagnostics;

namespace LormeVexServer.Install.MetaData
{
    /// <summary>
    /// Responsible for converting the content of a .metadata file into an InstallationPackage object
    /// representing the content of a .metadata file.
    /// </summary>
    public class MetaDataParser
    {
        /// <summary>
        /// Finds if the specified xml constitute a valid and parsable metadata document.
        /// Logs a warning to Trace if an invalid document is detected.
        /// </summary>
        /// <param name="packageXml"></param>
        /// <returns></returns>
        public static bool IsSupported(string packageXml)
        {
            try
            {
                // Only a root "package" element with version exactly "1.0" is accepted; a missing
                // root or attribute throws and is reported as unsupported.
                var doc = XDocument.Parse(packageXml);
                var version = doc.Element("package").RequiredAttribute("version");
                return (version == "1.0");
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Metadata file not supported " + ex.ToString());
                return false;
            }
        }

        public static InstallationPackage Parse(string packageXml)
        {
            // Parses the text twice, once to validate and once to build, so invalid input never
            // reaches GetPackage.
            if (!IsSupported(packageXml))
            {
                throw new ApplicationException("This installer does not support the supplied meta data version (invalid version in version attribute).");
            }
            var doc = XDocument.Parse(packageXml);
            return GetPackage(doc.Element("package"));
        }

        private static InstallationPackage GetPackage(XElement packageElement)
        {
            // Null here would mean there is no "package" root.
            if (packageElement == null)
            {
                throw new ApplicationException("Invalid metadata file. Missing package element");
            }
            var package = new InstallationPackage();
            package.ID = packageElement.RequiredAttribute("id");
            package.ExecutionOrder = packageElement.OptionalIntegerAttribute("executionOrder") ?? 0;
            package.Actions = GetActions(package, packageElement);
            return package;
        }

        private static IList<InstallationAction> GetActions(InstallationPackage package, XElement packageElement)
        {
            var actionElements = packageElement.Elements("action");
            var actions = new List<InstallationAction>();
            foreach (var actionElement in actionElements)
            {
                var action = new InstallationAction(package);
                action.ScriptPath = actionElement.RequiredAttribute("scriptPath");
                // Falls back to the script path so every action has a non-null DisplayName, which
                // Equals and GetHashCode rely on.
                action.DisplayName = actionElement.OptionalAttribute("displayName") ?? action.ScriptPath;
                action.Type = actionElement.OptionalAttribute("actionType");
                action.Description = actionElement.OptionalElement("description");
                action.AppliesTo = actionElement.OptionalAttribute("appliesTo");
                // Element may be null; GetFeatures then returns an empty list.
                action.Features = GetFeatures(actionElement.Element("features"));
                actions.Add(action);
            }
            return actions;
        }
        
        /// <summary>
        /// Always returns a list, never null, so callers can count and enumerate it directly.
        /// </summary>
        private static IList<InstallationFeature> GetFeatures(XElement featuresElement)
        {
            var features = new List<InstallationFeature>();
            if (featuresElement == null)
            {
                return features;
            }
            
            var featureElements = featuresElement.Elements("feature");
            foreach (var featureElement in featureElements)
            {
                var feature = new InstallationFeature();
                feature.ID = featureElement.RequiredAttribute("id");
                feature.DisplayName = featureElement.RequiredAttribute("displayName");
                feature.Description = featureElement.OptionalElement("description");
                // Only "true"/"false" (any case) are recognised; anything else, including a
                // missing attribute, yields true. Selected is not set from this here.
                feature.DefaultSelected = featureElement.OptionalAttribute("defaultSelected").ToBoolean(true);
                features.Add(feature);
            }
            return features;
        }
    }

    /// <summary>
    /// Represents the content of a .metadata file.
    /// </summary>
    /// <remarks>
    /// A .metadata file describes a single installation that can be performed in one single step/powershell script.
    /// 
    /// Typically each puzzle piece of a installer will have its own installation package in its own directory. For instance
    /// CMS core has three packages; Install, Reinstall and Update-feature. Keeping the number of packages as low as
    /// possible is a good thing.
    /// </remarks>
    public class InstallationPackage
    {
        /// <summary>
        /// Actions starts empty so MetaDataCreator can add to it directly.
        /// </summary>
        public InstallationPackage()
        {
            this.Actions = new List<InstallationAction>();
        }

        /// <summary>
        /// A unique string identifying the package.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Some integer representing the order in which this installation package will be
        /// performed in the case where the MetaDataFinder found several packages.
        /// </summary>
        public int ExecutionOrder { get; set; }

        /// <summary>
        /// A list of installation actions. If the list have more than one element 
        /// the action to take will depend on the nature of this particular package/Add-On.
        /// There will typically be an initial "install" or "install-script" action and then
        /// an update/patch action. 
        /// </summary>
        public IList<InstallationAction> Actions { get; set; }
    }
}
