/*
 * Saves the base64 Data of each element child of the given XML node as a file in a temporary
 * directory, and lists each file's display name and path in Files. The directory is created only
 * when the first attachment with data is met. Cleanup deletes the directory with everything inside
 * and empties Files, whether or not the delete works.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;

namespace Zaltavex.OutlookConnectorAddIn
{
    /// <summary>
    /// Attachments of an item's XML: each Attachment element holds a DisplayName and base64 Data.
    /// Parse saves them into a temporary directory (Files: display name and path); Cleanup removes it.
    /// </summary>
    public class AttachmentsInfo
    {
        public List<KeyValuePair<string, string>> Files = new List<KeyValuePair<string, string>>();

        private XmlNode m_node;
        private string m_directory;

        public AttachmentsInfo(XmlNode node)
        {
            m_node = node;
        }

        public bool Parse()
        {
            try
            {
                foreach (XmlNode attachment in m_node.ChildNodes)
                {
                    if (attachment.NodeType != XmlNodeType.Element) continue;

                    string name = null;
                    string data = null;
                    foreach (XmlNode child in attachment.ChildNodes)
                    {
                        // Elements with no content are skipped, and only the first child node's
                        // value is read; a later DisplayName or Data overrides an earlier one.
                        if (child.FirstChild == null) continue;
                        switch (child.LocalName)
                        {
                            case "DisplayName":
                                name = child.FirstChild.Value;
                                break;
                            case "Data":
                                data = child.FirstChild.Value;
                                break;
                        }
                    }

                    // An attachment without data is dropped, so it creates no file and does not
                    // count toward the subfolder numbers.
                    if (string.IsNullOrEmpty(data))
                    {
                        continue;
                    }

                    if (m_directory == null)
                    {
                        m_directory = QuickFile.GetTempDirectory();
                    }

                    // Each file goes into a subfolder named after the current count of Files (0,
                    // 1, 2...), so two attachments with the same display name don't overwrite each
                    // other.
                    string path = Path.Combine(Directory.CreateDirectory(Path.Combine(m_directory, Files.Count.ToString())).FullName, GetFileName(name));
                    if (!QuickFile.SaveBase64StringToFile(data, path))
                    {
                        // A failed save stops parsing with false; files already saved stay listed
                        // until Cleanup.
                        return false;
                    }
                    Files.Add(new KeyValuePair<string, string>(string.IsNullOrEmpty(name) ? Path.GetFileName(path) : name, path));
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Unable to parse attachments", ex);
                return false;
            }
        }

        public void Cleanup()
        {
            try
            {
                if (m_directory != null && Directory.Exists(m_directory))
                {
                    Directory.Delete(m_directory, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Unable to remove attachment files", ex);
            }
            m_directory = null;
            Files.Clear();
        }

        private static string GetFileName(string name)
        {
            string fileName = name ?? string.Empty;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            fileName = fileName.Trim();
            // Invalid file-name characters become underscores, and a name that ends up empty, "."
            // or ".." is replaced by "attachment" so the path stays inside its subfolder.
            return (fileName.Length == 0 || fileName == "." || fileName == "..") ? "attachment" : fileName;
        }
    }
}
