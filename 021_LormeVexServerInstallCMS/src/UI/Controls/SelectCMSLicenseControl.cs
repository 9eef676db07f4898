using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using LormeVexServer.Licensing;
using LormeVexServer.Licensing.RestrictionTypes;
using Resources = LormeVexServer.Install.CMS.Properties.Resources;

namespace LormeVexServer.Install.CMS.UI.Controls
{
    public class SelectCMSLicenseControl : LormeVexServer.Install.UI.Controls.SelectLicenseControl
    {
        private static readonly string PUBLICKEY = "<KeyInfo><KeyValue xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><RSAKeyValue><Modulus>l8slyw1cbtPccvCM/sgrErnNXJMMYwxsuV74so72eENdDwyV1g4Z1WvVre2Dn6q02bSDlneNhV/625RRD4EG1L9cu8WFWvE/6vCsHy/zA+loVaXnvsJiBmK4j7JDTwRtvE51aoBpiJOkNfrSh3HVD12uxsHW0dMXpMgNSlyoEns=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue></KeyValue></KeyInfo>";
        private IContainer components;

        public SelectCMSLicenseControl(LormeVexServer.Install.UI.WizardBase wizard)
            : base(wizard)
        {
            this.InitializeComponent();

            LicenseName = "LormeVexServer";

        }

        public string LicenseName { get; set; }

        private static void CleanVersionRestrictions(LicenseData lic)
        {
            for (var i = 0; i < lic.Restrictions.Count; i++)
            {
                for (var j = 0; j < lic.Restrictions[i].Entries.Count; j++)
                {
                    if (lic.Restrictions[i].Entries[j] is VersionRestriction)
                    {
                        lic.Restrictions[i].Entries.RemoveAt(j);
                        j--;
                    }
                }
                if (lic.Restrictions[i].Entries.Count == 0)
                {
                    lic.Restrictions.RemoveAt(i);
                    i--;
                }
            }
        }

        protected override bool ValidateLicense(FileInfo licenseFile, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                var provider = RSA.Create();
                provider.FromXmlString(PUBLICKEY);

                var cldata = LicenseData.Load(licenseFile.FullName, LicenseName, provider);
                var ldata = cldata.FirstOrDefault(l => l.HasValidMachineRestriction()) ?? cldata.First();

                CleanVersionRestrictions(ldata);

                ldata.Validate();
                return true;
            }
            catch
            {
                errorMessage = Resources.InvalidLicenseFileFormat;
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SelectCMSLicenseControl";
            this.Size = new System.Drawing.Size(447, 150);
            this.ResumeLayout(false);
        }
    }
}
