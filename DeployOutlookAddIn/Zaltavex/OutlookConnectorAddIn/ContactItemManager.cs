/*
 * Converts contact and distribution list items in a Redemption message store to and from XML files
 * on disk. GetItem looks up a message by entry ID and writes its fields as an ApplicationData XML
 * document to item.FileName. AddItem reads such a file from item.FileName through AddContact and
 * builds a new item in the active folder. When the Item already has an entry ID, the stored
 * message is copied into the new item first and deleted once the import succeeds. On import, a
 * DLName node selects the distribution list path; on export, the runtime type of the stored
 * message decides. The flag and display overrides return fixed values, and the checksum is derived
 * from the last modification time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using ADODB;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorObjects.Objects;
using Redemption;

namespace Zaltavex.OutlookConnectorAddIn
{
	/// <summary>
	/// Item manager for contact folders; it handles both RDOContactItem and RDODistListItem
	/// messages, which share the folder.
	/// </summary>
	public class ContactItemManager : GenericItemManager
	{
		/// <summary>
		/// All three collaborators go straight to the base constructor; this class adds no state of
		/// its own.
		/// </summary>
		public ContactItemManager( ILoader loader, FolderManager folderManager, ItemManager itemManager )
			: base( loader, folderManager, itemManager )
		{
		}

		/// <summary>
		/// Returns false when no active folder can be resolved for the item or when the import
		/// fails. Exceptions are logged and not rethrown, so the caller only sees the boolean
		/// result.
		/// </summary>
		public override bool AddItem( Item item )
		{
			bool ok = false;

			RDOFolder rdoFolder = SetActiveFolder( item );
			if( rdoFolder == null ) return false;

			// A non-empty entry ID means the file replaces an existing message. Rather than
			// editing that message in place, a new item is built and the old one is removed.
			if( !string.IsNullOrEmpty( item.EntryID ) )
			{
				try
				{
					RDOMail oldItem = m_parentItemManager.GetMessageFromID( item.EntryID );

					RDOMail rdoItem = null;
					// Passing a null rdoItem makes AddContact create a fresh item in the folder
					// and hand it back through the ref parameter. Passing oldItem makes AddContact
					// copy the old message into the new item before the XML fields are applied.
					ok = AddContact( item, ref rdoItem, false, oldItem );

					// The old message is deleted only after AddContact reports success. On failure
					// it stays in the folder alongside whatever AddContact had already created.
					// UpdateItemFeatures then runs on the new item, with update set to false.
					if( ok )
					{
						oldItem.Delete();
						UpdateItemFeatures( item, rdoItem, false );
					}
					// Releases the runtime callable wrapper right away rather than waiting for
					// garbage collection, which keeps the store from holding the message open.
					if( oldItem != null && Marshal.IsComObject( oldItem ) )
					{
						Marshal.ReleaseComObject( oldItem );
						oldItem = null;
					}
				}
				catch( Exception e )
				{
					Logger.Instance.WriteException( string.Format( "ContactItem Manager - AddItem" ), e );
				}
			}
			else
			{
				try
				{
					RDOMail rdoItem = null;
					// With no entry ID there is nothing to copy from, so a brand-new item is built
					// from the file alone.
					ok = AddContact( item, ref rdoItem, false, null );
				}
				catch( Exception e )
				{
					Logger.Instance.WriteException( string.Format( "ContactItem Manager - AddContact" ), e );
				}
			}

			return ok;
		}

		/// <summary>
		/// Reads a stored message and serialises it to item.FileName. It returns false for an empty
		/// ID, a lookup that yields null, or any exception during the lookup and cast. Exceptions
		/// raised while building or saving the XML are outside the try block and propagate to the
		/// caller.
		/// </summary>
		public override bool GetItem( string entryID, Item item )
		{
			RDOMail oItem = null;
			RDOContactItem clAdr = null;
			RDODistListItem clDList = null;

			// EntryID is assigned before the emptiness check, so even a rejected call leaves the
			// given ID on the Item.
			item.EntryID = entryID;

			if( string.IsNullOrEmpty( entryID ) )
			{
				return false;
			}

			bool isDistList = false;
			try
			{
				oItem = m_parentItemManager.GetMessageFromID( item.EntryID );
				if( oItem == null )
				{
					return false;
				}
				// Any message that is not a contact is cast to a distribution list. A message of
				// any other type throws InvalidCastException here; it is caught below, logged, and
				// the method returns false.
				if( oItem is RDOContactItem )
				{
					clAdr = ( RDOContactItem )oItem;
					isDistList = false;
					item.FullyDownloaded = true;
					// The third argument is always true at this point, because an empty ID already
					// returned at the check above.
					UpdateItemFeatures( item, clAdr, !string.IsNullOrEmpty( item.EntryID ) );
				}
				else
				{
					clDList = ( RDODistListItem )oItem;
					isDistList = true;
					item.FullyDownloaded = true;
					UpdateItemFeatures( item, clDList, !string.IsNullOrEmpty( item.EntryID ) );
				}
			}
			catch( Exception e )
			{
				Logger.Instance.WriteException( string.Format( "ContactItem Manager - GetItem" ), e );
				return false;
			}
			// The backslashes make T and Z literal characters, so a value prints as
			// year-month-day, then T, then hours:minutes:seconds.milliseconds, then Z. Values are
			// converted with ToUniversalTime before formatting, so the Z matches the data.
			string dataFormat = "yyyy-MM-dd\\THH:mm:ss.fff\\Z";
			// Anniversary and Birthday values equal to this sentinel are treated as unset and left
			// out of the XML.
			DateTime emptyDate = new DateTime( 4501, 1, 1 );
			XmlDocument xDoc = new XmlDocument();
			// Every exported field hangs directly off this root element, except the Body pair and
			// the Members list, which have their own child elements.
			XmlElement xPageAdrItem1 = xDoc.CreateElement( "ApplicationData" );
			xDoc.AppendChild( xPageAdrItem1 );

			if( isDistList )
			{
				// The body is exported from HTMLBody inside a Body element with a Data child and a
				// fixed Type value of "2".
				XmlElement bodyElement0 = xDoc.CreateElement( "Body" );
				xPageAdrItem1.AppendChild( bodyElement0 );
				AddXmlTextElement( xDoc, bodyElement0, "Data", clDList.HTMLBody );
				AddXmlTextElement( xDoc, bodyElement0, "Type", "2" );
				CategoriesExport( xDoc, xPageAdrItem1, clDList.Categories );
				AddXmlTextElement( xDoc, xPageAdrItem1, "DLName", clDList.DLName );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Sensitivity", ( ( int )clDList.Sensitivity ).ToString() );

				// The Members element is written only when the list has members. An empty list
				// therefore produces no Members node at all, rather than an empty one.
				if( clDList.MemberCount > 0 )
				{
					XmlElement members = xDoc.CreateElement( "Members" );
					xPageAdrItem1.AppendChild( members );
					RDOAddressEntries rdoAddressEntries = clDList.Members;
					// RDOAddressEntries is indexed from 1, so the loop runs from 1 to Count
					// inclusive.
					for( int i = 1; i <= rdoAddressEntries.Count; i++ )
					{
						RDOAddressEntry rdoAddressEntry = rdoAddressEntries.Item( i );
						XmlElement member = xDoc.CreateElement( "Member" );
						members.AppendChild( member );

						AddXmlTextElement( xDoc, member, "Address", rdoAddressEntry.Address );
						AddXmlTextElement( xDoc, member, "Name", rdoAddressEntry.Name );

						// Each address entry wrapper is released inside the loop, so a long list
						// does not accumulate COM references before the collection itself is
						// released.
						if( rdoAddressEntry != null && Marshal.IsComObject( rdoAddressEntry ) )
						{
							Marshal.ReleaseComObject( rdoAddressEntry );
							rdoAddressEntry = null;
						}
					}
					if( rdoAddressEntries != null && Marshal.IsComObject( rdoAddressEntries ) )
					{
						Marshal.ReleaseComObject( rdoAddressEntries );
						rdoAddressEntries = null;
					}
				}
			}
			else
			{
				// Dates are compared with the sentinel before conversion, and the string is
				// produced only for real values.
				if( clAdr.Anniversary != emptyDate )
					AddXmlTextElement( xDoc, xPageAdrItem1, "Anniversary", clAdr.Anniversary.ToUniversalTime().ToString( dataFormat ) );
				AddXmlTextElement( xDoc, xPageAdrItem1, "AssistantName", clAdr.AssistantName );

				// Attachments go through GetAttachments with the flag set to true. The collection
				// wrapper is released right after, before the remaining fields are read.
				RDOAttachments rdoAttachments = clAdr.Attachments;
				GetAttachments( rdoAttachments, xDoc, xPageAdrItem1, true );
				if( rdoAttachments != null && Marshal.IsComObject( rdoAttachments ) )
				{
					Marshal.ReleaseComObject( rdoAttachments );
					rdoAttachments = null;
				}

				if( clAdr.Birthday != emptyDate )
					AddXmlTextElement( xDoc, xPageAdrItem1, "Birthday", clAdr.Birthday.ToUniversalTime().ToString( dataFormat ) );

				XmlElement bodyElement0 = xDoc.CreateElement( "Body" );
				xPageAdrItem1.AppendChild( bodyElement0 );
				AddXmlTextElement( xDoc, bodyElement0, "Data", clAdr.HTMLBody );
				AddXmlTextElement( xDoc, bodyElement0, "Type", "2" );

				AddXmlTextElement( xDoc, xPageAdrItem1, "BusinessAddressCity", clAdr.BusinessAddressCity );
				AddXmlTextElement( xDoc, xPageAdrItem1, "BusinessAddressCountry", clAdr.BusinessAddressCountry );
				AddXmlTextElement( xDoc, xPageAdrItem1, "BusinessAddressPostalCode", clAdr.BusinessAddressPostalCode );
				AddXmlTextElement( xDoc, xPageAdrItem1, "BusinessAddressPostOfficeBox", clAdr.BusinessAddressPostOfficeBox );
				AddXmlTextElement( xDoc, xPageAdrItem1, "BusinessAddressState", clAdr.BusinessAddressState );
				AddXmlTextElement( xDoc, xPageAdrItem1, "BusinessAddressStreet", clAdr.BusinessAddressStreet );

				AddXmlTextElement( xDoc, xPageAdrItem1, "BusinessFaxNumber", clAdr.BusinessFaxNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "BusinessTelephoneNumber", clAdr.BusinessTelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Business2TelephoneNumber", clAdr.Business2TelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "CallbackTelephoneNumber", clAdr.CallbackTelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "CarTelephoneNumber", clAdr.CarTelephoneNumber );
				CategoriesExport( xDoc, xPageAdrItem1, clAdr.Categories );
				AddXmlTextElement( xDoc, xPageAdrItem1, "CompanyMainTelephoneNumber", clAdr.CompanyMainTelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "CompanyName", clAdr.CompanyName );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Department", clAdr.Department );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Email1Address", clAdr.Email1Address );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Email2Address", clAdr.Email2Address );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Email3Address", clAdr.Email3Address );
				AddXmlTextElement( xDoc, xPageAdrItem1, "FileAs", clAdr.FileAs );
				AddXmlTextElement( xDoc, xPageAdrItem1, "FirstName", clAdr.FirstName );
				// Several XML names differ from the property names: FreeBusyURL comes from
				// InternetFreeBusyAddress, and WebPage (below) comes from BusinessHomePage.
				AddXmlTextElement( xDoc, xPageAdrItem1, "FreeBusyURL", clAdr.InternetFreeBusyAddress );
				// Enum-valued properties such as Gender and Sensitivity are written as their
				// integer values in decimal text.
				AddXmlTextElement( xDoc, xPageAdrItem1, "Gender", ( ( int )clAdr.Gender ).ToString() );
				AddXmlTextElement( xDoc, xPageAdrItem1, "HomeAddressCity", clAdr.HomeAddressCity );
				AddXmlTextElement( xDoc, xPageAdrItem1, "HomeAddressCountry", clAdr.HomeAddressCountry );
				AddXmlTextElement( xDoc, xPageAdrItem1, "HomeAddressPostalCode", clAdr.HomeAddressPostalCode );
				AddXmlTextElement( xDoc, xPageAdrItem1, "HomeAddressPostOfficeBox", clAdr.HomeAddressPostOfficeBox );
				AddXmlTextElement( xDoc, xPageAdrItem1, "HomeAddressState", clAdr.HomeAddressState );
				AddXmlTextElement( xDoc, xPageAdrItem1, "HomeAddressStreet", clAdr.HomeAddressStreet );
				AddXmlTextElement( xDoc, xPageAdrItem1, "HomeFaxNumber", clAdr.HomeFaxNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "HomeTelephoneNumber", clAdr.HomeTelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Home2TelephoneNumber", clAdr.Home2TelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "IMAddress", clAdr.IMAddress );
				AddXmlTextElement( xDoc, xPageAdrItem1, "ISDNNumber", clAdr.ISDNNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "JobTitle", clAdr.JobTitle );
				AddXmlTextElement( xDoc, xPageAdrItem1, "LastName", clAdr.LastName );
				AddXmlTextElement( xDoc, xPageAdrItem1, "ManagerName", clAdr.ManagerName );
				AddXmlTextElement( xDoc, xPageAdrItem1, "MiddleName", clAdr.MiddleName );
				AddXmlTextElement( xDoc, xPageAdrItem1, "MobileTelephoneNumber", clAdr.MobileTelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "NickName", clAdr.NickName );
				AddXmlTextElement( xDoc, xPageAdrItem1, "OfficeLocation", clAdr.OfficeLocation );
				AddXmlTextElement( xDoc, xPageAdrItem1, "OtherAddressCity", clAdr.OtherAddressCity );
				AddXmlTextElement( xDoc, xPageAdrItem1, "OtherAddressCountry", clAdr.OtherAddressCountry );
				AddXmlTextElement( xDoc, xPageAdrItem1, "OtherAddressPostalCode", clAdr.OtherAddressPostalCode );
				AddXmlTextElement( xDoc, xPageAdrItem1, "OtherAddressPostOfficeBox", clAdr.OtherAddressPostOfficeBox );
				AddXmlTextElement( xDoc, xPageAdrItem1, "OtherAddressState", clAdr.OtherAddressState );
				AddXmlTextElement( xDoc, xPageAdrItem1, "OtherAddressStreet", clAdr.OtherAddressStreet );
				AddXmlTextElement( xDoc, xPageAdrItem1, "OtherFaxNumber", clAdr.OtherFaxNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "PagerNumber", clAdr.PagerNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "PrimaryTelephoneNumber", clAdr.PrimaryTelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Profession", clAdr.Profession );
				AddXmlTextElement( xDoc, xPageAdrItem1, "RadioTelephoneNumber", clAdr.RadioTelephoneNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Sensitivity", ( ( int )clAdr.Sensitivity ).ToString() );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Spouse", clAdr.Spouse );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Suffix", clAdr.Suffix );
				AddXmlTextElement( xDoc, xPageAdrItem1, "TelexNumber", clAdr.TelexNumber );
				AddXmlTextElement( xDoc, xPageAdrItem1, "Title", clAdr.Title );
				AddXmlTextElement( xDoc, xPageAdrItem1, "WebPage", clAdr.BusinessHomePage );
			}
			// clAdr and clDList refer to the same object as oItem, so only oItem is released;
			// releasing the same wrapper more than once would not be needed.
			clAdr = null;
			clDList = null;

			if( Marshal.IsComObject( oItem ) )
			{
				Marshal.ReleaseComObject( oItem );
				oItem = null;
			}

			// Save overwrites any existing file at item.FileName; true is returned only after the
			// write completes.
			xDoc.Save( item.FileName );
			return true;
		}

		/// <summary>
		/// Contacts carry no display behaviour here; the call reports success without doing
		/// anything.
		/// </summary>
		public override bool DisplayItemFlags( Item mailItem, object oItem )
		{
			return true;
		}

		public override bool DisplayItem( Item mailItem, object oItem )
		{
			return true;
		}

		/// <summary>
		/// The checksum is the tick count of LastModificationTime as decimal text. A modification
		/// time with Ticks of 638000000000000000 gives "638000000000000000", so any save that
		/// changes that time changes the checksum.
		/// </summary>
		public override string GetItemChecksum( RDOMail oItem )
		{
			return Convert.ToString( oItem.LastModificationTime.Ticks );
		}

		/// <summary>
		/// Contacts always report flag value 0.
		/// </summary>
		public override long GetItemFlag( RDOMail oItem )
		{
			return 0;
		}

		/// <summary>
		/// Flag changes are accepted without touching the item.
		/// </summary>
		public override bool ChangeItemFlag( Item mailItem )
		{
			return true;
		}

		/// <summary>
		/// Builds or updates a store item from the XML file at item.FileName. A null outlookItem
		/// creates a new item in the active folder and returns it through the ref parameter;
		/// otherwise the given item is cast and overwritten. The update flag is only forwarded to
		/// UpdateItemFeatures. The method returns false on any exception, which is logged by
		/// message only. It also returns false early when AddBody or AddAttachments fails, which
		/// can happen after a new item was already created and, when oldItem was given, saved once.
		/// </summary>
		private bool AddContact( Item item, ref RDOMail outlookItem, bool update, RDOMail oldItem )
		{
			RDOContactItem contact = null;
			RDODistListItem distList = null;
			bool retValue = false;
			bool isDistListItem = false;

			RDOFolder rdoFolder = SetActiveFolder( item );
			if( rdoFolder == null ) return false;

			try
			{
				XmlDocument xPageAdrItem = new XmlDocument();
				// The file is loaded fresh on every call. The root element must be the document's
				// first child, because both branches read their fields from FirstChild.ChildNodes.
				xPageAdrItem.Load( item.FileName );

				// The presence of a DLName node alone selects the distribution list branch; its
				// value does not matter for that decision.
				XmlNode distListNode = FindNode( xPageAdrItem.FirstChild, "DLName" );
				if( distListNode != null ) isDistListItem = true;

				if( isDistListItem )
				{
					if( outlookItem == null )
					{
						distList = ( RDODistListItem )rdoFolder.Items.Add( rdoItemType.olDistributionListItem );
						outlookItem = distList;

						// The old message is copied and saved before any field is overwritten, so
						// properties the XML does not mention keep the old message's values.
						if( oldItem != null )
						{
							oldItem.CopyTo( distList );
							distList.Save();
						}
					}
					else
					{
						distList = ( RDODistListItem )outlookItem;
					}

					// Categories are cleared first, so a file without a Categories node leaves the
					// list with no categories instead of the copied ones.
					distList.Categories = string.Empty;

					foreach( XmlNode childNode in xPageAdrItem.FirstChild.ChildNodes )
					{
						// Elements with no child node, such as empty tags, are skipped, leaving
						// the field at its cleared or copied value.
						if( childNode.FirstChild != null )
						{
							string childNodeName = childNode.Name;
							switch( childNodeName )
							{
								// A plain Contacts:Body sets the text body directly, while
								// AirSyncBase:Body goes through AddBody; if both appear, the later
								// one in document order wins.
								case "Contacts:Body":
									{
										distList.Body = childNode.FirstChild.Value;
										break;
									}

								case "AirSyncBase:Body":
									{
										if( !AddBody( childNode, distList ) )
											return false;
										break;
									}

								case "Contacts:Categories":
									{
										distList.Categories = CategoriesImport( childNode );
										break;
									}

								case "DLName":
									{
										distList.DLName = childNode.FirstChild.Value;
										break;
									}

								case "Sensitivity":
									{
										// Convert.ToInt32 throws on non-numeric text; the outer
										// catch then ends the whole import with false.
										distList.Sensitivity = Convert.ToInt32( childNode.FirstChild.Value );
										break;
									}

								case "Members":
									{
										// Members are removed from the highest index down, so
										// removing one never shifts the index of the next to
										// remove. With three members, the loop removes 3, then 2,
										// then 1.
										for( int i = distList.MemberCount; i >= 1; i-- )
										{
											distList.RemoveMember( i );
										}
										foreach( XmlNode oDistItemNode in childNode.ChildNodes )
										{
											string itemAdr = "";
											string itemName = "";
											foreach( XmlNode itemNode in oDistItemNode.ChildNodes )
											{
												if( itemNode.FirstChild != null )
												{
													childNodeName = itemNode.Name;
													switch( childNodeName )
													{
														case "Address":
															{
																itemAdr = itemNode.FirstChild.Value;
																break;
															}
														case "Name":
															{
																itemName = itemNode.FirstChild.Value;
																break;
															}
													}
												}
											}
											// A member with neither Address nor Name is skipped.
											// An entry with only an Address uses that address as
											// its display name. Every member is added with address
											// type SMTP.
											if( !( string.IsNullOrEmpty( itemAdr ) && string.IsNullOrEmpty( itemName ) ) )
											{
												if( string.IsNullOrEmpty( itemName ) )
													itemName = itemAdr;
												distList.AddMemberEx( itemName, itemAdr, "SMTP" );
											}
										}

										break;
									}
							}
						}
					}
					// The list is saved before UpdateItemFeatures, so the features are taken from
					// the stored state.
					distList.Save();
					UpdateItemFeatures( item, distList, update );
				}
				else
				{
					if( outlookItem == null )
					{
						contact = ( RDOContactItem )rdoFolder.Items.Add( rdoItemType.olContactItem );
						outlookItem = contact;

						if( oldItem != null )
						{
							oldItem.CopyTo( contact );
							contact.Save();
						}
					}
					else
					{
						contact = ( RDOContactItem )outlookItem;
					}

					// The picture and all attachments are removed up front, so after import only
					// those supplied by the XML remain, even when the item was copied from an old
					// message.
					if( contact.HasPicture )
					{
						contact.RemovePicture();
					}

					if( CountAttachments( contact.Attachments ) > 0 )
					{
						contact.Attachments.Clear();
					}

					// Text fields are reset so that any field missing from the XML ends up empty.
					// Anniversary, Birthday, Gender and Sensitivity are not reset, so they keep
					// their copied or previous values unless the file supplies them.
					contact.AssistantName = string.Empty;
					contact.AssistantTelephoneNumber = string.Empty;
					contact.Body = string.Empty;
					contact.BusinessAddressCity = string.Empty;
					contact.BusinessAddressCountry = string.Empty;
					contact.BusinessAddressPostalCode = string.Empty;
					contact.BusinessAddressPostOfficeBox = string.Empty;
					contact.BusinessAddressState = string.Empty;
					contact.BusinessAddressStreet = string.Empty;
					contact.BusinessFaxNumber = string.Empty;
					contact.BusinessTelephoneNumber = string.Empty;
					contact.Business2TelephoneNumber = string.Empty;
					contact.CallbackTelephoneNumber = string.Empty;
					contact.CarTelephoneNumber = string.Empty;
					contact.Categories = string.Empty;
					contact.CompanyMainTelephoneNumber = string.Empty;
					contact.CompanyName = string.Empty;
					contact.Department = string.Empty;
					contact.Email1Address = string.Empty;
					contact.Email2Address = string.Empty;
					contact.Email3Address = string.Empty;
					contact.FileAs = string.Empty;
					contact.FirstName = string.Empty;
					contact.InternetFreeBusyAddress = string.Empty;
					contact.HomeAddressCity = string.Empty;
					contact.HomeAddressCountry = string.Empty;
					contact.HomeAddressPostalCode = string.Empty;
					contact.HomeAddressPostOfficeBox = string.Empty;
					contact.HomeAddressState = string.Empty;
					contact.HomeAddressStreet = string.Empty;
					contact.HomeFaxNumber = string.Empty;
					contact.HomeTelephoneNumber = string.Empty;
					contact.Home2TelephoneNumber = string.Empty;
					contact.IMAddress = string.Empty;
					contact.ISDNNumber = string.Empty;
					contact.JobTitle = string.Empty;
					contact.LastName = string.Empty;
					contact.ManagerName = string.Empty;
					contact.MiddleName = string.Empty;
					contact.MobileTelephoneNumber = string.Empty;
					contact.NickName = string.Empty;
					contact.OfficeLocation = string.Empty;
					contact.OtherAddressCity = string.Empty;
					contact.OtherAddressCountry = string.Empty;
					contact.OtherAddressPostalCode = string.Empty;
					contact.OtherAddressPostOfficeBox = string.Empty;
					contact.OtherAddressState = string.Empty;
					contact.OtherAddressStreet = string.Empty;
					contact.OtherFaxNumber = string.Empty;
					contact.PagerNumber = string.Empty;
					contact.PrimaryTelephoneNumber = string.Empty;
					contact.Profession = string.Empty;
					contact.RadioTelephoneNumber = string.Empty;
					contact.Spouse = string.Empty;
					contact.Suffix = string.Empty;
					contact.TelexNumber = string.Empty;
					contact.Title = string.Empty;
					contact.BusinessHomePage = string.Empty;

					// Names are matched exactly and case-sensitively. Most carry a Contacts: or
					// Contacts2: prefix, but some, such as CallbackTelephoneNumber, FreeBusyURL,
					// Gender, ISDNNumber, OtherFaxNumber, PrimaryTelephoneNumber, Profession,
					// Sensitivity, TelexNumber and Attachments, are matched without a prefix. Any
					// other name is ignored.
					foreach( XmlNode childNode in xPageAdrItem.FirstChild.ChildNodes )
					{
						if( childNode.FirstChild != null )
						{
							string childNodeName = childNode.Name;
							switch( childNodeName )
							{
								case "Contacts:Anniversary":
									{
										// DateTime.Parse uses the current culture and throws on
										// unparsable text, which ends the import with false
										// through the outer catch.
										contact.Anniversary = DateTime.Parse( childNode.FirstChild.Value );
										break;
									}

								case "Contacts:AssistantName":
									{
										contact.AssistantName = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:AssistantTelephoneNumber":
									{
										contact.AssistantTelephoneNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:Birthday":
									{
										contact.Birthday = DateTime.Parse( childNode.FirstChild.Value );
										break;
									}

								case "Contacts:Body":
									{
										contact.Body = childNode.FirstChild.Value;
										break;
									}

								case "AirSyncBase:Body":
									{
										if( !AddBody( childNode, contact ) )
											return false;
										break;
									}

								case "Contacts:BusinessAddressCity":
									{
										contact.BusinessAddressCity = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:BusinessAddressCountry":
									{
										contact.BusinessAddressCountry = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:BusinessAddressPostalCode":
									{
										contact.BusinessAddressPostalCode = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:BusinessAddressPostOfficeBox":
									{
										contact.BusinessAddressPostOfficeBox = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:BusinessAddressState":
									{
										contact.BusinessAddressState = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:BusinessAddressStreet":
									{
										contact.BusinessAddressStreet = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:BusinessFaxNumber":
									{
										contact.BusinessFaxNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:BusinessTelephoneNumber":
									{
										contact.BusinessTelephoneNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:Business2TelephoneNumber":
									{
										contact.Business2TelephoneNumber = childNode.FirstChild.Value;
										break;
									}
								case "CallbackTelephoneNumber":
									{
										contact.CallbackTelephoneNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:CarTelephoneNumber":
									{
										contact.CarTelephoneNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:Categories":
									{
										contact.Categories = CategoriesImport( childNode );
										break;
									}

								case "Contacts2:CompanyMainTelephoneNumber":
									{
										contact.CompanyMainTelephoneNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:CompanyName":
									{
										contact.CompanyName = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:Department":
									{
										contact.Department = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:Email1Address":
									{
										contact.Email1Address = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:Email2Address":
									{
										contact.Email2Address = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:Email3Address":
									{
										contact.Email3Address = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:FileAs":
									{
										contact.FileAs = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:FirstName":
									{
										contact.FirstName = childNode.FirstChild.Value;
										break;
									}
								case "FreeBusyURL":
									{
										contact.InternetFreeBusyAddress = childNode.FirstChild.Value;
										break;
									}
								case "Gender":
									{
										// The numeric text is cast straight to rdoGender.
										// Non-numeric text throws and ends the import with false.
										contact.Gender = ( rdoGender )Convert.ToInt32( childNode.FirstChild.Value );
										break;
									}

								case "Contacts:HomeAddressCity":
									{
										contact.HomeAddressCity = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:HomeAddressCountry":
									{
										contact.HomeAddressCountry = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:HomeAddressPostalCode":
									{
										contact.HomeAddressPostalCode = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:HomeAddressPostOfficeBox":
									{
										contact.HomeAddressPostOfficeBox = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:HomeAddressState":
									{
										contact.HomeAddressState = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:HomeAddressStreet":
									{
										contact.HomeAddressStreet = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:HomeFaxNumber":
									{
										contact.HomeFaxNumber = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:HomeTelephoneNumber":
									{
										contact.HomeTelephoneNumber = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:Home2TelephoneNumber":
									{
										contact.Home2TelephoneNumber = childNode.FirstChild.Value;
										break;
									}
								case "Contacts2:IMAddress":
									{
										contact.IMAddress = childNode.FirstChild.Value;
										break;
									}

								case "ISDNNumber":
									{
										contact.ISDNNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:JobTitle":
									{
										contact.JobTitle = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:LastName":
									{
										contact.LastName = childNode.FirstChild.Value;
										break;
									}

								case "Contacts2:ManagerName":
									{
										contact.ManagerName = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:MiddleName":
									{
										contact.MiddleName = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:MobileTelephoneNumber":
									{
										contact.MobileTelephoneNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts2:NickName":
									{
										contact.NickName = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:OfficeLocation":
									{
										contact.OfficeLocation = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:OtherAddressCity":
									{
										contact.OtherAddressCity = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:OtherAddressCountry":
									{
										contact.OtherAddressCountry = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:OtherAddressPostalCode":
									{
										contact.OtherAddressPostalCode = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:OtherAddressPostOfficeBox":
									{
										contact.OtherAddressPostOfficeBox = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:OtherAddressState":
									{
										contact.OtherAddressState = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:OtherAddressStreet":
									{
										contact.OtherAddressStreet = childNode.FirstChild.Value;
										break;
									}
								case "OtherFaxNumber":
									{
										contact.OtherFaxNumber = childNode.FirstChild.Value;
										break;
									}
								case "Contacts:PagerNumber":
									{
										contact.PagerNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:Picture":
									{
										// The picture is base64-decoded into image.jpg inside a
										// directory from QuickFile.GetTempDirectory. After
										// AddPicture, that directory is deleted recursively.
										// Invalid base64 throws FormatException, which ends the
										// import with false.
										var dir = QuickFile.GetTempDirectory();
										var tempFile = Path.Combine( dir, "image.jpg" );
										QuickFile.SaveDataToFile( Convert.FromBase64String( childNode.FirstChild.Value ), tempFile );
										contact.AddPicture( tempFile );
										Directory.Delete( dir, true );
										break;
									}

								case "PrimaryTelephoneNumber":
									{
										contact.PrimaryTelephoneNumber = childNode.FirstChild.Value;
										break;
									}

								case "Profession":
									{
										contact.Profession = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:RadioTelephoneNumber":
									{
										contact.RadioTelephoneNumber = childNode.FirstChild.Value;
										break;
									}

								case "Sensitivity":
									{
										contact.Sensitivity = Convert.ToInt32( childNode.FirstChild.Value );
										break;
									}

								case "Contacts:Spouse":
									{
										contact.Spouse = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:Suffix":
									{
										contact.Suffix = childNode.FirstChild.Value;
										break;
									}

								case "TelexNumber":
									{
										contact.TelexNumber = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:Title":
									{
										contact.Title = childNode.FirstChild.Value;
										break;
									}

								case "Contacts:WebPage":
									{
										contact.BusinessHomePage = childNode.FirstChild.Value;
										break;
									}

								// Attachments are handled by AddAttachments, and a false result
								// aborts the import before the contact is saved again.
								case "Attachments":
									{
										if( !AddAttachments( childNode, contact ) )
											return false;
										break;
									}
							}
						}
					}

					// The contact is saved once before the email display names are built from
					// FullName and the addresses, and saved a second time afterwards.
					contact.Save();

					// With a FullName, each non-empty address gets the display name "FullName
					// (address)". Without one, the address alone is used. Slots with an empty
					// address keep whatever display name they already had.
					if( !string.IsNullOrEmpty( contact.FullName ) )
					{
						if( !string.IsNullOrEmpty( contact.Email1Address ) )
						{
							contact.Email1DisplayName = contact.FullName + " (" + contact.Email1Address + ")";
						}
						if( !string.IsNullOrEmpty( contact.Email2Address ) )
						{
							contact.Email2DisplayName = contact.FullName + " (" + contact.Email2Address + ")";
						}
						if( !string.IsNullOrEmpty( contact.Email3Address ) )
						{
							contact.Email3DisplayName = contact.FullName + " (" + contact.Email3Address + ")";
						}
					}
					else
					{
						if( !string.IsNullOrEmpty( contact.Email1Address ) )
						{
							contact.Email1DisplayName = contact.Email1Address;
						}
						if( !string.IsNullOrEmpty( contact.Email2Address ) )
						{
							contact.Email2DisplayName = contact.Email2Address;
						}
						if( !string.IsNullOrEmpty( contact.Email3Address ) )
						{
							contact.Email3DisplayName = contact.Email3Address;
						}
					}
					contact.Save();

					// The features are updated from the saved contact, with the caller's update
					// flag passed through.
					UpdateItemFeatures( item, contact, update );
				}
				retValue = true;
			}
			catch( Exception e )
			{
				// Only the exception message is logged here, without the stack trace, and retValue
				// stays false.
				Logger.Instance.WriteLog( " Contactitemmanager Exception" + e.Message );
			}

			return retValue;
		}
	}
}
