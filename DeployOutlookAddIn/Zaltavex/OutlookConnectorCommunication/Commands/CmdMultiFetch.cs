/*
 * Fetches a batch of items from one folder with a single IMAP UID FETCH and writes each item's
 * returned data into that item's buffer. The constructor indexes the batch by uid and precomputes
 * the uid set. GetCommandString picks the fetch form from the folder kind and the batch's download
 * order. When an untagged line announces an item's data, SetResponse selects that item and its
 * size and switches to DataExpected. SetData then receives the raw bytes, counts them and closes
 * the item as downloaded or failed. The tagged status ends the command, and Reset empties every
 * item buffer for another run.
 */
using System;
using System.Collections.Generic;
using static Zaltavex.GarviTra.Log.Logger;
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorCommunication.Requests.Batches;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdMultiFetch : CmdFetchBase
    {
        #region Private members

        /// <summary>
        /// Uids in batch order, used in the constructor to build m_tuples.
        /// </summary>
        private List<long> m_uids = new List<long>();
        /// <summary>
        /// Uid-to-item lookup that routes each announced data block to its item. Dictionary.Add
        /// throws ArgumentException if the batch holds the same uid twice.
        /// </summary>
        private Dictionary<long, Item> m_items = new Dictionary<long, Item>();

        #endregion Private members

        private List<Item> m_inputItems;
        private ItemPart m_downloadOrder;
        private ItemBatch m_batch;
        /// <summary>
        /// Item whose data is currently being received. It is chosen in ParseSize and written to by
        /// SetData.
        /// </summary>
        private Item m_currentItem;
        /// <summary>
        /// Bytes written to m_currentItem so far, compared with ExpectedDataSize to detect the end
        /// of its data.
        /// </summary>
        private int m_dataAccepted;
        /// <summary>
        /// Uid set computed once in the constructor and rendered into the command by
        /// ConstructCompressedUidString on each call.
        /// </summary>
        private List<GarviTra.Other.Tuple<long, long>> m_tuples;

        #region Public members

        public List<Item> Items { get { return m_inputItems; } }
        public ItemBatch Batch { get { return m_batch; } }

        #endregion Public members

        #region Public methods

        public CmdMultiFetch ( ItemBatch batch ) : base ( "CmdMultiFetch", batch.ParentFolder )
        {
            m_inputItems = batch.Items;
            m_downloadOrder = batch.DownloadOrder;

            m_batch = batch;

            m_log = new Helper ( "CmdMultiFetch" );

            foreach ( var item in m_inputItems )
            {
                // Items without an internal buffer get one here, so SetData can write to every
                // item in the batch.
                if ( !item.InternalBufferCreated )
                    item.CreateInternalBuffer ();

                m_uids.Add ( item.Uid );
                m_items.Add ( item.Uid, item );
            }

            m_tuples = CompressUids ( m_uids );
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Reads the attributes of an untagged FETCH line and succeeds only if the attributes, the
        /// UID and the size all parse. Both ParseUid and ParseSize run even when the first fails,
        /// because &amp;= does not short-circuit.
        /// </summary>
        private bool ParseSize ( string response )
        {
            Int64 uid = 0;
            Int32 size = 0;
            bool result = true;

            string attributes;

            if ( result &= ParseAttributes ( out attributes, response ) )
            {
                result &= ParseUid ( out uid, attributes );
                result &= ParseSize ( out size, attributes );

                if ( result )
                {
                    // When the uid belongs to this batch, that item becomes the current one. Its
                    // size is recorded both on the item and as the command's ExpectedDataSize,
                    // which SetData compares against.
                    if ( m_items.TryGetValue ( uid, out m_currentItem ) )
                    {
                        m_currentItem.ExpectedDataSize = size;
                        ExpectedDataSize = size;
                    }
                }
            }

            return result;
        }

        private void ParseItems ( List<string> response )
        {
            bool hadItemdata = false;
            Int64 uid = 0;
            Int32 size = 0;
            Item item = null;
            bool result = true;
            string attributes;

            foreach ( string str in response )
            {
                if ( hadItemdata )
                {
                    item.WriteData ( str + "\r\n" );
                    if ( item.IsCompleted ) hadItemdata = false;
                }
                else
                {
                    if ( ParseAttributes ( out attributes, str ) )
                    {
                        result &= ParseUid ( out uid, attributes );
                        result &= ParseSize ( out size, attributes );

                        if ( result )
                        {
                            hadItemdata = true;
                            if ( m_items.TryGetValue ( uid, out item ) )
                            {
                                item.ExpectedDataSize = size;
                            }
                        }
                    }
                }
            }
        }

        #endregion Private methods

        public override void Reset()
        {
            base.Reset();
            m_dataAccepted = 0;
            // Every item buffer is deleted and recreated, so data from a previous run is not kept
            // when the command runs again.
            foreach ( Item inputItem in m_inputItems )
            {
                inputItem.DeleteAndRecreateBuffer ();
            }
        }

        public override string GetCommandString ()
        {
            base.GetCommandString ();

            // Non-groupware folders fetch the raw header or the full message. BODY.PEEK leaves the
            // server's seen flag unchanged.
            if ( !m_parentFolder.IsGroupware )
            {
                switch ( m_downloadOrder )
                {
                    case ItemPart.HeaderOnly:
                        // m_requested records which part the reply will contain.
                        m_requested = RequestedPart.HEADERS;
                        return TagCommand ( string.Format ( "UID FETCH {0} (BODY.PEEK[HEADER])", ConstructCompressedUidString ( m_tuples ) ) );
                    case ItemPart.All:
                    case ItemPart.Full:
                        m_requested = RequestedPart.BODY;
                        return TagCommand ( string.Format ( "UID FETCH {0} (BODY.PEEK[])", ConstructCompressedUidString ( m_tuples ) ) );
                    default:
                        throw new InvalidOperationException ( "Invalid item part requested" );
                }
            }
            // Groupware folders other than Conflicts always fetch the IWVERSIT form in the
            // folder's preferred type, whatever the download order.
            if ( m_parentFolder.DefaultFolderType != DefaultFolderType.Conflicts )
            {
                m_requested = RequestedPart.IWVERSIT;
                return TagCommand ( string.Format ( "UID FETCH {0} (IWVERSIT={1})", ConstructCompressedUidString ( m_tuples ), m_parentFolder.PreferedFetchVersitType ) );
            }
            // Groupware Conflicts folders honour HeaderOnly and otherwise use IWVERSIT. Any other
            // download order throws InvalidOperationException.
            switch ( m_downloadOrder )
            {
                case ItemPart.HeaderOnly:
                    m_requested = RequestedPart.HEADERS;
                    return TagCommand ( string.Format ( "UID FETCH {0} (BODY.PEEK[HEADER])", ConstructCompressedUidString ( m_tuples ) ) );
                case ItemPart.All:
                case ItemPart.Full:
                    m_requested = RequestedPart.IWVERSIT;
                    return TagCommand ( string.Format ( "UID FETCH {0} (IWVERSIT={1})", ConstructCompressedUidString ( m_tuples ), m_parentFolder.PreferedFetchVersitType ) );
                default:
                    throw new InvalidOperationException ( "Invalid item part requested" );
            }
        }

        public override void SetData ( byte[] data )
        {
            // Items with an ExpectedSize above 1073741823 (2^30 - 1) are failed as too large and
            // closed without writing any data.
            if ( m_currentItem.ExpectedSize > 1073741823 )
            {
                m_commandState = CommandState.InProgress;
                m_currentItem.CurrentItemState = ItemState.Failed;
                m_currentItem.FailReason = ItemFailReason.ItemIsTooLarge;
                m_currentItem.CloseItem();
            }
            else
            {
                if ( data != null && data.Length > 0 )
                {
                    m_currentItem.WriteData ( data );
                    m_dataAccepted += data.Length;

                    // The item is complete when the running total equals the announced size. With
                    // a size of 100, chunks of 60 and 40 reach 100 on the second call. A chunk
                    // that does not reach the total leaves the state unchanged, so more data stays
                    // expected.
                    if ( m_dataAccepted == ExpectedDataSize )
                    {
                        m_commandState = CommandState.InProgress;
                        m_currentItem.CurrentItemState = ItemState.Downloaded;
                        m_dataAccepted = 0;
                        m_currentItem.CloseItem();
                    }
                }
                else
                {
                    // Empty or null data with an announced size of 0 fails the item as empty. With
                    // any other size, the item is failed without setting a FailReason.
                    if ( ExpectedDataSize == 0 )
                    {
                        m_commandState = CommandState.InProgress;
                        m_currentItem.CurrentItemState = ItemState.Failed;
                        m_currentItem.FailReason = ItemFailReason.ItemIsEmpty;
                        m_dataAccepted = 0;
                        m_currentItem.CloseItem();
                    }
                    else
                    {
                        m_commandState = CommandState.InProgress;
                        m_currentItem.CurrentItemState = ItemState.Failed;
                        m_currentItem.CloseItem();
                    }
                }
            }
        }

        public override void SetResponse ( string response )
        {
            m_responseStatus = ValidateResponse(response);
            switch ( m_responseStatus )
            {
                case ResponseStatus.Untagged:
                    {
                        // A FETCH line that ParseSize accepts switches the state to DataExpected,
                        // so the next bytes go to SetData. Other untagged lines leave the state
                        // unchanged.
                        if ( ServerTerminatedConnection ( response ) )
                            m_commandState = CommandState.Disconnected;
                        else if ( ParseSize ( response ) )
                            m_commandState = CommandState.DataExpected;

                        break;
                    }
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    break;
                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    break;
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    break;
                // EndOfCommand returns the state to InProgress without completing the command.
                case ResponseStatus.EndOfCommand:
                    m_commandState = CommandState.InProgress;
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }
    }
}
