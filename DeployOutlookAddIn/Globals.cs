/*
 * Static holder for the add-in's shared objects. The add-in instance and the Outlook tools factory
 * are each stored once, and the ribbon and form-region collections are built lazily from them on
 * first read. ThisAddIn and Factory must be assigned before Ribbons or FormRegions is first read,
 * because each of those getters dereferences one of them. ThisRibbonCollection narrows the ribbon
 * set to a single Outlook Explorer or Inspector window.
 */
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Office = Microsoft.Office.Core;

namespace DeployOutlookAddIn
{
    #pragma warning disable 1591

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed class Globals
    {
        
        /// <summary>
        /// Private constructor: the class holds only static members and is not instantiated.
        /// </summary>
        private Globals()
        {
        }
        
        private static ThisAddIn _ThisAddIn;

        internal static ThisAddIn ThisAddIn
        {
            get
            {
                return _ThisAddIn;
            }
            // Write-once: the first non-null value assigned sticks, and any later assignment
            // throws NotSupportedException, so the instance cannot be swapped after startup.
            set
            {
                if ((_ThisAddIn == null))
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        private static Microsoft.Office.Tools.Outlook.Factory _factory;

        internal static Microsoft.Office.Tools.Outlook.Factory Factory
        {
            get
            {
                return _factory;
            }
            // Same write-once rule as ThisAddIn.
            set
            {
                if ((_factory == null))
                {
                    _factory = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        private static ThisRibbonCollection _ThisRibbonCollection;
        
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                // Built on first read from the factory's ribbon factory and cached for all later
                // reads; reading this before Factory is set throws NullReferenceException.
                if ((_ThisRibbonCollection == null))
                {
                    _ThisRibbonCollection = new ThisRibbonCollection(Factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
        
        private static ThisFormRegionCollection _ThisFormRegionCollection;
        
        internal static ThisFormRegionCollection FormRegions
        {
            get
            {
                // Lazily wraps the add-in's form-region list on first read and needs ThisAddIn to
                // be set already.
                if ((_ThisFormRegionCollection == null))
                {
                    _ThisFormRegionCollection = new ThisFormRegionCollection(ThisAddIn.GetFormRegions());
                }
                return _ThisFormRegionCollection;
            }
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory)
        {
        }

        /// <summary>
        /// Returns the ribbons attached to one Outlook item window; the Explorer overload below
        /// does the same for a main folder window.
        /// </summary>
        internal ThisRibbonCollection this[global::Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }

        internal ThisRibbonCollection this[global::Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer);
            }
        }
    }

    #pragma warning restore 1591
}
