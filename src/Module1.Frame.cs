using System;
using System.Runtime.InteropServices;
using NationalInstruments.SignalExpress.UI;

internal unsafe partial class Module1
{
    /// <summary>
    /// The registered message that NotifyFrameWindow sends or posts to a frame window.
    /// </summary>
    internal static uint frameNotifyMessage;

    /// <summary>
    /// The frame window last activated or built.
    /// </summary>
    internal static int activeFrameWindow;

    /// <summary>
    /// Busy counters: while busyCount, or windowBusyCount for any window but busyExemptWindow, is
    /// positive the cursor is busy.
    /// </summary>
    internal static int busyCount;
    internal static int windowBusyCount;
    internal static HWND__* busyExemptWindow;

    /// <summary>
    /// The frame windows built in this module, tidied at exit.
    /// </summary>
    internal static std.si* frameWindows = (std.si*)@new(12u);

    private static AFX_MSGMAP* frameMessageMap;

    static Module1()
    {
        frameNotifyMessage = RegisterWindowMessageW("CmxuExplorerFrame.Notify");
        InitializeFrameWindows();
    }

    /// <summary>
    /// Builds a frame around its control on the calling thread: the window (HWND at +32), the
    /// control's GC handle at +340, and the delegate map at +344 whose proxy forwards the
    /// control's events.
    /// </summary>
    internal static unsafe HWND__* ConstructExplorerFrame(CmxuExplorerFrame* frame, ExplorerFrameControl control)
    {
        HWND__* window = CreateWindow((CWnd*)frame, GetExplorerFrameThisMessageMap(), 0, 0);
        *(int*)((byte*)frame + 340) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(control));
        msclr.delegate_map.@internal.delegate_proxy_factory* delegateMap = (msclr.delegate_map.@internal.delegate_proxy_factory*)((byte*)frame + 344);
        ConstructDelegateMap(delegateMap);
        CmxuExplorerFrame.delegate_proxy_type proxy = get_proxy(delegateMap, frame);
        control.HandleRecreated += proxy.OnHandleRecreated;
        control.MenuOpened += proxy.OnMenuOpened;
        control.MenuClosed += proxy.OnMenuClosed;
        control.ToolClicked += proxy.OnToolClicked;
        control.ViewClosed += proxy.OnViewClosed;
        control.LayoutChanged += proxy.OnLayoutChanged;
        control.ViewActivated += proxy.OnViewActivated;
        PushBackWindow(frameWindows, &window);
        activeFrameWindow = (int)window;
        return window;
    }

    internal static unsafe AFX_MSGMAP* GetExplorerFrameThisMessageMap()
    {
        if (frameMessageMap == null)
        {
            frameMessageMap = NewMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 0x0021u, nSig = AfxSig.iWww, pfn = (delegate*<CmxuExplorerFrame*, CWnd*, uint, uint, int>)&FrameOnMouseActivate },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0005u, nSig = AfxSig.vwii, pfn = (delegate*<CmxuExplorerFrame*, uint, int, int, void>)&FrameOnSize },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0014u, nSig = AfxSig.bD, pfn = (delegate*<CmxuExplorerFrame*, CDC*, int>)&FrameOnEraseBackground },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0046u, nSig = AfxSig.vPOS, pfn = (delegate*<CmxuExplorerFrame*, tagWINDOWPOS*, void>)&FrameOnWindowPosChanging },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0087u, nSig = AfxSig.wv, pfn = (delegate*<CmxuExplorerFrame*, uint>)&FrameOnGetDlgCode },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0020u, nSig = AfxSig.iWww, pfn = (delegate*<CmxuExplorerFrame*, CWnd*, uint, uint, int>)&FrameOnSetCursor },
                new AFX_MSGMAP_ENTRY { nMessage = 0x037Fu, nSig = AfxSig.lwl, pfn = (delegate*<CmxuExplorerFrame*, uint, int, int>)&FrameOnForwardMessage },
                new AFX_MSGMAP_ENTRY { nMessage = 1141u, nSig = AfxSig.lwl, pfn = (delegate*<CmxuExplorerFrame*, uint, int, int>)&FrameOnIsMenuShown },
                new AFX_MSGMAP_ENTRY { nMessage = 1135u, nSig = AfxSig.lwl, pfn = (delegate*<CmxuExplorerFrame*, uint, int, int>)&OnPretranslateMessage });
        }
        return frameMessageMap;
    }

    /// <summary>
    /// The UI thread's half of PreTranslateMessage's block: stores whether the message was handled,
    /// signals the waiting thread, and frees the block when its own release is the last.
    /// </summary>
    internal static unsafe int OnPretranslateMessage(CmxuExplorerFrame* frame, uint wParam, int lParam)
    {
        byte* info = (byte*)lParam;
        *(info + 8) = (byte)(FramePreTranslateMessage(frame, *(tagMSG**)info, false) ? 1 : 0);
        SetEvent(*(int*)(info + 4));
        if (InterlockedDecrement((int*)(info + 12)) == 0)
        {
            CloseHandle(*(int*)(info + 4));
            delete(info);
        }
        return 0;
    }

    internal static unsafe HWND__* GetActiveFrameWindow()
    {
        return (HWND__*)activeFrameWindow;
    }

    internal static unsafe CmxuExplorerFrame* GetActiveFrame()
    {
        return (CmxuExplorerFrame*)FromHandle(GetActiveFrameWindow());
    }

    /// <summary>
    /// The frame control behind the GC handle at +340, or null while there is none.
    /// </summary>
    internal static unsafe ExplorerFrameControl ControlOf(CmxuExplorerFrame* frame)
    {
        int handle = *(int*)((byte*)frame + 340);
        if (handle == 0)
        {
            return null;
        }
        return (ExplorerFrameControl)GCHandle.FromIntPtr((IntPtr)handle).Target;
    }

    /// <summary>
    /// The control behind the GC handle pretranslates the MSG at msg: true when it is one of its
    /// shortcut keys.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ControlPreProcessMessage(int handle, int msg)
    {
        tagMSG* message = (tagMSG*)msg;
        ExplorerFrameControl control = (ExplorerFrameControl)GCHandle.FromIntPtr((IntPtr)handle).Target;
        return control.PreProcessMessage(*(uint*)((byte*)message + 4), *(uint*)((byte*)message + 8));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ControlPreTranslateMessage(CmxuExplorerFrame* frame, tagMSG* msg, [MarshalAs(UnmanagedType.U1)] bool onlyThisThread)
    {
        if (frame == null)
        {
            return false;
        }
        if (onlyThisThread && GetWindowThreadProcessId(*(HWND__**)((byte*)frame + 32), 0) != GetCurrentThreadId())
        {
            return false;
        }
        return ControlPreProcessMessage(*(int*)((byte*)frame + 340), (int)msg);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CanClosePanes(CmxuExplorerFrame* frame)
    {
        return ControlOf(frame).CanClosePanes;
    }

    /// <summary>
    /// Sends the tool's command to the window as WM_COMMAND.
    /// </summary>
    internal static unsafe void SendToolCommand(int hwnd, ToolInfo tool)
    {
        SendMessageW((HWND__*)hwnd, 0x0111u, (uint)tool.CommandId, 0);
    }

    internal static unsafe void CloseView(CmxuExplorerFrame* frame, ViewInfo view)
    {
        ControlOf(frame).HideView(view);
    }

    internal static unsafe void ActivateView(CmxuExplorerFrame* frame, ViewInfo view)
    {
        RefreshFrame(frame);
    }

    internal static unsafe void RefreshViews(CmxuExplorerFrame* frame)
    {
        ControlOf(frame).RefreshViews();
    }

    internal static unsafe void RefreshTools(CmxuExplorerFrame* frame)
    {
        ControlOf(frame).RefreshTools();
    }

    internal static unsafe void RefreshStatusBar(CmxuExplorerFrame* frame)
    {
        ControlOf(frame).RefreshStatusBar();
    }

    internal static unsafe void DestroyFrameWindows()
    {
        TidyWindowVector(frameWindows);
    }

    /// <summary>
    /// The Guid at 0 and the int at 16.
    /// </summary>
    internal static unsafe NationalInstruments.SignalExpress.UI.mxTypes.mxViewID ToNETmxViewID(_mxViewID viewID)
    {
        return new NationalInstruments.SignalExpress.UI.mxTypes.mxViewID(*(Guid*)&viewID, *(int*)((byte*)&viewID + 16));
    }

    internal static unsafe string ToNETString(char* text)
    {
        return text == null ? null : new string(text);
    }

    internal static ToolTipImageType ImageTypeConvert(__MIDL___MIDL_itf_MxProviderInterface_0000_0000_0031 type)
    {
        return (ToolTipImageType)type;
    }
}
