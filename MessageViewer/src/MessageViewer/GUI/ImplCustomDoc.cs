/*
 * Customises how a hosted HTML document behaves through IDocHostUIHandler callbacks. Returning
 * S_OK tells the host the callback was handled, while E_NOTIMPL leaves the host's default
 * behaviour in place. Only three callbacks do anything here: suppressing the context menu, setting
 * border and scrollbar flags, and supplying no drop target. Every other callback returns
 * E_NOTIMPL.
 */
using MessageViewer.Helpers.InterfacesCustomHTML;

using System;
using System.Runtime.InteropServices;

namespace MessageViewer.GUI
{
	internal class ImplCustomDoc : IDocHostUIHandler
	{
		#region IDocHostUIHandler Members

		/// <summary>
		/// Returns S_OK without showing anything, so the host treats the menu as handled and no
		/// context menu appears.
		/// </summary>
		public HRESULT ShowContextMenu(uint dwID, ref IntPtr ppt, object pcmdtReserved, object pdispReserved)
		{
			return HRESULT.S_OK;
		}

		/// <summary>
		/// NO3DBORDER removes the sunken border. Assigning Flags replaces any flags the host
		/// already put in pInfo.
		/// </summary>
		public HRESULT GetHostInfo(ref DOCHOSTUIINFO pInfo)
		{
			//hide scrollbar by adding DOCHOSTUIFLAG.SCROLL_NO
			pInfo.Flags = (uint)(DOCHOSTUIFLAG.NO3DBORDER | DOCHOSTUIFLAG.SCROLL_NO);
			return HRESULT.S_OK;
		}

		public HRESULT ShowUI(uint dwID, IntPtr pActiveObject, IntPtr pCommandTarget, IntPtr pFrame, IntPtr pDoc)
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT HideUI()
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT UpdateUI()
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT EnableModeless(int fEnable)
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT OnDocWindowActivate(int fActivate)
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT OnFrameWindowActivate(int fActivate)
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT ResizeBorder(ref IntPtr prcBorder, IntPtr pUIWindow, int fRameWindow)
		{
			return HRESULT.E_NOTIMPL;
		}

		/// <summary>
		/// Because this returns E_NOTIMPL, keystrokes are not consumed here and reach the host's
		/// normal accelerator handling.
		/// </summary>
		public HRESULT TranslateAccelerator(ref tagMSG lpmsg, ref Guid pguidCmdGroup, uint nCmdID)
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT GetOptionKeyPath(ref string pchKey, uint dw)
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT GetDropTarget(IntPtr pDropTarget, out IntPtr ppDropTarget)
		{
			// The out parameter must be assigned, and a null pointer together with S_OK means this
			// handler offers no replacement drop target.
			ppDropTarget = IntPtr.Zero;
			return HRESULT.S_OK;
		}

		public HRESULT GetExternal(ref object ppDispatch)
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT TranslateUrl(uint dwTranslate, ref ushort pchURLIn, IntPtr ppchURLOut)
		{
			return HRESULT.E_NOTIMPL;
		}

		public HRESULT FilterDataObject(IntPtr pDO, ref IntPtr ppDORet)
		{
			return HRESULT.E_NOTIMPL;
		}

		#endregion
	}

}
