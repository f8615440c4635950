using System;
using System.Xml;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.GarviTra.Parsers;
using System.Runtime.InteropServices;


namespace Zaltavex.OutlookConnectorAddIn
{
    /// <summary>
    /// Notes are handled through Redemption and stored as XML files with an ApplicationData root.
    /// The element names written in GetItem must match the switch in AddNote.
    /// </summary>
    public class NoteItemManager : GenericItemManager
    {
        /// <summary>
        /// Constructor for the note item manager
        /// </summary>
        /// <param name="loader">Instance of the core loader</param>
        /// <param name="folderManager">Instance of the folder manager</param>
        /// <param name="itemManager">Instance of the item manager</param>
        public NoteItemManager(ILoader loader, FolderManager folderManager, ItemManager itemManager)
            : base(loader, folderManager, itemManager)
        {
        }

        /// <summary>
        /// Adds a note item to the Outlook folder
        /// </summary>
        /// <param name="item">The note item to be added to Outlook</param>
        /// <returns>True if successfull, false if not</returns>
        public override bool AddItem(Item item)
        {
            bool bOk = false;

            Redemption.RDOFolder oFolder;

            oFolder = SetActiveFolder(item);
            if (oFolder == null)
                return false;

            // An existing EntryID updates that note in place. Otherwise a new note is created in
            // the active folder. The active folder is required in both cases.
            if (!String.IsNullOrEmpty(item.EntryID))
            {
                try
                {
                    Redemption.RDONoteItem myItem = (Redemption.RDONoteItem)m_parentItemManager.GetMessageFromID(item.EntryID);

                    if (AddNote(item, myItem, false))
                    {
                        bOk = true;
                        UpdateItemFeatures(item, (Redemption.RDOMail)myItem, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("NoteItem Manager - AddItem", ex);
                }
            }
            else
            {
                try
                {
                    Redemption.RDONoteItem oNoteItem = (Redemption.RDONoteItem)oFolder.Items.Add(Redemption.rdoItemType.olNoteItem);

                    if (AddNote(item, oNoteItem, true))
                    {
                        bOk = true;
                        UpdateItemFeatures(item, (Redemption.RDOMail)oNoteItem, false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("NoteItem Manager - AddItem 2", ex);
                }
            }


            return bOk;
        }

        /// <summary>
        /// Retrieves a note item from Outlook
        /// </summary>
        /// <param name="item">The note to be retrieved from Outlook</param>
        /// <returns>True if successfull, false if not</returns>
        public override bool GetItem(string entryID, Item item)
        {

            Redemption.RDONoteItem oItem = null;
            // The EntryID is stored on the item before the empty check. An empty id returns false.
            item.EntryID = entryID;

            if (!String.IsNullOrEmpty(entryID))
            {
                try
                {
                    oItem = (Redemption.RDONoteItem)m_parentItemManager.GetMessageFromID(item.EntryID);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("NoteItem Manager - GetItem", ex);

                    return false;
                }
            }
            else
                return false;

            item.FullyDownloaded = true;

            UpdateItemFeatures(item, (Redemption.RDOMail)oItem, !String.IsNullOrEmpty(item.EntryID));


            //Serialize item to XML Format
            //======================================================
            XmlDocument doc = new XmlDocument();

            XmlElement root = doc.CreateElement("ApplicationData");
            doc.AppendChild(root);

            XmlElement note_element = AddXmlTextElement(doc, root, "Alex", "Outlook");
            note_element.SetAttribute("xmlns", "Notes:");

            // Body
            AddXmlTextElement(doc, root, "Body", oItem.Body);

            // Sensitivity
            AddXmlTextElement(doc, root, "Sensitivity", Convert.ToString(oItem.Sensitivity));

            // Subject
            AddXmlTextElement(doc, root, "Subject", oItem.Subject);

            //Categories
            CategoriesExport(doc, root, oItem.Categories);

            doc.Save(item.FileName);

            if (oItem != null && Marshal.IsComObject(oItem))
            {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
            }

            return true;
        }

        /// <summary>
        /// Displays the item's flag(s) inside the header of the external UI form (if Flag Email Addin is installed)
        /// </summary>
        /// <param name="mailItem"></param>
        /// <param name="oItem"></param>
        /// <returns></returns>
        public override bool DisplayItemFlags(Item mailItem, object oItem)
        {
            return true;
        }

        /// <summary>
        /// Displays an item in the external window (triggers open mail event)
        /// </summary>
        /// <param name="mailItem">Specifies the item to be displayed</param>
        /// <param name="oItem">Outlook reference to the item to display</param>
        /// <returns>True if successfull, false if it was not</returns>
        public override bool DisplayItem(Item mailItem, Object oItem)
        {
            return true;
        }

        /// <summary>
        /// Calculates the checksum of an item
        /// </summary>
        /// <param name="oItem">The item whose checksum will be calculated</param>
        /// <returns>The checksum for the item</returns>
        public override string GetItemChecksum(Redemption.RDOMail oItem)
        {
            // An empty body gives the fixed checksum "1", so all empty notes compare equal.
            if (String.IsNullOrEmpty(oItem.Body))
                return "1";
            
            return Conversions.EncryptMd5(oItem.Body);
        }

        /// <summary>
        /// Gets the flag for an item
        /// </summary>
        /// <param name="oItem">The item whose flag we need</param>
        /// <returns>The item's flag</returns>
        public override long GetItemFlag(Redemption.RDOMail oItem)
        {       
            // Notes have no flags, so 0 is always returned. The flag and display overrides return
            // true as no-ops.
            return 0; 
        }

        /// <summary>
        /// Changes the flag for an item
        /// </summary>
        /// <param name="mailItem">The item whose flag is to be changed</param>
        /// <returns>True if the flag was changed, false if it was not</returns>
        public override bool ChangeItemFlag(Item mailItem)
        {
            return true;
        }



        /// <summary>
        /// Adds a note item both to the current item
        /// </summary>
        /// <remarks>Can be used both to add and update an existing item</remarks>
        /// <param name="item">The item that will be added to a note object</param>
        /// <param name="outlookNote">The note object in which the item will be added</param>
        /// <param name="isNewItem">True if the note object was just created, false if it already existed</param>
        /// <returns>True if successfull, false if not</returns>
        private bool AddNote(Item item, Redemption.RDONoteItem outlookNote, bool isNewItem)
        {
            // Reads the XML file into the note and saves it. Any failure, including a non-numeric
            // Sensitivity, is logged and returns false without saving.
            bool bOk = false;

            String noteFilename = item.FileName;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(noteFilename);

                // Clearing categories first means that a file without a Categories element removes
                // the categories the note already has.
                outlookNote.Categories = "";

                String strSection;

                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Elements with no child are skipped, so an empty Body in the file leaves the
                    // note's current body unchanged. Element names that are not listed are
                    // ignored.
                    if (node.FirstChild == null)
                        continue;
                    
                    strSection = node.Name;

                    switch( strSection )
                    {
                        case "Body":
                            outlookNote.Body = node.FirstChild.Value;
                            break;
                        case "Categories":
                            outlookNote.Categories = CategoriesImport(node);
                            break;
                        case "Sensitivity":
                            outlookNote.Sensitivity = Convert.ToInt32(node.FirstChild.Value);
                            break;
                        case "Subject":
                            outlookNote.Subject = node.FirstChild.Value;
                            break;
                    }
                }


                // When body of the note is empty, use subject as the note body
                if (String.IsNullOrEmpty(outlookNote.Body) && !String.IsNullOrEmpty(outlookNote.Subject))
                    outlookNote.Body = outlookNote.Subject;
                  

                outlookNote.Save();

                bOk = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(" Noteitemmanager Exception" + ex.Message);
            }

            return bOk;
        }


    }
}
