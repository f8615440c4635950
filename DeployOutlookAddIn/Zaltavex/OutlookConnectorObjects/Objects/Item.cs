/*
 * Holds one synchronized item: its identifiers, message flags, tags and calendar data, plus raw
 * content spooled to a FileBuffer. A download goes through RequestDownload, a buffer from
 * CreateInternalBuffer or OpenWithFile, chunks sized by BufferSize and NextBufferPosition against
 * ExpectedSize, WriteData calls until CloseItem marks the item completed, and then ReadData to
 * read the content back. Members that use the buffer need one to exist, and Clean or Dispose
 * release it. The flag properties, FlagsNum, RawFlags and GetFlagsStr all share the m_flags mask,
 * and both tag string formats read and replace the same m_tags list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using GarviTra.Buffers;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces;
using Zaltavex.GarviTra.Parsers;
using Zaltavex.GarviTra.Other;

namespace Zaltavex.OutlookConnectorObjects.Objects
{
    public class Item : IConnectorItem, IDisposable
    {
        public enum ItemEncoding
        {
            NotSet = 0,
            Char8bit = 1,
            Char7bit = 2
        }

        /// <summary>
        /// One bit per message state, so states combine. GetFlagsStr writes the first five as IMAP
        /// system flags and Forwarded and Completed as $ keywords.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            Seen = 1,
            Answered = 2,
            Flagged = 4,
            Deleted = 8,
            Draft = 16,
            Forwarded = 32,
            Completed = 64
        }

        /// <summary>
        /// The single store for every Is* flag property, FlagsNum and RawFlags. Changing any one of
        /// them changes what the others report.
        /// </summary>
        protected Flags m_flags = Flags.None;

        /// <summary>
        /// Null until CreateInternalBuffer or OpenWithFile runs, and null again after Clean or
        /// Dispose. InternalBufferCreated simply tests it.
        /// </summary>
        protected FileBuffer m_itemContent = null;

        protected ItemPart m_downloadOrder = ItemPart.None;

        protected Folder m_parentFolder = null;

        /// <summary>
        /// The limit WriteData(string) uses to spot the final chunk. It is separate from
        /// m_expectedSize, which drives chunk sizing, so both must be set.
        /// </summary>
        protected long m_expectedDataSize = 0;

        protected bool m_hasHeaders = false;

        protected bool m_hasBody = false;

        protected bool m_isDisposed = false;

        protected bool m_dataIsReady = false;

        protected bool m_isCompleted = false;

        /// <summary>
        /// The total byte count that BufferSize and NextBufferPosition divide into chunks; it is
        /// set through ExpectedSize.
        /// </summary>
        protected long m_expectedSize = 0;

        protected int m_position = 0;

        protected int m_size = 0;

        protected long m_uid = 0;

        protected bool m_isCleaned = false;

        /// <summary>
        /// Starts at -1, and the constructor sets it to -1 again. It is read and written through
        /// ImipSequence.
        /// </summary>
        protected int m_sequence = -1;

        /// <summary>
        /// A fixed default date, assigned again in the constructor. InternalDate reports it until a
        /// caller sets another value.
        /// </summary>
        protected DateTime m_internalDate = new DateTime(4501, 1, 1);

        public const string OrigEntryId = "origEntryId";

        public const string FullDownloaded = "fullyDownloaded";

        public const string OrigFolderEntryId = "origFolderEntryId";

        /// <summary>
        /// Reports the buffer's current position, the offset the chunk properties count from.
        /// Throws when no buffer exists.
        /// </summary>
        public long CurrentBufferPosition
        {
            get
            {
                if (!this.InternalBufferCreated)
                {
                    throw new InvalidOperationException("Internal buffer not created");
                }
                return this.m_itemContent.Position;
            }
        }

        /// <summary>
        /// The upper bound of one download chunk in bytes; BufferSize never exceeds it.
        /// </summary>
        private const long c_maxBufferSize = 512000;

        /// <summary>
        /// A running total of the bytes handed to the buffer by WriteData(byte[]). Nothing here
        /// resets it, including DeleteAndRecreateBuffer and Reset.
        /// </summary>
        protected long m_writtenData = 0;

        public long WrittenData
        {
            get
            {
                return this.m_writtenData;
            }
        }

        public bool IsCleaned
        {
            get
            {
                return this.m_isCleaned;
            }
        }

        public DateTime LastModificationTime;

        public ItemPart DownloadOrder
        {
            get
            {
                return this.m_downloadOrder;
            }
        }

        protected List<string> m_tags = new List<string>();

        public List<string> Tags
        {
            get
            {
                return this.m_tags;
            }
        }

        /// <summary>
        /// Each tag is encoded with Conversions.URLEncode, every '%' in the result becomes an
        /// apostrophe (an escape %20 travels as '20), and the tags are joined by single spaces. An
        /// empty list gives an empty string.
        /// </summary>
        public string ServerTags
        {
            get
            {
                string result = "";
                for (int i = 0; i < this.m_tags.Count; i++)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += " ";
                    }
                    result += Conversions.URLEncode(this.m_tags[i]).Replace('%', '\'');
                }
                return result;
            }
            // Replaces the whole list. The text is split on spaces, and each piece is trimmed, has
            // its apostrophes turned back into '%' and is URL-decoded. Empty pieces are dropped
            // and the list is sorted. Null or empty input leaves no tags.
            set
            {
                this.m_tags.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    string[] array = value.Split(new char[]
                    {
                        ' '
                    });
                    for (int i = 0; i < (from x in array
                                        select x).Count<string>(); i++)
                    {
                        array[i] = Conversions.URLDecode(array[i].Trim().Replace('\'', '%'));
                        if (!string.IsNullOrEmpty(array[i]))
                        {
                            this.m_tags.Add(array[i]);
                        }
                    }
                    this.m_tags.Sort();
                }
            }
        }

        /// <summary>
        /// Joins the tags with "; ". The setter splits on ';', trims each entry, drops empty ones
        /// and sorts the rest, so " b; a;;" becomes [a, b] and reads back as "a; b".
        /// </summary>
        public string OutlookTags
        {
            get
            {
                string text = "";
                for (int i = 0; i < this.m_tags.Count; i++)
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        text += "; ";
                    }
                    text += this.m_tags[i];
                }
                return text;
            }
            set
            {
                this.m_tags.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    string[] array = value.Split(new char[]
                    {
                        ';'
                    });
                    for (int i = 0; i < (from x in array
                                        select x).Count<string>(); i++)
                    {
                        array[i] = array[i].Trim();
                        if (!string.IsNullOrEmpty(array[i]))
                        {
                            this.m_tags.Add(array[i]);
                        }
                    }
                    this.m_tags.Sort();
                }
            }
        }

        public string DBTagsHash
        {
            get;
            set;
        }

        /// <summary>
        /// Hashes the OutlookTags text with Conversions.EncryptMd5, or returns an empty string when
        /// there are no tags. Both tag setters sort the list, so the same tag set entered in any
        /// order gives the same text and the same hash.
        /// </summary>
        public string CreatedTagsHash
        {
            get
            {
                if (this.m_tags.Count > 0)
                {
                    return Conversions.EncryptMd5(this.OutlookTags);
                }
                return "";
            }
        }

        /// <summary>
        /// Set only by RequestPropertyDownload; RequestDownload leaves it as it is.
        /// </summary>
        public bool PropertyDownload
        {
            get;
            private set;
        }

        public Folder ParentFolder
        {
            get
            {
                return this.m_parentFolder;
            }
            set
            {
                this.m_parentFolder = value;
            }
        }

        public ItemState CurrentItemState
        {
            get;
            set;
        }

        public ItemFailReason FailReason
        {
            get;
            set;
        }

        public long ExpectedDataSize
        {
            get
            {
                return this.m_expectedDataSize;
            }
            set
            {
                this.m_expectedDataSize = value;
            }
        }

        /// <summary>
        /// The number of bytes to request next: the full 512000 unless fewer remain before
        /// m_expectedSize. Example: with 1,200,000 expected, position 1,024,000 gives 176,000 and
        /// position 0 gives 512,000.
        /// </summary>
        public long BufferSize
        {
            get
            {
                long result;
                if (!this.InternalBufferCreated)
                {
                    throw new InvalidOperationException("Internal buffer not created");
                }
                if (this.m_itemContent.Position + c_maxBufferSize > this.m_expectedSize)
                {
                    result = this.m_expectedSize - this.m_itemContent.Position;
                }
                else
                {
                    result = c_maxBufferSize;
                }
                return result;
            }
        }

        public long MaxBufferSize
        {
            get
            {
                return c_maxBufferSize;
            }
        }

        /// <summary>
        /// The end offset of that chunk, clamped to m_expectedSize. With the same numbers, position
        /// 1,024,000 gives 1,200,000 and position 0 gives 512,000.
        /// </summary>
        public long NextBufferPosition
        {
            get
            {
                long result;
                if (!this.InternalBufferCreated)
                {
                    throw new InvalidOperationException("Internal buffer not created");
                }
                if (this.m_itemContent.Position + c_maxBufferSize > this.m_expectedSize)
                {
                    result = this.m_expectedSize;
                }
                else
                {
                    result = this.m_itemContent.Position + c_maxBufferSize;
                }
                return result;
            }
        }

        public bool HasHeaders
        {
            get
            {
                return this.m_hasHeaders;
            }
        }

        public bool HasBody
        {
            get
            {
                return this.m_hasBody;
            }
        }

        /// <summary>
        /// The name of the buffer's backing file. DeleteAndRecreateBuffer reads it so the new
        /// buffer reuses the same name.
        /// </summary>
        public string FileName
        {
            get
            {
                if (!this.InternalBufferCreated)
                {
                    throw new InvalidOperationException("Internal buffer not created");
                }
                return this.m_itemContent.FileName;
            }
        }

        public long Size
        {
            get
            {
                if (!this.InternalBufferCreated)
                {
                    throw new InvalidOperationException("Internal buffer not created");
                }
                return this.m_itemContent.Size;
            }
        }

        public string ContentHash
        {
            get;
            set;
        }

        public long ContentSize
        {
            get;
            set;
        }

        public long DBID
        {
            get;
            set;
        }

        public string IWId
        {
            get;
            set;
        }

        public string VersitUid
        {
            get;
            set;
        }

        public long ModSeq
        {
            get;
            set;
        }

        public string SpecialAttributes
        {
            get;
            set;
        }

        public long Permissions
        {
            get;
            set;
        }

        /// <summary>
        /// Only a Permissions value of exactly 1 counts as read-only; 0 or any other number does
        /// not.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.Permissions == 1L;
            }
        }

        /// <summary>
        /// A plain cast of m_expectedSize to int, for callers that need an int size.
        /// </summary>
        public int NormalizedExpectedSize
        {
            get
            {
                return (int)this.m_expectedSize;
            }
        }

        public long ExpectedSize
        {
            get
            {
                return this.m_expectedSize;
            }
            set
            {
                this.m_expectedSize = value;
            }
        }

        public bool DataIsReady
        {
            get
            {
                return this.m_dataIsReady;
            }
        }

        public long Uid
        {
            get
            {
                return this.m_uid;
            }
            set
            {
                this.m_uid = value;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return this.m_isCompleted;
            }
            set
            {
                this.m_isCompleted = value;
            }
        }

        /// <summary>
        /// The setter ORs the bit in for true. For false it XORs only after checking that the bit
        /// is set, so clearing can never turn the bit on. IsSeen, IsDeleted, IsDraft and
        /// IsForwarded follow the same pattern.
        /// </summary>
        public bool IsAnswered
        {
            get
            {
                return (this.m_flags & Flags.Answered) == Flags.Answered;
            }
            set
            {
                if (value)
                {
                    this.m_flags |= Flags.Answered;
                    return;
                }
                if (this.IsAnswered)
                {
                    this.m_flags ^= Flags.Answered;
                }
            }
        }

        public bool IsSeen
        {
            get
            {
                return (this.m_flags & Flags.Seen) == Flags.Seen;
            }
            set
            {
                if (value)
                {
                    this.m_flags |= Flags.Seen;
                    return;
                }
                if (this.IsSeen)
                {
                    this.m_flags ^= Flags.Seen;
                }
            }
        }

        public bool IsFlagged
        {
            get
            {
                return (this.m_flags & Flags.Flagged) == Flags.Flagged;
            }
            // Clearing Flagged also clears Completed, so an unflagged item never reports
            // IsFlaggedAsCompleted. Setting Flagged leaves Completed untouched.
            set
            {
                if (value)
                {
                    this.m_flags |= Flags.Flagged;
                    return;
                }
                if (this.IsFlagged)
                {
                    this.m_flags ^= Flags.Flagged;
                }
                if ((this.m_flags & Flags.Completed) == Flags.Completed)
                {
                    this.m_flags ^= Flags.Completed;
                }
            }
        }

        /// <summary>
        /// True only when both Flagged and Completed are set. Setting it true sets both bits.
        /// Setting it false clears only Completed, so the item stays flagged.
        /// </summary>
        public bool IsFlaggedAsCompleted
        {
            get
            {
                return this.IsFlagged && (this.m_flags & Flags.Completed) == Flags.Completed;
            }
            set
            {
                if (value)
                {
                    this.m_flags |= Flags.Flagged;
                    this.m_flags |= Flags.Completed;
                    return;
                }
                if ((this.m_flags & Flags.Completed) == Flags.Completed)
                {
                    this.m_flags ^= Flags.Completed;
                }
            }
        }

        public bool IsDeleted
        {
            get
            {
                return (this.m_flags & Flags.Deleted) == Flags.Deleted;
            }
            set
            {
                if (value)
                {
                    this.m_flags |= Flags.Deleted;
                    return;
                }
                if (this.IsDeleted)
                {
                    this.m_flags ^= Flags.Deleted;
                }
            }
        }

        public bool IsDraft
        {
            get
            {
                return (this.m_flags & Flags.Draft) == Flags.Draft;
            }
            set
            {
                if (value)
                {
                    this.m_flags |= Flags.Draft;
                    return;
                }
                if (this.IsDraft)
                {
                    this.m_flags ^= Flags.Draft;
                }
            }
        }

        public bool IsForwarded
        {
            get
            {
                return (this.m_flags & Flags.Forwarded) == Flags.Forwarded;
            }
            set
            {
                if (value)
                {
                    this.m_flags |= Flags.Forwarded;
                    return;
                }
                if (this.IsForwarded)
                {
                    this.m_flags ^= Flags.Forwarded;
                }
            }
        }

        public bool InternalBufferCreated
        {
            get
            {
                return this.m_itemContent != null;
            }
        }

        public bool IsFullDownload
        {
            get;
            set;
        }

        public string ImipUid
        {
            get;
            set;
        }

        public int ImipSequence
        {
            get
            {
                return this.m_sequence;
            }
            set
            {
                this.m_sequence = value;
            }
        }

        public DateTime InternalDate
        {
            get
            {
                return this.m_internalDate;
            }
            set
            {
                this.m_internalDate = value;
            }
        }

        /// <summary>
        /// False for a null, empty or "0" ImipUid.
        /// </summary>
        public bool ImipUidIsValid
        {
            get
            {
                return !string.IsNullOrEmpty(this.ImipUid) && this.ImipUid != "0";
            }
        }

        public int ZaltaVexFlags
        {
            get;
            set;
        }

        public bool UserIsCreator
        {
            get;
            set;
        }

        /// <summary>
        /// Tests the 32 bit of ZaltaVexFlags; the other bits do not affect it.
        /// </summary>
        public bool ResponseRequired
        {
            get
            {
                return (this.ZaltaVexFlags & 32) == 32;
            }
        }

        public string Content
        {
            get;
            set;
        }

        /// <summary>
        /// A numeric view of m_flags. The setter casts any long without checking, so 5 becomes Seen
        /// | Flagged (1 + 4) and undefined bits are kept.
        /// </summary>
        public long FlagsNum
        {
            get
            {
                return (int)this.m_flags;
            }
            set
            {
                this.m_flags = (Flags)value;
            }
        }

        public Flags RawFlags
        {
            get
            {
                return this.m_flags;
            }
            set
            {
                this.m_flags = value;
            }
        }

        public string EntryID
        {
            get;
            set;
        }

        public bool FullyDownloaded
        {
            get;
            set;
        }

        public object SpecialData
        {
            get;
            set;
        }

        public DateTime CreateTime;

        /// <summary>
        /// Takes only the parent folder and creates no buffer, so members that use the buffer throw
        /// until CreateInternalBuffer or OpenWithFile is called.
        /// </summary>
        public Item(Folder parentFolder)
        {
            this.m_parentFolder = parentFolder;
            this.m_sequence = -1;
            this.m_internalDate = new DateTime(4501, 1, 1);
        }

        /// <summary>
        /// Reads FileName first, which throws if there is no buffer. It then deletes the buffer,
        /// builds a new one on the same name and clears completion so WriteData accepts data again.
        /// m_writtenData keeps its value.
        /// </summary>
        public void DeleteAndRecreateBuffer()
        {
            string fileName = this.FileName;
            this.m_itemContent.Delete();
            this.m_itemContent = new FileBuffer(fileName);
            this.m_isCompleted = false;
        }

        /// <summary>
        /// Uses FileBuffer's parameterless constructor, so the file name comes from FileBuffer. The
        /// buffer is not opened here; WriteData and ReadData open it when first needed.
        /// </summary>
        public void CreateInternalBuffer()
        {
            this.m_itemContent = new FileBuffer();
        }

        /// <summary>
        /// Wraps an existing file and opens it at once, so ReadData can start without another open.
        /// </summary>
        public void OpenWithFile(string fileName)
        {
            this.m_itemContent = new FileBuffer(fileName);
            this.m_itemContent.Open();
        }

        /// <summary>
        /// Unlike CloseItem, this leaves the completion state alone, so later WriteData calls still
        /// write.
        /// </summary>
        public void Close()
        {
            this.m_itemContent.Close();
        }

        /// <summary>
        /// Only records the requested part for DownloadOrder; no data is fetched here.
        /// </summary>
        public void RequestDownload(ItemPart downloadOrder)
        {
            this.m_downloadOrder = downloadOrder;
        }

        /// <summary>
        /// Requests every part and marks PropertyDownload, which RequestDownload never clears.
        /// </summary>
        public void RequestPropertyDownload()
        {
            this.m_downloadOrder = ItemPart.All;
            this.PropertyDownload = true;
        }

        /// <summary>
        /// Releases the buffer and marks the item as cleaned, after which members that use the
        /// buffer throw. A later Dispose does no harm because it checks for null.
        /// </summary>
        public void Clean()
        {
            if (this.m_itemContent != null)
            {
                this.m_itemContent.Dispose();
                this.m_itemContent = null;
            }
            this.m_isCleaned = true;
        }

        /// <summary>
        /// Appends the names in a fixed order, each with a leading space, then trims the result.
        /// Example: Seen | Flagged | Completed gives "\Seen \Flagged $Completed", and None gives an
        /// empty string.
        /// </summary>
        public static string GetFlagsStr(Flags flags)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if ((flags & Flags.Seen) == Flags.Seen)
            {
                stringBuilder.Append(" \\Seen");
            }
            if ((flags & Flags.Answered) == Flags.Answered)
            {
                stringBuilder.Append(" \\Answered");
            }
            if ((flags & Flags.Flagged) == Flags.Flagged)
            {
                stringBuilder.Append(" \\Flagged");
            }
            if ((flags & Flags.Draft) == Flags.Draft)
            {
                stringBuilder.Append(" \\Draft");
            }
            if ((flags & Flags.Deleted) == Flags.Deleted)
            {
                stringBuilder.Append(" \\Deleted");
            }
            if ((flags & Flags.Forwarded) == Flags.Forwarded)
            {
                stringBuilder.Append(" $Forwarded");
            }
            if ((flags & Flags.Completed) == Flags.Completed)
            {
                stringBuilder.Append(" $Completed");
            }
            return stringBuilder.ToString().Trim();
        }

        public string GetStringFlags()
        {
            return Item.GetFlagsStr(this.m_flags);
        }

        /// <summary>
        /// Encodes the text as ASCII. When the buffer size plus the text length would exceed
        /// m_expectedDataSize, trailing ')', CR and LF characters are stripped first. Example: with
        /// 100 expected, a buffer at 95 and the 6-character text "abc)\r\n", 101 &gt; 100, so only
        /// "abc" is written.
        /// </summary>
        public void WriteData(string data)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            if (this.m_itemContent.Size + data.Length > this.m_expectedDataSize)
            {
                data = data.TrimEnd(new char[]
                {
                    ')',
                    '\r',
                    '\n'
                });
                bytes = Encoding.ASCII.GetBytes(data);
            }
            this.WriteData(bytes);
        }

        /// <summary>
        /// Ignored once the item is completed. The buffer is opened on first use. A null array is
        /// skipped but still triggers that open, and each written array's length is added to
        /// m_writtenData.
        /// </summary>
        public void WriteData(byte[] data)
        {
            if (!this.m_isCompleted)
            {
                if (!this.m_itemContent.IsOpened)
                {
                    this.m_itemContent.Open();
                }
                if (data != null)
                {
                    this.m_writtenData += data.Length;
                    this.m_itemContent.Write(data);
                }
            }
        }

        /// <summary>
        /// Closes the buffer and marks the item completed, so later WriteData calls are dropped
        /// until Reset or DeleteAndRecreateBuffer.
        /// </summary>
        public void CloseItem()
        {
            this.m_itemContent.Close();
            this.m_isCompleted = true;
        }

        /// <summary>
        /// Opens the buffer if needed and returns what FileBuffer.Read gives back, with validBytes
        /// filled in by that call.
        /// </summary>
        public byte[] ReadData(int size, out int validBytes)
        {
            validBytes = 0;
            if (!this.m_itemContent.IsOpened)
            {
                this.m_itemContent.Open();
            }
            return this.m_itemContent.Read(size, out validBytes);
        }

        /// <summary>
        /// Closes and reopens the buffer only if it is open. A closed buffer is left alone, and
        /// ReadData opens it on its next call.
        /// </summary>
        public void ResetReading()
        {
            if (this.m_itemContent.IsOpened)
            {
                this.m_itemContent.Close();
                this.m_itemContent.Open();
            }
        }

        /// <summary>
        /// Clears only the completion mark; the buffer contents and m_writtenData stay as they are.
        /// </summary>
        public void Reset()
        {
            this.m_isCompleted = false;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_isDisposed turns repeated calls into no-ops. The buffer is released only on the
        /// disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_isDisposed)
            {
                if (disposing && this.m_itemContent != null)
                {
                    this.m_itemContent.Dispose();
                    this.m_itemContent = null;
                }
                this.m_isDisposed = true;
            }
        }
    }
}
