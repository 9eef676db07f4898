/*
 * Models one web-site binding as protocol, host, port and a list of extra switch tokens, and
 * converts it to and from the colon-separated text protocol:host:port[:switch...] that ToString
 * writes and Parse reads. ToUri turns a binding into an address, CopyTo duplicates it, and
 * equality and hashing look only at protocol, host and port.
 */
using System;
using System.Collections.Generic;

namespace LormeVexServer.Install.WebServer
{
    public class SiteBinding
    {
        /// <summary>
        /// Creates a new instance of the SiteBinding class
        /// </summary>
        public SiteBinding()
        {
            // Switches starts as an empty list so Parse can add to it directly; the setter can
            // still replace it with null, which ToString checks for.
            this.Switches = new List<string>();
        }

        public string Protocol 
        { get; set; }

        public string Host 
        { get; set; }

        public int Port 
        { get; set; }

        /// <summary>
        /// Defines compatible switches. ":" is not allowed to be part of the switch names.
        /// </summary>
        public List<string> Switches 
        { get; set; }

        /// <summary>
        /// Formates the object to a string that has the following format: protocol:host:port[:default][:optional tags]
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For Protocol http, Host *, Port 80 and Switches [default] the result is
            // http:*:80:default.
            string result = string.Format("{0}:{1}:{2}", this.Protocol, this.Host, this.Port);
            if(this.Switches != null && this.Switches.Count > 0)
            {
                foreach (string switchToken in this.Switches)
                {
                    result += ":" + switchToken;
                }
            }
            return result;
        }

        public Uri ToUri()
        {
            System.Text.StringBuilder uriString = new System.Text.StringBuilder();
            // ToLower is called on Protocol, so Protocol must be set before ToUri is used.
            uriString.AppendFormat("{0}://", this.Protocol.ToLower());
            // The * wildcard host is replaced by the local machine name so the result names a
            // concrete host.
            if (this.Host == "*")
            {
                uriString.Append(Environment.MachineName);
            }
            else
            {
                uriString.Append(this.Host);
            }

            if (this.Port != 80 && this.Port != 443)
                uriString.AppendFormat(":{0}/", this.Port.ToString());
            else
            uriString.Append("/");
            
            return new Uri(uriString.ToString());
        }

        public void CopyTo(SiteBinding target)
        {
            target.Protocol = this.Protocol;
            target.Host = this.Host;
            target.Port = this.Port;
            // A new list is built so later changes to either binding's switches do not affect the
            // other.
            target.Switches = new List<string>(this.Switches);
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
                return true;

            if (!(obj is SiteBinding))
                return false;

            SiteBinding comparingBinding = (SiteBinding)obj;

            // Protocol and host compare case-insensitively and switches are ignored, so
            // http:WWW:80:default equals HTTP:www:80.
            return 
                string.Compare(this.Protocol, comparingBinding.Protocol, true) == 0 && 
                string.Compare(this.Host, comparingBinding.Host, true) == 0 &&
                this.Port == comparingBinding.Port;
        }

        public bool Equals(SiteBinding binding)
        {
            return this.Equals((object)binding);
        }

        /// <summary>
        /// The hash is built from protocol, host (both case-insensitively) and port, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
 	        return (this.Protocol == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Protocol)) ^
 	            (this.Host == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Host)) ^ this.Port;
        }

        /// <summary>
        /// Construct a SiteBinding instance from a string that has the following format: protocol:host:port[:default][:optional tags].
        /// </summary>
        /// <param name="bindingString"></param>
        /// <returns></returns>
        public static SiteBinding Parse(string bindingString)
        {
            // Null or empty input gives null, which ParseAdd skips.
            if (string.IsNullOrEmpty(bindingString))
                return null;
            
            string[] tokens = bindingString.Split(new char[] { ':' });

            // Fewer than three colon-separated fields, such as http:80, cannot supply protocol,
            // host and port.
            if (tokens.Length < 3)
                throw new ApplicationException("The binding string must be in the format 'protocol:host:port[:default][:tags=value;[value;]]");

            SiteBinding siteBinding = new SiteBinding();
            siteBinding.Protocol = tokens[0];
            siteBinding.Host = tokens[1];
            // int.Parse throws if the port field is not a whole number in int range.
            siteBinding.Port = int.Parse(tokens[2]);

            // Every field after the port becomes a switch, in order: https:site:443:default:tag
            // gives Switches [default, tag].
            int i = 3;
            while (i < tokens.Length)
            {
                var switchToken = tokens[i++];
                siteBinding.Switches.Add(switchToken);
            }

            return siteBinding;
        }
    }
}
