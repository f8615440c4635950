/*
 * Fetches flag and metadata changes for all messages of a folder in one IMAP FETCH with
 * CHANGEDSINCE and VANISHED modifiers, and gathers them in FetchResult. After GetCommandString
 * produces the line, each server line goes to SetResponse. Untagged FETCH lines become Item
 * objects in FetchResult.Items, and a VANISHED (EARLIER) line stores the server's UID set text in
 * FetchResult.Vanished. A tagged OK completes the command.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorCommunication.RequestResults;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdFetchFast : ImapCommand
	{
		Folder m_folder;
		
		/// <summary>
		/// m_modSeq is sent as the CHANGEDSINCE value, so the server returns only messages changed
		/// after that mod-sequence.
		/// </summary>
		long m_modSeq;
		long m_fullDownload;

		/// <summary>
		/// m_progress may be null, in which case no caption is set. m_progressPattern receives the
		/// item count as {0}.
		/// </summary>
		IProgress m_progress;
		string m_progressPattern;

        public FetchFastResult FetchResult { get; set; }
		
		/// <summary>
		/// RgxFetch matches only a whole line that starts with "* ", a sequence number and FETCH,
		/// and ends with the closing parenthesis. It captures the attribute list between them.
		/// </summary>
		static Regex RgxFetch = new Regex(@"^\* [0-9]* FETCH \((?<INFO>.+)\)$");
		static Regex RgxVanished = new Regex(@"^\* VANISHED \(EARLIER\) (?<VANISHED>.+)$");

		/// <summary>
		/// Each match gives one NAME and VALUE pair. The value is one of three forms: a
		/// parenthesised value ending at the first closing parenthesis, a bare token of letters,
		/// digits and hyphens, or a quoted string without its quotes.
		/// </summary>
		static Regex RgxInfo = new Regex(@"(?<NAME>[0-9A-Z\.]+?) ((\((?<VALUE>.*?)\))|(?<VALUE>[0-9a-zA-Z\-]+)|(""(?<VALUE>.*?)""))");

		public CmdFetchFast(Folder folder, long modSeq, long fullDownload, IProgress progress, string pattern) : base("CmdFetchFast", folder)
		{
			m_folder = folder;
			m_modSeq = modSeq;
			m_fullDownload = fullDownload;
			m_progress = progress;
			m_progressPattern = pattern;
            FetchResult = new FetchFastResult();
		}

		public override string GetCommandString()
		{
			base.GetCommandString();

			// This is seconds since the Unix epoch minus 50 days (4,320,000 seconds), cast to int.
			// A clock reading of 1,700,000,000 gives 1,695,680,000, which is sent after
			// m_fullDownload in IWFULLDOWNLOAD.
			int unixDate = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - 50 * 24 * 3600;

			return TagCommand(
				m_commandString = string.Format("FETCH 1:* " +
				"(FLAGS RFC822.SIZE UID IWFULLDOWNLOAD={1},{2} IWFILEID IMIPUID IMIPSEQUENCE INTERNALDATE ZALTAVEXFLAGS IWUSERISCREATOR) " +
				"(CHANGEDSINCE {0} VANISHED)", m_modSeq, m_fullDownload, unixDate));
		}

		public override void SetResponse(string response)
		{
			// alerts everything and error
			m_responseStatus = ValidateResponse(response);

			switch (m_responseStatus)
			{
				case ResponseStatus.Ok:
                    {
						m_commandState = CommandState.Completed;
						break;
                    }
				case ResponseStatus.Untagged:
					if (ServerTerminatedConnection(response))
					{
						m_commandState = CommandState.Disconnected;
						return;
					}
					// Untagged lines are parsed before the state is set, so every FETCH or
					// VANISHED line adds to FetchResult while the command stays InProgress.
					ParseFetchFast(response);
					m_commandState = CommandState.InProgress; 
					break;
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
				case ResponseStatus.EndOfCommand:
                    {
						m_commandState = CommandState.InProgress;
						break;
                    }
				default:
                    {
						m_commandState = CommandState.Error;
						break;
                    }
			}
		}

		private void ParseFetchFast(string response)
		{
			Match matchFetch = RgxFetch.Match(response);
            //3 * 281818 FETCH(MODSEQ(2/20371129)FLAGS("NonJunk")RFC822.SIZE 2517UID 167 INTERNALDATE "04-Nov-2015 15:51:33 +0000")
			if (matchFetch.Success)
			{
				string infoLine = matchFetch.Groups["INFO"].Value;

				MatchCollection matchesInfo = RgxInfo.Matches(infoLine);

				Item item = new Item(m_folder);

				CultureInfo provider = new CultureInfo("en-US");
	
				foreach (Match actualMatch in matchesInfo)
				{
					if (actualMatch.Success)
					{
						string name = actualMatch.Groups["NAME"].Value;
						string value = actualMatch.Groups["VALUE"].Value;

						// MODSEQ, RFC822.SIZE, UID and IWFULLDOWNLOAD use Convert, which throws on
						// non-numeric text. IMIPSEQUENCE and ZALTAVEXFLAGS use TryParse and leave
						// the field unset on failure. Unknown names are ignored.
						switch (name)
						{
							case "MODSEQ":
								{
									item.ModSeq = Convert.ToInt64(value);
									break;
								}
							case "IWFILEID":
                                {
                                    item.IWId = value;
                                    break;
                                }
							case "FLAGS":
							{
								// Each recognised flag is tested and then stripped, so only
								// unrecognised keywords remain for ServerTags. For example, "\Seen
								// $Completed Work" without \Flagged sets IsSeen, leaves
								// IsFlaggedAsCompleted false and stores "  Work".
								item.IsSeen = value.Contains("\\Seen");
								if (item.IsSeen) value = value.Replace("\\Seen", "");

								item.IsAnswered = value.Contains("\\Answered");
								if (item.IsAnswered) value = value.Replace("\\Answered", "");

								item.IsFlagged = value.Contains("\\Flagged");
								if (item.IsFlagged) value = value.Replace("\\Flagged", "");

								item.IsDraft = value.Contains("\\Draft");
								if (item.IsDraft) value = value.Replace("\\Draft", "");

								item.IsDeleted = value.Contains("\\Deleted");
								if(item.IsDeleted) value = value.Replace("\\Deleted", "");

								item.IsForwarded = value.Contains("$Forwarded");
								if (item.IsForwarded) value = value.Replace("$Forwarded", "");

								item.IsFlaggedAsCompleted = value.Contains("$Completed");
								if (item.IsFlaggedAsCompleted)
								{
									item.IsFlaggedAsCompleted = item.IsFlagged;
									value = value.Replace("$Completed", "");
								}

								// we ignore following flags completely
								value = value.Replace("\\Recent", "");
								value = value.Replace("$Redirected", "");
								value = value.Replace("NonJunk", "");
								// NonJunk must be removed before Junk; otherwise the Junk
								// replacement would leave "Non" behind in ServerTags.
								value = value.Replace("Junk", "");

								item.ServerTags = value;
								break;
							}
							case "RFC822.SIZE":
								{
									item.ExpectedSize = Convert.ToInt64(value);
									break;
								}
							case "UID":
								{
									item.Uid = Convert.ToInt64(value);
									break;
								}
							case "IWFULLDOWNLOAD":
								{
									item.IsFullDownload = Convert.ToInt32(value) == 1;
									break;
								}
							case "IMIPUID":
								{
									item.ImipUid = value;
									break;
								}
							case "IMIPSEQUENCE":
								{
									int val;
									if (int.TryParse(value, out val))
									{
										item.ImipSequence = val;
									}
									break;
								}
							case "INTERNALDATE":
								{
									item.InternalDate = Convert.ToDateTime(value, provider);
									break;
								}
							case "ZALTAVEXFLAGS":
								{
									int val = 0;
									if (int.TryParse(value, out val))
									{
										item.ZaltaVexFlags = val;
									}
									break;
								}
							case "IWUSERISCREATOR":
								{
									item.UserIsCreator = value == "1";
									break;
								}
						}

					}
				}

				// A missing or non-positive size falls back to 3000 bytes.
				if (item.ExpectedSize <= 0)
				{
					item.ExpectedSize = 3000;
				}

				if (String.IsNullOrEmpty(item.IWId) == false &&
					ConnectorSettings.Instance.IsSyncForNDays(item.InternalDate))
				{
					FetchResult.Items.Add(item);

					// The caption is refreshed for the first kept item and then at every multiple
					// of 20: counts 1, 20, 40 and so on.
					if (FetchResult.Items.Count == 1 || FetchResult.Items.Count % 20 == 0)
					{
						if (m_progress != null)
						{
							m_progress.SetCaption(string.Format(m_progressPattern, FetchResult.Items.Count));
						}
					}
				}
				else // not downloaded messages should be disposed without saving
				{
					if (item != null)
					{
						item.Dispose();
						item = null;
					}
				}
			}
			else
			{
				// A line that is not a FETCH reply is checked for VANISHED (EARLIER). A later such
				// line overwrites the stored UID set.
				Match matchVanished = RgxVanished.Match(response);
				if (matchVanished.Success)
				{
					FetchResult.Vanished = matchVanished.Groups["VANISHED"].Value;
				}
			}
		}
	}
}
