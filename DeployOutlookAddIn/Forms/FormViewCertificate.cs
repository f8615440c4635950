/*
 * Shows a read-only, fixed-size tool window that lays out a certificate's details as plain text.
 * The constructor builds the controls and then fills the text box once with the hostname, the
 * validity dates, the owner and issuer details, and, when the chain status carries a flag, a list
 * of localized problem messages. All text is appended in sequence to a single rich text box, so
 * the order of calls in DisplayCertificate is the layout. Empty fields are left out rather than
 * printed blank.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Setup.Core;
using Zaltavex.OutlookConnectorDefs.Objects;
using DeployOutlookAddIn.Controls;

namespace DeployOutlookAddIn.Forms
{
    public class FormViewCertificate : Form
    {
        /// <summary>
        /// InitializeComponent never fills this container, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Sole display surface; every line of output is appended here and nothing is ever removed.
        /// </summary>
        private DeployOutlookAddIn.Controls.CustomRichTextBox rtbCertificate;

        /// <summary>
        /// Contain details about a requested certificate
        /// </summary>
        /// <param name="certificateInfo">Certificate informations</param>
        public FormViewCertificate(CertificateInfo certificateInfo)
        {
            // Must run first because it creates rtbCertificate, which DisplayCertificate writes
            // to.
            InitializeComponent();

            DisplayCertificate(certificateInfo);
        }

        /// <summary>
        /// Displays and formats details about a certificate
        /// </summary>
        private void DisplayCertificate(CertificateInfo certificateInfo)
        {
            //makes the text box white
            rtbCertificate.BackColor = Color.White;

            // The hostname line ends without a newline; the DoubleLine that follows ends it and
            // leaves one blank line below.
            rtbCertificate.AppendText(
                String.Format("Target hostname: {0}",
                    certificateInfo.CertificateHostname));

            rtbCertificate.AppendText(DoubleLine());

            rtbCertificate.AppendText(
                String.Format("Issued on: {0}",
                    certificateInfo.NotValidBefore));

            // A single newline only ends the issue-date line, so the two dates sit on consecutive
            // lines.
            rtbCertificate.AppendText(SingleLine());

            rtbCertificate.AppendText(
                String.Format("Expires on: {0}",
                    certificateInfo.NotValidAfter));

            rtbCertificate.AppendText(DoubleLine());

            CertificateInfo.AuthorityDetails owner = certificateInfo.Owner;

            PrintAuthorityDetails(owner, "Owner");

            // Each printed owner field already ends in its own newline, so this extra one leaves a
            // blank line before the issuer block.
            rtbCertificate.AppendText(SingleLine());

            CertificateInfo.AuthorityDetails issuer = certificateInfo.Issuer;

            PrintAuthorityDetails(issuer, "Issuer");

            // NoError is zero, so any set flag opens the problems section; with no flags the
            // output ends after the issuer details.
            if (certificateInfo.ChainStatus != X509ChainStatusFlags.NoError)
            {
                rtbCertificate.AppendText(SingleLine());

                // No newline is added after this heading or between messages, so any line breaks
                // must come from the localized texts themselves.
                rtbCertificate.AppendText("Problems found:");

                EvaluateChainStatus(certificateInfo.ChainStatus);
            }
        }

        /// <summary>
        /// Helps with chain status flags evaluation
        /// </summary>
        private bool FlagsContains(X509ChainStatusFlags source, X509ChainStatusFlags question)
        {
            // True only when every bit of question is set in source; e.g. source
            // NotTimeValid|Revoked with question Revoked gives (source & Revoked) == Revoked,
            // true, while question UntrustedRoot gives 0, false.
            return ((source & question) == question);
        }

        /// <summary>
        /// Evaluate chain status flags and displays appropriate message
        /// </summary>
        /// <param name="chainStatusFlags"></param>
        private void EvaluateChainStatus(X509ChainStatusFlags chainStatusFlags)
        {
            // Each flag is tested on its own, so one status can add several messages, in the order
            // of these checks; a flag not tested here adds nothing.
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.CtlNotSignatureValid))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_CtlNotSignatureValid"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.CtlNotTimeValid))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_CtlNotTimeValid"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.CtlNotValidForUsage))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_CtlNotValidForUsage"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.Cyclic))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_Cyclic"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.HasExcludedNameConstraint))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_HasExcludedNameConstraint"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.HasNotDefinedNameConstraint))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_HasNotDefinedNameConstraint"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.HasNotPermittedNameConstraint))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_HasNotPermittedNameConstraint"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.HasNotSupportedNameConstraint))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_HasNotSupportedNameConstraint"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.InvalidBasicConstraints))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_InvalidBasicConstraints"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.InvalidExtension))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_InvalidExtension"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.InvalidNameConstraints))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_InvalidNameConstraints"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.InvalidPolicyConstraints))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_InvalidPolicyConstraints"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.NoIssuanceChainPolicy))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_NoIssuanceChainPolicy"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.NotSignatureValid))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_NotSignatureValid"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.NotTimeNested))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_NotTimeNested"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.NotTimeValid))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_NotTimeValid"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.NotValidForUsage))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_NotValidForUsage"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.OfflineRevocation))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_OfflineRevocation"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.PartialChain))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_PartialChain"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.RevocationStatusUnknown))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_RevocationStatusUnknown"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.Revoked))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_Revoked"));
            }
            if (FlagsContains(chainStatusFlags, X509ChainStatusFlags.UntrustedRoot))
            {
                this.rtbCertificate.AppendText(Localizer.Instance.GetText("CERT_INFO_FLAGS_UntrustedRoot"));
            }
        }

        /// <summary>
        /// Prints certificate authority details to the text box
        /// </summary>
        private void PrintAuthorityDetails(CertificateInfo.AuthorityDetails details, string who)
        {
            // The escaped braces keep a placeholder: who = "Owner" gives the pattern "Owner: {0}",
            // which PrintToBox then fills with the common name.
            string fPattern = String.Format("{0}: {{0}}", who);

            PrintToBox(fPattern, details.CommonName);
            PrintToBox("E-mail address: {0}", details.Email);
            PrintToBox("Locality: {0}", details.Email);
            PrintToBox("State of residence: {0}", details.StateOfResidence);
            PrintToBox("Organization: {0}", details.Organization);
            PrintToBox("Organization unit: {0}", details.OrganizationUnit);
            PrintToBox("Country of residence: {0}", details.Country);
            PrintToBox("Street: {0}", details.Street);
            PrintToBox("Distinguished name: {0}", details.CompleteDistinguishedName);

        }

        /// <summary>
        /// Prints data into a text box
        /// </summary>
        /// <param name="prescript">String format pattern, e.g a message to the user eg. "People name: {0}"</param>
        /// <param name="data">Data to be written into a text box</param>
        private void PrintToBox(string prescript, string data)
        {            
            // A null or empty value prints nothing, not even the label, so absent fields leave no
            // gap in the text.
            if (!String.IsNullOrEmpty(data))
            {
                // A prescript with a stray brace or an index above {0} makes String.Format throw
                // FormatException.
                this.rtbCertificate.AppendText(String.Format("{0}{1}",
                        String.Format(prescript, data),
                        Environment.NewLine));
            }
        }

        /// <summary>
        /// Gets a single line string
        /// </summary>
        private string SingleLine()
        {
            return String.Format("{0}", Environment.NewLine);
        }

        /// <summary>
        /// Gets a double line string
        /// </summary>
        private string DoubleLine()
        {
            // Ends the current line and adds one blank line after it.
            return String.Format("{0}{0}", Environment.NewLine);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; base.Dispose then releases the form
            // and its child controls, the text box included.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the text box fills the whole 284 by 372 client area and is borderless
        /// and read-only, and the form is a fixed tool window without minimize or maximize boxes
        /// that opens centered over its parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.rtbCertificate = new DeployOutlookAddIn.Controls.CustomRichTextBox();
            this.SuspendLayout();
            // 
            // richTextBox1
            // 
            this.rtbCertificate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbCertificate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbCertificate.Location = new System.Drawing.Point(0, 0);
            this.rtbCertificate.Name = "richTextBox1";
            this.rtbCertificate.ReadOnly = true;
            this.rtbCertificate.Size = new System.Drawing.Size(284, 372);
            this.rtbCertificate.TabIndex = 0;
            this.rtbCertificate.Text = "";
            // 
            // FormViewCertificate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 372);
            this.Controls.Add(this.rtbCertificate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormViewCertificate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormViewCertificate";
            this.ResumeLayout(false);
        }
    }
}
