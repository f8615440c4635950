using System;
using System.Collections.Generic;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
	/// <summary>
	/// Connector view of one synchronized entry; the comments below show it also stands for
	/// folders, though RawFlags applies to items only. It is IDisposable, so whoever creates an
	/// implementation must dispose it after use.
	/// </summary>
	public interface IConnectorItem : IDisposable
	{
		long CurrentBufferPosition { get; }

		long WrittenData { get; }

		ItemPart DownloadOrder { get; }

		ItemState CurrentItemState { get; set; }

		ItemFailReason FailReason { get; set; }

		/// <summary>
		/// ExpectedDataSize can be set from outside, while buffer sizes, positions and WrittenData
		/// are read-only and change only inside the implementation.
		/// </summary>
		long ExpectedDataSize { get; set; }

		long BufferSize { get; }

		long MaxBufferSize { get; }

		long NextBufferPosition { get; }

		bool HasHeaders { get; }

		bool HasBody { get; }

		string FileName { get; }

		long Size { get; }

		string ContentHash { get; set; }

		long ContentSize { get; set; }

		/// <summary>
		/// Unique identificator in ZaltaVex
		/// </summary>
		long DBID { get; set; }

		/// <summary>
		/// Unique identificator with Mapi (item -> ZALTAVEX_ID; folder -> ZALTAVEX_FOLDER_ID)
		/// </summary>
		string IWId { get; set; }

		string VersitUid { get; set; }

		/// <summary>
		/// Modification sequence number
		/// </summary>
		long ModSeq { get; set; }

		/// <summary>
		/// Other attributes in VERSIT string format
		/// </summary>
		string SpecialAttributes { get; set; }

		long Permissions { get; set; }

		bool IsReadOnly { get; }

		string Content { get; set; }

		long FlagsNum { get; set; }

		/// <summary>
		/// Flags are used with items only!
		/// </summary>
		Item.Flags RawFlags { get; set; }

		string EntryID { get; set; }

		bool FullyDownloaded { get; set; }

		List<string> Tags { get; }

		string ServerTags { get; set; }

		string DBTagsHash { get; set; }

		string OutlookTags { get; set; }

		string CreatedTagsHash { get; }

		bool IsCompleted { get; set; }

		bool IsAnswered { get; set; }

		bool IsSeen { get; set; }

		bool IsFlagged { get; set; }

		bool IsFlaggedAsCompleted { get; set; }

		bool IsDeleted { get; set; }

		bool IsDraft { get; set; }

		bool IsForwarded { get; set; }

		bool InternalBufferCreated { get; }

		/// <summary>
		/// Holds info about the item download forceness, accepting only false or true
		/// </summary>
		bool IsFullDownload { get; set; }

		/// <summary>
		/// iMIP UID for calendar events
		/// </summary>
		string ImipUid { get; set; }

		/// <summary>
		/// iMIP SEQUENCE parameter for calendar events
		/// </summary>
		int ImipSequence { get; set; }

		DateTime InternalDate { get; set; }

		/// <summary>
		/// Used for specifying the event type or fixing special cases
		/// </summary>
		int ZaltaVexFlags { get; set; }

		/// <summary>
		/// Indicates if the current organizer is the true creator of the event or not - important for special cases like private holidays
		/// </summary>
		bool UserIsCreator { get; set; }

		/// <summary>
		/// Special data, dependent on the used data, for example - while synchronizing inbox, we use it for for SpecialOlMessageClass to use later on a new mail creation in Outlook
		/// </summary>
		object SpecialData { get; set; }
	}
}
