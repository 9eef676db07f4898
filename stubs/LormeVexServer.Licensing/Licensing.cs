// Stand-in for the licensing library: a licence file, its restrictions and their entries, as far as
// the licence pages of the install wizards use them. No licence is ever made or accepted here: Load
// refuses every file, so a licence check built on it never passes.

using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace LormeVexServer.Licensing
{
    /// <summary>
    /// The licence data of one product in a licence file.
    /// </summary>
    public class LicenseData
    {
        private readonly List<LicenseRestriction> _restrictions = new List<LicenseRestriction>();

        private LicenseData()
        {
        }

        /// <summary>
        /// Reads the licences of a product from a signed licence file. The stand-in cannot verify a
        /// signature, so it refuses every file.
        /// </summary>
        /// <exception cref="LicenseException">Always.</exception>
        public static LicenseDataCollection Load(string path, string productName, RSA publicKey)
        {
            throw new LicenseException("The licence file " + path + " could not be verified for " + productName + ".");
        }

        /// <summary>
        /// The restrictions of the licence; each holds one or more entries.
        /// </summary>
        public List<LicenseRestriction> Restrictions
        {
            get { return _restrictions; }
        }

        public bool HasValidMachineRestriction()
        {
            return false;
        }

        /// <summary>
        /// Checks the licence against this machine.
        /// </summary>
        /// <exception cref="LicenseException">Always.</exception>
        public void Validate()
        {
            throw new LicenseException("The licence is not valid.");
        }
    }

    /// <summary>
    /// The licences of a product in one licence file. A caller that takes one licence gets the first.
    /// </summary>
    public class LicenseDataCollection : List<LicenseData>
    {
        public static implicit operator LicenseData(LicenseDataCollection licenses)
        {
            return licenses[0];
        }
    }

    /// <summary>
    /// One restriction of a licence: a list of entries such as a version restriction.
    /// </summary>
    public class LicenseRestriction
    {
        private readonly List<object> _entries = new List<object>();

        public List<object> Entries
        {
            get { return _entries; }
        }
    }

    /// <summary>
    /// A licence that could not be read or that is not valid.
    /// </summary>
    public class LicenseException : Exception
    {
        public LicenseException(string message)
            : base(message)
        {
        }
    }
}

namespace LormeVexServer.Licensing.RestrictionTypes
{
    /// <summary>
    /// An entry that limits a licence to some versions of the product.
    /// </summary>
    public class VersionRestriction
    {
    }
}
