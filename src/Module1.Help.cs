/*
 * Builds notification dispatch records in raw memory, resets and shows help info for the help
 * window's panes, and builds the message maps for the help base, pane and window classes. Each
 * dispatch constructor first calls ConstructBaseDispatch, which zeroes the 12-byte header and
 * copies the 52-byte item id to +12, then writes its own arguments from +64. The help window keeps
 * its help info at +172 and its two pane pointers at +120 and +136; ShowEffectiveHelp and
 * ShowEffectiveDetailedHelp copy the text in effect into a pane's text at +136. The three static
 * maps are built on the first Get call and reused after that.
 */
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// Message map caches: null until their Get method first builds them, then returned on every
    /// later call.
    /// </summary>
    private static AFX_MSGMAP* helpBaseMessageMap;
    private static AFX_MSGMAP* helpPaneMessageMap;
    private static AFX_MSGMAP* helpWndMessageMap;

    /// <summary>
    /// Zeroes the 12-byte header and copies the 52-byte item id to +12.
    /// </summary>
    internal static unsafe void ConstructBaseDispatch(void* dispatch, __MIDL___MIDL_itf_niim_0000_0000_0001* itemID)
    {
        *(CmxuNotifyTarget.BaseDispatch*)dispatch = default;
        *(__MIDL___MIDL_itf_niim_0000_0000_0001*)((byte*)dispatch + 12) = *itemID;
    }

    /// <summary>
    /// The selected flag at +64 ends exactly at the struct's 68-byte size.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.NotifyDelayedSelectedDispatch* ConstructNotifyDelayedSelectedDispatch(CmxuNotifyTarget.NotifyDelayedSelectedDispatch* dispatch, __MIDL___MIDL_itf_niim_0000_0000_0001* itemID, int selected)
    {
        ConstructBaseDispatch(dispatch, itemID);
        *(int*)((byte*)dispatch + 64) = selected;
        return dispatch;
    }

    /// <summary>
    /// The arguments are not stored in parameter order: first goes to +64, third to +68 and second
    /// to +72, filling bytes 64 to 75 of the 76-byte struct.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.NotifyUpdateUIDispatch* ConstructNotifyUpdateUIDispatch(CmxuNotifyTarget.NotifyUpdateUIDispatch* dispatch, __MIDL___MIDL_itf_niim_0000_0000_0001* itemID, uint first, int second, uint third)
    {
        ConstructBaseDispatch(dispatch, itemID);
        *(int*)((byte*)dispatch + 64) = (int)first;
        *(int*)((byte*)dispatch + 72) = second;
        *(int*)((byte*)dispatch + 68) = (int)third;
        return dispatch;
    }

    /// <summary>
    /// Five ints at +64, +68, +72, +76 and +80 fill the 84-byte struct.
    /// </summary>
    internal static unsafe CmxuNotifyTarget.NotifyUpdateItemViewsDispatch* ConstructNotifyUpdateItemViewsDispatch(CmxuNotifyTarget.NotifyUpdateItemViewsDispatch* dispatch, __MIDL___MIDL_itf_niim_0000_0000_0001* itemID, int first, int second, uint third, uint fourth, uint fifth)
    {
        ConstructBaseDispatch(dispatch, itemID);
        *(int*)((byte*)dispatch + 64) = first;
        *(int*)((byte*)dispatch + 68) = second;
        *(int*)((byte*)dispatch + 72) = (int)third;
        *(int*)((byte*)dispatch + 76) = (int)fourth;
        *(int*)((byte*)dispatch + 80) = (int)fifth;
        return dispatch;
    }

    internal static unsafe CmxuNotifyTarget.NotifySetActiveHelpDispatch* ConstructNotifySetActiveHelpDispatch(CmxuNotifyTarget.NotifySetActiveHelpDispatch* dispatch, __MIDL___MIDL_itf_niim_0000_0000_0001* itemID, int active, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016 helpType, std.wstring* help, uint helpContextID)
    {
        ConstructBaseDispatch(dispatch, itemID);
        *(int*)((byte*)dispatch + 64) = active;
        *(__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016*)((byte*)dispatch + 68) = helpType;
        *(std.wstring*)((byte*)dispatch + 72) = default;
        // The string at +72 is zeroed first so Assign starts from an empty string rather than
        // leftover bytes; position 0 with count uint.MaxValue takes the whole source text.
        Assign((std.wstring*)((byte*)dispatch + 72), help, 0u, uint.MaxValue);
        *(int*)((byte*)dispatch + 100) = (int)helpContextID;
        return dispatch;
    }

    internal static unsafe CmxuNotifyTarget.NotifySetActiveViewHelpDispatch* ConstructNotifySetActiveViewHelpDispatch(CmxuNotifyTarget.NotifySetActiveViewHelpDispatch* dispatch, __MIDL___MIDL_itf_niim_0000_0000_0001* itemID, _mxViewID viewID, int active, __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016 helpType, std.wstring* help, uint helpContextID)
    {
        // Layout: 20-byte view id at +64 to +83, active at +84, help type at +88, the string at
        // +92 to +119, and the context id at +120, ending the 124-byte struct.
        ConstructBaseDispatch(dispatch, itemID);
        *(_mxViewID*)((byte*)dispatch + 64) = viewID;
        *(int*)((byte*)dispatch + 84) = active;
        *(__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016*)((byte*)dispatch + 88) = helpType;
        *(std.wstring*)((byte*)dispatch + 92) = default;
        Assign((std.wstring*)((byte*)dispatch + 92), help, 0u, uint.MaxValue);
        *(int*)((byte*)dispatch + 120) = (int)helpContextID;
        return dispatch;
    }

    /// <summary>
    /// Empties the six strings and zeroes their ids and the flag bytes.
    /// </summary>
    internal static unsafe void ClearHelpInfo(CmxuHelpInfo* info)
    {
        // Each string is 28 bytes and is followed by its id at +28; for the string at 36 that id
        // sits at 64. The flag bytes fill the gaps: +32 comes after the id at 28, +68 and +69
        // after the id at 64, and +104 after the id at 100. The last id, at 200, ends the 204-byte
        // struct.
        std.wstring empty = default;
        foreach (int offset in new[] { 0, 36, 72, 108, 140, 172 })
        {
            // Each string is emptied through Assign from a default (empty) string, while its id is
            // zeroed directly.
            Assign((std.wstring*)((byte*)info + offset), &empty, 0u, uint.MaxValue);
            *(int*)((byte*)info + offset + 28) = 0;
        }
        *((byte*)info + 32) = 0;
        *((byte*)info + 68) = 0;
        *((byte*)info + 69) = 0;
        *((byte*)info + 104) = 0;
    }

    /// <summary>
    /// The first pane shows the first help text in effect.
    /// </summary>
    internal static unsafe void ShowEffectiveHelp(CmxuItemHelpWnd* window)
    {
        // Needs the first pane pointer at +120 to be set. The text comes from the help info at
        // +172 and goes to the pane's text field at +136.
        byte* pane = *(byte**)((byte*)window + 120);
        Assign((std.wstring*)(pane + 136), EffectiveHelp((CmxuHelpInfo*)((byte*)window + 172)), 0u, uint.MaxValue);
    }

    /// <summary>
    /// The second pane shows the detailed help text in effect.
    /// </summary>
    internal static unsafe void ShowEffectiveDetailedHelp(CmxuItemHelpWnd* window)
    {
        // Same as ShowEffectiveHelp, but for the second pane pointer at +136 and the detailed
        // text.
        byte* pane = *(byte**)((byte*)window + 136);
        Assign((std.wstring*)(pane + 136), EffectiveDetailedHelp((CmxuHelpInfo*)((byte*)window + 172)), 0u, uint.MaxValue);
    }

    internal static unsafe void Repaint(CmxuItemHelpWnd* window)
    {
        // A null rectangle invalidates the whole client area, and the final 1 asks for the
        // background to be erased when it is repainted.
        InvalidateRect(*(HWND__**)((byte*)window + 32), null, 1);
    }

    /// <summary>
    /// Stores the pane's arrow direction at +164; redraw invalidates the pane.
    /// </summary>
    internal static unsafe void SetArrowDirection(CmxuItemHelpPane* pane, [MarshalAs(UnmanagedType.U1)] bool down, [MarshalAs(UnmanagedType.U1)] bool redraw)
    {
        *((byte*)pane + 164) = (byte)(down ? 1 : 0);
        // With redraw false only the stored byte changes, and the pane keeps its old arrow until
        // something else repaints it.
        if (redraw)
        {
            InvalidateRect(*(HWND__**)((byte*)pane + 32), null, 1);
        }
    }

    internal static unsafe void HideHelpWindow(CmxuItemHelpBase* window)
    {
        // 0 is SW_HIDE, so the window is hidden but not destroyed.
        ShowWindow(*(HWND__**)((byte*)window + 32), 0);
    }

    internal static unsafe AFX_MSGMAP* GetHelpBaseThisMessageMap()
    {
        if (helpBaseMessageMap == null)
        {
            // 0x0014 is WM_ERASEBKGND, 0x004E is WM_NOTIFY, 0x0018 is WM_SHOWWINDOW and 0x0007 is
            // WM_SETFOCUS. Each entry's nSig must match its handler's parameter list.
            helpBaseMessageMap = NewMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 0x0014u, nSig = AfxSig.bD, pfn = (delegate*<CmxuItemHelpBase*, CDC*, int>)&HelpBaseOnEraseBackground },
                new AFX_MSGMAP_ENTRY { nMessage = 0x004Eu, nSig = AfxSig.vNMHDRpl, pfn = (delegate*<CmxuItemHelpBase*, tagNMHDR*, int*, void>)&HelpBaseOnNotify },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0018u, nSig = AfxSig.vbh, pfn = (delegate*<CmxuItemHelpBase*, int, uint, void>)&HelpBaseOnShowWindow },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0007u, nSig = AfxSig.vW, pfn = (delegate*<CmxuItemHelpBase*, CWnd*, void>)&HelpBaseOnSetFocus });
        }
        return helpBaseMessageMap;
    }

    internal static unsafe AFX_MSGMAP* GetHelpPaneThisMessageMap()
    {
        if (helpPaneMessageMap == null)
        {
            // The pane map handles only WM_NOTIFY, so a notification sent to a pane's window goes
            // to HelpPaneOnNotify.
            helpPaneMessageMap = NewMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 0x004Eu, nSig = AfxSig.vNMHDRpl, pfn = (delegate*<CmxuItemHelpPane*, tagNMHDR*, int*, void>)&HelpPaneOnNotify });
        }
        return helpPaneMessageMap;
    }

    internal static unsafe AFX_MSGMAP* GetHelpWndThisMessageMap()
    {
        if (helpWndMessageMap == null)
        {
            // 0x0005 is WM_SIZE, and it is followed by the erase-background and show-window
            // handlers specific to the help window.
            helpWndMessageMap = NewMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 0x0005u, nSig = AfxSig.vwii, pfn = (delegate*<CmxuItemHelpWnd*, uint, int, int, void>)&HelpWndOnSize },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0014u, nSig = AfxSig.bD, pfn = (delegate*<CmxuItemHelpWnd*, CDC*, int>)&HelpWndOnEraseBackground },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0018u, nSig = AfxSig.vbh, pfn = (delegate*<CmxuItemHelpWnd*, int, uint, void>)&HelpWndOnShowWindow });
        }
        return helpWndMessageMap;
    }
}
