using System;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorCommunication.Requests.Batches;
using Zaltavex.OutlookConnectorCommunication.Utils;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdFetchItem : CmdFetchBase
	{
		private Item m_item;
		private ItemBatch m_batch;
        private bool m_downloadParts = true;
        private int m_dataAccepted;
        private int m_difference;

        public ItemBatch Batch { get { return m_batch; } }

		[Flags]
		public enum FetchOptions
		{
			Headers = 1 << 1,

			Body = 1 << 2,

			Full = Headers | Body
		}
		
        /// <summary>
        /// Only the first item of the batch is fetched, so the batch must hold at least one item.
        /// </summary>
        public CmdFetchItem(ItemBatch batch) : base("CmdFetchItem", batch.Items[0].ParentFolder)
		{
            m_batch = batch;
			m_item = m_batch.Items[0];
			m_parentFolder = m_item.ParentFolder;

            Logger.Instance.WriteLog(LogLevel.INFO, $"Fetching item in {m_parentFolder.FullPath}");

            // The buffer is created once and kept across repeated commands for the same item.
            if (m_item.InternalBufferCreated == false)
            {
                m_item.CreateInternalBuffer();
            }

			DoLog(m_item.FileName);

            // If expected size is smaller than downloaded amount, then it is whole message, we don't need to download in 250 kb parts.
            if (m_item.ExpectedSize < m_item.BufferSize)
            {
                m_downloadParts = false;
            }
        }

		public override void SetData(byte[] data)
		{
			DoLog($"[FETCH] Data length {(data == null ? -1 : data.Length)}");
			if ((data != null) && (data.Length > 0))
			{
				m_item.WriteData(data);
				m_dataAccepted += data.Length;
				// A whole-message fetch completes only when one chunk equals the announced literal
				// size. A ranged fetch completes on the first chunk shorter than MaxBufferSize.
				if (m_parentFolder.IsGroupware || !m_downloadParts)
				{
                    // If server sends data.Length bytes of data we have received whole message
                    if (data.Length == ExpectedDataSize)
					{
						CompleteCommandDataDone();
					}
					else
					{
						DoLog("[FETCH][1] data.Length < ExpectedDataSize FALSE");
                        m_commandState = CommandState.InProgress;
                    }
				}
                else
                {
                    // FTS part will be always maximal divisible 250 KB (262144 bytes), if data.Length is smaller, we have the end of message, no need to call server again.
                    if (data.Length < m_item.MaxBufferSize)
                    {
						DoLog("[FETCH][2] data.Length < ExpectedDataSize TRUE");
                        CompleteCommandDataDone();
                    }
                    else
                    {
						DoLog("[FETCH][3] data.Length < ExpectedDataSize FALSE");
                        m_commandState = CommandState.InProgress; 
                    }
                }
			}
			else
			{
                //Sometimes there is not data in the Response messages (valid in two cases below).
                //Example: size of mail is 10240. Downloads 8k and remaining part will be downloaded with secong ('continue') command.
                //  Commands:  <number of bytes we have> X-ZALTAVEX-FETCH-CONTINUE (we need more data)
                //  Reponses:   Data length 8196, taged OK
                //              <lets say packets lost> Tagged OK (because items are downloaded through X-ZALTAVEX-FETCH-CONTINUE)
                //
                // Also we can receive empty message which will be released at end of command + maybe would be deleted becuase no client
                // didn't require this mail (it was only for tracking of changes)
                //
                // Data can be also null when we've finished downloading content but we have right state
				if (ExpectedDataSize == 0)
				{
                    DoLog("[FETCH] (data == null) && (ExpectedDataSize == 0) TRUE");
                    CompleteCommandDataDone();
				}
				else 
				{
					DoLog("[FETCH] (data == null) && (ExpectedDataSize == 0) FALSE");
                    // A non-empty literal was announced but no data came, so the fetch failed.
                    m_commandState = CommandState.Error;
				}


			}
		}

		public override void SetResponse(string response)
		{
			DoLog(response);

			// alerts everything and error
			m_responseStatus = ValidateResponse(response);

			switch (m_responseStatus)
			{
				case ResponseStatus.Ok:
					{
						// we will not download such messages (>1GB) 
						// antivirus eater becasue its size has been calculated wrongly in first place
						// but when we have called X-ZALTAVEX-FETCH-CONTINUE then we need to
						// download whole message becasue antivirus has already cut it
						if (m_item.ExpectedSize > 1073741823L)
						{
							m_item.CurrentItemState = ItemState.None;
							m_item.FailReason = ItemFailReason.TotalSize;
							m_commandState = CommandState.Completed;

							DoLog("[FETCH] command completed, item failed, because it is too large.");

							return;
						}

						// With a positive size, Continue requests the next range unless SetData
						// already marked the item Completed. A zero size means no literal was
						// announced for this request, so the item fails with UnknownReason.
						if (ExpectedDataSize > 0)
						{
							if (m_item.CurrentItemState == ItemState.Completed)
							{
								m_commandState = CommandState.Completed;
							}
						    else
						    {
						        m_commandState = CommandState.Continue;
							}
						} 
						else if (ExpectedDataSize == 0) 
						    {
						    m_item.CurrentItemState = ItemState.None;
						    m_item.FailReason = ItemFailReason.UnknownReason;
						    m_commandState = CommandState.Completed;
						} 
						else 
						    {
						    m_commandState = CommandState.Completed;
						}
						
						break;
					}
				case ResponseStatus.Untagged:
					if (ServerTerminatedConnection(response))
					{
						m_commandState = CommandState.Disconnected;
						return;
					}
						// Only a line announcing a literal for this UID switches to DataExpected,
						// so the next read goes to SetData. Other untagged lines are ignored.
						if (ParseItem(response))
						{
							m_commandState = CommandState.DataExpected;
						}
						else
						{
							m_commandState = CommandState.InProgress; 
						}
					break;
				case ResponseStatus.EndOfCommand:
					{
						m_commandState = CommandState.InProgress;
						break;
					}
				case ResponseStatus.No:
					{
						m_commandState = CommandState.NoCommand;
						break;
					}
				case ResponseStatus.Bad:
					{
						m_commandState = CommandState.BadCommand;
						break;
					}
				default:
					{
						m_commandState = CommandState.Error;
						break;
					}
			}
		}

		/// <summary>
		/// Drops partial data and offsets, so a retry starts again at offset 0.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
            m_item.DeleteAndRecreateBuffer();
            m_dataAccepted = 0;
            m_difference = 0;
        }

		public override string GetCommandString()
        {
			// Cleared before every request, so an OK without any literal leaves 0 and marks the
			// item failed.
			ExpectedDataSize = 0;
			m_item.ExpectedDataSize = 0;
			base.GetCommandString();
            if (m_parentFolder.IsGroupware == false)
            {
                // Download by part of message, always m_item.MaxBufferSize (250 KB) at once
                if (m_downloadParts)
                {
                    // The offset is the bytes accepted minus the accumulated excess. With
                    // MaxBufferSize 262144 and a first literal of 262200, the excess is 56, so the
                    // next range starts at 262144.
                    m_commandString = $"UID FETCH {m_item.Uid} (BODY.PEEK[]<{m_dataAccepted - m_difference}.{m_item.MaxBufferSize}>)";
                    m_requested = RequestedPart.BODY;
                }
                else

                // Whole body of message
                {
                    m_commandString = $"UID FETCH {m_item.Uid} (BODY.PEEK[])";
                    m_requested = RequestedPart.BODY;
                }
            }
            else // Groupware synchronization, download by whole message
            {
                // Groupware folders fetch the whole item as IWVERSIT of the folder's preferred
                // type.
                m_commandString = $"UID FETCH {m_item.Uid} (IWVERSIT={m_parentFolder.PreferedFetchVersitType})";
                m_requested = RequestedPart.IWVERSIT;
            }
			DoLog(m_commandString);
			return TagCommand(m_commandString);
		}

		private void CompleteCommandDataDone()
		{
			// DataDone and Completed are set before the item and its buffer are closed.
			m_commandState = CommandState.DataDone;
			m_item.CurrentItemState = ItemState.Completed;

			// now close buffer and item and measure time
			m_item.CloseItem();
            m_item.Close(); // Close internal buffer if it is not needed anymore
            DoLog($"Overall network speed: UID {m_item.Uid}, {NetworkTools.GetKiloBytesPerSecond(m_item.WrittenData, TotalTimeReceivingOnNetwork):0.##} KB/s");
        }

        private void DoLog(string message)
        {
            // Logs only when a command log is attached.
            if (m_log != null)
            {
                m_log.WriteLog(LogLevel.INFO, message);
            }
        }

        private bool ParseItem(string response)
		{
			DoLog($"Parsing item: {response}");
			bool parsed = true;

			long uid = m_item.Uid;
			long responseUid = 0;

			int expectedDataSize = 0;
			
			try
			{
				//010 UID FETCH 1 140029 (BODY.PEEK[]<35651.512000>)
				//* 1 FETCH (
				//IWVERSIT IWFILEID IMIPUID IMIPSEQUENCE 
				//INTERNALDATE {1967} MODSEQ (194) FLAGS (UIDNEXT) UID 7692 RFC822.SIZE 1418) 
				//012 OK UID FETCH Completed
			    string attributes;
                // The plain & makes any failure stick. ParseUid and ParseSize both run even when
                // the other fails.
                if (parsed = parsed & ParseAttributes(out attributes, response))
				{
					parsed = parsed & ParseUid(out responseUid, attributes);
				    parsed = parsed & ParseSize(out expectedDataSize, attributes);
				    // A literal for a different UID is not accepted.
				    parsed = parsed & (responseUid == uid);

					DoLog($"ResponseUid: {responseUid}, ExpectedSize: {expectedDataSize}, currentUid: {uid}");
					// check wheter we've received what we want
					if (parsed && (expectedDataSize >= 0))
					{
                        DoLog($"Expected data size: {expectedDataSize}");
						m_item.ExpectedDataSize = expectedDataSize;
                        // ExpectedDataSize is always updated. Only a literal larger than
                        // MaxBufferSize adds to the excess used for the next offset.
                        if ((ExpectedDataSize = expectedDataSize) > m_item.MaxBufferSize)
                        {
                            DoLog($"Antivirus fix: {ExpectedDataSize}, {m_item.ExpectedDataSize}, {m_item.MaxBufferSize}");
                            // Last part could be larger
                            m_difference += (int)(ExpectedDataSize - m_item.MaxBufferSize);
                            DoLog($"Difference: {m_difference}");
                        }
                    }
					else
					{
						DoLog($"Parsing item: {response} did not succeed [{expectedDataSize},{parsed}]");
					}
				}
				else
				{
					DoLog($"Parsing item: {response} not match");
				}
			}
			catch (Exception)
			{
				// anyway descison making is below
				parsed = false;
			}

			return parsed;
		}
	}
}
