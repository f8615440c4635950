/*
 * Gives typed access to the add-in's RibbonSmartAttach, which is looked up with GetRibbon on each
 * property read.
 */
using DeployOutlookAddIn.Controls;

namespace DeployOutlookAddIn
{
    internal partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        private ThisRibbonCollection()
            : base(Globals.Factory.GetRibbonFactory())
        {
        }

        internal RibbonSmartAttach RibbonSmartAttach
        {
            get { return this.GetRibbon<RibbonSmartAttach>(); }
        }
    }
}
