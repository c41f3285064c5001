// Stand-in for MFC: CWnd and CDC, message maps and the dispatch of the handler shapes they use,
// FromHandle, Default, Attach, Detach and UpdateWindow.
using System.Runtime.InteropServices;

/// <summary>
/// m_hWnd at +32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct CWnd { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CDC { }

internal unsafe struct AFX_MSGMAP
{
    internal AFX_MSGMAP* pBaseMap;
    internal AFX_MSGMAP_ENTRY* lpEntries;
}

/// <summary>
/// A message, the shape of its handler and the handler; a zero message ends the entries.
/// </summary>
internal unsafe struct AFX_MSGMAP_ENTRY
{
    internal uint nMessage;
    internal AfxSig nSig;
    internal void* pfn;
}

internal enum AfxSig
{
    /// <summary>int (CDC*): WM_ERASEBKGND</summary>
    bD,
    /// <summary>void (NMHDR*, LRESULT*): WM_NOTIFY</summary>
    vNMHDRpl,
    /// <summary>void (BOOL, UINT): WM_SHOWWINDOW</summary>
    vbh,
    /// <summary>void (CWnd*): WM_SETFOCUS</summary>
    vW,
    /// <summary>void (UINT, int, int): WM_SIZE</summary>
    vwii,
    /// <summary>int (CWnd*, UINT, UINT): WM_MOUSEACTIVATE, WM_SETCURSOR</summary>
    iWww,
    /// <summary>void (WINDOWPOS*): WM_WINDOWPOSCHANGING</summary>
    vPOS,
    /// <summary>UINT (): WM_GETDLGCODE</summary>
    wv,
    /// <summary>LRESULT (WPARAM, LPARAM): ON_MESSAGE</summary>
    lwl
}

internal unsafe partial class Module1
{
    internal static AFX_MSGMAP* NewMessageMap(params AFX_MSGMAP_ENTRY[] entries)
    {
        AFX_MSGMAP* map = (AFX_MSGMAP*)@new((uint)sizeof(AFX_MSGMAP));
        map->lpEntries = (AFX_MSGMAP_ENTRY*)@new((uint)((entries.Length + 1) * sizeof(AFX_MSGMAP_ENTRY)));
        for (int index = 0; index < entries.Length; index++)
        {
            map->lpEntries[index] = entries[index];
        }
        return map;
    }

    /// <summary>
    /// Calls the map's handler for the message with the arguments its shape takes from wParam and
    /// lParam; a message the map lacks gets Default.
    /// </summary>
    internal static int AfxWndProc(CWnd* window, AFX_MSGMAP* map, uint message, uint wParam, int lParam)
    {
        AFX_MSGMAP_ENTRY* entry = map == null ? null : map->lpEntries;
        while (entry != null && entry->pfn != null && entry->nMessage != message)
        {
            entry++;
        }
        if (entry == null || entry->pfn == null)
        {
            return Default(window);
        }
        void* pfn = entry->pfn;
        uint low = (uint)lParam & 0xFFFFu;
        uint high = (uint)lParam >> 16;
        switch (entry->nSig)
        {
            case AfxSig.bD:
                return ((delegate*<CWnd*, CDC*, int>)pfn)(window, (CDC*)wParam);
            case AfxSig.vNMHDRpl:
                int result = 0;
                ((delegate*<CWnd*, tagNMHDR*, int*, void>)pfn)(window, (tagNMHDR*)lParam, &result);
                return result;
            case AfxSig.vbh:
                ((delegate*<CWnd*, int, uint, void>)pfn)(window, (int)wParam, (uint)lParam);
                return 0;
            case AfxSig.vW:
                ((delegate*<CWnd*, CWnd*, void>)pfn)(window, FromHandle((HWND__*)wParam));
                return 0;
            case AfxSig.vwii:
                ((delegate*<CWnd*, uint, int, int, void>)pfn)(window, wParam, (int)low, (int)high);
                return 0;
            case AfxSig.iWww:
                return ((delegate*<CWnd*, CWnd*, uint, uint, int>)pfn)(window, FromHandle((HWND__*)wParam), low, high);
            case AfxSig.vPOS:
                ((delegate*<CWnd*, tagWINDOWPOS*, void>)pfn)(window, (tagWINDOWPOS*)lParam);
                return 0;
            case AfxSig.wv:
                return (int)((delegate*<CWnd*, uint>)pfn)(window);
            default:
                return ((delegate*<CWnd*, uint, int, int>)pfn)(window, wParam, lParam);
        }
    }

    /// <summary>
    /// FromHandle: the CWnd attached to the window, or null.
    /// </summary>
    internal static CWnd* FromHandle(HWND__* hwnd)
    {
        Window window = WindowOf((int)hwnd);
        return window == null ? null : window.Object;
    }

    /// <summary>
    /// Default: DefWindowProc's answer for the messages handled here.
    /// </summary>
    internal static int Default(CWnd* window)
    {
        return 0;
    }

    /// <summary>
    /// Detach: the window no longer maps to this CWnd.
    /// </summary>
    internal static HWND__* Detach(CWnd* window)
    {
        HWND__* hwnd = *(HWND__**)((byte*)window + 32);
        Window entry = WindowOf((int)hwnd);
        if (entry != null)
        {
            entry.Object = null;
        }
        *(HWND__**)((byte*)window + 32) = null;
        return hwnd;
    }

    /// <summary>
    /// Attach: the window maps to this CWnd, which holds it at +32.
    /// </summary>
    internal static int Attach(CWnd* window, HWND__* hwnd)
    {
        Window entry = WindowOf((int)hwnd);
        if (entry == null)
        {
            return 0;
        }
        entry.Object = window;
        *(HWND__**)((byte*)window + 32) = hwnd;
        return 1;
    }

    /// <summary>
    /// UpdateWindow: paints what was invalidated.
    /// </summary>
    internal static int UpdateWindow(CWnd* window)
    {
        Window entry = WindowOf(*(int*)((byte*)window + 32));
        if (entry == null)
        {
            return 0;
        }
        entry.Invalidated = false;
        return 1;
    }
}
