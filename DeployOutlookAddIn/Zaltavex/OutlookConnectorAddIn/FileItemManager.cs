/*
 * Moves file documents between an XML description file and Outlook document items through
 * Redemption. On the way in, AddItem parses the XML with ParseFile into a FileDesc, which holds
 * the properties and the path of a temporary copy of the document. It then either builds a new
 * IPM.Document item through AddFile, or, for a property-only update, puts the FileDesc in
 * SpecialData, calls m_loader.DisplayItemInOutlook, and DisplayItem rewrites the Outlook MailItem
 * it is given. On the way out, GetItem writes an item's sensitivity, subject, body, categories and
 * first attachment back to the XML file. Temporary copies are removed through FileDesc.Clean, and
 * COM objects are released after use.
 */
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorObjects.Objects;
using Redemption;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication;
using Zaltavex.GarviTra.Other;
using System.Xml;
using System.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn
{
   public class FileItemManager : GenericItemManager
   {
      /// <summary>
      /// Holds the values ParseFile reads from the XML, together with TempFile, the path of the
      /// decoded or downloaded document inside a temporary directory.
      /// </summary>
      public class FileDesc
      {
         public string TempFile
         {
            get;
            set;
         }

         public string Name
         {
            get;
            set;
         }

         public string Description
         {
            get;
            set;
         }

         public string Categories
         {
            get;
            set;
         }

         public string MessageClass
         {
            get;
            set;
         }

         public int Sensitivity
         {
            get;
            set;
         }

         public DateTime Created
         {
            get;
            set;
         }

         /// <summary>
         /// Deletes the whole parent directory of TempFile recursively, not just the file, because
         /// ParseFile puts the document in a directory from QuickFile.GetTempDirectory. When no
         /// body was parsed, TempFile is empty and nothing is deleted.
         /// </summary>
         public void Clean()
         {
            if (!string.IsNullOrEmpty(TempFile))
            {
               Directory.Delete(Directory.GetParent(TempFile).FullName, true);
            }
         }
      }

      public FileItemManager(ILoader loader, FolderManager folderManager, ItemManager itemManager)
      : base(loader, folderManager, itemManager)
      {

      }

      public override bool AddItem(Item item)
      {
         bool success = false;

         RDOFolder folder = SetActiveFolder(item);

         // Without a target folder the item is not touched and the call fails.
         if (folder == null)
         {
            return false;
         }

         // Items whose content is not fully downloaded are handed entirely to the Webdav manager,
         // so the code below assumes the XML file holds the full document.
         if (item.FullyDownloaded == false)
         {
            return m_parentItemManager.GetProperManager(DefaultFolderType.Webdav).AddItem(item);
         }

         // A non-empty EntryID means the item already exists in Outlook. The ID is copied so the
         // old item can be deleted once its replacement is saved.
         bool isUpdate = !string.IsNullOrEmpty(item.EntryID);
         string entryID = item.EntryID;

         try
         {
            // New items, and updates where PropertyDownload is false, get a fresh document item.
            // The old item is deleted only after the new one was written successfully, so a failed
            // write leaves the original in place.
            if (isUpdate == false || item.PropertyDownload == false)
            {
               RDODocumentItem outlookFile = (RDODocumentItem)folder.Items.Add("IPM.Document");

               FileDesc desc = ParseFile(item.FileName);
               if (desc != null)
               {
                  success = AddFile(desc, outlookFile);
                  // The temporary copy is no longer needed once AddFile has returned.
                  desc.Clean();
               }

               if (success)
               {
                  SetCustomProperties(outlookFile, item);
                  UpdateItemFeatures(item, outlookFile, false);
                  if (isUpdate)
                  {
                     m_parentItemManager.DeleteItem(entryID);
                  }
               }
               else
               {
                  //failed to write - delete incomplete item
                  outlookFile.Delete();
               }

               if (outlookFile != null && Marshal.IsComObject(outlookFile))
               {
                  Marshal.ReleaseComObject(outlookFile);
                  outlookFile = null;
               }
            }
            else
            {
               // Property-only update: the content goes through the loader's display path with the
               // FileDesc in SpecialData, then custom properties are reapplied to the item looked
               // up by its EntryID.
               FileDesc desc = ParseFile(item.FileName);
               if (desc != null)
               {
                  // The message class must be detected here, while the temporary document still
                  // exists, because Clean removes it two lines later.
                  desc.MessageClass = DetectMessageClass(desc.TempFile);
                  item.SpecialData = desc;
                  success = m_loader.DisplayItemInOutlook(item);
                  desc.Clean();
               }

               if (success)
               {
                  RDOMail outlookFile = m_parentItemManager.GetMessageFromID(item.EntryID);

                  if (outlookFile != null)
                  {
                     SetCustomProperties(outlookFile, item);
                     UpdateItemFeatures(item, outlookFile, true);
                  }
                  
                  if (outlookFile != null && Marshal.IsComObject(outlookFile))
                  {
                     Marshal.ReleaseComObject(outlookFile);
                     outlookFile = null;
                  }
               }

               if (success)
               {
                  Thread.Sleep(500);
               }
            }
         }
         catch (Exception e)
         {
            Logger.Instance.WriteException(string.Format("File Additem exception"), e);
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Exports an Outlook item to XML at item.FileName. It returns false only when entryID is
      /// empty or the lookup throws. Past that point it returns true, and later exceptions
      /// propagate to the caller.
      /// </summary>
      public override bool GetItem(string entryID, Item item)
      {
         RDOMail outlookFile = null;

         // EntryID is set before the empty check, so even a failing call leaves it on the item.
         item.EntryID = entryID;

         if (!string.IsNullOrEmpty(entryID))
         {
            try
            {
               outlookFile = m_parentItemManager.GetMessageFromID(item.EntryID);
            }
            catch
            {
               return false;
            }
         }
         else
         {
            return false;       // no entry id
         }

         item.FullyDownloaded = true;
         // The third argument is always true here, because an empty ID has already returned false.
         UpdateItemFeatures(item, outlookFile, (!string.IsNullOrEmpty(item.EntryID)));
         item.RequestDownload(ItemPart.Body);

         XmlDocument doc = new XmlDocument();
         // The element names match the ones ParseFile reads, so a file written here can be parsed
         // back. No "created" element is written.
         XmlElement root = doc.CreateElement("File");
         doc.AppendChild(root);

         AddXmlTextElement(doc, root, "sensitivity", Convert.ToString(outlookFile.Sensitivity));
         AddXmlTextElement(doc, root, "name", outlookFile.Subject);
         AddXmlTextElement(doc, root, "description", outlookFile.Body);
         AddXmlTextElement(doc, root, "categories", outlookFile.Categories);

         RDOAttachments attachments = outlookFile.Attachments;
         if (CountAttachments(attachments) > 0)
         {
            string tempFile = CustomPath.GetTempFileName();
            // Redemption attachment collections are 1-based, so index 1 is the first attachment,
            // and only that one is exported. The temporary file is deleted once its content is in
            // the base64 string.
            attachments[1].SaveAsFile(tempFile);
            string base64str = QuickFile.LoadFileToBase64String(tempFile);
            File.Delete(tempFile);

            XmlElement fileElement = AddXmlTextElement(doc, root, "body", base64str);
            fileElement.SetAttribute("enc", "base64");
         }


         // XmlDocument.Save overwrites any existing file at this path.
         doc.Save(item.FileName);


         //cleanup
         if (attachments != null && Marshal.IsComObject(attachments))
         {
            Marshal.ReleaseComObject(attachments);
            attachments = null;
         }

         if (outlookFile != null && Marshal.IsComObject(outlookFile))
         {
            Marshal.ReleaseComObject(outlookFile);
            outlookFile = null;
         }

         return true;
      }

      public override bool DisplayItemFlags(Item mailItem, object oItem)
      {
         //nothing
         return true;
      }

      /// <summary>
      /// Follows the same Webdav fallback as AddItem. It only acts when SpecialData holds a
      /// FileDesc and oItem is an Outlook MailItem; otherwise it returns false.
      /// </summary>
      public override bool DisplayItem(Item mailItem, object oItem)
      {
         bool success = false;

         if (mailItem.FullyDownloaded == false)
         {
            return m_parentItemManager.GetProperManager(DefaultFolderType.Webdav).DisplayItem(mailItem, oItem);
         }

         FileDesc fileDesc = mailItem.SpecialData as FileDesc;

         if ((fileDesc != null) && (oItem is Microsoft.Office.Interop.Outlook.MailItem))
         {
            Microsoft.Office.Interop.Outlook.MailItem outlookItem = (Microsoft.Office.Interop.Outlook.MailItem)oItem;

            //remove all attachments and add the document again
            for (int i = outlookItem.Attachments.Count; i > 0; i--)
            {
               outlookItem.Attachments.Remove(i);
            }

            // The document is inserted at position 1 under the display name fileDesc.Name. The
            // body gets a localized placeholder text instead of the description.
            outlookItem.Attachments.Add(fileDesc.TempFile, Outlook.OlAttachmentType.olByValue, 1, fileDesc.Name);
            outlookItem.MessageClass = fileDesc.MessageClass; 
            outlookItem.Body = Setup.Core.Localizer.Instance.GetText("DOCUMENT_NOT_REFRESHED_YET");
            outlookItem.Subject = fileDesc.Name;
            // The stored integer is cast straight to OlSensitivity, matching what GetItem writes
            // from the item's Sensitivity.
            outlookItem.Sensitivity = (Outlook.OlSensitivity)fileDesc.Sensitivity;
            outlookItem.Categories = fileDesc.Categories;
            outlookItem.Save();

            if (outlookItem != null && Marshal.IsComObject(outlookItem))
            {
               Marshal.ReleaseComObject(outlookItem);
               outlookItem = null;
            }

            success = true;
         }

         return success;
      }

      /// <summary>
      /// The checksum is the last-modification time in ticks as a string, so any save of the item
      /// changes it, while an untouched item gives the same value on every read.
      /// </summary>
      public override string GetItemChecksum(RDOMail oItem)
      {
         return Convert.ToString(oItem.LastModificationTime.Ticks);
      }

      /// <summary>
      /// Flags are not tracked for files: this returns 0 and ChangeItemFlag reports success without
      /// acting.
      /// </summary>
      public override long GetItemFlag(RDOMail oItem)
      {
         return 0;
      }

      public override bool ChangeItemFlag(Item mailItem)
      {
         return true;        // nothing
      }

      /// <summary>
      /// Finds the message class Redemption assigns to a document by loading fileName into a
      /// throwaway IPM.Document item in the temporary folder, then deleting that item. Exceptions
      /// propagate to the caller, and the finally block still releases the COM object.
      /// </summary>
      public string DetectMessageClass(string fileName)
      {
         RDODocumentItem temp = null;
         string messageClass = string.Empty;

         try
         {
            RDOFolder tempFolder = GetTempFolder();          
            temp = (RDODocumentItem)tempFolder.Items.Add("IPM.Document");

            string tempDirectory = QuickFile.GetTempDirectory();
            string tempFilePath = Path.Combine(tempDirectory, Path.GetFileName(fileName));
            QuickFile.SaveStringToFile("S", tempFilePath);

            temp.SetDocument(fileName);

            messageClass = temp.MessageClass;
            temp.Delete();

            //cleanup
            Directory.Delete(tempDirectory, true);
         }
         finally
         {
            if (temp != null && Marshal.IsComObject(temp))
            {
               Marshal.ReleaseComObject(temp);
               temp = null;
            }
         }

         return messageClass;
      }

      private FileDesc ParseFile(string fileName)
      {
         FileDesc desc = new FileDesc();

         try
         {
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver keeps external DTDs and entities from being fetched while the
            // file loads.
            doc.XmlResolver = null;
            doc.Load(fileName);
            XmlNode root = doc.DocumentElement;

            //fill object with properties
            foreach (XmlNode prop in root.ChildNodes)
            {
               // Elements without content are skipped, so their FileDesc properties keep their
               // defaults, for example Sensitivity 0.
               if (prop.FirstChild == null)
               {
                  continue;
               }

               switch (prop.Name)
               {
                  case "name":
                     desc.Name = prop.FirstChild.Value;
                     break;
                  case "description":
                     desc.Description = prop.FirstChild.Value;
                     break;
                  // The document's file name is taken from desc.Name, so "name" must come before
                  // "body" in the XML. Otherwise Path.Combine receives null and throws, and
                  // ParseFile returns null. A name of "reports/q1.docx" gives q1.docx in the
                  // temporary directory.
                  case "body":
                     XmlNode encoding = prop.Attributes.GetNamedItem("enc");
                     string tempDir = QuickFile.GetTempDirectory();
                     string destinationPath = Path.Combine(tempDir, Path.GetFileName(desc.Name));
                     // With enc="webdav" the element holds a link, which is downloaded with the
                     // connector's email and password. A failed download throws, the catch below
                     // logs it, and ParseFile returns null, so AddItem reports failure.
                     if (encoding != null && encoding.Value == "webdav")
                     {
                        string link = prop.FirstChild.Value;
                        string localFile = WebDownloader.DownloadUrl(link, ConnectorSettings.Instance.Email, ConnectorSettings.Instance.Password);
                        
                        if (!string.IsNullOrEmpty(localFile))
                        {
                           File.Move(localFile, destinationPath);
                        }
                        else
                        {
                           Logger.Instance.WriteLog(LogLevel.Warning, string.Format("Unable to download weblink: {0}", link));
                           throw new Exception("Unable to download weblink " + link);
                        }
                     }
                     else
                     {
                        QuickFile.SaveBase64StringToFile(prop.FirstChild.Value, destinationPath);
                     }
                     desc.TempFile = destinationPath;
                     break;
                  case "sensitivity":
                     // A non-numeric value throws here, which also leads to a null result.
                     desc.Sensitivity = Convert.ToInt32(prop.FirstChild.Value);
                     break;
                  case "categories":
                     desc.Categories = prop.FirstChild.Value;
                     break;
                  case "created":
                     desc.Created = DateConvert(prop.FirstChild.Value).ToLocalTime();
                     break;
               }
            }

            // A missing body is only logged. The FileDesc is still returned, with TempFile empty.
            if (string.IsNullOrEmpty(desc.TempFile))
            {
               Logger.Instance.WriteLog(LogLevel.Warning, string.Format("Destination file is empty, item has no body"));
            }

            return desc;
         }
         catch (Exception e)
         {
            Logger.Instance.WriteException(string.Format("Fileitemmanager Exception"), e);
         }

         return null;
      }

      /// <summary>
      /// Copies the parsed values onto the Redemption item and saves it, with Created becoming
      /// ReceivedTime. Exceptions are logged and false is returned, which makes AddItem delete the
      /// unsaved item.
      /// </summary>
      private bool AddFile(FileDesc desc, RDODocumentItem outlookFile)
      {
         bool result = false;

         try
         {
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Attempt to write to file {0}", desc.TempFile));
            outlookFile.Subject = desc.Name;
            outlookFile.Body = desc.Description;
            outlookFile.SetDocument(desc.TempFile);
            outlookFile.Sensitivity = desc.Sensitivity;
            outlookFile.Categories = desc.Categories;
            outlookFile.ReceivedTime = desc.Created;
            outlookFile.Save();
            result = true;
         }
         catch (Exception e)
         {
            Logger.Instance.WriteException(string.Format("ERROR: FileItemManager Add failure"), e);
         }

         return result;
      }
   }
}
