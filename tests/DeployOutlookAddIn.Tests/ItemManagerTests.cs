/*
 * Round-trips each item kind through the item manager. A test adds a folder to the fresh store of
 * its own ManagersHost, builds a server item from raw content with ManagersHost.ServerItem, and
 * stores it with AddItem. It then reads the stored item back in server form with ReadBack and
 * checks its fields. Mail is checked by parsing MIME headers and the attachment part, and
 * groupware items by XPath on the read-back XML, where Text fails with the path and the XML when a
 * field is absent. Further tests cover replacing an item by EntryID, partial downloads, flag
 * changes, folders gone from the store, moves, deletes, and the store event raised on a change.
 * The Settings collection keeps these tests from running alongside other classes that use the
 * shared settings.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Redemption;
using Xunit;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// ItemManager between the server's item form (RFC 822 for mail, EAS XML for the groupware items) and the store.
    /// </summary>
    [Collection("Settings")]
    public class ItemManagerTests : IDisposable
    {
        /// <summary>
        /// Non-ASCII text encoded as UTF-8 makes these bytes differ from any single-byte encoding,
        /// so a byte comparison catches an attachment that was re-encoded; s_file64 is the same
        /// data as it appears in MIME and XML.
        /// </summary>
        private static readonly byte[] s_fileData = Encoding.UTF8.GetBytes("%PDF-1.4 quarterly figures\n\u00e4\u00f6\u00fc");
        private static readonly string s_file64 = Convert.ToBase64String(s_fileData);
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test has its own host,
        /// disposed in Dispose.
        /// </summary>
        private readonly ManagersHost m_host = new ManagersHost();

        public void Dispose()
        {
            m_host.Dispose();
        }

        [Fact]
        public void MailWithAttachmentGoesIntoTheStoreAndComesBackOut()
        {
            Folder folder = m_host.AddFolder("Projects", DefaultFolderType.Mail);
            // multipart/mixed with boundary b1: a UTF-8 text part and a base64 PDF attachment, the
            // shape that Attachment parses back.
            string mime = "From: Bob Example <bob@example.test>\r\nTo: Anna <anna@example.test>\r\nSubject: Quarterly report\r\n" +
                "Date: Mon, 06 May 2024 10:00:00 +0000\r\nMessage-ID: <q1@example.test>\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nFigures attached.\r\n" +
                "--b1\r\nContent-Type: application/pdf; name=\"report.pdf\"\r\nContent-Transfer-Encoding: base64\r\n" +
                "Content-Disposition: attachment; filename=\"report.pdf\"\r\n\r\n" + s_file64 + "\r\n--b1--\r\n";
            Item item = ManagersHost.ServerItem(folder, mime, Item.Flags.Seen | Item.Flags.Flagged);

            // AddItem returns true and gives the item the EntryID that ReadBack uses below.
            Assert.True(m_host.Items.AddItem(item));

            Item back;
            string saved = m_host.ReadBack(folder, item.EntryID, out back);
            Assert.Equal("Quarterly report", Header(saved, "Subject"));
            Assert.Equal("<q1@example.test>", Header(saved, "Message-ID"));
            // Parsed as an offset so that only the instant is compared, not the date format the
            // store writes.
            Assert.Equal(new DateTimeOffset(2024, 5, 6, 10, 0, 0, TimeSpan.Zero), DateTimeOffset.Parse(Header(saved, "Date")));
            // Only the address must appear; the display-name part is not compared.
            Assert.Contains("bob@example.test", Header(saved, "From"));
            Assert.Contains("anna@example.test", Header(saved, "To"));
            Assert.Contains("Figures attached.", saved);
            Assert.Equal(s_fileData, Attachment(saved, "report.pdf"));
            // The flags passed to ServerItem must come back as RawFlags, and the content hash must
            // be unchanged.
            Assert.Equal(Item.Flags.Seen | Item.Flags.Flagged, back.RawFlags);
            Assert.Equal(item.ContentHash, back.ContentHash);
        }

        [Fact]
        public void AppointmentWithAttendeesAndRecurrenceExceptionGoesIntoTheStoreAndComesBackOut()
        {
            Folder folder = m_host.AddFolder("Team calendar", DefaultFolderType.Calendar);
            // Two attendees, a recurrence and two exceptions keyed by their original start: one
            // deleted, one moved with its own subject and times. Here the elements are in prefixed
            // namespaces, while the read-back XML is queried with unprefixed paths.
            Item item = ManagersHost.ServerItem(folder,
                "<ApplicationData xmlns:Cal=\"Cal:\" xmlns:AirSyncBase=\"AirSyncBase:\">" +
                "<Cal:UID>review-2024@example.test</Cal:UID><Cal:Subject>Weekly review</Cal:Subject><Cal:Location>Room 4</Cal:Location>" +
                "<Cal:AllDayEvent>0</Cal:AllDayEvent><Cal:Start>20240506T080000Z</Cal:Start><Cal:End>20240506T090000Z</Cal:End>" +
                "<Cal:BusyStatus>2</Cal:BusyStatus><Cal:OrganizerEmail>anna@example.test</Cal:OrganizerEmail><Cal:OrganizerName>Anna</Cal:OrganizerName>" +
                "<AirSyncBase:Body><Type>1</Type><Data>Agenda: figures</Data></AirSyncBase:Body>" +
                "<Cal:Attendees><Cal:Attendee><Cal:Email>bob@example.test</Cal:Email><Cal:Name>Bob</Cal:Name><Cal:AttendeeStatus>3</Cal:AttendeeStatus><Cal:AttendeeType>1</Cal:AttendeeType></Cal:Attendee>" +
                "<Cal:Attendee><Cal:Email>carol@example.test</Cal:Email><Cal:Name>Carol</Cal:Name><Cal:AttendeeStatus>4</Cal:AttendeeStatus><Cal:AttendeeType>2</Cal:AttendeeType></Cal:Attendee></Cal:Attendees>" +
                "<Cal:Recurrence><RecurrenceType>1</RecurrenceType><Interval>1</Interval><DayOfWeekMask>2</DayOfWeekMask><Until>20240603T080000Z</Until></Cal:Recurrence>" +
                "<Cal:Exceptions><Cal:Exception><ExceptionStartTime>20240513T080000Z</ExceptionStartTime><IsDeleted>1</IsDeleted></Cal:Exception>" +
                "<Cal:Exception><ExceptionStartTime>20240520T080000Z</ExceptionStartTime><IsDeleted>0</IsDeleted><Cal:Subject>Weekly review (moved)</Cal:Subject>" +
                "<Cal:Start>20240520T100000Z</Cal:Start><Cal:End>20240520T110000Z</Cal:End></Cal:Exception></Cal:Exceptions></ApplicationData>");

            Assert.True(m_host.Items.AddItem(item));

            Item back;
            XmlElement root = Xml(m_host.ReadBack(folder, item.EntryID, out back));
            Assert.Equal("Weekly review", Text(root, "Subject"));
            Assert.Equal("Room 4", Text(root, "Location"));
            Assert.Equal("20240506T080000Z", Text(root, "Start"));
            Assert.Equal("20240506T090000Z", Text(root, "End"));
            Assert.Equal("2", Text(root, "BusyStatus"));
            Assert.Equal("review-2024@example.test", Text(root, "UID"));
            Assert.Contains("Agenda: figures", Text(root, "Body/Data"));
            // Each attendee becomes "email|name|type|status", sorted so that the order the store
            // returns them in doesn't matter; the read-back form names the status Status, where
            // the input uses AttendeeStatus.
            var attendees = root.SelectNodes("Attendees/Attendee").Cast<XmlElement>()
                .Select(a => Text(a, "Email") + "|" + Text(a, "Name") + "|" + Text(a, "AttendeeType") + "|" + Text(a, "Status")).OrderBy(a => a);
            Assert.Equal(new[] { "bob@example.test|Bob|1|3", "carol@example.test|Carol|2|4" }, attendees);
            Assert.Equal("1", Text(root, "Recurrence/RecurrenceType"));
            Assert.Equal("1", Text(root, "Recurrence/Interval"));
            Assert.Equal("2", Text(root, "Recurrence/DayOfWeekMask"));
            // Only the date part of Until is fixed; the time of day is not compared.
            Assert.StartsWith("20240603T", Text(root, "Recurrence/Until"));
            // Keyed by original start time; ToDictionary throws if two exceptions share one, so
            // both must come back distinct.
            var exceptions = root.SelectNodes("Exceptions/Exception").Cast<XmlElement>().ToDictionary(e => Text(e, "ExceptionStartTime"));
            Assert.Equal(2, exceptions.Count);
            Assert.Equal("1", Text(exceptions["20240513T080000Z"], "IsDeleted"));
            XmlElement moved = exceptions["20240520T080000Z"];
            Assert.Equal("0", Text(moved, "IsDeleted"));
            Assert.Equal("Weekly review (moved)", Text(moved, "Subject"));
            Assert.Equal("20240520T100000Z", Text(moved, "Start"));
            Assert.Equal("20240520T110000Z", Text(moved, "End"));
        }

        [Fact]
        public void ContactGoesIntoTheStoreAndComesBackOut()
        {
            Folder folder = m_host.AddFolder("Customers", DefaultFolderType.Contacts);
            // A short byte array carried base64-encoded, which must come back byte for byte.
            byte[] picture = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 };
            Item item = ManagersHost.ServerItem(folder, Contact("Erika", "Zaltavex", "<Contacts:Picture>" + Convert.ToBase64String(picture) + "</Contacts:Picture>"));

            Assert.True(m_host.Items.AddItem(item));

            Item back;
            XmlElement root = Xml(m_host.ReadBack(folder, item.EntryID, out back));
            Assert.Equal("Erika", Text(root, "FirstName"));
            // LastName and FileAs come from the fixed part of the Contact template, so they don't
            // depend on its arguments.
            Assert.Equal("Muster", Text(root, "LastName"));
            Assert.Equal("Muster, Erika", Text(root, "FileAs"));
            Assert.Equal("erika@example.test", Text(root, "Email1Address"));
            Assert.Equal("Zaltavex", Text(root, "CompanyName"));
            Assert.Equal("+49 30 1234", Text(root, "BusinessTelephoneNumber"));
            Assert.Equal("Berlin", Text(root, "HomeAddressCity"));
            Assert.Equal("Eri", Text(root, "NickName"));
            Assert.Equal("1", Text(root, "Gender"));
            Assert.StartsWith("1980-04-12", Text(root, "Birthday"));
            // Categories are compared in document order.
            Assert.Equal(new[] { "Friends", "Work" }, Categories(root));
            Assert.Contains("Met at the fair.", Text(root, "Body/Data"));
            Assert.Equal(picture, Convert.FromBase64String(Text(root, "Picture")));
        }

        [Fact]
        public void TaskGoesIntoTheStoreAndComesBackOut()
        {
            Folder folder = m_host.AddFolder("Todo", DefaultFolderType.Tasks);
            // PercentComplete is passed as text; "50" is readable, unlike the value used in the
            // change test.
            Item item = ManagersHost.ServerItem(folder, Task("Prepare budget", "50"));

            Assert.True(m_host.Items.AddItem(item));

            Item back;
            XmlElement root = Xml(m_host.ReadBack(folder, item.EntryID, out back));
            Assert.Equal("Prepare budget", Text(root, "Subject"));
            // The UTC dates must come back exactly in the input format, milliseconds and Z
            // included.
            Assert.Equal("2024-05-06T00:00:00.000Z", Text(root, "UTCStartDate"));
            Assert.Equal("2024-05-10T00:00:00.000Z", Text(root, "UTCDueDate"));
            Assert.Equal("2", Text(root, "Importance"));
            Assert.Equal("50", Text(root, "PercentComplete"));
            Assert.Equal("1", Text(root, "Status"));
            Assert.Equal("0", Text(root, "Complete"));
            Assert.Equal("1", Text(root, "ReminderSet"));
            Assert.Equal("2024-05-09T08:00:00.000Z", Text(root, "ReminderTime"));
            Assert.Equal(new[] { "Finance" }, Categories(root));
            // The body arrives as entity-escaped HTML markup; only the text it contains is
            // required.
            Assert.Contains("Numbers for Q3", Text(root, "Body/Data"));
            Assert.Equal("budget.pdf", Text(root, "Attachments/Attachment/DisplayName"));
            Assert.Equal(s_fileData, Convert.FromBase64String(Text(root, "Attachments/Attachment/Data")));
        }

        [Fact]
        public void NoteGoesIntoTheStoreAndComesBackOut()
        {
            Folder folder = m_host.AddFolder("Memos", DefaultFolderType.Notes);
            // The note's elements carry no namespace prefix, and the same element names are
            // expected back.
            Item item = ManagersHost.ServerItem(folder, "<ApplicationData xmlns:Notes=\"Notes:\"><Subject>Door code</Subject><Body>Door code 4711</Body>" +
                "<Sensitivity>2</Sensitivity><Categories><Category>Home</Category></Categories></ApplicationData>");

            Assert.True(m_host.Items.AddItem(item));

            Item back;
            XmlElement root = Xml(m_host.ReadBack(folder, item.EntryID, out back));
            Assert.Equal("Door code 4711", Text(root, "Body"));
            Assert.Equal("Door code", Text(root, "Subject"));
            Assert.Equal("2", Text(root, "Sensitivity"));
            Assert.Equal(new[] { "Home" }, Categories(root));
        }

        [Fact]
        public void JournalEntryGoesIntoTheStoreAndComesBackOut()
        {
            Folder folder = m_host.AddFolder("Calls", DefaultFolderType.Journal);
            // The journal's attachment sits under a prefixed Attachments element with an
            // unprefixed Attachment inside.
            Item item = ManagersHost.ServerItem(folder, "<ApplicationData xmlns:Journal=\"Journal:\" xmlns:AirSyncBase=\"AirSyncBase:\">" +
                "<Journal:Subject>Call with Bob</Journal:Subject><Journal:Start>20240506T090000Z</Journal:Start><Journal:End>20240506T093000Z</Journal:End>" +
                "<Journal:OutlookType>Phone call</Journal:OutlookType><Journal:OutlookCompany>Example Ltd</Journal:OutlookCompany><Journal:Sensitivity>1</Journal:Sensitivity>" +
                "<Journal:Categories><Journal:Category>Sales</Journal:Category></Journal:Categories>" +
                "<AirSyncBase:Body><Type>1</Type><Data>Discussed the offer.</Data></AirSyncBase:Body>" +
                "<Journal:Attachments><Attachment><DisplayName>offer.pdf</DisplayName><Data>" + s_file64 + "</Data></Attachment></Journal:Attachments></ApplicationData>");

            Assert.True(m_host.Items.AddItem(item));

            Item back;
            XmlElement root = Xml(m_host.ReadBack(folder, item.EntryID, out back));
            Assert.Equal("Call with Bob", Text(root, "Subject"));
            Assert.Equal("20240506T090000Z", Text(root, "Start"));
            Assert.Equal("20240506T093000Z", Text(root, "End"));
            Assert.Equal("Phone call", Text(root, "OutlookType"));
            Assert.Equal("Example Ltd", Text(root, "OutlookCompany"));
            Assert.Equal("1", Text(root, "Sensitivity"));
            Assert.Equal(new[] { "Sales" }, Categories(root));
            Assert.Contains("Discussed the offer.", Text(root, "Body/Data"));
            Assert.Equal("offer.pdf", Text(root, "Attachments/Attachment/DisplayName"));
            Assert.Equal(s_fileData, Convert.FromBase64String(Text(root, "Attachments/Attachment/Data")));
        }

        [Fact]
        public void FileGoesIntoTheStoreAndComesBackOut()
        {
            Folder folder = m_host.AddFolder("Documents", DefaultFolderType.Files);
            // A file item uses lowercase element names and carries its content base64-encoded in
            // body, marked by the enc attribute.
            Item item = ManagersHost.ServerItem(folder, "<File><name>minutes.pdf</name><description>Minutes of May</description><sensitivity>0</sensitivity>" +
                "<categories>Board</categories><created>20240506T120000Z</created><body enc=\"base64\">" + s_file64 + "</body></File>");

            Assert.True(m_host.Items.AddItem(item));

            Item back;
            XmlElement root = Xml(m_host.ReadBack(folder, item.EntryID, out back));
            Assert.Equal("minutes.pdf", Text(root, "name"));
            Assert.Equal("Minutes of May", Text(root, "description"));
            Assert.Equal("0", Text(root, "sensitivity"));
            Assert.Equal("Board", Text(root, "categories"));
            // The enc attribute must survive so that the body is still known to be base64.
            Assert.Equal("base64", ((XmlElement)root.SelectSingleNode("body")).GetAttribute("enc"));
            Assert.Equal(s_fileData, Convert.FromBase64String(Text(root, "body")));
        }

        [Fact]
        public void ServerChangeOfAnItemReplacesItsContentInTheStore()
        {
            Folder tasks = m_host.AddFolder("Todo", DefaultFolderType.Tasks);
            Item task = ManagersHost.ServerItem(tasks, Task("Prepare budget", "50"));
            Assert.True(m_host.Items.AddItem(task));
            Item changedTask = ManagersHost.ServerItem(tasks, Task("Prepare budget v2", "80"));
            // Reusing the stored item's EntryID makes AddItem replace that item instead of adding
            // a second one.
            changedTask.EntryID = task.EntryID;

            Assert.True(m_host.Items.AddItem(changedTask));

            Item back;
            XmlElement root = Xml(m_host.ReadBack(tasks, changedTask.EntryID, out back));
            Assert.Equal("Prepare budget v2", Text(root, "Subject"));
            Assert.Equal("80", Text(root, "PercentComplete"));
            // Count confirms that the replacement left a single item in the folder.
            Assert.Equal(1, Count(tasks));
            // a change that can't be read leaves the task as it was
            Item brokenTask = ManagersHost.ServerItem(tasks, Task("Prepare budget v3", "eighty"));
            brokenTask.EntryID = task.EntryID;
            // Only the failure and the unchanged count are checked; the stored content is not read
            // again.
            Assert.False(m_host.Items.AddItem(brokenTask));
            Assert.Equal(1, Count(tasks));

            Folder contacts = m_host.AddFolder("Customers", DefaultFolderType.Contacts);
            Item contact = ManagersHost.ServerItem(contacts, Contact("Erika", "Zaltavex", string.Empty));
            Assert.True(m_host.Items.AddItem(contact));
            // The contact replacement differs only in its company name.
            Item changedContact = ManagersHost.ServerItem(contacts, Contact("Erika", "Example Ltd", string.Empty));
            changedContact.EntryID = contact.EntryID;

            Assert.True(m_host.Items.AddItem(changedContact));

            root = Xml(m_host.ReadBack(contacts, changedContact.EntryID, out back));
            Assert.Equal("Example Ltd", Text(root, "CompanyName"));
            Assert.Equal(1, Count(contacts));
        }

        [Fact]
        public void MailDownloadedWithoutItsBodySaysSoInTheStore()
        {
            Folder folder = m_host.AddFolder("Projects", DefaultFolderType.Mail);
            // Headers only, with FullyDownloaded false, as for a message whose body was not
            // fetched.
            Item item = ManagersHost.ServerItem(folder, "From: bob@example.test\r\nSubject: Large\r\nContent-Type: text/plain\r\n\r\n");
            item.FullyDownloaded = false;

            Assert.True(m_host.Items.AddItem(item));

            RDOMail mail = m_host.Items.GetMessageFromID(item.EntryID);
            Assert.Equal("Large", mail.Subject);
            // The stored body is a fixed notice instead of the empty server body.
            Assert.Equal("This message has not been downloaded yet.", mail.Body);
            bool fullyDownloaded;
            // GetBoolProp returns whether the property could be read and gives its value through
            // the out parameter.
            Assert.True(m_host.Items.GetBoolProp(mail, Item.FullDownloaded, out fullyDownloaded));
            Assert.False(fullyDownloaded);
        }

        [Fact]
        public void ServerFlagChangeOfAMailIsSetInTheStore()
        {
            Folder folder = m_host.AddFolder("Projects", DefaultFolderType.Mail);
            Item item = ManagersHost.ServerItem(folder, "From: bob@example.test\r\nSubject: Hello\r\n\r\nHi\r\n");
            Assert.True(m_host.Items.AddItem(item));
            // A mail stored without flags reads back as 0.
            Assert.Equal(0, m_host.Items.GetItemFlag(m_host.Items.GetMessageFromID(item.EntryID)));

            item.RawFlags = Item.Flags.Seen | Item.Flags.Answered | Item.Flags.Flagged;
            // ChangeItemFlag writes the item's RawFlags into the existing stored message, found by
            // its EntryID.
            Assert.True(m_host.Items.ChangeItemFlag(item));

            // GetItemFlag gives the flags as a long, so the expected value is the same combination
            // cast to long.
            Assert.Equal((long)(Item.Flags.Seen | Item.Flags.Answered | Item.Flags.Flagged), m_host.Items.GetItemFlag(m_host.Items.GetMessageFromID(item.EntryID)));
        }

        [Fact]
        public void ItemForAFolderMissingFromTheStoreIsNotAdded()
        {
            Folder folder = m_host.AddFolder("Projects", DefaultFolderType.Mail);
            // The folder object still names the deleted store folder, so the item below has no
            // folder to go into.
            Assert.True(m_host.Folders.DeleteFolderFromId(folder.OutlookId));

            Item item = ManagersHost.ServerItem(folder, "From: bob@example.test\r\nSubject: Hello\r\n\r\nHi\r\n");

            Assert.False(m_host.Items.AddItem(item));
            // A failed add leaves EntryID null.
            Assert.Null(item.EntryID);
        }

        [Fact]
        public void ItemIsMovedAndDeletedInTheStore()
        {
            Folder tasks = m_host.AddFolder("Todo", DefaultFolderType.Tasks);
            Folder done = m_host.AddFolder("Done", DefaultFolderType.Tasks);
            Item task = ManagersHost.ServerItem(tasks, Task("Prepare budget", "50"));
            Assert.True(m_host.Items.AddItem(task));

            // An id that names no folder in the store: the move fails and the task stays where it
            // was.
            Assert.False(m_host.Items.MoveItem(task, "00000000DEADBEEF"));
            Assert.Equal(1, Count(tasks));
            Assert.True(m_host.Items.MoveItem(task, done.OutlookId));
            Assert.Equal(0, Count(tasks));
            // The moved item's id is taken from the target folder's listing, whose keys are the
            // stored items' ids, rather than from task.EntryID; Single requires exactly one entry.
            string moved = m_host.Items.GetHashOfExistingItems(FolderManager.GetFolderFromID(done.OutlookId)).Keys.Single();

            Assert.True(m_host.Items.DeleteItem(moved));
            Assert.Equal(0, Count(done));
            // Deleting the same id a second time still returns true.
            Assert.True(m_host.Items.DeleteItem(moved));
        }

        [Fact]
        public void ChangeOfAnItemInTheStoreRaisesTheEventTheAddInHandles()
        {
            Folder folder = m_host.AddFolder("Todo", DefaultFolderType.Tasks);
            Item task = ManagersHost.ServerItem(folder, Task("Prepare budget", "50"));
            Assert.True(m_host.Items.AddItem(task));
            // Set only by the handler, and only when the modified message and its parent are the
            // task and its folder.
            var modified = new ManualResetEventSlim();
            RDOStore store = RdoSessionManager.Instance.GetSession().Stores.DefaultStore;
            IRDOStoreEvents_OnMessageModifiedExEventHandler handler = (entryId, parentEntryId) =>
            {
                if (entryId == task.EntryID && parentEntryId == folder.OutlookId)
                {
                    modified.Set();
                }
            };
            // Subscribed only for this test; the finally block unsubscribes so that later tests'
            // store changes don't reach the handler.
            store.OnMessageModifiedEx += handler;
            try
            {
                // SyncerCore's Outlook controller action: an update from the server is pushed as ignored, then written
                Item changed = ManagersHost.ServerItem(folder, Task("Prepare budget v2", "80"));
                changed.EntryID = task.EntryID;
                // No entry is ignored before the push.
                Assert.True(m_host.Items.NothingIsIgnored());
                // The pushed item carries the task's EntryID, so the task's id becomes ignored.
                m_host.Items.PushIgnoredEntryId(new ExpirableItem(changed));
                Assert.True(m_host.Items.AddItem(changed));

                // Allows up to 5000 ms for the store's modified event to arrive.
                Assert.True(modified.Wait(5000));
                // The id is still ignored after the write, so AddItem does not clear it.
                Assert.True(m_host.Items.IsIgnoredEntryId(task.EntryID));
                Assert.False(m_host.Items.NothingIsIgnored());
            }
            finally
            {
                store.OnMessageModifiedEx -= handler;
            }
        }

        private static string Contact(string firstName, string company, string more)
        {
            // Only the first name, which appears in FileAs too, and the company vary; Gender is
            // the one element without a namespace prefix, and more is appended inside
            // ApplicationData.
            return "<ApplicationData xmlns:Contacts=\"Contacts:\" xmlns:Contacts2=\"Contacts2:\" xmlns:AirSyncBase=\"AirSyncBase:\">" +
                "<Contacts:FileAs>Muster, " + firstName + "</Contacts:FileAs><Contacts:FirstName>" + firstName + "</Contacts:FirstName><Contacts:LastName>Muster</Contacts:LastName>" +
                "<Contacts:Email1Address>erika@example.test</Contacts:Email1Address><Contacts:CompanyName>" + company + "</Contacts:CompanyName>" +
                "<Contacts:BusinessTelephoneNumber>+49 30 1234</Contacts:BusinessTelephoneNumber><Contacts:HomeAddressCity>Berlin</Contacts:HomeAddressCity>" +
                "<Contacts2:NickName>Eri</Contacts2:NickName><Gender>1</Gender><Contacts:Birthday>1980-04-12T12:00:00.000Z</Contacts:Birthday>" +
                "<Contacts:Categories><Contacts:Category>Friends</Contacts:Category><Contacts:Category>Work</Contacts:Category></Contacts:Categories>" +
                "<AirSyncBase:Body><Type>1</Type><Data>Met at the fair.</Data></AirSyncBase:Body>" + more + "</ApplicationData>";
        }

        private static string Task(string subject, string percent)
        {
            // The percentage is inserted as text, so a non-number yields a task the manager can't
            // read; Status carries no prefix, and the attachment is the shared file data.
            return "<ApplicationData xmlns:Tasks=\"Tasks:\" xmlns:AirSyncBase=\"AirSyncBase:\"><Tasks:Subject>" + subject + "</Tasks:Subject>" +
                "<Tasks:UTCStartDate>2024-05-06T00:00:00.000Z</Tasks:UTCStartDate><Tasks:UTCDueDate>2024-05-10T00:00:00.000Z</Tasks:UTCDueDate>" +
                "<Tasks:Importance>2</Tasks:Importance><Tasks:PercentComplete>" + percent + "</Tasks:PercentComplete><Status>1</Status>" +
                "<Tasks:ReminderSet>1</Tasks:ReminderSet><Tasks:ReminderTime>2024-05-09T08:00:00.000Z</Tasks:ReminderTime>" +
                "<Tasks:Categories><Tasks:Category>Finance</Tasks:Category></Tasks:Categories>" +
                "<AirSyncBase:Body><Type>2</Type><Data>&lt;p&gt;Numbers for Q3&lt;/p&gt;</Data></AirSyncBase:Body>" +
                "<Attachments><Attachment><DisplayName>budget.pdf</DisplayName><Data>" + s_file64 + "</Data></Attachment></Attachments></ApplicationData>";
        }

        private int Count(Folder folder)
        {
            // The number of entries that the item manager lists for the store folder found by the
            // folder's OutlookId.
            return m_host.Items.GetHashOfExistingItems(FolderManager.GetFolderFromID(folder.OutlookId)).Count;
        }

        private static XmlElement Xml(string text)
        {
            var doc = new XmlDocument();
            // LoadXml throws on text that is not well-formed XML.
            doc.LoadXml(text);
            return doc.DocumentElement;
        }

        private static string Text(XmlNode node, string path)
        {
            // Paths are relative to node and unprefixed, so they match only elements in no
            // namespace; a miss fails with the path and the node's XML.
            XmlNode found = node.SelectSingleNode(path);
            Assert.True(found != null, path + " missing in " + node.OuterXml);
            return found.InnerText;
        }

        private static string[] Categories(XmlElement root)
        {
            // In document order; an empty array when there are none.
            return root.SelectNodes("Categories/Category").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        private static string Header(string mime, string name)
        {
            // Only the header block before the first blank line is searched, and only the first
            // line of a header. In Multiline mode $ matches before \n, leaving the \r that TrimEnd
            // removes, so "Subject: Quarterly report\r\n" gives "Quarterly report".
            Match match = Regex.Match(mime.Substring(0, mime.IndexOf("\r\n\r\n", StringComparison.Ordinal)), "^" + name + ": (.*)$", RegexOptions.Multiline);
            Assert.True(match.Success, name + " missing");
            return match.Groups[1].Value.TrimEnd('\r');
        }

        /// <summary>
        /// The decoded content of the base64 MIME part with the given file name.
        /// </summary>
        private static byte[] Attachment(string mime, string fileName)
        {
            // The part is found by its filename parameter; part > 0 holds because the top-level
            // headers always come before it.
            int part = mime.IndexOf("filename=\"" + fileName + "\"", StringComparison.Ordinal);
            Assert.True(part > 0, fileName + " missing");
            // The content starts after the blank line that ends that part's headers (+4 for CRLF
            // CRLF) and ends at the next boundary line, found by "\r\n--".
            int start = mime.IndexOf("\r\n\r\n", part, StringComparison.Ordinal) + 4;
            int end = mime.IndexOf("\r\n--", start, StringComparison.Ordinal);
            return Convert.FromBase64String(mime.Substring(start, end - start));
        }
    }
}
