using System;
using System.Runtime.InteropServices;
using NationalInstruments.SignalExpress.UI;

internal unsafe partial class Module1
{
    /// <summary>
    /// The registered message that egv sends or posts to a frame window.
    /// </summary>
    internal static uint btc;

    /// <summary>
    /// The frame window last activated or built.
    /// </summary>
    internal static int btf;

    /// <summary>
    /// Busy counters: while btp, or brf for any window but bri, is positive the cursor is busy.
    /// </summary>
    internal static int btp;
    internal static int brf;
    internal static HWND__* bri;

    /// <summary>
    /// The frame windows built in this module, tidied at exit.
    /// </summary>
    internal static std.si* frameWindows = (std.si*)@new(12u);

    private static AFX_MSGMAP* frameMessageMap;

    static Module1()
    {
        btc = RegisterWindowMessageW("CmxuExplorerFrame.Notify");
        edo();
    }

    /// <summary>
    /// Builds a frame around its control on the calling thread: the window (HWND at +32), the
    /// control's GC handle at +340, and the delegate map at +344 whose proxy forwards the
    /// control's events.
    /// </summary>
    internal static unsafe HWND__* ConstructExplorerFrame(CmxuExplorerFrame* frame, ExplorerFrameControl control)
    {
        HWND__* window = CreateWindow((CWnd*)frame, eep(), 0, 0);
        *(int*)((byte*)frame + 340) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(control));
        msclr.delegate_map.@internal.gu* delegateMap = (msclr.delegate_map.@internal.gu*)((byte*)frame + 344);
        ConstructDelegateMap(delegateMap);
        CmxuExplorerFrame.delegate_proxy_type proxy = eky(delegateMap, frame);
        control.HandleRecreated += proxy.egn;
        control.MenuOpened += proxy.ejf;
        control.MenuClosed += proxy.ejg;
        control.ToolClicked += proxy.eji;
        control.ViewClosed += proxy.ejm;
        control.LayoutChanged += proxy.ejs;
        control.ViewActivated += proxy.ejt;
        eld(frameWindows, &window);
        btf = (int)window;
        return window;
    }

    internal static unsafe AFX_MSGMAP* eep()
    {
        if (frameMessageMap == null)
        {
            frameMessageMap = NewMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 0x0021u, nSig = AfxSig.iWww, pfn = (delegate*<CmxuExplorerFrame*, CWnd*, uint, uint, int>)&egx },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0005u, nSig = AfxSig.vwii, pfn = (delegate*<CmxuExplorerFrame*, uint, int, int, void>)&egy },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0014u, nSig = AfxSig.bD, pfn = (delegate*<CmxuExplorerFrame*, CDC*, int>)&ehu },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0046u, nSig = AfxSig.vPOS, pfn = (delegate*<CmxuExplorerFrame*, tagWINDOWPOS*, void>)&eis },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0087u, nSig = AfxSig.wv, pfn = (delegate*<CmxuExplorerFrame*, uint>)&eiw },
                new AFX_MSGMAP_ENTRY { nMessage = 0x0020u, nSig = AfxSig.iWww, pfn = (delegate*<CmxuExplorerFrame*, CWnd*, uint, uint, int>)&eix },
                new AFX_MSGMAP_ENTRY { nMessage = 0x037Fu, nSig = AfxSig.lwl, pfn = (delegate*<CmxuExplorerFrame*, uint, int, int>)&eiy },
                new AFX_MSGMAP_ENTRY { nMessage = 1141u, nSig = AfxSig.lwl, pfn = (delegate*<CmxuExplorerFrame*, uint, int, int>)&ehn },
                new AFX_MSGMAP_ENTRY { nMessage = 1135u, nSig = AfxSig.lwl, pfn = (delegate*<CmxuExplorerFrame*, uint, int, int>)&OnPretranslateMessage });
        }
        return frameMessageMap;
    }

    /// <summary>
    /// The UI thread's half of eik's block: stores whether the message was handled, signals the
    /// waiting thread, and frees the block when its own release is the last.
    /// </summary>
    internal static unsafe int OnPretranslateMessage(CmxuExplorerFrame* frame, uint wParam, int lParam)
    {
        byte* info = (byte*)lParam;
        *(info + 8) = (byte)(eim(frame, *(tagMSG**)info, false) ? 1 : 0);
        SetEvent(*(int*)(info + 4));
        if (InterlockedDecrement((int*)(info + 12)) == 0)
        {
            CloseHandle(*(int*)(info + 4));
            delete(info);
        }
        return 0;
    }

    internal static unsafe HWND__* egb()
    {
        return (HWND__*)btf;
    }

    internal static unsafe CmxuExplorerFrame* egc()
    {
        return (CmxuExplorerFrame*)fav(egb());
    }

    /// <summary>
    /// The frame control behind the GC handle at +340, or null while there is none.
    /// </summary>
    internal static unsafe ExplorerFrameControl ego(CmxuExplorerFrame* frame)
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
    internal static unsafe bool csc(int handle, int msg)
    {
        tagMSG* message = (tagMSG*)msg;
        ExplorerFrameControl control = (ExplorerFrameControl)GCHandle.FromIntPtr((IntPtr)handle).Target;
        return control.PreProcessMessage(*(uint*)((byte*)message + 4), *(uint*)((byte*)message + 8));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ein(CmxuExplorerFrame* frame, tagMSG* msg, [MarshalAs(UnmanagedType.U1)] bool onlyThisThread)
    {
        if (frame == null)
        {
            return false;
        }
        if (onlyThisThread && GetWindowThreadProcessId(*(HWND__**)((byte*)frame + 32), 0) != GetCurrentThreadId())
        {
            return false;
        }
        return csc(*(int*)((byte*)frame + 340), (int)msg);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ehr(CmxuExplorerFrame* frame)
    {
        return ego(frame).CanClosePanes;
    }

    /// <summary>
    /// Sends the tool's command to the window as WM_COMMAND.
    /// </summary>
    internal static unsafe void dbm(int hwnd, ToolInfo tool)
    {
        SendMessageW((HWND__*)hwnd, 0x0111u, (uint)tool.CommandId, 0);
    }

    internal static unsafe void ejp(CmxuExplorerFrame* frame, ViewInfo view)
    {
        ego(frame).HideView(view);
    }

    internal static unsafe void eju(CmxuExplorerFrame* frame, ViewInfo view)
    {
        ekd(frame);
    }

    internal static unsafe void eke(CmxuExplorerFrame* frame)
    {
        ego(frame).RefreshViews();
    }

    internal static unsafe void ekf(CmxuExplorerFrame* frame)
    {
        ego(frame).RefreshTools();
    }

    internal static unsafe void ejx(CmxuExplorerFrame* frame)
    {
        ego(frame).RefreshStatusBar();
    }

    internal static unsafe void edp()
    {
        ekz(frameWindows);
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
