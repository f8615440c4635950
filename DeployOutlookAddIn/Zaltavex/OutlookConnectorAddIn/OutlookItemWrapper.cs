/*
 * Wraps one Outlook item (post, mail, meeting, appointment, contact, distribution list or note) in
 * a single class, so callers can read and edit it without branching on its type. A constructor
 * takes the item or looks it up by entry ID. SetItemProperties then copies the item's common
 * values into cached fields. Callers edit those cached properties, and Save writes the changed
 * body, unread flag and categories back to the live item. The other methods test OOMItem against
 * each Outlook item interface and forward the call, and HTML/RTF bodies are converted through a
 * shared temporary post item. Dispose releases the held COM objects and clears every public
 * property.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorDefs;
using System;
using System.Reflection;
using System.Threading;
using OL = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn
{  
    /// <summary>
    /// Disposable wrapper around one Outlook item. Only Dispose takes m_locker; the other members
    /// run without any lock.
    /// </summary>
    public class OutlookItem : IDisposable
    {
        /// <summary>
        /// The Attachments, PropertyAccessor, UserProperties and Parent fields hold COM objects
        /// taken from the item. The string, date, number and flag fields are value snapshots taken
        /// once by SetItemProperties, so later changes made directly on the Outlook item do not
        /// show up here.
        /// </summary>
        private OL.Attachments m_attachments;
        private string m_body;
        /// <summary>
        /// Not filled by SetItemProperties; it keeps its default until a caller sets it, and Save
        /// uses it to pick which body to write for mail and post items.
        /// </summary>
        private OL.OlBodyFormat m_bodyFormat;
        private string m_categories;
        private DateTime m_creationTime;
        private string m_entryID;
        private string m_HTMLBody;
        private string m_globalAppointmentID;
        private DateTime m_lastModificationTime;
        /// <summary>
        /// The item's MAPIOBJECT exactly as Outlook returns it; Dispose does not release it.
        /// </summary>
        private object m_MAPIOBJECT;
        private string m_messageClass;
        private OL.Folder m_parent;
        private OL.PropertyAccessor m_propertyAccessor;
        private OL.Recipients m_recipients;
        private DateTime m_receivedTime;
        /// <summary>
        /// Kept as object because Outlook returns the RTF body untyped; GetHTMLBody converts this
        /// cached value, not the live item's body.
        /// </summary>
        private object m_RTFBody;
        private int m_size;
        private string m_subject;
        private OutlookConnectorDefs.Enums.DefaultFolderType m_folderType;
        private bool m_unRead;
        private OL.UserProperties m_userProperties;
        private OL.UserProperty m_userProperty;
        /// <summary>
        /// Read by SetUserProperty at the moment UserProperty is assigned; when false, the new
        /// property has its flag bit cleared by DisablePrintUserProperty.
        /// </summary>
        private bool m_userPropertyPrintable;

        /// <summary>
        /// Set at the end of the first Dispose(bool) call, so repeat calls skip all cleanup.
        /// </summary>
        private bool m_isDisposed;
        private readonly object m_locker = new object();
        /// <summary>
        /// Written by Monitor.Enter only once the lock is held, and reset before Monitor.Exit. The
        /// finally block therefore exits only a lock this call actually took.
        /// </summary>
        private bool m_lockWasTaken;


        /// <summary>
        /// The live Outlook object every method dispatches on. It is a field rather than a
        /// property, so ResetItemProprties leaves it alone; Dispose nulls it only when it is a COM
        /// object.
        /// </summary>
        public object OOMItem;

        /// <summary>
        /// Looks the item up in the current Outlook session by entry ID and caches its values. A
        /// failed lookup or read is logged and swallowed, so the caller always gets an object,
        /// possibly with OOMItem null or with only the fields read before the failure filled.
        /// </summary>
        public OutlookItem(string entryId)
        {
            try
            {
                OOMItem = RootObjectsManagerOOM.Instance.Session.GetItemFromID(entryId);
                SetItemProperties();
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("Create OutlookItem", e);
            }
        }

        /// <summary>
        /// Wraps an item the caller already holds; read errors are logged, not thrown, as in the
        /// other constructor. Dispose releases this reference with Marshal.ReleaseComObject, which
        /// also affects the caller's reference to the same runtime callable wrapper.
        /// </summary>
        public OutlookItem(object item)
        {
            try
            {
                OOMItem = item;
                SetItemProperties();
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("Create OutlookItem", e);
            }
        }

        /// <summary>
        /// Tests OOMItem against each Outlook item interface in turn; the first match fills the
        /// cache, and an unmatched type leaves every field at its default. Post and mail items read
        /// HTMLBody, while the others read Body. ReceivedTime is read only for post, mail and
        /// meeting items, and GlobalAppointmentID only for appointments.
        /// </summary>
        private void SetItemProperties()
        {
            if (OOMItem is OL.PostItem)
            {
                var postItem = (OL.PostItem) OOMItem;

                Attachments = postItem.Attachments;
                Categories = postItem.Categories;
                HTMLBody = postItem.HTMLBody;
                CreationTime = postItem.CreationTime;
                EntryID = postItem.EntryID;
                LastModificationTime = postItem.LastModificationTime;
                MessageClass = postItem.MessageClass;
                PropertyAccessor = postItem.PropertyAccessor;
                ReceivedTime = postItem.ReceivedTime;
                Size = postItem.Size;
                Subject = postItem.Subject;
                UserProperties = postItem.UserProperties;
                UnRead = postItem.UnRead;
                // The cast of Parent to Folder throws if the parent is not a Folder; the
                // constructor's catch then logs it and the fields after this one stay unset.
                Parent = (OL.Folder) postItem.Parent;
                RTFBody = postItem.RTFBody;
                // Post items get the post-items folder type; the mail and meeting branches below
                // set the same value.
                FolderType = OutlookConnectorDefs.Enums.DefaultFolderType.olFolderPostItems;
                MAPIOBJECT = postItem.MAPIOBJECT;
            }
            else if (OOMItem is OL.MailItem)
            {
                var mailItem = (OL.MailItem) OOMItem;

                Attachments = mailItem.Attachments;
                Categories = mailItem.Categories;
                HTMLBody = mailItem.HTMLBody;
                CreationTime = mailItem.CreationTime;
                EntryID = mailItem.EntryID;
                LastModificationTime = mailItem.LastModificationTime;
                MessageClass = mailItem.MessageClass;
                PropertyAccessor = mailItem.PropertyAccessor;
                ReceivedTime = mailItem.ReceivedTime;
                Size = mailItem.Size;
                Subject = mailItem.Subject;
                UserProperties = mailItem.UserProperties;
                UnRead = mailItem.UnRead;
                Parent = (OL.Folder) mailItem.Parent;
                RTFBody = mailItem.RTFBody;
                FolderType = OutlookConnectorDefs.Enums.DefaultFolderType.olFolderPostItems;
                MAPIOBJECT = mailItem.MAPIOBJECT;
            }
            else if (OOMItem is OL.MeetingItem)
            {
                var meetingItem = (OL.MeetingItem) OOMItem;

                Attachments = meetingItem.Attachments;
                Categories = meetingItem.Categories;
                // Meeting and later branches read plain Body, so HTMLBody stays null for them.
                Body = meetingItem.Body;
                CreationTime = meetingItem.CreationTime;
                EntryID = meetingItem.EntryID;
                LastModificationTime = meetingItem.LastModificationTime;
                MessageClass = meetingItem.MessageClass;
                PropertyAccessor = meetingItem.PropertyAccessor;
                ReceivedTime = meetingItem.ReceivedTime;
                Size = meetingItem.Size;
                Subject = meetingItem.Subject;
                UserProperties = meetingItem.UserProperties;
                UnRead = meetingItem.UnRead;
                Parent = (OL.Folder) meetingItem.Parent;
                RTFBody = meetingItem.RTFBody;
                FolderType = OutlookConnectorDefs.Enums.DefaultFolderType.olFolderPostItems;
                MAPIOBJECT = meetingItem.MAPIOBJECT;
            }
            else if (OOMItem is OL.AppointmentItem)
            {
                var appointmentItem = (OL.AppointmentItem) OOMItem;

                Attachments = appointmentItem.Attachments;
                Categories = appointmentItem.Categories;
                Body = appointmentItem.Body;
                CreationTime = appointmentItem.CreationTime;
                EntryID = appointmentItem.EntryID;
                LastModificationTime = appointmentItem.LastModificationTime;
                MessageClass = appointmentItem.MessageClass;
                PropertyAccessor = appointmentItem.PropertyAccessor;
                // Appointments read no ReceivedTime, so it stays DateTime's default.
                Size = appointmentItem.Size;
                Subject = appointmentItem.Subject;
                UserProperties = appointmentItem.UserProperties;
                UnRead = appointmentItem.UnRead;
                Parent = (OL.Folder) appointmentItem.Parent;
                RTFBody = appointmentItem.RTFBody;
                // Only appointments carry the calendar folder type and a GlobalAppointmentID.
                FolderType = OutlookConnectorDefs.Enums.DefaultFolderType.olFolderCalendar;
                GlobalAppointmentID = appointmentItem.GlobalAppointmentID;
                MAPIOBJECT = appointmentItem.MAPIOBJECT;
            }
            else if (OOMItem is OL.ContactItem)
            {
                var contactItem = (OL.ContactItem) OOMItem;

                Attachments = contactItem.Attachments;
                Categories = contactItem.Categories;
                Body = contactItem.Body;
                CreationTime = contactItem.CreationTime;
                EntryID = contactItem.EntryID;
                LastModificationTime = contactItem.LastModificationTime;
                MessageClass = contactItem.MessageClass;
                PropertyAccessor = contactItem.PropertyAccessor;
                Size = contactItem.Size;
                Subject = contactItem.Subject;
                UserProperties = contactItem.UserProperties;
                UnRead = contactItem.UnRead;
                Parent = (OL.Folder) contactItem.Parent;
                RTFBody = contactItem.RTFBody;
                // Contacts and distribution lists share the contacts folder type.
                FolderType = OutlookConnectorDefs.Enums.DefaultFolderType.olFolderContacts;
                MAPIOBJECT = contactItem.MAPIOBJECT;
            }
            else if (OOMItem is OL.DistListItem)
            {
                var distListItem = (OL.DistListItem) OOMItem;

                Attachments = distListItem.Attachments;
                Categories = distListItem.Categories;
                Body = distListItem.Body;
                CreationTime = distListItem.CreationTime;
                EntryID = distListItem.EntryID;
                LastModificationTime = distListItem.LastModificationTime;
                MessageClass = distListItem.MessageClass;
                PropertyAccessor = distListItem.PropertyAccessor;
                Size = distListItem.Size;
                Subject = distListItem.Subject;
                UserProperties = distListItem.UserProperties;
                UnRead = distListItem.UnRead;
                Parent = (OL.Folder) distListItem.Parent;
                RTFBody = distListItem.RTFBody;
                FolderType = OutlookConnectorDefs.Enums.DefaultFolderType.olFolderContacts;
                MAPIOBJECT = distListItem.MAPIOBJECT;
            }

            else if (OOMItem is OL.NoteItem)
            {
                // Notes read no attachments, user properties, unread flag, RTF body or MAPIOBJECT,
                // so those keep null or false, and Save skips UnRead for notes.
                var noteItem = (OL.NoteItem) OOMItem;


                Categories = noteItem.Categories;
                Body = noteItem.Body;
                CreationTime = noteItem.CreationTime;
                EntryID = noteItem.EntryID;
                LastModificationTime = noteItem.LastModificationTime;
                MessageClass = noteItem.MessageClass;
                PropertyAccessor = noteItem.PropertyAccessor;
                Size = noteItem.Size;
                Subject = noteItem.Subject;
                Parent = (OL.Folder) noteItem.Parent;
                FolderType = OutlookConnectorDefs.Enums.DefaultFolderType.olFolderNotes;
            }
        }

        #region Public Properties

        public OL.Attachments Attachments
        {
            get { return m_attachments; }
            set { m_attachments = value; }
        }

        /// <summary>
        /// Filled only for meeting, appointment, contact, distribution-list and note items; for
        /// mail and post items it stays null unless a caller sets it.
        /// </summary>
        public string Body
        {
            get { return m_body; }
            set { m_body = value; }
        }

        public OL.OlBodyFormat BodyFormat
        {
            get { return m_bodyFormat; }
            set { m_bodyFormat = value; }
        }

        public string Categories
        {
            get { return m_categories; }
            set { m_categories = value; }
        }

        public DateTime CreationTime
        {
            get { return m_creationTime; }
            set { m_creationTime = value; }
        }

        public string EntryID
        {
            get { return m_entryID; }
            private set { m_entryID = value; }
        }

        /// <summary>
        /// Filled only for post and mail items; other types leave it null.
        /// </summary>
        public string HTMLBody
        {
            get { return m_HTMLBody; }
            set { m_HTMLBody = value; }
        }

        /// <summary>
        /// Non-null only for appointment items.
        /// </summary>
        public string GlobalAppointmentID
        {
            get { return m_globalAppointmentID; }
            private set { m_globalAppointmentID = value; }
        }

        public DateTime LastModificationTime
        {
            get { return m_lastModificationTime; }
            private set { m_lastModificationTime = value; }
        }

        public object MAPIOBJECT
        {
            get { return m_MAPIOBJECT; }
            private set { m_MAPIOBJECT = value; }
        }

        public string MessageClass
        {
            get { return m_messageClass; }
            private set { m_messageClass = value; }
        }

        public OL.Folder Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public OL.PropertyAccessor PropertyAccessor
        {
            get { return m_propertyAccessor; }
            set { m_propertyAccessor = value; }
        }

        /// <summary>
        /// Nothing in this class assigns it; Dispose releases whatever it holds.
        /// </summary>
        public OL.Recipients Recipients
        {
            get { return m_recipients; }
            private set { m_recipients = value; }
        }

        public DateTime ReceivedTime
        {
            get { return m_receivedTime; }
            private set { m_receivedTime = value; }
        }

        public object RTFBody
        {
            get { return m_RTFBody; }
            set { m_RTFBody = value; }
        }

        public int Size
        {
            get { return m_size; }
            private set { m_size = value; }
        }

        public string Subject
        {
            get { return m_subject; }
            private set { m_subject = value; }
        }

        public OutlookConnectorDefs.Enums.DefaultFolderType FolderType
        {
            get { return m_folderType; }
            set { m_folderType = value; }
        }

        public bool UnRead
        {
            get { return m_unRead; }
            set { m_unRead = value; }
        }

        public OL.UserProperties UserProperties
        {
            get { return m_userProperties; }
            set { m_userProperties = value; }
        }

        /// <summary>
        /// Assigning does not store the value: the setter forwards to SetUserProperty, which writes
        /// a new property onto the Outlook item and saves it. The getter returns m_userProperty.
        /// </summary>
        public OL.UserProperty UserProperty
        {
            get { return m_userProperty; }
            set { SetUserProperty(value); }
        }

        public bool UserPropertyPrintable
        {
            get { return m_userPropertyPrintable; }
            set { m_userPropertyPrintable = value; }
        }

        #endregion

        /// <summary>
        /// Lets Outlook convert the cached RTFBody to HTML by assigning it to the shared temporary
        /// post item and reading that item's HTMLBody back. The result reflects the item as it was
        /// when this wrapper was built, and the temporary item's previous body is overwritten.
        /// </summary>
        public string GetHTMLBody()
        {
            var temp = TempPostItem.Instance.PostItem;

            temp.RTFBody = RTFBody;
            return temp.HTMLBody;
        }

        /// <summary>
        /// Converts HTML to RTF through the shared temporary post item, then writes the RTF
        /// straight onto the live item, bypassing the cached fields and Save. Only appointment,
        /// contact and distribution-list items receive it; for other types the temporary item still
        /// takes the HTML, but OOMItem is unchanged.
        /// </summary>
        public void SetHTML(string html)
        {
            var temp = TempPostItem.Instance.PostItem;

            temp.HTMLBody = html;
            // Read after HTMLBody is set, so this is Outlook's RTF rendering of the new HTML.
            var rtfBody = temp.RTFBody;
            if (OOMItem is OL.AppointmentItem)
            {
                var appointmentItem = (OL.AppointmentItem) OOMItem;
                appointmentItem.RTFBody = rtfBody;
            }
            else if (OOMItem is OL.ContactItem)
            {
                var contactItem = (OL.ContactItem) OOMItem;
                contactItem.RTFBody = rtfBody;
            }
            else if (OOMItem is OL.DistListItem)
            {
                var distlistItem = (OL.DistListItem) OOMItem;
                distlistItem.RTFBody = rtfBody;
            }
        }

        /// <summary>
        /// Returns Outlook's new copy for the six listed types. For a note or any unmatched type it
        /// returns OOMItem itself, so the result may be the same object as the wrapped one.
        /// </summary>
        public object Copy()
        {
            if (OOMItem is OL.ContactItem)
            {
                var ci = (OL.ContactItem) OOMItem;
                return ci.Copy();
            }
            if (OOMItem is OL.DistListItem)
            {
                var di = (OL.DistListItem) OOMItem;
                return di.Copy();
            }
            if (OOMItem is OL.PostItem)
            {
                var pi = (OL.PostItem) OOMItem;
                return pi.Copy();
            }
            if (OOMItem is OL.MailItem)
            {
                var mi = (OL.MailItem) OOMItem;
                return mi.Copy();
            }
            if (OOMItem is OL.MeetingItem)
            {
                var mti = (OL.MeetingItem) OOMItem;
                return mti.Copy();
            }
            if (OOMItem is OL.AppointmentItem)
            {
                var ai = (OL.AppointmentItem) OOMItem;
                return ai.Copy();
            }
            return OOMItem;
        }

        /// <summary>
        /// Forwards the given save mode to the item's Close for mail, meeting, appointment, contact
        /// and distribution-list items; post, note and unmatched items are left as they are without
        /// error.
        /// </summary>
        public void Close(OL.OlInspectorClose inspectorClose)
        {
            if (OOMItem is OL.MailItem)
            {
                var mailItem = (OL.MailItem) OOMItem;
                mailItem.Close(inspectorClose);
            }
            else if (OOMItem is OL.MeetingItem)
            {
                var meetingItem = (OL.MeetingItem) OOMItem;
                meetingItem.Close(inspectorClose);
            }
            else if (OOMItem is OL.AppointmentItem)
            {
                var appointmentItem = (OL.AppointmentItem) OOMItem;
                appointmentItem.Close(inspectorClose);
            }
            else if (OOMItem is OL.ContactItem)
            {
                var contactItem = (OL.ContactItem) OOMItem;
                contactItem.Close(inspectorClose);
            }
            else if (OOMItem is OL.DistListItem)
            {
                var distListItem = (OL.DistListItem) OOMItem;
                distListItem.Close(inspectorClose);
            }
        }

        /// <summary>
        /// Deletes the live item for all seven handled types. The wrapper's cached values and COM
        /// references stay until Dispose.
        /// </summary>
        public void Delete()
        {
            if (OOMItem is OL.MailItem)
            {
                var mailItem = (OL.MailItem) OOMItem;
                mailItem.Delete();
            }
            else if (OOMItem is OL.MeetingItem)
            {
                var meetingItem = (OL.MeetingItem) OOMItem;
                meetingItem.Delete();
            }
            else if (OOMItem is OL.AppointmentItem)
            {
                var appointmentItem = (OL.AppointmentItem) OOMItem;
                appointmentItem.Delete();
            }
            else if (OOMItem is OL.ContactItem)
            {
                var contactItem = (OL.ContactItem) OOMItem;
                contactItem.Delete();
            }
            else if (OOMItem is OL.DistListItem)
            {
                var distListItem = (OL.DistListItem) OOMItem;
                distListItem.Delete();
            }
            else if (OOMItem is OL.PostItem)
            {
                var postItem = (OL.PostItem) OOMItem;
                postItem.Delete();
            }
            else if (OOMItem is OL.NoteItem)
            {
                var noteItem = (OL.NoteItem) OOMItem;
                noteItem.Delete();
            }
        }

        /// <summary>
        /// Returns the object Outlook hands back for the moved item. OOMItem is not updated to it,
        /// so later calls on this wrapper still act on the original reference. Notes and unmatched
        /// types are not moved, and OOMItem is returned.
        /// </summary>
        public object Move(OL.Folder DistFld)
        {
            if (OOMItem is OL.PostItem)
            {
                var postItem = (OL.PostItem) OOMItem;
                return postItem.Move(DistFld);
            }
            if (OOMItem is OL.MailItem)
            {
                var mailItem = (OL.MailItem) OOMItem;
                return mailItem.Move(DistFld);
            }
            if (OOMItem is OL.MeetingItem)
            {
                var meetingItem = (OL.MeetingItem) OOMItem;
                return meetingItem.Move(DistFld);
            }
            if (OOMItem is OL.AppointmentItem)
            {
                var appointmentItem = (OL.AppointmentItem) OOMItem;
                return appointmentItem.Move(DistFld);
            }
            if (OOMItem is OL.ContactItem)
            {
                var contactItem = (OL.ContactItem) OOMItem;
                return contactItem.Move(DistFld);
            }
            if (OOMItem is OL.DistListItem)
            {
                var distListItem = (OL.DistListItem) OOMItem;
                return distListItem.Move(DistFld);
            }

            return OOMItem;
        }

        /// <summary>
        /// Writes the cached Body, HTMLBody, UnRead and Categories back, assigning each only when
        /// it differs from the live value, then saves the item. Subject and the other cached values
        /// are never written back.
        /// </summary>
        public void Save()
        {
            if (OOMItem is OL.MailItem)
            {
                var mailItem = (OL.MailItem) OOMItem;

                // For mail and post items the body is chosen by BodyFormat: Body only for plain,
                // HTMLBody only for HTML. Because SetItemProperties never sets BodyFormat, neither
                // body is written until a caller sets it. For example, with BodyFormat set to HTML
                // and both bodies edited, only the HTMLBody change reaches the item.
                if (mailItem.Body != Body && BodyFormat == OL.OlBodyFormat.olFormatPlain)
                {
                    mailItem.Body = Body;
                }
                if (mailItem.HTMLBody != HTMLBody && BodyFormat == OL.OlBodyFormat.olFormatHTML)
                {
                    mailItem.HTMLBody = HTMLBody;
                }
                if (mailItem.UnRead != UnRead)
                {
                    mailItem.UnRead = UnRead;
                }
                if (mailItem.Categories != Categories)
                {
                    mailItem.Categories = Categories;
                }
                mailItem.Save();
            }
            else if (OOMItem is OL.MeetingItem)
            {
                var meetingItem = (OL.MeetingItem) OOMItem;

                // Meeting, appointment, contact, distribution-list and note items have no format
                // check, so Body is written whenever it differs from the live text.
                if (meetingItem.Body != Body)
                {
                    meetingItem.Body = Body;
                }
                if (meetingItem.UnRead != UnRead)
                {
                    meetingItem.UnRead = UnRead;
                }
                if (meetingItem.Categories != Categories)
                {
                    meetingItem.Categories = Categories;
                }
                meetingItem.Save();
            }
            else if (OOMItem is OL.AppointmentItem)
            {
                var appointmentItem = (OL.AppointmentItem) OOMItem;

                if (appointmentItem.Body != Body)
                {
                    appointmentItem.Body = Body;
                }
                if (appointmentItem.UnRead != UnRead)
                {
                    appointmentItem.UnRead = UnRead;
                }
                if (appointmentItem.Categories != Categories)
                {
                    appointmentItem.Categories = Categories;
                }
                appointmentItem.Save();
            }
            else if (OOMItem is OL.PostItem)
            {
                var postItem = (OL.PostItem) OOMItem;
                if (postItem.Body != Body && BodyFormat == OL.OlBodyFormat.olFormatPlain)
                {
                    postItem.Body = Body;
                }
                if (postItem.HTMLBody != HTMLBody && BodyFormat == OL.OlBodyFormat.olFormatHTML)
                {
                    postItem.HTMLBody = HTMLBody;
                }
                if (postItem.UnRead != UnRead)
                {
                    postItem.UnRead = UnRead;
                }
                if (postItem.Categories != Categories)
                {
                    postItem.Categories = Categories;
                }
                postItem.Save();
            }
            else if (OOMItem is OL.ContactItem)
            {
                var contactItem = (OL.ContactItem) OOMItem;

                if (contactItem.Body != Body)
                {
                    contactItem.Body = Body;
                }
                if (contactItem.UnRead != UnRead)
                {
                    contactItem.UnRead = UnRead;
                }
                if (contactItem.Categories != Categories)
                {
                    contactItem.Categories = Categories;
                }
                contactItem.Save();
            }
            else if (OOMItem is OL.DistListItem)
            {
                var distListItem = (OL.DistListItem) OOMItem;

                if (distListItem.Body != Body)
                {
                    distListItem.Body = Body;
                }
                if (distListItem.UnRead != UnRead)
                {
                    distListItem.UnRead = UnRead;
                }
                if (distListItem.Categories != Categories)
                {
                    distListItem.Categories = Categories;
                }
                distListItem.Save();
            }
            else if (OOMItem is OL.NoteItem)
            {
                // Notes compare only body and categories, matching the fields SetItemProperties
                // reads for them.
                var noteItem = (OL.NoteItem) OOMItem;

                if (noteItem.Body != Body)
                {
                    noteItem.Body = Body;
                }
                if (noteItem.Categories != Categories)
                {
                    noteItem.Categories = Categories;
                }
                noteItem.Save();
            }
        }

        /// <summary>
        /// Save runs first so cached edits reach the live item before it is exported to path in the
        /// given format. Post and note items are saved by that call but not exported.
        /// </summary>
        public void SaveAs(string path, OL.OlSaveAsType type)
        {
            Save();
            if (OOMItem is OL.MailItem)
            {
                var mailItem = (OL.MailItem) OOMItem;
                mailItem.SaveAs(path, type);
            }
            else if (OOMItem is OL.MeetingItem)
            {
                var meetingItem = (OL.MeetingItem) OOMItem;
                meetingItem.SaveAs(path, type);
            }
            else if (OOMItem is OL.AppointmentItem)
            {
                var appointmentItem = (OL.AppointmentItem) OOMItem;
                appointmentItem.SaveAs(path, type);
            }
            else if (OOMItem is OL.ContactItem)
            {
                var contactItem = (OL.ContactItem) OOMItem;
                contactItem.SaveAs(path, type);
            }
            else if (OOMItem is OL.DistListItem)
            {
                var distListItem = (OL.DistListItem) OOMItem;
                distListItem.SaveAs(path, type);
            }
        }

        /// <summary>
        /// Holds m_locker for the whole disposal, so a second concurrent caller waits, then sees
        /// m_isDisposed set and returns without releasing anything twice.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The ref overload sets m_lockWasTaken only after the lock is held, so an
                // exception inside Enter does not lead to an Exit of a lock that was never taken.
                Monitor.Enter(m_locker, ref m_lockWasTaken);
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            finally
            {
                if (m_lockWasTaken)
                {
                    m_lockWasTaken = false;
                    Monitor.Exit(m_locker);
                }
            }
        }

        /// <summary>
        /// Cleanup runs only when disposing is true, and an earlier call returns at once. Each held
        /// object is released with Marshal.ReleaseComObject only if it really is a COM object, and
        /// is then nulled so the release happens once. ResetItemProprties runs last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_isDisposed) return;
            if (disposing)
            {
                // OOMItem goes first; the collections and accessor read from it are separate
                // references released below.
                if (OOMItem != null && System.Runtime.InteropServices.Marshal.IsComObject(OOMItem))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(OOMItem);
                    OOMItem = null;
                }
                if (m_attachments != null && System.Runtime.InteropServices.Marshal.IsComObject(m_attachments))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_attachments);
                    m_attachments = null;
                }
                if (m_propertyAccessor != null && System.Runtime.InteropServices.Marshal.IsComObject(m_propertyAccessor))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_propertyAccessor);
                    m_propertyAccessor = null;
                }
                if (m_recipients != null && System.Runtime.InteropServices.Marshal.IsComObject(m_recipients))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_recipients);
                    m_recipients = null;
                }
                if (m_recipients != null && System.Runtime.InteropServices.Marshal.IsComObject(m_recipients))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_recipients);
                    m_recipients = null;
                }
                if (m_userProperties != null && System.Runtime.InteropServices.Marshal.IsComObject(m_userProperties))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_userProperties);
                    m_userProperties = null;
                }
                if (m_userProperty != null && System.Runtime.InteropServices.Marshal.IsComObject(m_userProperty))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_userProperty);
                    m_userProperty = null;
                }
                // After the COM releases, this clears the remaining cached values and references
                // through the public properties.
                ResetItemProprties();
            }
            m_isDisposed = true;
        }

        /// <summary>
        /// Adds a new attachment to the live item with the source's type, position and file name,
        /// taking the data from the path GetAttachmentSource returns. Post and note items are
        /// ignored, and the item is not saved here.
        /// </summary>
        public void SetAttachment(OL.Attachment attachment)
        {
            if (OOMItem is OL.MailItem)
            {
                var item = (OL.MailItem) OOMItem;
                item.Attachments.Add(GetAttachmentSource(attachment), attachment.Type, attachment.Position, attachment.FileName);
            }
            else if (OOMItem is OL.MeetingItem)
            {
                var item = (OL.MeetingItem) OOMItem;
                item.Attachments.Add(GetAttachmentSource(attachment), attachment.Type, attachment.Position, attachment.FileName);
            }
            else if (OOMItem is OL.AppointmentItem)
            {
                var item = (OL.AppointmentItem) OOMItem;
                item.Attachments.Add(GetAttachmentSource(attachment), attachment.Type, attachment.Position, attachment.FileName);
            }
            else if (OOMItem is OL.ContactItem)
            {
                var item = (OL.ContactItem) OOMItem;
                item.Attachments.Add(GetAttachmentSource(attachment), attachment.Type, attachment.Position, attachment.FileName);
            }
            else if (OOMItem is OL.DistListItem)
            {
                var item = (OL.DistListItem) OOMItem;
                item.Attachments.Add(GetAttachmentSource(attachment), attachment.Type, attachment.Position, attachment.FileName);
            }
        }

        /// <summary>
        /// By-reference attachments are added from their existing PathName. Any other attachment is
        /// first written to disk: a file named report.pdf is saved as report.pdf inside the
        /// directory from QuickFile.GetTempDirectory, and that full path is returned. The written
        /// file is left in place.
        /// </summary>
        private static string GetAttachmentSource(OL.Attachment attachment)
        {
            if (attachment.Type == OL.OlAttachmentType.olByReference)
            {
                return attachment.PathName;
            }
            var path = System.IO.Path.Combine(Zaltavex.GarviTra.Other.QuickFile.GetTempDirectory(), attachment.FileName);
            attachment.SaveAsFile(path);
            return path;
        }

        /// <summary>
        /// Adds a property with prop's name and type to the live item, copies prop's value, clears
        /// the flag bit when printing is off, and saves the item at once. Type.Missing fills Add's
        /// optional arguments so Outlook's defaults apply. Post and note items are skipped.
        /// </summary>
        private void SetUserProperty(OL.UserProperty prop)
        {
            if (OOMItem is OL.MailItem)
            {
                var item = (OL.MailItem) OOMItem;
                var up = item.UserProperties.Add(prop.Name, prop.Type, Type.Missing, Type.Missing);
                up.Value = prop.Value;
                // UserPropertyPrintable must be set before UserProperty is assigned, because it is
                // read here during the assignment.
                if (!UserPropertyPrintable)
                {
                    DisablePrintUserProperty(up);
                }
                item.Save();
            }
            else if (OOMItem is OL.MeetingItem)
            {
                var item = (OL.MeetingItem) OOMItem;
                var up = item.UserProperties.Add(prop.Name, prop.Type, Type.Missing, Type.Missing);
                up.Value = prop.Value;
                if (!UserPropertyPrintable)
                {
                    DisablePrintUserProperty(up);
                }
                item.Save();
            }
            else if (OOMItem is OL.AppointmentItem)
            {
                var item = (OL.AppointmentItem) OOMItem;
                var up = item.UserProperties.Add(prop.Name, prop.Type, Type.Missing, Type.Missing);
                up.Value = prop.Value;
                if (!UserPropertyPrintable)
                {
                    DisablePrintUserProperty(up);
                }
                item.Save();
            }
            else if (OOMItem is OL.ContactItem)
            {
                var item = (OL.ContactItem) OOMItem;
                var up = item.UserProperties.Add(prop.Name, prop.Type, Type.Missing, Type.Missing);
                up.Value = prop.Value;
                if (!UserPropertyPrintable)
                {
                    DisablePrintUserProperty(up);
                }
                item.Save();
            }
            else if (OOMItem is OL.DistListItem)
            {
                var item = (OL.DistListItem) OOMItem;
                var up = item.UserProperties.Add(prop.Name, prop.Type, Type.Missing, Type.Missing);
                up.Value = prop.Value;
                if (!UserPropertyPrintable)
                {
                    DisablePrintUserProperty(up);
                }
                item.Save();
            }
        }

        /// <summary>
        /// Sets each public property of the runtime type to null through reflection. For
        /// value-typed ones such as CreationTime, Size and UnRead, null becomes the type's default,
        /// for example DateTime.MinValue, 0 and false. This includes the UserProperty setter, which
        /// calls SetUserProperty with null; once OOMItem has been nulled, no branch there matches
        /// and nothing is written.
        /// </summary>
        private void ResetItemProprties()
        {
            Type type = GetType();
            PropertyInfo[] properties = type.GetProperties();
            foreach (var property in properties)
            {
                property.SetValue(this, null);
            }
        }

        /// <summary>
        /// Reads the user property's integer flags late-bound through "[DispID=107]", clears the
        /// bit in the constant and writes the result back. For example, flags 5 become 5 &amp; ~4 =
        /// 1, while flags 1 stay 1. The value is read as text and parsed with long.Parse, so it
        /// must format as a whole number.
        /// </summary>
        private void DisablePrintUserProperty(OL.UserProperty userProperty)
        {
            const long OLUDF_HIDEFROMADDRESSBOOK = 0x00000004;
            const string OLUDF_HIDEFROMADDRESSBOOK_PROPERTY_NAME = "[DispID=107]";
            Type userPropType = userProperty.GetType();
            long flags = long.Parse(userPropType.InvokeMember(OLUDF_HIDEFROMADDRESSBOOK_PROPERTY_NAME,
                BindingFlags.GetProperty, null, userProperty, null).ToString());
            // Clearing only this bit leaves every other flag as Outlook had it.
            flags &= ~OLUDF_HIDEFROMADDRESSBOOK;
            object[] parms = {flags};
            userPropType.InvokeMember(OLUDF_HIDEFROMADDRESSBOOK_PROPERTY_NAME, BindingFlags.SetProperty, null,
                userProperty, parms);
        }
    }
}
