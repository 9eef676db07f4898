/*
 * Declares a configuration section that holds a collection of product root entries and the address
 * of the compatibility matrix, which falls back to a fixed HTTP URI when the attribute is absent.
 */
using System;
using System.Configuration;

namespace LormeVexServer.Install.Configuration
{
    public class MelmeRenSection : ConfigurationSection
    {
        [ConfigurationProperty("roots")]
        public RootCollection Roots
        {
            get {
                return ((RootCollection)(base["roots"]));
            }
        }

		[ConfigurationProperty("compatibilityMatrixUri", DefaultValue = "http://updates.vendor.example/compatibility/compatibilitymatrix.xml")]
	    public Uri CompatibilityMatrixUri
		{
    		get { return ((Uri) (base["compatibilityMatrixUri"])); }
		    set { base["compatibilityMatrixUri"] = value; }
		}
    }
}
