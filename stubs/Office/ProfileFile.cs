// Stand-in for the profile's data file (what a PST is to Outlook): the stand-in store, its accounts and categories saved to and loaded from the store's PstPath, in the stand-in's own XML format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace OfficeStandIn.Mapi
{
    internal static class ProfileFile
    {
        /// <summary>
        /// Loads the default store, accounts and categories from the store's PstPath when that file exists.
        /// </summary>
        public static bool Load(MapiSession session)
        {
            var store = session.DefaultStore;
            // When PstPath is empty or names no file, Load returns false and leaves the session's
            // store, accounts and categories unchanged.
            if (string.IsNullOrEmpty(store.PstPath) || !File.Exists(store.PstPath))
            {
                return false;
            }
            var document = new XmlDocument();
            document.Load(store.PstPath);
            var profile = document.DocumentElement;
            var storeElement = profile["store"];
            var folders = new Dictionary<string, MapiFolder>();
            // ReadFolder records every folder of the saved tree in this dictionary by entry ID.
            // The defaultFolder and ipmRoot references are resolved only through it. A
            // defaultFolder whose ID is not in the dictionary is skipped, but an ipmRoot ID that
            // is missing throws KeyNotFoundException.
            var root = ReadFolder(store, null, storeElement["folder"], folders);
            var defaults = new Dictionary<int, MapiFolder>();
            foreach (XmlNode node in storeElement.ChildNodes)
            {
                var child = node as XmlElement;
                if (child != null && child.Name == "defaultFolder")
                {
                    MapiFolder folder;
                    if (folders.TryGetValue(child.GetAttribute("id"), out folder))
                    {
                        defaults[int.Parse(child.GetAttribute("type"), CultureInfo.InvariantCulture)] = folder;
                    }
                }
            }
            store.Name = storeElement.GetAttribute("name");
            store.Restore(storeElement.GetAttribute("entryId"), storeElement.GetAttribute("idPrefix"), long.Parse(storeElement.GetAttribute("counter"), CultureInfo.InvariantCulture), root, folders[storeElement.GetAttribute("ipmRoot")], defaults);
            foreach (XmlNode node in profile.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                if (child.Name == "account")
                {
                    // DeliverToStore is set only when the saved ID equals this store's entry ID.
                    // Any other value gives null.
                    session.AddAccount(new MapiAccount
                    {
                        Name = child.GetAttribute("name"),
                        AccountType = Int(child, "type"),
                        DeliverToStore = child.GetAttribute("deliverToStore") == store.EntryID ? store : null,
                        SmtpAddress = child.GetAttribute("smtpAddress"),
                        Pop3UserName = child.GetAttribute("pop3UserName"),
                        Pop3Password = child.GetAttribute("pop3Password"),
                        Pop3Server = child.GetAttribute("pop3Server"),
                        Pop3Port = Int(child, "pop3Port"),
                        Pop3RememberPassword = child.GetAttribute("pop3RememberPassword") == "1",
                        SmtpServer = child.GetAttribute("smtpServer"),
                        SmtpPort = Int(child, "smtpPort"),
                        SmtpUserName = child.GetAttribute("smtpUserName"),
                        SmtpPassword = child.GetAttribute("smtpPassword"),
                        SmtpUseAuth = child.GetAttribute("smtpUseAuth") == "1",
                        SmtpUseSsl = child.GetAttribute("smtpUseSsl") == "1",
                        SmtpEncryptionType = Int(child, "smtpEncryptionType"),
                        SmtpLogonKind = Int(child, "smtpLogonKind")
                    });
                }
                else if (child.Name == "category")
                {
                    session.Categories.Add(new MapiCategory { Name = child.GetAttribute("name"), Color = Int(child, "color") });
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the default store, accounts and categories to the store's PstPath.
        /// </summary>
        public static void Save(MapiSession session)
        {
            var store = session.DefaultStore;
            if (string.IsNullOrEmpty(store.PstPath))
            {
                return;
            }
            var directory = Path.GetDirectoryName(Path.GetFullPath(store.PstPath));
            Directory.CreateDirectory(directory);
            var temporary = store.PstPath + ".saving";
            lock (session.SyncRoot)
            {
                using (var writer = XmlWriter.Create(temporary, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("profile");
                    writer.WriteAttributeString("name", session.ProfileName);
                    writer.WriteStartElement("store");
                    writer.WriteAttributeString("name", store.Name);
                    writer.WriteAttributeString("entryId", store.EntryID);
                    writer.WriteAttributeString("idPrefix", store.IdPrefix);
                    writer.WriteAttributeString("counter", store.IdCounter.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("ipmRoot", store.IpmRoot.EntryID);
                    foreach (var pair in store.DefaultFolders)
                    {
                        writer.WriteStartElement("defaultFolder");
                        writer.WriteAttributeString("type", pair.Key.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("id", pair.Value.EntryID);
                        writer.WriteEndElement();
                    }
                    WriteFolder(writer, store.Root);
                    writer.WriteEndElement();
                    foreach (var account in session.Accounts)
                    {
                        writer.WriteStartElement("account");
                        writer.WriteAttributeString("name", account.Name ?? string.Empty);
                        writer.WriteAttributeString("type", account.AccountType.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("deliverToStore", account.DeliverToStore == null ? string.Empty : account.DeliverToStore.EntryID);
                        writer.WriteAttributeString("smtpAddress", account.SmtpAddress ?? string.Empty);
                        writer.WriteAttributeString("pop3UserName", account.Pop3UserName ?? string.Empty);
                        writer.WriteAttributeString("pop3Password", account.Pop3Password ?? string.Empty);
                        writer.WriteAttributeString("pop3Server", account.Pop3Server ?? string.Empty);
                        writer.WriteAttributeString("pop3Port", account.Pop3Port.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("pop3RememberPassword", account.Pop3RememberPassword ? "1" : "0");
                        writer.WriteAttributeString("smtpServer", account.SmtpServer ?? string.Empty);
                        writer.WriteAttributeString("smtpPort", account.SmtpPort.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("smtpUserName", account.SmtpUserName ?? string.Empty);
                        writer.WriteAttributeString("smtpPassword", account.SmtpPassword ?? string.Empty);
                        writer.WriteAttributeString("smtpUseAuth", account.SmtpUseAuth ? "1" : "0");
                        writer.WriteAttributeString("smtpUseSsl", account.SmtpUseSsl ? "1" : "0");
                        writer.WriteAttributeString("smtpEncryptionType", account.SmtpEncryptionType.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("smtpLogonKind", account.SmtpLogonKind.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                    foreach (var category in session.Categories)
                    {
                        writer.WriteStartElement("category");
                        writer.WriteAttributeString("name", category.Name);
                        writer.WriteAttributeString("color", category.Color.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            // File.Move throws when the destination already exists, so the old file is deleted
            // first. By then the new content is fully written to the .saving file.
            if (File.Exists(store.PstPath))
            {
                File.Delete(store.PstPath);
            }
            File.Move(temporary, store.PstPath);
        }

        private static void WriteFolder(XmlWriter writer, MapiFolder folder)
        {
            writer.WriteStartElement("folder");
            writer.WriteAttributeString("entryId", folder.EntryID);
            writer.WriteAttributeString("name", folder.Name ?? string.Empty);
            writer.WriteAttributeString("kind", folder.FolderKind.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("itemType", folder.DefaultItemType.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("showAsOutlookAB", folder.ShowAsOutlookAB ? "1" : "0");
            if (folder.AddressBookName != null)
            {
                writer.WriteAttributeString("addressBookName", folder.AddressBookName);
            }
            MessageFiles.WriteProperties(writer, folder.Properties);
            foreach (var message in folder.Messages)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("entryId", message.EntryID);
                MessageFiles.WriteMessage(writer, message);
                writer.WriteEndElement();
            }
            foreach (var child in folder.Children)
            {
                WriteFolder(writer, child);
            }
            writer.WriteEndElement();
        }

        private static MapiFolder ReadFolder(MapiStore store, MapiFolder parent, XmlElement element, Dictionary<string, MapiFolder> folders)
        {
            var entryId = element.GetAttribute("entryId");
            var name = element.GetAttribute("name");
            var kind = Int(element, "kind");
            var itemType = Int(element, "itemType");
            var folder = parent == null ? new MapiFolder(store, null, entryId, name, kind, itemType) : parent.CreateChild(entryId, name, kind, itemType);
            folder.ShowAsOutlookAB = element.GetAttribute("showAsOutlookAB") == "1";
            if (element.HasAttribute("addressBookName"))
            {
                folder.AddressBookName = element.GetAttribute("addressBookName");
            }
            MessageFiles.ReadProperties(element, folder.Properties);
            folders[entryId] = folder;
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                if (child.Name == "item")
                {
                    var messageElement = child["message"];
                    var message = new MapiMessage(store, folder, messageElement.GetAttribute("class"));
                    MessageFiles.ReadMessage(messageElement, message);
                    message.Restore(child.GetAttribute("entryId"));
                }
                else if (child.Name == "folder")
                {
                    ReadFolder(store, folder, child, folders);
                }
            }
            return folder;
        }

        private static int Int(XmlElement element, string name)
        {
            int value;
            // A missing or non-numeric attribute reads as 0 rather than throwing.
            return int.TryParse(element.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
