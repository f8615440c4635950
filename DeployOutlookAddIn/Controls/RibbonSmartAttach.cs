/*
 * Opens a FormSmartAttach dialog modally when the compose-window ribbon's Upload button is
 * clicked, disposing it once closed.
 */
using Microsoft.Office.Tools.Ribbon;
using DeployOutlookAddIn.Forms;

namespace DeployOutlookAddIn.Controls
{
    public partial class RibbonSmartAttach
    {
        private void RibbonSmartAttach_Load(object sender, RibbonUIEventArgs e)
        {
        }

        private void button1_Click(object sender, RibbonControlEventArgs e)
        {
            // The using block disposes the dialog after ShowDialog returns.
            using (FormSmartAttach formSmartAttach = new FormSmartAttach())
            {
                formSmartAttach.ShowDialog();
            }

        }
    }
}
