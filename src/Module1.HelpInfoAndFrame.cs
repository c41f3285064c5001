using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Stores a new help string and context id in the slot at 172/200, and returns true when either
	/// differs from the one currently in effect. The current one is picked with the same precedence
	/// as EffectiveDetailedHelp and EffectiveDetailedHelpContextID, so the comparison is made
	/// before the store. Type 1 uses the second string group; other types use the first group and
	/// also record at 104 whether the type was 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool SetPreferredHelp(CmxuHelpInfo* d, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016 helpType, std.wstring* help, uint helpContextID)
	{
		std.wstring* h;
		uint i;
		std.wstring* l;
		uint o;
		int p;
		bool s;
		int t;
		char* x;
		int y;
		if (helpType == (__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016)1)
		{
			if (*(byte*)((nint)d + 69L) == 0 && *(int*)((nint)d + 156L) == 0)
			{
				if (*(int*)((nint)d + 188L) != 0)
				{
					h = (std.wstring*)((nint)d + 172L);
				}
				else
				{
					h = (std.wstring*)((nint)d + 108L);
				}
			}
			else
			{
				h = (std.wstring*)((nint)d + 140L);
			}
			// The string length is read at 16 and the capacity at 20. A capacity below 8 means the
			// characters sit inline in the object. Otherwise the first field points to them.
			uint ar = (uint)(*(int*)((nint)help + 16L));
			if (8u <= (uint)(*(int*)((nint)help + 20L)))
			{
				x = (char*)(*(int*)help);
			}
			else
			{
				x = (char*)help;
			}
			if ((byte)((Compare(h, 0u, (uint)(*(int*)((nint)h + 16L)), x, ar) == 0) ? 1u : 0u) != 0U)
			{
				if (*(int*)((nint)d + 156L) != 0)
				{
					o = (uint)(*(int*)((nint)d + 168L));
				}
				else if (*(int*)((nint)d + 188L) != 0)
				{
					o = (uint)(*(int*)((nint)d + 200L));
				}
				else
				{
					o = (uint)(*(int*)((nint)d + 136L));
				}
				if (o == helpContextID)
				{
					t = 0;
				}
				else
				{
					t = 1;
				}
			}
			else
			{
				t = 1;
			}
			s = (byte)t != 0;
			Assign((std.wstring*)((nint)d + 172L), help, 0u, uint.MaxValue);
			*(int*)((nint)d + 200L) = (int)helpContextID;
		}
		else
		{
			if (*(byte*)((nint)d + 69L) == 0 && *(int*)((nint)d + 52L) == 0)
			{
				if (*(int*)((nint)d + 88L) != 0)
				{
					l = (std.wstring*)((nint)d + 72L);
				}
				else
				{
					l = (std.wstring*)d;
				}
			}
			else
			{
				l = (std.wstring*)((nint)d + 36L);
			}
			if (StringsEqual(l, help))
			{
				if (*(int*)((nint)d + 52L) != 0)
				{
					i = (uint)(*(int*)((nint)d + 64L));
				}
				else if (*(int*)((nint)d + 88L) != 0)
				{
					i = (uint)(*(int*)((nint)d + 100L));
				}
				else
				{
					i = (uint)(*(int*)((nint)d + 28L));
				}
				if (i == helpContextID)
				{
					p = 0;
				}
				else
				{
					p = 1;
				}
			}
			else
			{
				p = 1;
			}
			s = (byte)p != 0;
			Assign((std.wstring*)((nint)d + 72L), help, 0u, uint.MaxValue);
			*(int*)((nint)d + 100L) = (int)helpContextID;
			y = ((helpType == (__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016)0) ? 1 : 0);
			*(sbyte*)((nint)d + 104L) = (sbyte)y;
		}
		return s;
	}

	/// <summary>
	/// Same as SetPreferredHelp, but it stores into the slots at 140/168 and 36/64, which take
	/// precedence in EffectiveDetailedHelp/EffectiveDetailedHelpContextID and
	/// EffectiveHelp/EffectiveHelpContextID. The flag goes to 68.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool SetOverrideHelp(CmxuHelpInfo* d, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016 helpType, std.wstring* help, uint helpContextID)
	{
		std.wstring* h;
		uint i;
		std.wstring* l;
		uint o;
		int p;
		bool s;
		int t;
		char* x;
		int y;
		if (helpType == (__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016)1)
		{
			if (*(byte*)((nint)d + 69L) == 0 && *(int*)((nint)d + 156L) == 0)
			{
				if (*(int*)((nint)d + 188L) != 0)
				{
					h = (std.wstring*)((nint)d + 172L);
				}
				else
				{
					h = (std.wstring*)((nint)d + 108L);
				}
			}
			else
			{
				h = (std.wstring*)((nint)d + 140L);
			}
			uint ar = (uint)(*(int*)((nint)help + 16L));
			if (8u <= (uint)(*(int*)((nint)help + 20L)))
			{
				x = (char*)(*(int*)help);
			}
			else
			{
				x = (char*)help;
			}
			if ((byte)((Compare(h, 0u, (uint)(*(int*)((nint)h + 16L)), x, ar) == 0) ? 1u : 0u) != 0U)
			{
				if (*(int*)((nint)d + 156L) != 0)
				{
					o = (uint)(*(int*)((nint)d + 168L));
				}
				else if (*(int*)((nint)d + 188L) != 0)
				{
					o = (uint)(*(int*)((nint)d + 200L));
				}
				else
				{
					o = (uint)(*(int*)((nint)d + 136L));
				}
				if (o == helpContextID)
				{
					t = 0;
				}
				else
				{
					t = 1;
				}
			}
			else
			{
				t = 1;
			}
			s = (byte)t != 0;
			Assign((std.wstring*)((nint)d + 140L), help, 0u, uint.MaxValue);
			*(int*)((nint)d + 168L) = (int)helpContextID;
		}
		else
		{
			if (*(byte*)((nint)d + 69L) == 0 && *(int*)((nint)d + 52L) == 0)
			{
				if (*(int*)((nint)d + 88L) != 0)
				{
					l = (std.wstring*)((nint)d + 72L);
				}
				else
				{
					l = (std.wstring*)d;
				}
			}
			else
			{
				l = (std.wstring*)((nint)d + 36L);
			}
			if (StringsEqual(l, help))
			{
				if (*(int*)((nint)d + 52L) != 0)
				{
					i = (uint)(*(int*)((nint)d + 64L));
				}
				else if (*(int*)((nint)d + 88L) != 0)
				{
					i = (uint)(*(int*)((nint)d + 100L));
				}
				else
				{
					i = (uint)(*(int*)((nint)d + 28L));
				}
				if (i == helpContextID)
				{
					p = 0;
				}
				else
				{
					p = 1;
				}
			}
			else
			{
				p = 1;
			}
			s = (byte)p != 0;
			Assign((std.wstring*)((nint)d + 36L), help, 0u, uint.MaxValue);
			*(int*)((nint)d + 64L) = (int)helpContextID;
			y = ((helpType == (__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016)0) ? 1 : 0);
			*(sbyte*)((nint)d + 68L) = (sbyte)y;
		}
		return s;
	}

	/// <summary>
	/// The string in effect, in this order of precedence: the slot at 36 if the byte at 69 is set
	/// or 52 is nonzero, then the slot at 72 if 88 is nonzero, then the slot at 0.
	/// </summary>
	internal static unsafe std.wstring* EffectiveHelp(CmxuHelpInfo* d)
	{
		if (*(byte*)((nint)d + 69L) == 0 && *(int*)((nint)d + 52L) == 0)
		{
			if (*(int*)((nint)d + 88L) != 0)
			{
				return (std.wstring*)((nint)d + 72L);
			}
			return (std.wstring*)d;
		}
		return (std.wstring*)((nint)d + 36L);
	}

	/// <summary>
	/// The id follows a precedence of 52 before 88. It does not check the byte at 69, so it can
	/// disagree with EffectiveHelp when only that byte is set.
	/// </summary>
	internal static unsafe uint EffectiveHelpContextID(CmxuHelpInfo* d)
	{
		if (*(int*)((nint)d + 52L) != 0)
		{
			return (uint)(*(int*)((nint)d + 64L));
		}
		if (*(int*)((nint)d + 88L) != 0)
		{
			return (uint)(*(int*)((nint)d + 100L));
		}
		return (uint)(*(int*)((nint)d + 28L));
	}

	internal static unsafe std.wstring* EffectiveDetailedHelp(CmxuHelpInfo* d)
	{
		if (*(byte*)((nint)d + 69L) == 0 && *(int*)((nint)d + 156L) == 0)
		{
			if (*(int*)((nint)d + 188L) != 0)
			{
				return (std.wstring*)((nint)d + 172L);
			}
			return (std.wstring*)((nint)d + 108L);
		}
		return (std.wstring*)((nint)d + 140L);
	}

	internal static unsafe uint EffectiveDetailedHelpContextID(CmxuHelpInfo* d)
	{
		if (*(int*)((nint)d + 156L) != 0)
		{
			return (uint)(*(int*)((nint)d + 168L));
		}
		if (*(int*)((nint)d + 188L) != 0)
		{
			return (uint)(*(int*)((nint)d + 200L));
		}
		return (uint)(*(int*)((nint)d + 136L));
	}

	internal static unsafe void ScreenToClient(CWnd* d, tagPOINT* lpPoint)
	{
		ScreenToClient(*(int*)((nint)d + 32L), lpPoint);
	}

	/// <summary>
	/// A null string reports length 0 without calling SysStringLen.
	/// </summary>
	internal static unsafe uint BStrLength(CniBStr* d)
	{
		uint h = (uint)(*(int*)d);
		if (h != 0)
		{
			return SysStringLen(h);
		}
		return 0u;
	}

	internal static unsafe CniInStream* ReadInteger(CniInStream* d, int* i)
	{
		StreamReadInt(*(int*)((nint)d + 4L), (CniStreamBase.ByteOrder)(*(int*)((nint)d + 24L)), i);
		return d;
	}

	internal static unsafe CniInStream* ReadLong(CniInStream* d, int* l)
	{
		StreamReadLong(*(int*)((nint)d + 4L), (CniStreamBase.ByteOrder)(*(int*)((nint)d + 24L)), l);
		return d;
	}

	internal static unsafe CniRect* AssignRect(CniRect* d, tagRECT* other)
	{
		*(int*)d = *(int*)other;
		*(int*)((nint)d + 4L) = *(int*)((nint)other + 4L);
		*(int*)((nint)d + 8L) = *(int*)((nint)other + 8L);
		*(int*)((nint)d + 12L) = *(int*)((nint)other + 12L);
		return d;
	}

	/// <summary>
	/// Both corners move by the same amount, so the width and height are kept.
	/// </summary>
	internal static unsafe void OffsetRect(CniRect* d, CniSize* offset)
	{
		int h;
		int i = *(int*)((nint)offset + 4L);
		h = *(int*)offset;
		*(int*)d = *(int*)d + h;
		*(int*)((nint)d + 4L) = *(int*)((nint)d + 4L) + i;
		*(int*)((nint)d + 8L) = *(int*)((nint)d + 8L) + h;
		*(int*)((nint)d + 12L) = *(int*)((nint)d + 12L) + i;
	}

	internal static unsafe void OffsetRect(CniRect* d, int cx, int cy)
	{
		*(int*)d = *(int*)d + cx;
		*(int*)((nint)d + 4L) = *(int*)((nint)d + 4L) + cy;
		*(int*)((nint)d + 8L) = *(int*)((nint)d + 8L) + cx;
		*(int*)((nint)d + 12L) = *(int*)((nint)d + 12L) + cy;
	}

	internal static unsafe void InitializeFrameWindows()
	{
		_atexit_m((delegate*<void>)(&DestroyFrameWindows));
	}

	internal static unsafe AFX_MSGMAP* GetExplorerFrameMessageMap(CmxuExplorerFrame* d)
	{
		return GetExplorerFrameThisMessageMap();
	}

	internal static unsafe void DestroyMap(std.se* d)
	{
		DestroyTree((std.so*)d);
	}

	internal static unsafe void DestroyMap(std.sf* d)
	{
		DestroyTree((std.sr*)d);
	}

	internal static unsafe void DestroyMap(std.sg* d)
	{
		DestroyTree((std.su*)d);
	}

	internal static unsafe void PostToActiveFrame()
	{
		HWND__* d = GetActiveFrameWindow();
		if (d != null)
		{
			PostMessageW(d, 1134u, 0u, 0);
		}
	}

	internal static unsafe void SendActiveItemToFrame(ImxItemUI** activeItem)
	{
		HWND__* d = GetActiveFrameWindow();
		if (d != null)
		{
			SendMessageW(d, 1130u, 0u, activeItem);
		}
	}

	internal static unsafe void DestroyItemViewInfo(CmxuExplorerFrame.ItemViewInfo* d)
	{
		NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)d);
	}

	internal static unsafe int egl(CmxuExplorerFrame* d, uint h, int i)
	{
		return 0;
	}

	internal static unsafe int egm(CmxuExplorerFrame* d, uint h, int i)
	{
		return 1;
	}

	internal static unsafe void OnHandleRecreated(CmxuExplorerFrame* d, object sender, EventArgs args)
	{
		HWND__* h = (HWND__*)(*(int*)((nint)d + 32L));
		Detach((CWnd*)d);
		Attach((CWnd*)d, h);
	}

	internal static unsafe int NotifyFrameWindow(HWND__* wnd, int lParam)
	{
		// On the window's own thread the message is sent, so it is handled before returning. From
		// any other thread it is posted, so the caller never blocks on the UI thread.
		if (GetWindowThreadProcessId(wnd, 0) == GetCurrentThreadId())
		{
			SendMessageW(wnd, frameNotifyMessage, (uint)lParam, 0);
		}
		else
		{
			PostMessageW(wnd, frameNotifyMessage, (uint)lParam, 0);
		}
		return 1;
	}

	/// <summary>
	/// The window handle is recorded in activeFrameWindow before the base handler runs, and open
	/// menus are closed afterwards.
	/// </summary>
	internal static unsafe int FrameOnMouseActivate(CmxuExplorerFrame* d, CWnd* pDesktopWnd, uint nHitTest, uint message)
	{
		activeFrameWindow = *(int*)((nint)d + 32L);
		int h = Default((CWnd*)d);
		ControlOf(d).CloseMenus();
		return h;
	}

	internal static unsafe void FrameOnSize(CmxuExplorerFrame* d, uint nType, int cx, int cy)
	{
		Default((CWnd*)d);
	}

	internal static unsafe HWND__* egz(CmxuExplorerFrame* d)
	{
		if (*(byte*)((nint)d + 384L) != 0)
		{
			return null;
		}
		return (HWND__*)(*(int*)((nint)d - 84L));
	}

	internal static unsafe void eha(CmxuExplorerFrame* d)
	{
		*(sbyte*)((nint)d + 387L) = 0;
		*(sbyte*)((nint)d + 621L) = 0;
	}

	/// <summary>
	/// Reports 1 when the window replies 0 and 0 otherwise. With no window, it returns a negative
	/// failure code.
	/// </summary>
	internal static unsafe int IsMenuShown()
	{
		HWND__* d = GetActiveFrameWindow();
		if (d == null)
		{
			return -2147467259;
		}
		int h;
		if (SendMessageW(d, 1141u, 0u, 0) == 0)
		{
			h = 1;
		}
		else
		{
			h = 0;
		}
		return h;
	}

	internal static unsafe int FrameOnIsMenuShown(CmxuExplorerFrame* d, uint h, int i)
	{
		return (ControlOf(d).IsMenuShown() ? 1 : 0);
	}

	internal static unsafe int FrameOnEraseBackground(CmxuExplorerFrame* d, CDC* pDC)
	{
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool PreTranslateMessage(tagMSG* msg)
	{
		CmxuExplorerFrame.PretranslateMsgInfo* d;
		HWND__* h = GetActiveFrameWindow();
		if (h == null)
		{
			// With no window, ControlPreTranslateMessage still runs, with a zero frame pointer.
			return ControlPreTranslateMessage(null, msg, false);
		}
		CmxuExplorerFrame.PretranslateMsgInfo* i;
		CWnd* l;
		CmxuExplorerFrame.PretranslateMsgInfo* o;
		uint p;
		// On the window's own thread the message is handled directly, with no cross-thread block.
		// While a menu is shown the message is always reported as not handled.
		if (GetWindowThreadProcessId(h, 0) == GetCurrentThreadId())
		{
			l = FromHandle(h);
			byte s;
			if ((object)ControlOf((CmxuExplorerFrame*)l) != null && ControlOf((CmxuExplorerFrame*)l).IsMenuShown())
			{
				s = 0;
			}
			else
			{
				s = (byte)(ControlPreTranslateMessage((CmxuExplorerFrame*)l, msg, false) ? 1u : 0u);
			}
			return s != 0;
		}
		p = (uint)(*(int*)((nint)msg + 4L));
		// Only messages 256 and 260 are forwarded from other threads. Lead bytes of a double-byte
		// character are not forwarded, and every other message returns false without reaching the
		// UI thread.
		if (p == 256 || p == 260)
		{
			if (isleadbyte(*(int*)((nint)msg + 8L)) == 0)
			{
				// This is a 16-byte block shared with the UI thread. It holds the message pointer
				// at 0, an event at 4, a result byte at 8 preset to 1, and a reference count at 12
				// starting at 2. Whichever thread drops the count to zero closes the event and
				// frees the block, so neither side may touch it after its own decrement.
				d = (CmxuExplorerFrame.PretranslateMsgInfo*)@new(16u);
				*(int*)d = (int)msg;
				i = (CmxuExplorerFrame.PretranslateMsgInfo*)((nint)d + 4L);
				*(int*)i = CreateEventW(0, 0, 0, 0);
				*(sbyte*)((nint)d + 8L) = 1;
				o = (CmxuExplorerFrame.PretranslateMsgInfo*)((nint)d + 12L);
				*(int*)o = 2;
				PostMessageW(h, 1135u, 0u, d);
				NiMsgWaitForObjects2((void**)i, 1u, 500u);
				// The wait is capped at 500 ms. If it runs out, the UI thread still holds its
				// reference to the block, so the block is not freed here. The result byte then
				// still holds its preset 1, so the message counts as handled.
				bool t = *(byte*)((nint)d + 8L) != 0;
				if (InterlockedDecrement((int*)o) == 0)
				{
					CloseHandle(*(int*)i);
					delete(d);
				}
				return t;
			}
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool FramePreTranslateMessage(CmxuExplorerFrame* d, tagMSG* msg, [MarshalAs(UnmanagedType.U1)] bool onlyThisThread)
	{
		if ((object)ControlOf(d) != null && ControlOf(d).IsMenuShown())
		{
			return false;
		}
		return ControlPreTranslateMessage(d, msg, onlyThisThread);
	}

	/// <summary>
	/// Bit 0x100 is always cleared from the flags field of the window position before it is used.
	/// </summary>
	internal static unsafe void FrameOnWindowPosChanging(CmxuExplorerFrame* d, tagWINDOWPOS* lpwndpos)
	{
		Default((CWnd*)d);
		*(int*)((nint)lpwndpos + 24L) = *(int*)((nint)lpwndpos + 24L) & -257;
	}

	internal static unsafe uint FrameOnGetDlgCode(CmxuExplorerFrame* d)
	{
		return 4u;
	}

	internal static unsafe int FrameOnSetCursor(CmxuExplorerFrame* d, CWnd* pWnd, uint nHitTest, uint message)
	{
		// While either counter is positive, a system cursor is forced. The second counter exempts
		// the window whose handle equals busyExemptWindow.
		if (busyCount > 0 || (windowBusyCount > 0 && (nint)(nuint)(uint)(*(int*)((nint)d + 32L)) != (nint)busyExemptWindow))
		{
			SetCursor(LoadCursorW(0, 32514));
			return 1;
		}
		return Default((CWnd*)d);
	}

	internal static unsafe int FrameOnForwardMessage(CmxuExplorerFrame* d, uint h, int i)
	{
		return (ControlPreProcessMessage(*(int*)((nint)d + 340L), i) ? 1 : 0);
	}

	/// <summary>
	/// The pseudo handle of the current thread is duplicated into a real handle. The handle is
	/// written through i, and the caller must close it.
	/// </summary>
	internal static unsafe int DuplicateThreadHandle(CmxuExplorerFrame* d, uint h, int i)
	{
		void* l = GetCurrentProcess();
		DuplicateHandle(l, GetCurrentThread(), l, i, 0u, 0, 2u);
		return 1;
	}

	internal static unsafe int CanCloseFrame(CmxuExplorerFrame* d)
	{
		return (CanClosePanes(d) ? 1 : 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsBusy()
	{
		int d;
		if (busyCount <= 0 && windowBusyCount <= 0)
		{
			d = 0;
		}
		else
		{
			d = 1;
		}
		return (byte)d != 0;
	}

	internal static unsafe void OnMenuOpened(CmxuExplorerFrame* d, object sender, EventArgs args)
	{
	}

	internal static unsafe void OnMenuClosed(CmxuExplorerFrame* d, object sender, EventArgs args)
	{
	}

	internal static unsafe void OnToolClicked(CmxuExplorerFrame* d, object sender, EventArgs args)
	{
		var tool = (NationalInstruments.SignalExpress.UI.ToolInfo)sender;
		SendToolCommand(*(int*)((nint)d + 32L), tool);
	}

	internal static unsafe void UpdateAndRefreshFrame(CmxuExplorerFrame* d)
	{
		UpdateWindow((CWnd*)d);
		RefreshFrame(d);
	}

	internal static unsafe void OnViewClosed(CmxuExplorerFrame* d, object sender, NationalInstruments.SignalExpress.UI.EventArgsWithView args)
	{
		CloseView(d, args.View);
	}

	internal static unsafe void OnLayoutChanged(CmxuExplorerFrame* d, object sender, EventArgs args)
	{
		RefreshFrame(d);
	}

	internal static unsafe void OnViewActivated(CmxuExplorerFrame* d, object sender, NationalInstruments.SignalExpress.UI.EventArgsWithView args)
	{
		ActivateView(d, args.View);
	}

	internal static unsafe void DestroyVector(std.sj* d)
	{
		TidyVector((std.sk*)d);
	}

	/// <summary>
	/// Runs only when the field at 496 is set and the byte at 739 is nonzero. The three updates are
	/// bracketed by Begin/EndChanges of the same type, so they apply as one batch.
	/// </summary>
	internal static unsafe void RefreshFrame(CmxuExplorerFrame* d)
	{
		int h;
		if (*(int*)((nint)d + 496L) == 0)
		{
			h = 0;
		}
		else
		{
			h = 1;
		}
		if ((byte)h != 0 && *(byte*)((nint)d + 739L) != 0)
		{
			ControlOf(d).BeginChanges((NationalInstruments.SignalExpress.UI.BeginChangeType)2);
			RefreshViews(d);
			RefreshTools(d);
			RefreshStatusBar(d);
			ControlOf(d).EndChanges((NationalInstruments.SignalExpress.UI.BeginChangeType)2);
		}
	}

	internal static int ShowView(int show, _mxViewID viewID)
	{
		return -2147467263;
	}

	/// <summary>
	/// Works only on the window's own thread. Any other thread, or a missing frame, gets the
	/// failure code.
	/// </summary>
	internal static unsafe int SetCanClosePanes(int canClose)
	{
		CmxuExplorerFrame* d;
		HWND__* h = GetActiveFrameWindow();
		if (GetWindowThreadProcessId(h, 0) == GetCurrentThreadId())
		{
			d = (CmxuExplorerFrame*)FromHandle(h);
			if (d != null)
			{
				byte l;
				if (canClose == 0)
				{
					l = 0;
				}
				else
				{
					l = 1;
				}
				byte i = l;
				ControlOf(d).CanClosePanes = (i != 0);
				return 0;
			}
		}
		return -2147467259;
	}

	internal static unsafe int HideView(__MIDL___MIDL_itf_niim_0000_0000_0001* itemID, _mxViewID viewID)
	{
		CmxuExplorerFrame* d;
		NationalInstruments.SignalExpress.UI.ViewInfo h = null;
		d = GetActiveFrame();
		if (d != null && ControlOf(d).FindView(ToNETmxViewID(viewID), out h))
		{
			ControlOf(d).HideView(h);
		}
		return 0;
	}

	internal static unsafe int PinView(__MIDL___MIDL_itf_niim_0000_0000_0001* itemID, _mxViewID viewID, int pin)
	{
		CmxuExplorerFrame* d;
		NationalInstruments.SignalExpress.UI.ViewInfo h = null;
		d = GetActiveFrame();
		if (d != null && ControlOf(d).FindView(ToNETmxViewID(viewID), out h))
		{
			if (pin != 0)
			{
				ControlOf(d).PinView(h);
			}
			else
			{
				ControlOf(d).AutoHideView(h);
			}
		}
		return 0;
	}

	/// <summary>
	/// An icon is added to the image list only for type 4. For any other type the index stays -1.
	/// </summary>
	internal static unsafe int ShowToolTip(int show, int x, int y, char* title, char* text, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0031 type, HICON__* icon)
	{
		var d = GetActiveFrame();
		if (d != null)
		{
			if (show != 0)
			{
				var index = -1;
				if (type == (__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0031)4)
				{
					var handle = new System.IntPtr(icon);
					index = NationalInstruments.SignalExpress.Shared.SharedImageList.AddIcon(ControlOf(d).ImageList, handle);
				}
				ControlOf(d).ShowToolTip(x, y, ToNETString(title), ToNETString(text), ImageTypeConvert(type), index);
			}
			else
			{
				ControlOf(d).HideToolTip();
			}
		}
		return 0;
	}

	/// <summary>
	/// A missing frame or an unknown view both return the failure code, and nothing is changed.
	/// </summary>
	internal static unsafe int UpdateViewOptions(_mxViewID viewID, int canClose, int canFloat, int canPin)
	{
		CmxuExplorerFrame* d;
		byte h, i, l;
		NationalInstruments.SignalExpress.UI.mxTypes.mxViewID o;
		NationalInstruments.SignalExpress.UI.ViewInfo p = null;
		d = GetActiveFrame();
		if (d != null)
		{
			o = ToNETmxViewID(viewID);
			if (ControlOf(d).FindView(o, out p))
			{
				byte s;
				if (canPin == 0)
				{
					s = 0;
				}
				else
				{
					s = 1;
				}
				l = s;
				byte t;
				if (canFloat == 0)
				{
					t = 0;
				}
				else
				{
					t = 1;
				}
				i = t;
				byte x;
				if (canClose == 0)
				{
					x = 0;
				}
				else
				{
					x = 1;
				}
				h = x;
				ControlOf(d).UpdateViewOptions(p, (h != 0), (i != 0), (l != 0));
			}
			else
			{
				return -2147467259;
			}
		}
		else
		{
			return -2147467259;
		}
		return 0;
	}

	internal static unsafe void DestroyStatusBarTextInfo(CmxuExplorerFrame.StatusBarTextInfo* d)
	{
		NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)d);
	}

	/// <summary>
	/// Counts UTF-16 units up to the terminator. For example, "ab" holds 4 bytes, and shifting by 1
	/// gives 2. An empty string gives 0.
	/// </summary>
	internal static unsafe uint Find(std.wstring* d, char* _Ptr, uint _Off)
	{
		char* h = _Ptr;
		if (*(short*)_Ptr != 0)
		{
			do
			{
				h = (char*)((nint)h + 2L);
			}
			while (*(short*)h != 0);
		}
		uint i = (uint)(int)((nint)h - (nint)_Ptr >> 1);
		return Find(d, _Ptr, _Off, i);
	}

	/// <summary>
	/// The proxy is created only on first use and stored in the GC handle. Later calls return the
	/// same proxy, whatever pNativeTarget they pass.
	/// </summary>
	internal static unsafe CmxuExplorerFrame.delegate_proxy_type get_proxy(msclr.delegate_map.@internal.delegate_proxy_factory* d, CmxuExplorerFrame* pNativeTarget)
	{
		nint h = new IntPtr(*(int*)((nint)d + 4L));
		GCHandle handle = (GCHandle)h;
		if (handle.Target == null)
		{
			var proxy = new CmxuExplorerFrame.delegate_proxy_type(pNativeTarget);
			var target = new IntPtr(*(int*)((nint)d + 4L));
			GCHandle targetHandle = (GCHandle)target;
			targetHandle.Target = proxy;
		}
		var hh = new IntPtr(*(int*)((nint)d + 4L));
		GCHandle finalHandle = (GCHandle)hh;
		return (CmxuExplorerFrame.delegate_proxy_type)finalHandle.Target;
	}

	/// <summary>
	/// Frees the buffer, then zeroes all three pointers, so calling it again is harmless.
	/// </summary>
	internal static unsafe void TidyWindowVector(std.si* d)
	{
		if (*(int*)d != 0)
		{
			OrphanAll((std._Container_base0*)d);
			delete(*(int*)d);
		}
		*(int*)d = 0;
		*(int*)((nint)d + 4L) = 0;
		*(int*)((nint)d + 8L) = 0;
	}

	/// <summary>
	/// Vector assignment has three cases. If the new size fits in the current size, the elements
	/// are moved over. If it fits in the capacity, the existing part is overwritten and the rest
	/// appended. Otherwise the old buffer is freed before new storage is reserved. Self-assignment
	/// is a no-op.
	/// </summary>
	internal static unsafe std.si* AssignWindowVector(std.si* d, std.si* _Right)
	{
		if ((nint)d != (nint)_Right)
		{
			OrphanAll((std._Container_base0*)d);
			int h;
			int i;
			HWND__** l;
			int o;
			uint p;
			HWND__** s;
			int t;
			int x = *(int*)((nint)_Right + 4L);
			i = *(int*)_Right;
			o = x - i >> 2;
			if (o == 0)
			{
				Clear(d);
			}
			else
			{
				h = *(int*)d;
				t = *(int*)((nint)d + 4L) - h >> 2;
				if ((uint)o <= (uint)t)
				{
					s = (HWND__**)i;
					memmove(h, (void*)s, (uint)(int)(x - (nint)s >> 2 << 2));
					*(int*)((nint)d + 4L) = (*(int*)((nint)_Right + 4L) - *(int*)_Right >> 2) * 4 + *(int*)d;
				}
				else
				{
					uint y;
					if ((uint)o <= (uint)(*(int*)((nint)d + 8L) - h >> 2))
					{
						l = (HWND__**)(t * 4 + i);
						CopyWindows(i, l, h);
						HWND__** ar = (HWND__**)(*(int*)((nint)d + 4L));
						p = (uint)(int)((*(int*)((nint)_Right + 4L) - (nint)l >> 2) * 4);
						*(int*)((nint)d + 4L) = (int)((nint)memmove((void*)ar, (void*)l, p) + (int)p);
					}
					else
					{
						if (h != 0)
						{
							delete(h);
						}
						y = (uint)(*(int*)((nint)_Right + 4L) - *(int*)_Right >> 2);
						if (AllocateVector(d, y))
						{
							*(int*)((nint)d + 4L) = UninitializedCopy(d, *(int*)_Right, *(int*)((nint)_Right + 4L), *(int*)d);
						}
					}
				}
			}
		}
		return d;
	}

	internal static unsafe std.rm* BeginOf(std.si* d, std.rm* h)
	{
		*(int*)h = *(int*)d;
		return h;
	}

	internal static unsafe std.rm* EndOf(std.si* d, std.rm* h)
	{
		*(int*)h = *(int*)((nint)d + 4L);
		return h;
	}

	/// <summary>
	/// Appends one handle. When the value lives inside this vector's own storage, its index is
	/// taken before Reserve may reallocate, and the source is re-read afterwards. Without that,
	/// growth would leave _Val dangling.
	/// </summary>
	internal static unsafe void PushBackWindow(std.si* d, HWND__** _Val)
	{
		void* h;
		HWND__** i;
		uint l = (uint)(*(int*)((nint)d + 4L));
		int o;
		if (!((nuint)(nint)_Val >= l) && !((uint)(*(int*)d) > (nuint)(nint)_Val))
		{
			o = 1;
		}
		else
		{
			o = 0;
		}
		HWND__** p;
		if ((byte)o != 0)
		{
			nint x = (nint)_Val - *(int*)d >> 2;
			if ((int)l == *(int*)((nint)d + 8L))
			{
				Reserve(d, 1u);
			}
			HWND__** s;
			HWND__** t = (HWND__**)(x * 4 + *(int*)d);
			i = (HWND__**)(*(int*)((nint)d + 4L));
			s = i;
			bool y = false;
			try
			{
				if (i != null)
				{
					*(int*)i = *(int*)t;
				}
				y = true;
			}
			finally
			{
				if (!y)
				{
					delete(s, i);
				}
			}
			*(int*)((nint)d + 4L) = *(int*)((nint)d + 4L) + 4;
		}
		else
		{
			if ((int)l == *(int*)((nint)d + 8L))
			{
				Reserve(d, 1u);
			}
			h = (void*)(*(int*)((nint)d + 4L));
			p = (HWND__**)h;
			bool ar = false;
			try
			{
				if (h != null)
				{
					*(int*)h = *(int*)_Val;
				}
				ar = true;
			}
			finally
			{
				if (!ar)
				{
					delete(p, h);
				}
			}
			*(int*)((nint)d + 4L) = *(int*)((nint)d + 4L) + 4;
		}
	}

	/// <summary>
	/// Frees the handle and zeroes the field, so the field never holds a freed handle.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeGcHandle(gcroot* d)
	{
		nint h = new IntPtr(*(int*)d);
		GCHandle i = (GCHandle)h;
		i.Free();
		*(int*)d = 0;
	}

	/// <summary>
	/// Pops one element from the front of a ring of blocks. The offset wraps to 0 at map size times
	/// 4, so there are 4 slots per block. It resets to 0 once the queue is empty, and an empty
	/// queue is left untouched.
	/// </summary>
	internal static unsafe void PopFront(std.sq* d)
	{
		uint h;
		uint i = (uint)(*(int*)((nint)d + 16L));
		if ((byte)(((i == 0) ? 1u : 0u) == 0U ? 1u : 0u) != 0U)
		{
			*(int*)((nint)d + 12L) = *(int*)((nint)d + 12L) + 1;
			uint l = (uint)(*(int*)((nint)d + 12L));
			if ((uint)(*(int*)((nint)d + 8L) << 2) <= l)
			{
				*(int*)((nint)d + 12L) = 0;
			}
			h = i - 1u;
			*(int*)((nint)d + 16L) = (int)h;
			if (h == 0)
			{
				*(int*)((nint)d + 12L) = 0;
			}
		}
	}

	internal static unsafe std.te* EndOf(std.td* d, std.te* h)
	{
		*(int*)h = *(int*)((nint)d + 4L);
		return h;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IteratorsDiffer(std.rp* d, std.rp* _Right)
	{
		return (byte)(((*(int*)d == *(int*)_Right) ? 1u : 0u) == 0U ? 1u : 0u) != 0U;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeGcHandle(auto_gcroot* d)
	{
		nint h = new IntPtr(*(int*)d);
		GCHandle i = (GCHandle)h;
		i.Free();
		*(int*)d = 0;
	}

	internal static unsafe void Deallocate(std.tl* d, HWND__** _Ptr, uint __unnamed001)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Erases a subtree. It recurses into the right child and loops down the left child, so
	/// recursion depth follows only one side. The byte at 65 marks the sentinel node, where the
	/// walk stops.
	/// </summary>
	internal static unsafe void EraseSubtree(std.sm* d, std.tp._Node* _Rootnode)
	{
		std.tp._Node* h = _Rootnode;
		if (*(sbyte*)((nint)((byte*)_Rootnode + 65L)) == 0)
		{
			do
			{
				EraseSubtree(d, (std.tp._Node*)(*(int*)((nint)h + 8L)));
				h = (std.tp._Node*)(*(int*)h);
				NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)((nint)((byte*)_Rootnode + 12L)));
				delete(_Rootnode);
				_Rootnode = h;
			}
			while (*(sbyte*)((nint)((byte*)h + 65L)) == 0);
		}
	}

	internal static unsafe std.tp._Node** RootOf(std.sm* d)
	{
		return (std.tp._Node**)(*(int*)((nint)d + 4L) + 4);
	}

	internal static unsafe void FreeNode(std.tq* d)
	{
		delete(*(int*)((nint)d + 4L));
	}

	internal static unsafe CNIIM* ValueOf(std.tp._Node* _Pnode)
	{
		return (CNIIM*)((nint)((byte*)_Pnode + 12L));
	}

	internal static unsafe std.ts._Node** RootOf(std.so* d)
	{
		return (std.ts._Node**)(*(int*)((nint)d + 4L) + 4);
	}

	internal static unsafe void FreeNode(std.tt* d)
	{
		delete(*(int*)((nint)d + 4L));
	}

	internal static unsafe sbyte* ColorOf(std.ts._Node* _Pnode)
	{
		return (sbyte*)((nint)((byte*)_Pnode + 40L));
	}

	internal static unsafe sbyte* IsNilOf(std.ts._Node* _Pnode)
	{
		return (sbyte*)((nint)((byte*)_Pnode + 41L));
	}

	internal static unsafe std.ts._Node** LeftOf(std.ts._Node* _Pnode)
	{
		return (std.ts._Node**)_Pnode;
	}

	internal static unsafe std.ts._Node** ParentOf(std.ts._Node* _Pnode)
	{
		return (std.ts._Node**)((nint)((byte*)_Pnode + 4L));
	}

	internal static unsafe std.ts._Node** RightOf(std.ts._Node* _Pnode)
	{
		return (std.ts._Node**)((nint)((byte*)_Pnode + 8L));
	}

	internal static unsafe void Deallocate(std.tu* d, std.ts._Node* _Ptr, uint __unnamed001)
	{
		delete(_Ptr);
	}

	internal static unsafe std.tm* DequeBegin(std.sq* d, std.tm* h)
	{
		uint i = (uint)(*(int*)((nint)d + 12L));
		*(int*)((nint)h + 4L) = 0;
		*(int*)h = *(int*)d;
		*(int*)((nint)h + 8L) = (int)i;
		return h;
	}

	/// <summary>
	/// Same erase pattern as EraseSubtree, with the sentinel byte at 25. Each node's payload at 12
	/// is released before the node is deleted.
	/// </summary>
	internal static unsafe void EraseSubtree(std.sr* d, std.tx._Node* _Rootnode)
	{
		std.tx._Node* h = _Rootnode;
		if (*(sbyte*)((nint)((byte*)_Rootnode + 25L)) == 0)
		{
			do
			{
				EraseSubtree(d, (std.tx._Node*)(*(int*)((nint)h + 8L)));
				h = (std.tx._Node*)(*(int*)h);
				std.sj* i = (std.sj*)((nint)((byte*)_Rootnode + 12L));
				TidyVector((std.sk*)i);
				delete(_Rootnode);
				_Rootnode = h;
			}
			while (*(sbyte*)((nint)((byte*)h + 25L)) == 0);
		}
	}

	internal static unsafe std.tx._Node** RootOf(std.sr* d)
	{
		return (std.tx._Node**)(*(int*)((nint)d + 4L) + 4);
	}
}
