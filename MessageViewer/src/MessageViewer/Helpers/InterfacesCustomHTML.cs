/*
 * Declares the COM interfaces, structures and enumerations a host needs to customize how the
 * MSHTML browser control behaves and looks. A host implements IDocHostUIHandler and hands it to
 * the document through ICustomDoc.SetUIHandler. After that, MSHTML calls back into it for context
 * menus, host info, accelerators, drag and drop and script access. The enums supply the HRESULT
 * codes and flag values those callbacks return or write into DOCHOSTUIINFO.
 */
using System;
using System.Runtime.InteropServices;

namespace MessageViewer.Helpers
{
	/// <summary>
	/// Customizing IE6 Web Browser Control
	/// </summary>
	/// <remarks>MSDN Authorities: http://msdn.microsoft.com/archive/en-us/shdocvw/html/vtinterfacedochostuihandler.asp?frame=true , http://msdn.microsoft.com/workshop/browser/webbrowser/reference/interfaces/dochostuihandler/dochostuihandler.asp?frame=true, http://msdn.microsoft.com/workshop/browser/overview/browcust.asp?frame=true</remarks>
	internal class InterfacesCustomHTML
	{
		public InterfacesCustomHTML()
		{
		}
		#region External Interfaces - Used to allow the control to customize how we display
		// The hosting application can implement this interface to customize the user interface behavior of the MSHTML component.
		[ComImport, GuidAttribute("bd3f23c0-d43e-11cf-893b-00aa00bdce1a"), 
		 InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IDocHostUIHandler
		{
			/// <summary>
			/// The methods of this interface map to COM vtable slots in declaration order, so they
			/// must stay in this exact sequence. PreserveSig hands the HRESULT back as a return
			/// value instead of turning failures into exceptions. Returning S_OK from
			/// ShowContextMenu tells MSHTML that the host handled the menu.
			/// </summary>
			[
			PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT ShowContextMenu( 
				[InAttribute] UInt32 dwID, 
				[InAttribute] ref IntPtr ppt, 
				[InAttribute, MarshalAs(UnmanagedType.IUnknown)] Object pcmdtReserved, 
				[InAttribute, MarshalAs(UnmanagedType.IDispatch)] Object pdispReserved);

			/// <summary>
			/// MSHTML passes a DOCHOSTUIINFO by reference and reads back whatever flags the host
			/// sets through its Flags property.
			/// </summary>
			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT GetHostInfo(ref DOCHOSTUIINFO pInfo);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT ShowUI( 
				[InAttribute] UInt32 dwID, 
				[InAttribute] IntPtr pActiveObject, 
				[InAttribute] IntPtr pCommandTarget, 
				[InAttribute] IntPtr pFrame, 
				[InAttribute] IntPtr pDoc);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT HideUI();

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT UpdateUI();

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT EnableModeless( 
				[InAttribute, MarshalAs(UnmanagedType.I4)] Int32 fEnable);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT OnDocWindowActivate( 
				[InAttribute, MarshalAs(UnmanagedType.I4)] Int32 fActivate);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT OnFrameWindowActivate( 
				[InAttribute, MarshalAs(UnmanagedType.I4)] Int32 fActivate);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT ResizeBorder( 
				[InAttribute] ref IntPtr prcBorder, 
				[InAttribute, MarshalAs(UnmanagedType.Interface)] IntPtr pUIWindow, 
				[InAttribute, MarshalAs(UnmanagedType.I4)] Int32 fRameWindow);

			/// <summary>
			/// Returning S_OK reports that the host consumed the keystroke described by lpmsg.
			/// </summary>
			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT TranslateAccelerator( 
				[InAttribute] ref tagMSG lpmsg, 
				[InAttribute] ref Guid pguidCmdGroup, 
				[InAttribute] UInt32 nCmdID);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT GetOptionKeyPath( 
				[InAttribute, OutAttribute, MarshalAs(UnmanagedType.LPWStr)] ref string pchKey, 
				[InAttribute] UInt32 dw);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT GetDropTarget( 
				[InAttribute] IntPtr pDropTarget, 
				[OutAttribute, MarshalAs(UnmanagedType.Interface)] out IntPtr ppDropTarget);

			/// <summary>
			/// Page script sees the object supplied here as window.external.
			/// </summary>
			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT GetExternal(
				[InAttribute, OutAttribute, MarshalAs(UnmanagedType.IDispatch)] ref Object ppDispatch);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT TranslateUrl( 
				[InAttribute] UInt32 dwTranslate, 
				[InAttribute, MarshalAs(UnmanagedType.LPWStr)] ref UInt16 pchURLIn, 
				[OutAttribute, MarshalAs(UnmanagedType.LPWStr)] IntPtr ppchURLOut);

			[PreserveSig]
			[return:MarshalAs(UnmanagedType.I4)]
			HRESULT FilterDataObject( 
				[InAttribute] IntPtr pDO, 
				[InAttribute, OutAttribute, MarshalAs(UnmanagedType.Interface)] ref IntPtr ppDORet);
		};

		// INTERFACE: ICustomDoc
		// Description: This interface is implemented by client applications that need to customize the user interface of an embedded MSHTML. 
		//              It is accessed and called during initialization of MSHTML by the containing application.
		[ComImport, GuidAttribute("3050f3f0-98b5-11cf-bb82-00aa00bdce0b"), 
		 InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
		public interface ICustomDoc
		  {
				/// <summary>
				/// Registering a handler here makes MSHTML route its UI callbacks to that
				/// implementation instead of using its defaults.
				/// </summary>
				[PreserveSig] void SetUIHandler( 
					[InAttribute] IDocHostUIHandler pUIHandler);
		  };
		#endregion
		#region Structures and Enumerations 

		// ENUM: HRESULT
		// Description: Interface return result on most interface methods, used to let caller know if returned interface is supported
		public enum HRESULT : uint
		{
			/// <summary>
			/// The enum is backed by uint because E_NOTIMPL, 0x80004001, is beyond the range of
			/// int. Handlers return E_NOTIMPL to make MSHTML fall back to its own behaviour, and
			/// S_OK to claim the call.
			/// </summary>
			E_NOTIMPL = 0x80004001,
			S_OK = 0x00000000
		}

		// STRUCT: DOCHOSTUIINFO
		// Description: Displays host UI by containing the application
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct DOCHOSTUIINFO
		{
			/// <summary>
			/// Only dwFlags is reachable from managed code, through Flags. The other fields stay at
			/// their defaults unless MSHTML fills them, and the two strings marshal as BSTRs.
			/// </summary>
			uint cbSize;
			uint dwFlags;
			uint dwDoubleClick;

			[MarshalAs(UnmanagedType.BStr)]    
			string pchHostCss;

			[MarshalAs(UnmanagedType.BStr)]    
			string pchHostNS;

			public uint Flags
			{
				get
				{
					return dwFlags;
				}
				set
				{
					dwFlags = value;
				}
			}
		};
		/// <summary>
		/// Tells browsing mode from authoring mode in the dwID that ShowUI receives.
		/// </summary>
		public enum DOCHOSTUITYPE
		{
			DOCHOSTUITYPE_BROWSE = 0,
			DOCHOSTUITYPE_AUTHOR = 1
		};

		/// <summary>
		/// Bit flags meant to be ORed together and cast to uint for DOCHOSTUIINFO.Flags. For
		/// example, NO3DBORDER 0x4 with SCROLL_NO 0x8 gives 0xC, a borderless view without scroll
		/// bars.
		/// </summary>
		public enum DOCHOSTUIFLAG
		{
			DOCHOSTUIFLAG_DIALOG                      = 0x00000001,
			DOCHOSTUIFLAG_DISABLE_HELP_MENU           = 0x00000002,
			DOCHOSTUIFLAG_NO3DBORDER                  = 0x00000004,
			DOCHOSTUIFLAG_SCROLL_NO                   = 0x00000008,
			DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE     = 0x00000010,
			DOCHOSTUIFLAG_OPENNEWWIN                  = 0x00000020,
			DOCHOSTUIFLAG_DISABLE_OFFSCREEN           = 0x00000040,
			DOCHOSTUIFLAG_FLAT_SCROLLBAR              = 0x00000080,
			DOCHOSTUIFLAG_DIV_BLOCKDEFAULT            = 0x00000100,
			DOCHOSTUIFLAG_ACTIVATE_CLIENTHIT_ONLY     = 0x00000200,
			DOCHOSTUIFLAG_OVERRIDEBEHAVIORFACTORY     = 0x00000400,
			DOCHOSTUIFLAG_CODEPAGELINKEDFONTS         = 0x00000800,
			DOCHOSTUIFLAG_URL_ENCODING_DISABLE_UTF8   = 0x00001000,
			DOCHOSTUIFLAG_URL_ENCODING_ENABLE_UTF8    = 0x00002000,
			DOCHOSTUIFLAG_ENABLE_FORMS_AUTOCOMPLETE   = 0x00004000,
			DOCHOSTUIFLAG_ENABLE_INPLACE_NAVIGATION   = 0x00010000,
			DOCHOSTUIFLAG_IME_ENABLE_RECONVERSION     = 0x00020000,
			DOCHOSTUIFLAG_THEME                       = 0x00040000,
			DOCHOSTUIFLAG_NOTHEME                     = 0x00080000,
			DOCHOSTUIFLAG_NOPICS                      = 0x00100000,
			DOCHOSTUIFLAG_NO3DOUTERBORDER             = 0x00200000,
			DOCHOSTUIFLAG_DELEGATESIDOFDISPATCH       = 0x00400000
		};

		/// <summary>
		/// Values for the dwDoubleClick field, which has no accessor, so it keeps 0,
		/// DOCHOSTUIDBLCLK_DEFAULT, unless MSHTML writes it.
		/// </summary>
		public enum DOCHOSTUIDBLCLK
		{
			DOCHOSTUIDBLCLK_DEFAULT      = 0x00000000,
			DOCHOSTUIDBLCLK_SHOWPROPERTIES  = 0x00000001,
			DOCHOSTUIDBLCLK_SHOWCODE     = 0x00000002
		};

		// STRUCT: tagMSG
		// Description: This structure defines various message types used in MSHTML passed to TranslateAccelerator (for handling)
		public struct tagMSG {
			/// <summary>
			/// Sequential layout is the C# default for structs, so these fields marshal in the
			/// order written here.
			/// </summary>
			IntPtr hwnd; 
			int lParam; 
			uint message; 
			IntPtr pt; 
			uint time; 
			uint wParam; 
		}
		#endregion

	}
}
