/*
 * Declares the COM interfaces and MAPI32.DLL exports used to convert messages between MIME streams
 * and MAPI message objects. Each interface lists its vtable in order, with Placeholder members
 * filling unused slots so that the named methods land at the offsets the native object expects.
 * Reordering or removing any member shifts every later call. PreserveSig makes a method return the
 * raw HRESULT instead of throwing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;

namespace Zaltavex.OutlookConnectorAddIn.Tools
{
	internal class MAPIMethods
	{
		/// <summary>
		/// Class id of the MIME converter COM object; IID_IConverterSession matches the Guid on
		/// IConverterSession and names the interface to request from that object.
		/// </summary>
		public static Guid CLSID_IConverterSession =
			new Guid("{4e3a7680-b77a-11d0-9da5-00c04fd65685}");

		public static Guid IID_IConverterSession = new Guid("{4b401570-b77b-11d0-9da5-00c04fd65685}");
		public static Guid guidIMAPIProp = new Guid("{00020303-0000-0000-C000-000000000046}");

		[ComVisible(false)]
		[Guid("00020303-0000-0000-C000-000000000046")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[ComImport]
		public interface IMAPIProp
		{
			/// <summary>
			/// Fills IMAPIProp's first own slot so that SaveChanges sits second; the IUnknown
			/// methods come before all of these.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder0();

			[PreserveSig]
			uint SaveChanges(
				[In, MarshalAs(UnmanagedType.I4)] uint uFlags
			);

			/// <summary>
			/// lpcValues receives how many property values come back through lppPropArray; MAPI
			/// allocates that array and it is released with MAPIFreeBuffer.
			/// </summary>
			[PreserveSig]
			uint GetProps(
				[In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpPropArray,
				[In, MarshalAs(UnmanagedType.I4)] uint ulFlags,
				[Out] out uint lpcValues,
				[Out, MarshalAs(UnmanagedType.SysInt)] IntPtr lppPropArray
			);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder1();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder2();

			/// <summary>
			/// cValues counts the SPropValue entries at lpPropArray; the changes persist only after
			/// SaveChanges.
			/// </summary>
			[PreserveSig]
			uint SetProps(
				[In, MarshalAs(UnmanagedType.I4)] uint cValues,
				[In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpPropArray,
				[Out, MarshalAs(UnmanagedType.SysInt)] IntPtr lppProblems
			);
		}

		[ComVisible(true)]
		[Guid("00020307-0000-0000-C000-000000000046")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[ComImport]
		public interface IMessage : IMAPIProp
		{
			// a COM interface lays out no inherited member: IMAPIProp's eleven slots, then IMessage's own up to SubmitMessage
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder3();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder4();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder5();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder6();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder7();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder8();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder9();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder10();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder11();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder12();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder13();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder14();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder15();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder16();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder17();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder18();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder19();

			/// <summary>
			/// The position of SubmitMessage depends on every placeholder above it, so dropping one
			/// would make this call invoke a different native method.
			/// </summary>
			[PreserveSig]
			uint SubmitMessage(
				[In, MarshalAs(UnmanagedType.I4)] uint ulFlags
			);

			[PreserveSig]
			uint SetReadFlag(
				[In, MarshalAs(UnmanagedType.I4)] uint ulFlags
			);
		}

		[Guid("4B401570-B77B-11D0-9DA5-00C04FD65685")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[ComImport]
		public interface IConverterSession
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder0();

			[PreserveSig]
			uint SetEncoding(
				[In, MarshalAs(UnmanagedType.I4)] ENCODINGTYPE encodingType
			);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder1();

			/// <summary>
			/// Fills pmsg from the MIME text in pstm, so pmsg must already be a message object
			/// supplied by the caller.
			/// </summary>
			[PreserveSig]
			uint MIMEToMAPI(
				[In, MarshalAs(UnmanagedType.Interface)] IStream pstm,
				[Out, MarshalAs(UnmanagedType.Interface)] IMessage pmsg,
				object pszSrcSrv,
				MIMETOMAPIFLAGS ulFlags
			);

			/// <summary>
			/// The reverse of MIMEToMAPI: writes pmsg as MIME into the caller's stream, shaped by
			/// ulFlags and by the SetEncoding, SetSaveFormat and SetTextWrapping settings made
			/// earlier on the session.
			/// </summary>
			[PreserveSig]
			uint MAPIToMIMEStm(
				[In, MarshalAs(UnmanagedType.Interface)] IMessage pmsg,
				[Out, MarshalAs(UnmanagedType.Interface)] IStream pstm,
				MAPITOMIMEFLAGS ulFlags
			);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder2();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder3();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder4();

			/// <summary>
			/// When fWrapText is true, ulWrapWidth gives the line width for wrapped text; the
			/// method returns an HRESULT rather than throwing.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int SetTextWrapping(bool fWrapText, uint ulWrapWidth);

			[PreserveSig]
			uint SetSaveFormat(
				[In, MarshalAs(UnmanagedType.I4)] MIMESAVETYPE mstSaveFormat
			);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder5();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Placeholder6();
		}

		[DllImport("MAPI32.DLL",
			CharSet = System.Runtime.InteropServices.CharSet.Ansi,
			ExactSpelling = false,
			EntryPoint = "MAPIFreeBuffer@4")]
		public static extern void MAPIFreeBuffer(
			[In()] IntPtr lpBuffer
		);


		[DllImport("MAPI32.DLL",
			CharSet = System.Runtime.InteropServices.CharSet.Ansi,
			ExactSpelling = false,
			EntryPoint = "HrSetOneProp@8")]
		public static extern void HrSetOneProp(
			[In()] IntPtr pmp,
			[In()] IntPtr pprop
		);


		/// <summary>
		/// ppProp receives a MAPI-allocated SPropValue, which must be passed to MAPIFreeBuffer once
		/// it has been read.
		/// </summary>
		[DllImport("MAPI32.DLL",
			CharSet = System.Runtime.InteropServices.CharSet.Ansi,
			ExactSpelling = false,
			EntryPoint = "HrGetOneProp@12")]
		public static extern void HrGetOneProp(
			[In()] IntPtr pmp,
			[In()] uint ulPropTag,
			out IntPtr ppProp
		);


		[DllImport("MAPI32.DLL",
			CharSet = System.Runtime.InteropServices.CharSet.Ansi,
			ExactSpelling = false,
			EntryPoint = "MAPIUninitialize")]
		public static extern void MAPIUninitialize();

		/// <summary>
		/// Returns an HRESULT, and lpMapiInit may be IntPtr.Zero for default settings. Each
		/// successful call must be balanced by one MAPIUninitialize.
		/// </summary>
		[DllImport("MAPI32.DLL",
			CharSet = System.Runtime.InteropServices.CharSet.Ansi,
			ExactSpelling = false,
			EntryPoint = "MAPIInitialize")]
		public static extern int MAPIInitialize(
			[In()] IntPtr lpMapiInit
		);
	}
}
