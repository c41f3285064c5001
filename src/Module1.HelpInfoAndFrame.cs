/*
 * Keeps a help record with three tiers of brief and detailed help strings and context ids, and
 * picks which tier is in effect. It also holds the native handlers of an explorer frame window
 * that hosts a managed control. The preferred and override setters work out the effective help
 * before they store, so their boolean result tells whether a reader of the Effective functions
 * could see a change. Frame handlers call Default and the managed control reached through
 * ControlOf. NotifyFrameWindow and PreTranslateMessage choose their path by whether the target
 * window belongs to the calling thread. The remaining helpers work on standard-library vectors,
 * trees, a deque and GC handles, laid out in raw memory with 4-byte pointers.
 */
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
	internal static unsafe bool SetPreferredHelp(CmxuHelpInfo* info, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016 helpType, std.wstring* help, uint helpContextID)
	{
		std.wstring* currentDetailedHelp;
		uint currentContextID;
		std.wstring* currentHelp;
		uint currentDetailedContextID;
		bool changed;
		char* helpChars;
		int isDefault;
		// Detailed help uses the string group at 108, 140 and 172 and the ids at 136, 168 and 200.
		if (helpType == __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016.mxHelpTypeDetailed)
		{
			// The override string at 140 wins when byte 69 or int 156 is nonzero. Otherwise the
			// preferred string at 172 is used when int 188 is nonzero, and the base string at 108
			// when it is zero. The store below does not touch 188, so the new text reaches
			// EffectiveDetailedHelp only while 188 is already nonzero and no override applies.
			if (*(byte*)((nint)info + 69L) == 0 && *(int*)((nint)info + 156L) == 0)
			{
				if (*(int*)((nint)info + 188L) != 0)
				{
					currentDetailedHelp = (std.wstring*)((nint)info + 172L);
				}
				else
				{
					currentDetailedHelp = (std.wstring*)((nint)info + 108L);
				}
			}
			else
			{
				currentDetailedHelp = (std.wstring*)((nint)info + 140L);
			}
			// The length comes from offset 16 of the string. A capacity of 8 or more at offset 20
			// means the characters sit behind the pointer at offset 0. A smaller capacity means
			// they sit in the inline buffer at the start of the string.
			uint helpLength = (uint)(*(int*)((nint)help + 16L));
			if (8u <= (uint)(*(int*)((nint)help + 20L)))
			{
				helpChars = (char*)(*(int*)help);
			}
			else
			{
				helpChars = (char*)help;
			}
			// Compare gives 0 when the whole current string equals the incoming characters. Any
			// mismatch in text or length counts as a change, and the id is not checked.
			if (Compare(currentDetailedHelp, 0u, (uint)(*(int*)((nint)currentDetailedHelp + 16L)), helpChars, helpLength) == 0)
			{
				// The id follows the same order as EffectiveDetailedHelpContextID. It does not
				// check byte 69.
				if (*(int*)((nint)info + 156L) != 0)
				{
					currentDetailedContextID = (uint)(*(int*)((nint)info + 168L));
				}
				else if (*(int*)((nint)info + 188L) != 0)
				{
					currentDetailedContextID = (uint)(*(int*)((nint)info + 200L));
				}
				else
				{
					currentDetailedContextID = (uint)(*(int*)((nint)info + 136L));
				}
				// For example, with equal text and a current id of 5, a new id of 5 gives false
				// and a new id of 7 gives true.
				changed = currentDetailedContextID != helpContextID;
			}
			else
			{
				changed = true;
			}
			// An offset of 0 and a count of uint.MaxValue copy the whole incoming string into the
			// preferred slot, replacing what was there.
			Assign((std.wstring*)((nint)info + 172L), help, 0u, uint.MaxValue);
			*(int*)((nint)info + 200L) = (int)helpContextID;
		}
		else
		{
			// Brief help uses the override at 36 when byte 69 or int 52 is nonzero. Otherwise it
			// uses the preferred string at 72 when int 88 is nonzero, or the base string at offset
			// 0. Int 88 is not set here.
			if (*(byte*)((nint)info + 69L) == 0 && *(int*)((nint)info + 52L) == 0)
			{
				if (*(int*)((nint)info + 88L) != 0)
				{
					currentHelp = (std.wstring*)((nint)info + 72L);
				}
				else
				{
					currentHelp = (std.wstring*)info;
				}
			}
			else
			{
				currentHelp = (std.wstring*)((nint)info + 36L);
			}
			// The brief group is compared with StringsEqual instead of the raw Compare used for
			// the detailed group.
			if (StringsEqual(currentHelp, help))
			{
				if (*(int*)((nint)info + 52L) != 0)
				{
					currentContextID = (uint)(*(int*)((nint)info + 64L));
				}
				else if (*(int*)((nint)info + 88L) != 0)
				{
					currentContextID = (uint)(*(int*)((nint)info + 100L));
				}
				else
				{
					currentContextID = (uint)(*(int*)((nint)info + 28L));
				}
				changed = currentContextID != helpContextID;
			}
			else
			{
				changed = true;
			}
			Assign((std.wstring*)((nint)info + 72L), help, 0u, uint.MaxValue);
			*(int*)((nint)info + 100L) = (int)helpContextID;
			// The byte at 104 becomes 1 only for the default type and 0 for every other type
			// outside the detailed one.
			isDefault = (helpType == __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016.mxHelpTypeDefault ? 1 : 0);
			*(sbyte*)((nint)info + 104L) = (sbyte)isDefault;
		}
		return changed;
	}

	/// <summary>
	/// Same as SetPreferredHelp, but it stores into the slots at 140/168 and 36/64, which take
	/// precedence in EffectiveDetailedHelp/EffectiveDetailedHelpContextID and
	/// EffectiveHelp/EffectiveHelpContextID. The flag goes to 68.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool SetOverrideHelp(CmxuHelpInfo* info, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016 helpType, std.wstring* help, uint helpContextID)
	{
		std.wstring* currentDetailedHelp;
		uint currentContextID;
		std.wstring* currentHelp;
		uint currentDetailedContextID;
		bool changed;
		char* helpChars;
		int isDefault;
		if (helpType == __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016.mxHelpTypeDetailed)
		{
			// The current value is chosen exactly as in SetPreferredHelp, so both setters report
			// changes against the same effective help.
			if (*(byte*)((nint)info + 69L) == 0 && *(int*)((nint)info + 156L) == 0)
			{
				if (*(int*)((nint)info + 188L) != 0)
				{
					currentDetailedHelp = (std.wstring*)((nint)info + 172L);
				}
				else
				{
					currentDetailedHelp = (std.wstring*)((nint)info + 108L);
				}
			}
			else
			{
				currentDetailedHelp = (std.wstring*)((nint)info + 140L);
			}
			uint helpLength = (uint)(*(int*)((nint)help + 16L));
			if (8u <= (uint)(*(int*)((nint)help + 20L)))
			{
				helpChars = (char*)(*(int*)help);
			}
			else
			{
				helpChars = (char*)help;
			}
			if (Compare(currentDetailedHelp, 0u, (uint)(*(int*)((nint)currentDetailedHelp + 16L)), helpChars, helpLength) == 0)
			{
				if (*(int*)((nint)info + 156L) != 0)
				{
					currentDetailedContextID = (uint)(*(int*)((nint)info + 168L));
				}
				else if (*(int*)((nint)info + 188L) != 0)
				{
					currentDetailedContextID = (uint)(*(int*)((nint)info + 200L));
				}
				else
				{
					currentDetailedContextID = (uint)(*(int*)((nint)info + 136L));
				}
				changed = currentDetailedContextID != helpContextID;
			}
			else
			{
				changed = true;
			}
			// Writing the override slot does not set int 156. The new text takes precedence only
			// while 156 or byte 69 is already nonzero.
			Assign((std.wstring*)((nint)info + 140L), help, 0u, uint.MaxValue);
			*(int*)((nint)info + 168L) = (int)helpContextID;
		}
		else
		{
			if (*(byte*)((nint)info + 69L) == 0 && *(int*)((nint)info + 52L) == 0)
			{
				if (*(int*)((nint)info + 88L) != 0)
				{
					currentHelp = (std.wstring*)((nint)info + 72L);
				}
				else
				{
					currentHelp = (std.wstring*)info;
				}
			}
			else
			{
				currentHelp = (std.wstring*)((nint)info + 36L);
			}
			if (StringsEqual(currentHelp, help))
			{
				if (*(int*)((nint)info + 52L) != 0)
				{
					currentContextID = (uint)(*(int*)((nint)info + 64L));
				}
				else if (*(int*)((nint)info + 88L) != 0)
				{
					currentContextID = (uint)(*(int*)((nint)info + 100L));
				}
				else
				{
					currentContextID = (uint)(*(int*)((nint)info + 28L));
				}
				changed = currentContextID != helpContextID;
			}
			else
			{
				changed = true;
			}
			// Int 52 is likewise left unchanged. This override applies to EffectiveHelp only while
			// 52 or byte 69 is nonzero.
			Assign((std.wstring*)((nint)info + 36L), help, 0u, uint.MaxValue);
			*(int*)((nint)info + 64L) = (int)helpContextID;
			// The default flag for the override goes to byte 68, separate from the preferred flag
			// at 104.
			isDefault = (helpType == __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016.mxHelpTypeDefault ? 1 : 0);
			*(sbyte*)((nint)info + 68L) = (sbyte)isDefault;
		}
		return changed;
	}

	/// <summary>
	/// The override at 36 wins when byte 69 or int 52 is nonzero. Otherwise the preferred string at
	/// 72 is used when int 88 is nonzero, and the base string at the record's start when it is
	/// zero.
	/// </summary>
	internal static unsafe std.wstring* EffectiveHelp(CmxuHelpInfo* info)
	{
		if (*(byte*)((nint)info + 69L) == 0 && *(int*)((nint)info + 52L) == 0)
		{
			if (*(int*)((nint)info + 88L) != 0)
			{
				return (std.wstring*)((nint)info + 72L);
			}
			return (std.wstring*)info;
		}
		return (std.wstring*)((nint)info + 36L);
	}

	/// <summary>
	/// The id follows a precedence of 52 before 88. It does not check the byte at 69, so it can
	/// disagree with EffectiveHelp when only that byte is set.
	/// </summary>
	internal static unsafe uint EffectiveHelpContextID(CmxuHelpInfo* info)
	{
		if (*(int*)((nint)info + 52L) != 0)
		{
			return (uint)(*(int*)((nint)info + 64L));
		}
		if (*(int*)((nint)info + 88L) != 0)
		{
			return (uint)(*(int*)((nint)info + 100L));
		}
		return (uint)(*(int*)((nint)info + 28L));
	}

	/// <summary>
	/// The detailed counterpart of EffectiveHelp uses byte 69 or int 156 for the override at 140,
	/// int 188 for the preferred string at 172, and falls back to the base at 108.
	/// </summary>
	internal static unsafe std.wstring* EffectiveDetailedHelp(CmxuHelpInfo* info)
	{
		if (*(byte*)((nint)info + 69L) == 0 && *(int*)((nint)info + 156L) == 0)
		{
			if (*(int*)((nint)info + 188L) != 0)
			{
				return (std.wstring*)((nint)info + 172L);
			}
			return (std.wstring*)((nint)info + 108L);
		}
		return (std.wstring*)((nint)info + 140L);
	}

	/// <summary>
	/// Int 156 selects the id at 168 and int 188 selects the id at 200; otherwise the id at 136 is
	/// returned. Byte 69 is not checked.
	/// </summary>
	internal static unsafe uint EffectiveDetailedHelpContextID(CmxuHelpInfo* info)
	{
		if (*(int*)((nint)info + 156L) != 0)
		{
			return (uint)(*(int*)((nint)info + 168L));
		}
		if (*(int*)((nint)info + 188L) != 0)
		{
			return (uint)(*(int*)((nint)info + 200L));
		}
		return (uint)(*(int*)((nint)info + 136L));
	}

	internal static unsafe void ScreenToClient(CWnd* window, tagPOINT* lpPoint)
	{
		// The handle comes from offset 32 of the window object, the same field the frame functions
		// below read as the frame's window.
		ScreenToClient(*(int*)((nint)window + 32L), lpPoint);
	}

	internal static unsafe uint BStrLength(CniBStr* bstr)
	{
		uint pointer = (uint)(*(int*)bstr);
		// A zero pointer gives a length of 0 without calling SysStringLen.
		if (pointer != 0)
		{
			return SysStringLen(pointer);
		}
		return 0u;
	}

	internal static unsafe CniInStream* ReadInteger(CniInStream* stream, int* value)
	{
		// The stream handle at offset 4 and the byte order stored at 24 are passed on. The stream
		// is returned so reads can be chained.
		StreamReadInt(*(int*)((nint)stream + 4L), (CniStreamBase.ByteOrder)(*(int*)((nint)stream + 24L)), value);
		return stream;
	}

	internal static unsafe CniInStream* ReadLong(CniInStream* stream, int* value)
	{
		StreamReadLong(*(int*)((nint)stream + 4L), (CniStreamBase.ByteOrder)(*(int*)((nint)stream + 24L)), value);
		return stream;
	}

	/// <summary>
	/// The four ints are copied in RECT order: left, top, right, bottom.
	/// </summary>
	internal static unsafe CniRect* AssignRect(CniRect* rect, tagRECT* other)
	{
		*(int*)rect = *(int*)other;
		*(int*)((nint)rect + 4L) = *(int*)((nint)other + 4L);
		*(int*)((nint)rect + 8L) = *(int*)((nint)other + 8L);
		*(int*)((nint)rect + 12L) = *(int*)((nint)other + 12L);
		return rect;
	}

	/// <summary>
	/// dx moves left and right, and dy moves top and bottom. For example, (1,2,5,6) offset by
	/// (10,20) becomes (11,22,15,26).
	/// </summary>
	internal static unsafe void OffsetRect(CniRect* rect, CniSize* offset)
	{
		int dx;
		int dy = *(int*)((nint)offset + 4L);
		dx = *(int*)offset;
		*(int*)rect = *(int*)rect + dx;
		*(int*)((nint)rect + 4L) = *(int*)((nint)rect + 4L) + dy;
		*(int*)((nint)rect + 8L) = *(int*)((nint)rect + 8L) + dx;
		*(int*)((nint)rect + 12L) = *(int*)((nint)rect + 12L) + dy;
	}

	internal static unsafe void OffsetRect(CniRect* rect, int cx, int cy)
	{
		*(int*)rect = *(int*)rect + cx;
		*(int*)((nint)rect + 4L) = *(int*)((nint)rect + 4L) + cy;
		*(int*)((nint)rect + 8L) = *(int*)((nint)rect + 8L) + cx;
		*(int*)((nint)rect + 12L) = *(int*)((nint)rect + 12L) + cy;
	}

	internal static unsafe void InitializeFrameWindows()
	{
		// DestroyFrameWindows is registered with _atexit_m so it runs at exit and does not need an
		// explicit call.
		_atexit_m((delegate*<void>)(&DestroyFrameWindows));
	}

	internal static unsafe AFX_MSGMAP* GetExplorerFrameMessageMap(CmxuExplorerFrame* frame)
	{
		return GetExplorerFrameThisMessageMap();
	}

	internal static unsafe void DestroyMap(std.se* map)
	{
		// Each DestroyMap overload releases a map by destroying its underlying tree type.
		DestroyTree((std.so*)map);
	}

	internal static unsafe void DestroyMap(std.sf* map)
	{
		DestroyTree((std.sr*)map);
	}

	internal static unsafe void DestroyMap(std.sg* map)
	{
		DestroyTree((std.su*)map);
	}

	internal static unsafe void PostToActiveFrame()
	{
		HWND__* window = GetActiveFrameWindow();
		if (window != null)
		{
			// This is a fire-and-forget post with zero arguments. Nothing happens when there is no
			// active frame.
			PostMessageW(window, 1134u, 0u, 0);
		}
	}

	internal static unsafe void SendActiveItemToFrame(ImxItemUI** activeItem)
	{
		HWND__* window = GetActiveFrameWindow();
		if (window != null)
		{
			// The send is synchronous, so the item pointer passed as lParam only needs to stay
			// valid until SendMessageW returns.
			SendMessageW(window, 1130u, 0u, activeItem);
		}
	}

	internal static unsafe void DestroyItemViewInfo(CmxuExplorerFrame.ItemViewInfo* info)
	{
		NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)info);
	}

	internal static unsafe int egl(CmxuExplorerFrame* frame, uint wParam, int lParam)
	{
		return 0;
	}

	internal static unsafe int egm(CmxuExplorerFrame* frame, uint wParam, int lParam)
	{
		return 1;
	}

	internal static unsafe void OnHandleRecreated(CmxuExplorerFrame* frame, object sender, EventArgs args)
	{
		// The handle is read before Detach, and the same frame object is then attached again to
		// that same handle.
		HWND__* window = (HWND__*)(*(int*)((nint)frame + 32L));
		Detach((CWnd*)frame);
		Attach((CWnd*)frame, window);
	}

	internal static unsafe int NotifyFrameWindow(HWND__* wnd, int lParam)
	{
		// A window on the calling thread gets a synchronous SendMessageW. A window on another
		// thread gets PostMessageW, so this call does not wait for that thread. The lParam value
		// is passed on as wParam, and the function returns 1 in both cases.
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
	internal static unsafe int FrameOnMouseActivate(CmxuExplorerFrame* frame, CWnd* pDesktopWnd, uint nHitTest, uint message)
	{
		activeFrameWindow = *(int*)((nint)frame + 32L);
		int result = Default((CWnd*)frame);
		ControlOf(frame).CloseMenus();
		return result;
	}

	internal static unsafe void FrameOnSize(CmxuExplorerFrame* frame, uint nType, int cx, int cy)
	{
		Default((CWnd*)frame);
	}

	internal static unsafe HWND__* egz(CmxuExplorerFrame* frame)
	{
		// A nonzero byte at 384 gives null. Otherwise the value at offset -84 is returned, which
		// lies before the frame pointer that was passed in.
		if (*(byte*)((nint)frame + 384L) != 0)
		{
			return null;
		}
		return (HWND__*)(*(int*)((nint)frame - 84L));
	}

	/// <summary>
	/// Clears the bytes at 387 and 621.
	/// </summary>
	internal static unsafe void eha(CmxuExplorerFrame* frame)
	{
		*(sbyte*)((nint)frame + 387L) = 0;
		*(sbyte*)((nint)frame + 621L) = 0;
	}

	internal static unsafe int IsMenuShown()
	{
		HWND__* window = GetActiveFrameWindow();
		if (window == null)
		{
			// A fixed negative code is returned when there is no active frame.
			return -2147467259;
		}
		// The reply is inverted: a zero reply maps to 1, and any nonzero reply maps to 0.
		return SendMessageW(window, 1141u, 0u, 0) == 0 ? 1 : 0;
	}

	internal static unsafe int FrameOnIsMenuShown(CmxuExplorerFrame* frame, uint wParam, int lParam)
	{
		return (ControlOf(frame).IsMenuShown() ? 1 : 0);
	}

	internal static unsafe int FrameOnEraseBackground(CmxuExplorerFrame* frame, CDC* pDC)
	{
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool PreTranslateMessage(tagMSG* msg)
	{
		CmxuExplorerFrame.PretranslateMsgInfo* block;
		HWND__* window = GetActiveFrameWindow();
		if (window == null)
		{
			// With no window, ControlPreTranslateMessage still runs, with a zero frame pointer.
			return ControlPreTranslateMessage(null, msg, false);
		}
		CmxuExplorerFrame.PretranslateMsgInfo* eventHandle;
		CWnd* frame;
		CmxuExplorerFrame.PretranslateMsgInfo* referenceCount;
		uint message;
		// On the window's own thread the frame object is looked up directly. No cross-thread
		// handshake is needed.
		if (GetWindowThreadProcessId(window, 0) == GetCurrentThreadId())
		{
			frame = FromHandle(window);
			// While the control reports an open menu, the message is not pre-translated here.
			if (ControlOf((CmxuExplorerFrame*)frame) != null && ControlOf((CmxuExplorerFrame*)frame).IsMenuShown())
			{
				return false;
			}
			return ControlPreTranslateMessage((CmxuExplorerFrame*)frame, msg, false);
		}
		// The message field sits at offset 4 of MSG, and wParam sits at 8.
		message = (uint)(*(int*)((nint)msg + 4L));
		// Across threads, only message values 256 and 260 are forwarded. Every other message
		// returns false.
		if (message == 256 || message == 260)
		{
			// A wParam that isalead byte of a double-byte character is not forwarded.
			if (isleadbyte(*(int*)((nint)msg + 8L)) == 0)
			{
				// The 16-byte block holds the MSG pointer at 0, an event at 4, a result byte at 8
				// that starts at 1, and a reference count at 12 that starts at 2.
				block = (CmxuExplorerFrame.PretranslateMsgInfo*)@new(16u);
				*(int*)block = (int)msg;
				eventHandle = (CmxuExplorerFrame.PretranslateMsgInfo*)((nint)block + 4L);
				*(int*)eventHandle = CreateEventW(0, 0, 0, 0);
				*(sbyte*)((nint)block + 8L) = 1;
				referenceCount = (CmxuExplorerFrame.PretranslateMsgInfo*)((nint)block + 12L);
				*(int*)referenceCount = 2;
				// The block pointer travels to the window's thread as lParam of message 1135.
				PostMessageW(window, 1135u, 0u, block);
				// The wait lasts at most 500 ms. If nothing has written the result byte by then,
				// its starting value of 1 makes the result true.
				NiMsgWaitForObjects2((void**)eventHandle, 1u, 500u);
				bool result = *(byte*)((nint)block + 8L) != 0;
				// This thread frees the event and the block only when its own decrement reaches
				// zero. While another holder's reference remains, the memory is left alone.
				if (InterlockedDecrement((int*)referenceCount) == 0)
				{
					CloseHandle(*(int*)eventHandle);
					delete(block);
				}
				return result;
			}
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool FramePreTranslateMessage(CmxuExplorerFrame* frame, tagMSG* msg, [MarshalAs(UnmanagedType.U1)] bool onlyThisThread)
	{
		// The menu check works as in PreTranslateMessage, and onlyThisThread is passed through
		// unchanged.
		if (ControlOf(frame) != null && ControlOf(frame).IsMenuShown())
		{
			return false;
		}
		return ControlPreTranslateMessage(frame, msg, onlyThisThread);
	}

	internal static unsafe void FrameOnWindowPosChanging(CmxuExplorerFrame* frame, tagWINDOWPOS* lpwndpos)
	{
		// The flags field of WINDOWPOS sits at offset 24. The bit with value 256 is cleared after
		// Default has run, so the caller sees the flags with that bit cleared.
		Default((CWnd*)frame);
		*(int*)((nint)lpwndpos + 24L) = *(int*)((nint)lpwndpos + 24L) & -257;
	}

	internal static unsafe uint FrameOnGetDlgCode(CmxuExplorerFrame* frame)
	{
		return 4u;
	}

	internal static unsafe int FrameOnSetCursor(CmxuExplorerFrame* frame, CWnd* pWnd, uint nHitTest, uint message)
	{
		// While either counter is positive, a system cursor is forced. The second counter exempts
		// the window whose handle equals busyExemptWindow.
		if (busyCount > 0 || (windowBusyCount > 0 && *(HWND__**)((nint)frame + 32L) != busyExemptWindow))
		{
			// LoadCursorW with a zero instance loads a predefined system cursor. Returning 1 stops
			// Default from setting a different one.
			SetCursor(LoadCursorW(0, 32514));
			return 1;
		}
		return Default((CWnd*)frame);
	}

	internal static unsafe int FrameOnForwardMessage(CmxuExplorerFrame* frame, uint wParam, int lParam)
	{
		// The value at offset 340 and lParam go to ControlPreProcessMessage. wParam is not used.
		return (ControlPreProcessMessage(*(int*)((nint)frame + 340L), lParam) ? 1 : 0);
	}

	/// <summary>
	/// The pseudo handle of the current thread is duplicated into a real handle. The handle is
	/// written through lParam, and the caller must close it.
	/// </summary>
	internal static unsafe int DuplicateThreadHandle(CmxuExplorerFrame* frame, uint wParam, int lParam)
	{
		void* process = GetCurrentProcess();
		// lParam is used as the address that receives the duplicated handle.
		DuplicateHandle(process, GetCurrentThread(), process, lParam, 0u, 0, 2u);
		return 1;
	}

	internal static unsafe int CanCloseFrame(CmxuExplorerFrame* frame)
	{
		return (CanClosePanes(frame) ? 1 : 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsBusy()
	{
		// Unlike FrameOnSetCursor, this check makes no exemption for busyExemptWindow.
		return busyCount > 0 || windowBusyCount > 0;
	}

	internal static unsafe void OnMenuOpened(CmxuExplorerFrame* frame, object sender, EventArgs args)
	{
	}

	internal static unsafe void OnMenuClosed(CmxuExplorerFrame* frame, object sender, EventArgs args)
	{
	}

	internal static unsafe void OnToolClicked(CmxuExplorerFrame* frame, object sender, EventArgs args)
	{
		// The sender is cast to ToolInfo, so a sender of any other type throws
		// InvalidCastException.
		var tool = (NationalInstruments.SignalExpress.UI.ToolInfo)sender;
		SendToolCommand(*(int*)((nint)frame + 32L), tool);
	}

	internal static unsafe void UpdateAndRefreshFrame(CmxuExplorerFrame* frame)
	{
		// The window is updated before the managed views, tools and status bar are refreshed.
		UpdateWindow((CWnd*)frame);
		RefreshFrame(frame);
	}

	internal static unsafe void OnViewClosed(CmxuExplorerFrame* frame, object sender, NationalInstruments.SignalExpress.UI.EventArgsWithView args)
	{
		CloseView(frame, args.View);
	}

	internal static unsafe void OnLayoutChanged(CmxuExplorerFrame* frame, object sender, EventArgs args)
	{
		RefreshFrame(frame);
	}

	internal static unsafe void OnViewActivated(CmxuExplorerFrame* frame, object sender, NationalInstruments.SignalExpress.UI.EventArgsWithView args)
	{
		ActivateView(frame, args.View);
	}

	internal static unsafe void DestroyVector(std.sj* vector)
	{
		TidyVector((std.sk*)vector);
	}

	internal static unsafe void RefreshFrame(CmxuExplorerFrame* frame)
	{
		// Nothing is refreshed unless int 496 and byte 739 are both nonzero.
		if (*(int*)((nint)frame + 496L) != 0 && *(byte*)((nint)frame + 739L) != 0)
		{
			// BeginChanges and EndChanges with the same type 2 bracket the three refresh calls, so
			// the control sees them as one batch.
			ControlOf(frame).BeginChanges((NationalInstruments.SignalExpress.UI.BeginChangeType)2);
			RefreshViews(frame);
			RefreshTools(frame);
			RefreshStatusBar(frame);
			ControlOf(frame).EndChanges((NationalInstruments.SignalExpress.UI.BeginChangeType)2);
		}
	}

	internal static int ShowView(int show, _mxViewID viewID)
	{
		// The same fixed negative code is returned whatever the arguments are.
		return -2147467263;
	}

	internal static unsafe int SetCanClosePanes(int canClose)
	{
		CmxuExplorerFrame* frame;
		HWND__* window = GetActiveFrameWindow();
		// Only the thread that owns the active frame window can change the flag. Calls from other
		// threads, or calls where no frame is found, return a negative code.
		if (GetWindowThreadProcessId(window, 0) == GetCurrentThreadId())
		{
			frame = (CmxuExplorerFrame*)FromHandle(window);
			if (frame != null)
			{
				ControlOf(frame).CanClosePanes = canClose != 0;
				return 0;
			}
		}
		return -2147467259;
	}

	/// <summary>
	/// itemID is not used. The result is 0 whether or not the view was found.
	/// </summary>
	internal static unsafe int HideView(__MIDL___MIDL_itf_niim_0000_0000_0001* itemID, _mxViewID viewID)
	{
		CmxuExplorerFrame* frame;
		NationalInstruments.SignalExpress.UI.ViewInfo view = null;
		frame = GetActiveFrame();
		if (frame != null && ControlOf(frame).FindView(ToNETmxViewID(viewID), out view))
		{
			ControlOf(frame).HideView(view);
		}
		return 0;
	}

	internal static unsafe int PinView(__MIDL___MIDL_itf_niim_0000_0000_0001* itemID, _mxViewID viewID, int pin)
	{
		CmxuExplorerFrame* frame;
		NationalInstruments.SignalExpress.UI.ViewInfo view = null;
		frame = GetActiveFrame();
		if (frame != null && ControlOf(frame).FindView(ToNETmxViewID(viewID), out view))
		{
			// A nonzero pin pins the view, and zero switches it to auto-hide. The result is always
			// 0.
			if (pin != 0)
			{
				ControlOf(frame).PinView(view);
			}
			else
			{
				ControlOf(frame).AutoHideView(view);
			}
		}
		return 0;
	}

	internal static unsafe int ShowToolTip(int show, int x, int y, char* title, char* text, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0031 type, HICON__* icon)
	{
		var frame = GetActiveFrame();
		if (frame != null)
		{
			if (show != 0)
			{
				// An index of -1 is kept for every type other than the icon type. Only icons are
				// added to the shared image list first.
				var index = -1;
				if (type == __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0031.mxToolTipImageIcon)
				{
					var handle = new System.IntPtr(icon);
					index = NationalInstruments.SignalExpress.Shared.SharedImageList.AddIcon(ControlOf(frame).ImageList, handle);
				}
				ControlOf(frame).ShowToolTip(x, y, ToNETString(title), ToNETString(text), ImageTypeConvert(type), index);
			}
			else
			{
				ControlOf(frame).HideToolTip();
			}
		}
		// The result is 0 even when no frame is active.
		return 0;
	}

	/// <summary>
	/// Unlike HideView and PinView, this reports a negative code when the frame or the view is
	/// missing.
	/// </summary>
	internal static unsafe int UpdateViewOptions(_mxViewID viewID, int canClose, int canFloat, int canPin)
	{
		CmxuExplorerFrame* frame;
		NationalInstruments.SignalExpress.UI.ViewInfo view = null;
		frame = GetActiveFrame();
		if (frame != null)
		{
			if (ControlOf(frame).FindView(ToNETmxViewID(viewID), out view))
			{
				ControlOf(frame).UpdateViewOptions(view, canClose != 0, canFloat != 0, canPin != 0);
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

	internal static unsafe void DestroyStatusBarTextInfo(CmxuExplorerFrame.StatusBarTextInfo* info)
	{
		NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)info);
	}

	internal static unsafe uint Find(std.wstring* text, char* pointer, uint offset)
	{
		char* end = pointer;
		// Scans to the terminating zero to get the length. An empty string gives a count of 0, and
		// "ab" gives 2.
		if (*pointer != '\0')
		{
			do
			{
				end++;
			}
			while (*end != '\0');
		}
		uint count = (uint)(end - pointer);
		return Find(text, pointer, offset, count);
	}

	internal static unsafe CmxuExplorerFrame.delegate_proxy_type get_proxy(msclr.delegate_map.@internal.delegate_proxy_factory* factory, CmxuExplorerFrame* pNativeTarget)
	{
		// The proxy is created on first use and kept in the GC handle at offset 4. Later calls
		// return that same object, and pNativeTarget is then ignored.
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((nint)factory + 4L));
		if (handle.Target == null)
		{
			handle.Target = new CmxuExplorerFrame.delegate_proxy_type(pNativeTarget);
		}
		return (CmxuExplorerFrame.delegate_proxy_type)handle.Target;
	}

	internal static unsafe void TidyWindowVector(std.si* vector)
	{
		// The vector stores first, last and end pointers at 0, 4 and 8. Storage is freed only when
		// it exists, and all three are then zeroed, so repeated calls leave an empty vector.
		if (*(int*)vector != 0)
		{
			OrphanAll((std._Container_base0*)vector);
			delete(*(int*)vector);
		}
		*(int*)vector = 0;
		*(int*)((nint)vector + 4L) = 0;
		*(int*)((nint)vector + 8L) = 0;
	}

	internal static unsafe std.si* AssignWindowVector(std.si* vector, std.si* right)
	{
		// Self-assignment is skipped, so the source's storage is never freed while it is being
		// read.
		if (vector != right)
		{
			OrphanAll((std._Container_base0*)vector);
			int first;
			int rightFirst;
			HWND__** rightMiddle;
			int rightSize;
			uint byteCount;
			HWND__** source;
			int size;
			int rightLast = *(int*)((nint)right + 4L);
			rightFirst = *(int*)right;
			rightSize = rightLast - rightFirst >> 2;
			if (rightSize == 0)
			{
				Clear(vector);
			}
			else
			{
				first = *(int*)vector;
				size = *(int*)((nint)vector + 4L) - first >> 2;
				// When the source fits in the current size, it is moved over the front, and last
				// becomes first plus the source count times 4 bytes.
				if ((uint)rightSize <= (uint)size)
				{
					source = (HWND__**)rightFirst;
					// Shifting right and then left by 2 rounds the byte span down to whole 4-byte
					// handles.
					memmove(first, (void*)source, (uint)(int)(rightLast - (nint)source >> 2 << 2));
					*(int*)((nint)vector + 4L) = (*(int*)((nint)right + 4L) - *(int*)right >> 2) * 4 + *(int*)vector;
				}
				else
				{
					uint newSize;
					// When the source fits the capacity but not the size, the first size elements
					// overwrite the existing ones and the rest are appended after last. For
					// example, with size 2, capacity 4 and a source of 3, two handles are copied,
					// one is moved, and last grows by 4 bytes.
					if ((uint)rightSize <= (uint)(*(int*)((nint)vector + 8L) - first >> 2))
					{
						rightMiddle = (HWND__**)(size * 4 + rightFirst);
						CopyWindows(rightFirst, rightMiddle, first);
						HWND__** last = (HWND__**)(*(int*)((nint)vector + 4L));
						byteCount = (uint)(int)((*(int*)((nint)right + 4L) - (nint)rightMiddle >> 2) * 4);
						*(int*)((nint)vector + 4L) = (int)((nint)memmove((void*)last, (void*)rightMiddle, byteCount) + (int)byteCount);
					}
					else
					{
						// Otherwise the old storage is freed, and new storage is allocated for
						// exactly the source count before the copy.
						if (first != 0)
						{
							delete(first);
						}
						newSize = (uint)(*(int*)((nint)right + 4L) - *(int*)right >> 2);
						if (AllocateVector(vector, newSize))
						{
							*(int*)((nint)vector + 4L) = UninitializedCopy(vector, *(int*)right, *(int*)((nint)right + 4L), *(int*)vector);
						}
					}
				}
			}
		}
		return vector;
	}

	/// <summary>
	/// An iterator here is just the raw element pointer, so begin is first and end is last.
	/// </summary>
	internal static unsafe std.rm* BeginOf(std.si* vector, std.rm* result)
	{
		*(int*)result = *(int*)vector;
		return result;
	}

	internal static unsafe std.rm* EndOf(std.si* vector, std.rm* result)
	{
		*(int*)result = *(int*)((nint)vector + 4L);
		return result;
	}

	/// <summary>
	/// Appends one handle. When the value lives inside this vector's own storage, its index is
	/// taken before Reserve may reallocate, and the source is re-read afterwards. Without that,
	/// growth would leave value dangling.
	/// </summary>
	internal static unsafe void PushBackWindow(std.si* vector, HWND__** value)
	{
		uint last = (uint)(*(int*)((nint)vector + 4L));
		// This checks whether value points into the range from first up to last of this same
		// vector.
		if ((uint)value < last && (uint)(*(int*)vector) <= (uint)value)
		{
			nint index = (nint)value - *(int*)vector >> 2;
			if ((int)last == *(int*)((nint)vector + 8L))
			{
				Reserve(vector, 1u);
			}
			HWND__** source = (HWND__**)(index * 4 + *(int*)vector);
			HWND__** slot = (HWND__**)(*(int*)((nint)vector + 4L));
			bool constructed = false;
			try
			{
				// A null slot skips the write, but the size still grows by one element.
				if (slot != null)
				{
					*(int*)slot = *(int*)source;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(slot, slot);
				}
			}
			*(int*)((nint)vector + 4L) = *(int*)((nint)vector + 4L) + 4;
		}
		else
		{
			if ((int)last == *(int*)((nint)vector + 8L))
			{
				Reserve(vector, 1u);
			}
			HWND__** slot = (HWND__**)(*(int*)((nint)vector + 4L));
			bool constructed = false;
			try
			{
				if (slot != null)
				{
					*(int*)slot = *(int*)value;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(slot, slot);
				}
			}
			*(int*)((nint)vector + 4L) = *(int*)((nint)vector + 4L) + 4;
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeGcHandle(gcroot* root)
	{
		// The stored int is turned back into a GCHandle and freed. The root is then zeroed so no
		// stale handle stays behind.
		nint pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	internal static unsafe void PopFront(std.sq* deque)
	{
		uint remaining;
		// The deque keeps the map size at 8, the start offset at 12 and the element count at 16.
		// An empty deque is left unchanged.
		uint count = (uint)(*(int*)((nint)deque + 16L));
		if (count != 0u)
		{
			*(int*)((nint)deque + 12L) = *(int*)((nint)deque + 12L) + 1;
			uint offset = (uint)(*(int*)((nint)deque + 12L));
			// Each map block holds 4 elements, so the offset wraps once it reaches map size times
			// 4. For example, with a map size of 2, an offset of 7 becomes 8 and wraps to 0.
			if ((uint)(*(int*)((nint)deque + 8L) << 2) <= offset)
			{
				*(int*)((nint)deque + 12L) = 0;
			}
			remaining = count - 1u;
			*(int*)((nint)deque + 16L) = (int)remaining;
			// When the last element has been removed, the offset is reset to 0.
			if (remaining == 0)
			{
				*(int*)((nint)deque + 12L) = 0;
			}
		}
	}

	/// <summary>
	/// The head node at offset 4 serves as the end iterator of the tree.
	/// </summary>
	internal static unsafe std.te* EndOf(std.td* tree, std.te* result)
	{
		*(int*)result = *(int*)((nint)tree + 4L);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IteratorsDiffer(std.rp* iterator, std.rp* other)
	{
		// Two iterators are equal only when they hold the same node pointer.
		return *(int*)iterator != *(int*)other;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeGcHandle(auto_gcroot* root)
	{
		nint pointer = new IntPtr(*(int*)root);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		*(int*)root = 0;
	}

	internal static unsafe void Deallocate(std.tl* allocator, HWND__** pointer, uint count)
	{
		// The count is ignored; the whole block is deleted.
		delete(pointer);
	}

	internal static unsafe void EraseSubtree(std.sm* tree, std.tp._Node* root)
	{
		std.tp._Node* node = root;
		// A nonzero byte at 65 marks the sentinel, which ends the walk. The right subtree at
		// offset 8 is erased recursively, while the left chain at offset 0 is followed in the
		// loop. Recursion depth therefore grows only with right links.
		if (*(sbyte*)((byte*)root + 65) == 0)
		{
			do
			{
				EraseSubtree(tree, (std.tp._Node*)(*(int*)((nint)node + 8L)));
				// The left pointer is read before the node is deleted, because the node's memory
				// is gone afterwards.
				node = (std.tp._Node*)(*(int*)node);
				NIIMCleanup((__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)root + 12));
				delete(root);
				root = node;
			}
			while (*(sbyte*)((byte*)node + 65) == 0);
		}
	}

	internal static unsafe std.tp._Node** RootOf(std.sm* tree)
	{
		// The root is the parent slot, at offset 4, of the head node stored at offset 4 of the
		// tree.
		return (std.tp._Node**)(*(int*)((nint)tree + 4L) + 4);
	}

	internal static unsafe void FreeNode(std.tq* holder)
	{
		delete(*(int*)((nint)holder + 4L));
	}

	internal static unsafe CNIIM* ValueOf(std.tp._Node* node)
	{
		return (CNIIM*)((byte*)node + 12);
	}

	internal static unsafe std.ts._Node** RootOf(std.so* tree)
	{
		return (std.ts._Node**)(*(int*)((nint)tree + 4L) + 4);
	}

	internal static unsafe void FreeNode(std.tt* holder)
	{
		delete(*(int*)((nint)holder + 4L));
	}

	internal static unsafe sbyte* ColorOf(std.ts._Node* node)
	{
		// This node type stores left at 0, parent at 4, right at 8, the color byte at 40 and the
		// sentinel byte at 41.
		return (sbyte*)((byte*)node + 40);
	}

	internal static unsafe sbyte* IsNilOf(std.ts._Node* node)
	{
		return (sbyte*)((byte*)node + 41);
	}

	internal static unsafe std.ts._Node** LeftOf(std.ts._Node* node)
	{
		return (std.ts._Node**)node;
	}

	internal static unsafe std.ts._Node** ParentOf(std.ts._Node* node)
	{
		return (std.ts._Node**)((byte*)node + 4);
	}

	internal static unsafe std.ts._Node** RightOf(std.ts._Node* node)
	{
		return (std.ts._Node**)((byte*)node + 8);
	}

	internal static unsafe void Deallocate(std.tu* allocator, std.ts._Node* pointer, uint count)
	{
		delete(pointer);
	}

	internal static unsafe std.tm* DequeBegin(std.sq* deque, std.tm* result)
	{
		// The iterator takes the pointer at offset 0 of the deque and the current start offset.
		// Its field at 4 is zeroed.
		uint offset = (uint)(*(int*)((nint)deque + 12L));
		*(int*)((nint)result + 4L) = 0;
		*(int*)result = *(int*)deque;
		*(int*)((nint)result + 8L) = (int)offset;
		return result;
	}

	/// <summary>
	/// Same erase pattern as EraseSubtree, with the sentinel byte at 25. Each node's payload at 12
	/// is released before the node is deleted.
	/// </summary>
	internal static unsafe void EraseSubtree(std.sr* tree, std.tx._Node* root)
	{
		std.tx._Node* node = root;
		if (*(sbyte*)((byte*)root + 25) == 0)
		{
			do
			{
				// The right side is handled recursively and the left side iteratively, as in the
				// other EraseSubtree.
				EraseSubtree(tree, (std.tx._Node*)(*(int*)((nint)node + 8L)));
				node = (std.tx._Node*)(*(int*)node);
				std.sj* value = (std.sj*)((byte*)root + 12);
				TidyVector((std.sk*)value);
				delete(root);
				root = node;
			}
			while (*(sbyte*)((byte*)node + 25) == 0);
		}
	}

	internal static unsafe std.tx._Node** RootOf(std.sr* tree)
	{
		// As in the other RootOf overloads, the root is read through the head node's parent slot.
		return (std.tx._Node**)(*(int*)((nint)tree + 4L) + 4);
	}
}
