using System.Drawing;
using System.Windows.Forms;

namespace DeployOutlookAddIn.Controls
{
    /// <summary>
    /// Read-only rich text box used to display formatted texts (warnings, certificate details).
    /// </summary>
    public class CustomRichTextBox : RichTextBox
    {
        /// <summary>
        /// BackColor is set after ReadOnly, so a read-only box keeps the window color instead of
        /// turning gray.
        /// </summary>
        public CustomRichTextBox()
        {
            ReadOnly = true;
            BackColor = SystemColors.Window;
            DetectUrls = false;
        }
    }
}
