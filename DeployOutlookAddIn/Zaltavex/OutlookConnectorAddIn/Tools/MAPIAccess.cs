/*
 * Moves Outlook items to and from MIME (RFC 822) text and reads or writes single MAPI properties
 * through the raw MAPI objects behind object model items. AddItem creates a post item in the temp
 * folder and fills it from an .eml file, UpdateItem overwrites a mail or meeting item the same
 * way, and GetItem exports one to a string. Both directions create a COM IConverterSession by
 * CLSID and pass the bytes through a ManagedIStream. SetProperty and GetProperty bracket their
 * work with MAPIInitialize and MAPIUninitialize, and release the COM pointers they acquire in
 * finally.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Folder = Microsoft.Office.Interop.Outlook.Folder;

namespace Zaltavex.OutlookConnectorAddIn.Tools
{
	public class MAPIAccess
	{
		private const uint KEEP_OPEN_READWRITE = 2;
		private const uint FORCE_SAVE = 4;

		public MAPIAccess()
		{
		}

		/// <summary>
		/// Mirrors MAPI's SPropValue for a write: the tag at offset 0, four pad bytes, then the
		/// value union at offset 8, here holding the string pointer.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		private struct SPropValueIn
		{
			[FieldOffset(0)] public uint propTag;
			[FieldOffset(8)] public IntPtr Value;
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct SPropValueOut
		{
			[FieldOffset(0)] public uint ulPropTag;
			[FieldOffset(0)] public uint dwAlignPad;
			[FieldOffset(4)] public Int64 Value;
		}

		/// <summary>
		/// Returns null for an empty file name or a null folder. The item is created in the temp
		/// folder, not in folder, and a failed import leaves the saved post item there.
		/// </summary>
		public static object AddItem(Folder folder, string fileName)
		{
			Folder tempFolder = Zaltavex.OutlookConnectorAddIn.Sessions.RootObjectsManagerOOM.Instance.TempFolder;
			if (String.IsNullOrEmpty(fileName) || folder == null)
			{
				return null;
			}

			PostItem postItem = (PostItem) tempFolder.Items.Add(OlItemType.olPostItem);

			// Done before the MIME import, which then writes into the same underlying MAPI
			// message.
			postItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10800003", -1);
			postItem.Save();

			if (!ImportMIMEToMAPI(postItem.MAPIOBJECT, fileName))
			{
				return null;
			}

			return postItem;
		}

		/// <summary>
		/// Exports mail and meeting items as MIME text; any other type, or a failed conversion,
		/// yields an empty string.
		/// </summary>
		public static string GetItem(object item)
		{
			string emlContent = string.Empty;

			if (item is MailItem)
			{
				MailItem mailItem = item as MailItem;

				emlContent = ImportMAPItoMIME(mailItem.MAPIOBJECT);
			}
			else if (item is MeetingItem)
			{
				MeetingItem meetingItem = item as MeetingItem;

				emlContent = ImportMAPItoMIME(meetingItem.MAPIOBJECT);
			}

			return emlContent;
		}

		/// <summary>
		/// Replaces a mail or meeting item's content with the MIME file. Returns false for other
		/// types, an unreadable file or a non-zero converter result.
		/// </summary>
		public static bool UpdateItem(object item, string fileName)
		{
			if (item is MailItem)
			{
				MailItem mailItem = item as MailItem;

				if (ImportMIMEToMAPI(mailItem.MAPIOBJECT, fileName))
				{
					return true;
				}
			}
			else if (item is MeetingItem)
			{
				MeetingItem meetingItem = item as MeetingItem;

				if (ImportMIMEToMAPI(meetingItem.MAPIOBJECT, fileName))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Writes one property as an ANSI string pointer, so the tag is expected to carry a
		/// single-byte string type. Returns false for a null item, a failed QueryInterface or any
		/// exception; finally still frees memory, releases both COM pointers and calls
		/// MAPIUninitialize.
		/// </summary>
		public static bool SetProperty(object item, PropTags propertyTag, string propertyValue)
		{
			IntPtr iUnknown = IntPtr.Zero;
			IntPtr iMapi = IntPtr.Zero;
			IntPtr lpPropValue = IntPtr.Zero;

			if (item == null)
			{
				return false;
			}

			try
			{
				MAPIMethods.MAPIInitialize(IntPtr.Zero);
				iUnknown = Marshal.GetIUnknownForObject(item);

				int hResult = Marshal.QueryInterface(iUnknown, ref MAPIMethods.guidIMAPIProp, out iMapi);
				if (hResult != 0)
				{
					return false;
				}

				if (iMapi == IntPtr.Zero)
				{
					return false;
				}

				SPropValueIn SPropValue = new SPropValueIn();
				SPropValue.propTag = (uint) propertyTag;
				SPropValue.Value = Marshal.StringToHGlobalAnsi(propertyValue);
				lpPropValue = Marshal.AllocHGlobal(Marshal.SizeOf(SPropValue));
				Marshal.StructureToPtr(SPropValue, lpPropValue, false);

				MAPIMethods.HrSetOneProp(iMapi, lpPropValue);
				// The string buffer is freed right after the set call, while the struct buffer
				// holding its pointer is freed in finally.
				Marshal.FreeHGlobal(SPropValue.Value);

				MAPIMethods.IMAPIProp mapiProps = (MAPIMethods.IMAPIProp) Marshal.GetTypedObjectForIUnknown(iUnknown, typeof(MAPIMethods.IMAPIProp));
			}
			catch
			{
				return false;
			}
			finally
			{
				if (lpPropValue != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(lpPropValue);
				}

				if (iMapi != IntPtr.Zero)
				{
					Marshal.Release(iMapi);
				}

				if (iUnknown != IntPtr.Zero)
				{
					Marshal.Release(iUnknown);
				}

				MAPIMethods.MAPIUninitialize();
			}

			return true;
		}

		/// <summary>
		/// Reads one property as a Unicode string, so the tag is expected to carry a wide-string
		/// type. Every failure path returns an empty string.
		/// </summary>
		public static string GetProperty(object item, PropTags propertyTag)
		{
			string propertyValue = string.Empty;
			int hResult = 0;
			int ptrSize = 0;
			IntPtr iUnknown = IntPtr.Zero;
			IntPtr iMapi = IntPtr.Zero;
			SPropValueOut SPropValuePtr;
			IntPtr propvalPtr = IntPtr.Zero;

			if (item == null)
			{
				return propertyValue;
			}

			try
			{
				MAPIMethods.MAPIInitialize(IntPtr.Zero);
				iUnknown = Marshal.GetIUnknownForObject(item);

				hResult = Marshal.QueryInterface(iUnknown, ref MAPIMethods.guidIMAPIProp, out iMapi);
				if (hResult != 0)
				{
					return propertyValue;
				}

				if (iMapi == IntPtr.Zero)
				{
					return propertyValue;
				}

				MAPIMethods.HrGetOneProp(iMapi, (uint) propertyTag, out propvalPtr);
				SPropValuePtr = (SPropValueOut) Marshal.PtrToStructure(propvalPtr, typeof(SPropValueOut));
				// Reads the pointer-sized value union at offset 8 of the returned SPropValue and
				// treats it as the string's address.
				SPropValuePtr.Value = Marshal.ReadIntPtr(propvalPtr, 8).ToInt64();
				ptrSize = Marshal.SizeOf(typeof(System.IntPtr));
				propertyValue = Marshal.PtrToStringUni((IntPtr) (SPropValuePtr.Value));
			}
			catch
			{
				return propertyValue;
			}
			finally
			{
				if (iMapi != IntPtr.Zero)
				{
					Marshal.Release(iMapi);
				}

				if (iUnknown != IntPtr.Zero)
				{
					Marshal.Release(iUnknown);
				}
				
				MAPIMethods.MAPIUninitialize();
			}

			return propertyValue;
		}

		#region Private methods

		/// <summary>
		/// The whole file is copied into memory and rewound, then wrapped so the converter reads
		/// through ManagedIStream's delegating mode. Only the file step is guarded, so COM creation
		/// errors reach the caller.
		/// </summary>
		private static bool ImportMIMEToMAPI(object item, string fileName)
		{
			Stream streamSource = new System.IO.MemoryStream();
			ManagedIStream iStream = null;
			uint hResult;

			try
			{
				using (System.IO.Stream filestream = System.IO.File.Open(fileName, FileMode.Open))
				{
					filestream.CopyTo(streamSource);
					streamSource.Position = 0;
					iStream = new ManagedIStream(streamSource);
					filestream.Close();
				}
			}
			catch
			{
				return false;
			}

			Type type = Type.GetTypeFromCLSID(MAPIMethods.CLSID_IConverterSession);
			Object obj = Activator.CreateInstance(type);
			MAPIMethods.IConverterSession converterSession = (MAPIMethods.IConverterSession) (obj);
			MAPIMethods.IMessage mapiMessage = (MAPIMethods.IMessage) item;

			hResult = converterSession.MIMEToMAPI(iStream, mapiMessage, null, MIMETOMAPIFLAGS.CCSF_NONE);
			if (hResult == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The parameterless ManagedIStream keeps the output in its own memory. Base64 encoding and
		/// RFC 822 format are set before conversion, and on success the stream is rewound and read
		/// as text.
		/// </summary>
		private static string ImportMAPItoMIME(object item)
		{
			string emlContent = string.Empty;
			ManagedIStream iStream = new ManagedIStream();

			Type type = Type.GetTypeFromCLSID(MAPIMethods.CLSID_IConverterSession);
			object obj = Activator.CreateInstance(type);
			MAPIMethods.IConverterSession converterSession = (MAPIMethods.IConverterSession) (obj);
			MAPIMethods.IMessage mapiMessage = (MAPIMethods.IMessage) item;

			uint hResult;
			hResult = converterSession.SetEncoding(ENCODINGTYPE.IET_BASE64);
			hResult = converterSession.SetSaveFormat(MIMESAVETYPE.SAVE_RFC822);

			hResult = converterSession.MAPIToMIMEStm(mapiMessage, iStream, MAPITOMIMEFLAGS.CCSF_NONE);
			if (hResult == 0)
			{
				iStream.Position = 0;
				StreamReader streamReader = new StreamReader(iStream);
				emlContent = streamReader.ReadToEnd();
			}

			return emlContent;
		}

		#endregion
	}
}
