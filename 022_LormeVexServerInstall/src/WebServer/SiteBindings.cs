/*
 * Models a site binding written as "protocol:host:port[:default][:ui]", parsing, formatting,
 * comparing it and picking bindings from a collection. ParseAdd splits a '|'-separated string and
 * parses each part, and ToBindingsString joins ToString results with '|', so the two round-trip.
 * Equality looks only at protocol, host and port. GetLormeVexUiBinding falls back to
 * GetDefaultBinding, which falls back to the first element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LormeVexServer.Install.WebServer
{
    public class SiteBinding
    {
        public string Protocol { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// True if the site should be accessed directly on the binding (not trough a /sitename path on the host)
        /// </summary>
        public bool Default { get; set; }

        /// <summary>
        /// True if the LormeVex UI should be accessed using this binding
        /// </summary>
        public bool LormeVexUi { get; set; }

        public override string ToString()
        {
            // Protocol http, Host *, Port 80 and Default true give "http:*:80:default". The flags
            // come out in the order Parse reads them.
            return string.Format("{0}:{1}:{2}{3}{4}", Protocol, Host, Port, (Default ? ":default" : ""), (LormeVexUi ? ":ui" : ""));
        }

        public Uri ToUri()
        {
            StringBuilder uriString = new StringBuilder();
            // The protocol is lowercased, and a null Protocol throws.
            uriString.AppendFormat("{0}://", Protocol.ToLower());

            // A "*" host is replaced by this machine's name so that the URI has a real host.
            if (Host == "*")
                uriString.Append(System.Environment.MachineName);
            else
                uriString.Append(Host);

            if (Port != 80 && Port != 443)
                uriString.AppendFormat(":{0}/", Port.ToString());
            else
                uriString.Append("/");

            return new Uri(uriString.ToString());
        }

        /// <summary>
        /// Copies four properties and leaves target.LormeVexUi unchanged.
        /// </summary>
        public void CopyTo(SiteBinding target)
        {
            target.Default = Default;
            target.Protocol = Protocol;
            target.Host = Host;
            target.Port = Port;
        }

        /// <summary>
        /// Bindings are equal when the protocol and host match without regard to case and the ports
        /// are equal. The Default and LormeVexUi flags are not compared.
        /// </summary>
        public override bool  Equals(object obj)
        {
 	        // Returns true when both references point to the same object.
 	        if (base.Equals(obj))
                return true;

            if (!(obj is SiteBinding))
                return false;

            SiteBinding other = (SiteBinding)obj;

            // Case is ignored under the current culture, so "HTTP:Localhost:80" equals
            // "http:localhost:80:ui".
            return string.Compare(Protocol, other.Protocol, true) == 0
                && string.Compare(Host, other.Host, true) == 0
                && Port == other.Port;
        }

        public bool Equals(SiteBinding binding)
        {
            return this.Equals((object)binding);
        }

        public override int  GetHashCode()
        {
            // Uses the same case-insensitive comparison as Equals, so bindings that are equal get
            // equal hashes.
            int protocolHash = Protocol == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Protocol);
            int hostHash = Host == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Host);
 	        return protocolHash ^ hostHash ^ Port;
        }

        public static SiteBinding Parse(string bindingString)
        {
            // An empty or null string gives null, which ParseAdd skips.
            if (string.IsNullOrEmpty(bindingString))
                return null;

            String[] split = bindingString.Split(':');
            if (split.Length < 3)
                throw new ApplicationException("The binding string must be in the format 'protocol:host:port[:default][:ui]");

            SiteBinding binding = new SiteBinding();
            
            binding.Protocol = split[0];
            binding.Host = split[1];
            // A non-numeric port makes int.Parse throw.
            binding.Port = int.Parse(split[2]);

            // "default" must come before "ui": "http:*:80:ui:default" sets LormeVexUi but not
            // Default. Any further parts are ignored.
            int i = 3;
            if (split.Length > i && string.Compare(split[i], "default", true) == 0)
            {
                binding.Default = true;
                i++;
            }
            
            if (split.Length > i && string.Compare(split[i], "ui", true) == 0)
            {
                binding.LormeVexUi = true;
            }

            return binding;
        }
    }

    public static class SiteBindingListExtentions
    {
        public static void ParseAdd(this ICollection<SiteBinding> obj, string bindingString)
        {
            if (string.IsNullOrEmpty(bindingString))
                return;

            String[] split = bindingString.Split('|');
            foreach (string binding in split)
            {
                // An empty token, such as the one between "a||b", parses to null and is skipped.
                SiteBinding siteBinding = SiteBinding.Parse(binding);
                if (siteBinding != null)
                    obj.Add(siteBinding);
            }
        }

        public static string ToBindingsString(this ICollection<SiteBinding> obj)
        {
            // An empty collection gives an empty string.
            StringBuilder bindingsString = new StringBuilder();
            foreach (SiteBinding binding in obj)
            {
                if (bindingsString.Length > 0)
                    bindingsString.Append("|");
                bindingsString.Append(binding.ToString());
            }
            return bindingsString.ToString();
        }

        /// <summary>
        /// Returns the first binding flagged Default, otherwise the first binding, or null for an
        /// empty collection.
        /// </summary>
        public static SiteBinding GetDefaultBinding(this ICollection<SiteBinding> obj)
        {
            foreach (SiteBinding b in obj)
            {
                if (b.Default)
                    return b;
            }
            if (obj.Count > 0)
                return  obj.First();
            return null;
        }

        public static SiteBinding GetLormeVexUiBinding(this ICollection<SiteBinding> obj)
        {
            foreach (SiteBinding b in obj)
            {
                if (b.LormeVexUi)
                    return b;
            }
            // With no binding flagged for the UI, this falls back to the default-binding choice.
            return GetDefaultBinding(obj);
        }
    }
}
