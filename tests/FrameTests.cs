/*
 * Exercises Module1's explorer-frame layer through xunit facts. Each test gets a fresh
 * ExplorerFrameControl with two views of one view type (instances 1 and 2) and shortcut key 65,
 * builds a native frame bound to it, and resets the module's static busy counters and the shared
 * recorded list. Tests call module functions directly, send messages to the frame window, or run
 * calls on a second thread while pumping messages to check cross-thread delivery. Helper windows
 * built by RecordingWindow push each message's wParam and lParam into recorded, which tests read
 * after sends or pumps. Zeroing activeFrameWindow checks the refusal path when no frame is active.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NationalInstruments.SignalExpress.UI;
using NationalInstruments.SignalExpress.UI.mxTypes;
using Xunit;
using static Module1;
using NativeToolTipImage = __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0031;

public unsafe class FrameTests
{
    /// <summary>
    /// Result the module gives when it refuses a call, such as an unknown view, a call off the
    /// frame thread or no active frame window.
    /// </summary>
    const int Fail = -2147467259;
    /// <summary>
    /// Both views the constructor adds share this type, so ViewId(instance) alone picks a view.
    /// </summary>
    static readonly Guid ViewType = Guid.NewGuid();
    /// <summary>
    /// Static because Record is reached through an unmanaged function pointer with no instance; the
    /// constructor clears it so each test reads only its own messages.
    /// </summary>
    static readonly List<(uint, int)> recorded = new();
    readonly ExplorerFrameControl frameControl = new();
    readonly CmxuExplorerFrame* frame = Make.New<CmxuExplorerFrame>();
    readonly HWND__* frameWindow;

    public FrameTests()
    {
        // Adds instances 1 and 2, so Views[0] answers to ViewId(1) and Views[1] to ViewId(2);
        // instance 3 matches no view.
        for (int instance = 1; instance < 3; instance++)
        {
            frameControl.Views.Add(new ViewInfo { Id = new mxViewID(ViewType, instance) });
        }
        // Key 65 is the only registered shortcut; the key tests use 67 as an unregistered one.
        frameControl.ShortcutKeys.Add(65);
        frameWindow = ConstructExplorerFrame(frame, frameControl);
        // These module statics outlive a test, so they are reset before each one.
        busyCount = 0;
        windowBusyCount = 0;
        busyExemptWindow = null;
        recorded.Clear();
    }

    static int Record(CWnd* window, uint wParam, int lParam)
    {
        recorded.Add((wParam, lParam));
        return 0;
    }

    /// <summary>
    /// The GUID fills the first 16 bytes and the instance number follows at offset 16, matching
    /// mxViewID(ViewType, instance).
    /// </summary>
    static _mxViewID ViewId(int instance)
    {
        var viewId = new _mxViewID();
        *(Guid*)&viewId = ViewType;
        *(int*)((byte*)&viewId + 16) = instance;
        return viewId;
    }

    static tagMSG* KeyMessage(uint message, uint key)
    {
        // Allocated in module memory rather than on the stack, so the pointer stays valid when a
        // lambda hands it to another thread.
        var keyMessage = Make.New<tagMSG>();
        keyMessage->message = message;
        keyMessage->wParam = key;
        return keyMessage;
    }

    /// <summary>
    /// A window that records the wParam and lParam of each message it gets.
    /// </summary>
    static HWND__* RecordingWindow(uint message, void* owner = null)
    {
        var entry = new AFX_MSGMAP_ENTRY { nMessage = message, nSig = AfxSig.lwl, pfn = (delegate*<CWnd*, uint, int, int>)&Record };
        // With no owner a fresh zeroed CWnd gets the window; passing the frame creates a window
        // for it with this one-entry map.
        return CreateWindow((CWnd*)(owner == null ? Make.New<CWnd>() : owner), NewMessageMap(entry), 0, 0);
    }

    /// <summary>
    /// With pumpMeanwhile the calling thread pumps until the worker ends, so calls the worker
    /// marshals back here can run; without it they can only time out, as
    /// KeyWithNoPumpCountsAsHandled shows.
    /// </summary>
    static T OnOtherThread<T>(Func<T> run, bool pumpMeanwhile = false)
    {
        T result = default;
        var thread = new Thread(() => result = run());
        thread.Start();
        while (pumpMeanwhile && thread.IsAlive)
        {
            PumpMessages();
        }
        thread.Join();
        return result;
    }

    [Fact]
    public void ViewCommands()
    {
        ViewInfo first = frameControl.Views[0];
        ViewInfo second = frameControl.Views[1];
        Assert.Equal(0, HideView(null, ViewId(1)));
        Assert.True(first.Hidden);
        // Pinning with 1 pins the view; pinning again with 0 leaves it auto-hidden.
        PinView(null, ViewId(2), 1);
        Assert.True(second.Pinned);
        PinView(null, ViewId(2), 0);
        Assert.True(second.AutoHidden);
        Assert.Equal(0, UpdateViewOptions(ViewId(1), 1, 0, 0));
        Assert.Equal(new[] { true, false, false }, first.Options);
        // Instance 3 matches no view, so the update fails and the pin that follows must leave both
        // views as they were.
        Assert.Equal(Fail, UpdateViewOptions(ViewId(3), 1, 1, 1));
        PinView(null, ViewId(3), 1);
        Assert.Equal(-2147467263, ShowView(1, ViewId(1)));
        // With no active frame window, updates fail and hiding instance 2 has no effect.
        activeFrameWindow = 0;
        Assert.Equal(Fail, UpdateViewOptions(ViewId(2), 1, 1, 1));
        HideView(null, ViewId(2));
        Assert.False(second.Hidden);
        Assert.False(first.Pinned);
    }

    [Fact]
    public void ToolTipGetsIconIndex()
    {
        // The list already holds one entry, so the icon passed below is appended at index 1, the
        // index the tooltip reports.
        frameControl.ImageList.Add((IntPtr)1);
        fixed (char* title = "T", text = "X")
        {
            ShowToolTip(1, 3, 4, title, text, (NativeToolTipImage)4, (HICON__*)9);
            Assert.Equal((3, 4, "T", "X", ToolTipImageType.Icon, 1), frameControl.ToolTip.Value);
            Assert.Equal((IntPtr)9, frameControl.ImageList[1]);
            // Image type 2 adds no image, so the index is -1 and the null text stays null.
            ShowToolTip(1, 5, 6, title, null, (NativeToolTipImage)2, (HICON__*)9);
            Assert.Equal((5, 6, "T", (string)null, (ToolTipImageType)2, -1), frameControl.ToolTip.Value);
            // An all-zero call returns 0 and clears the tooltip.
            Assert.Equal(0, ShowToolTip(0, 0, 0, null, null, 0, null));
            Assert.Null(frameControl.ToolTip);
        }
    }

    [Fact]
    public void PanesCloseSetOnlyOnFrameThread()
    {
        Assert.Equal(0, SetCanClosePanes(1));
        Assert.Equal(1, CanCloseFrame(frame));
        // From a second thread the call fails and the setting stays true.
        Assert.Equal(Fail, OnOtherThread(() => SetCanClosePanes(0)));
        Assert.True(frameControl.CanClosePanes);
        SetCanClosePanes(0);
        Assert.Equal(0, CanCloseFrame(frame));
        activeFrameWindow = 0;
        Assert.Equal(Fail, SetCanClosePanes(1));
    }

    [Fact]
    public void EventsReachHandlers()
    {
        var arguments = new EventArgsWithView { View = frameControl.Views[1] };
        *((byte*)frame + 739) = 1;
        // With the byte at 739 set and the int at 496 still zero, layout changes log nothing; once
        // the int is 1 they log the five-step refresh, and activation adds five more.
        frameControl.LayoutChanged(frameControl, arguments);
        Assert.Empty(frameControl.Log);
        *(int*)((byte*)frame + 496) = 1;
        frameControl.LayoutChanged(frameControl, arguments);
        Assert.Equal(new[] { "BeginChanges All", "RefreshViews", "RefreshTools", "RefreshStatusBar", "EndChanges All" }, frameControl.Log);
        frameControl.ViewActivated(frameControl, arguments);
        Assert.Equal(10, frameControl.Log.Count);
        *((byte*)frame + 739) = 0;
        // With the byte at 739 cleared, RefreshFrame logs nothing further.
        RefreshFrame(frame);
        Assert.Equal(10, frameControl.Log.Count);
        frameControl.ViewClosed(frameControl, arguments);
        Assert.True(arguments.View.Hidden);
        frameControl.HandleRecreated(frameControl, arguments);
        Assert.True(FromHandle(frameWindow) == frame);
        frameControl.MenuOpened(frameControl, arguments);
        frameControl.MenuClosed(frameControl, arguments);
        // Creates the frame's window with a map that records message 0x111, so the tool click
        // arrives with command id 7 as wParam.
        RecordingWindow(0x111, frame);
        frameControl.ToolClicked(new ToolInfo { CommandId = 7 }, arguments);
        Assert.Equal((7u, 0), recorded[0]);
    }

    [Fact]
    public void MessagesReachFrameWindow()
    {
        // IsMenuShown answers 1 while MenuShown is false and 0 once it is true.
        Assert.Equal(1, IsMenuShown());
        frameControl.MenuShown = true;
        Assert.Equal(0, IsMenuShown());
        activeFrameWindow = (int)RecordingWindow(1134);
        // The post arrives only when messages are pumped, and is then the first entry.
        PostToActiveFrame();
        Assert.Empty(recorded);
        PumpMessages();
        activeFrameWindow = (int)RecordingWindow(1130);
        // Sent at once, carrying the pointer value 8 as lParam.
        SendActiveItemToFrame((ImxItemUI**)8);
        var window = RecordingWindow(frameNotifyMessage);
        NotifyFrameWindow(window, 5);
        Assert.Equal(new[] { (0u, 0), (0u, 8), (5u, 0) }, recorded);
        // From another thread the notification is queued: the count stays 3 until the pump
        // delivers wParam 6.
        OnOtherThread(() => NotifyFrameWindow(window, 6));
        Assert.Equal(3, recorded.Count);
        PumpMessages();
        Assert.Equal((6u, 0), recorded[3]);
        activeFrameWindow = 0;
        Assert.Equal(Fail, IsMenuShown());
    }

    [Fact]
    public void KeysOnFrameThread()
    {
        // On the frame thread the registered key is claimed, also when delivered through message
        // 0x37F; a shown menu or no active frame blocks it.
        Assert.True(PreTranslateMessage(KeyMessage(256, 65)));
        Assert.Equal(1, SendMessageW(frameWindow, 0x37F, 0, (int)KeyMessage(256, 65)));
        frameControl.MenuShown = true;
        Assert.False(PreTranslateMessage(KeyMessage(256, 65)));
        frameControl.MenuShown = false;
        activeFrameWindow = 0;
        Assert.False(PreTranslateMessage(KeyMessage(256, 65)));
    }

    [Fact]
    public void KeysFromOtherThreadGoThroughPump()
    {
        // Each cross-thread key waits on an entry in handles; the final count check shows every
        // wait released its entry.
        int handleCount = handles.Count;
        Assert.True(OnOtherThread(() => PreTranslateMessage(KeyMessage(256, 65)), true));
        Assert.False(OnOtherThread(() => PreTranslateMessage(KeyMessage(256, 67)), true));
        // These return false even with no pump running, so they do not wait on the frame thread.
        Assert.False(OnOtherThread(() => PreTranslateMessage(KeyMessage(257, 65))));
        Assert.False(OnOtherThread(() => FramePreTranslateMessage(frame, KeyMessage(256, 65), true)));
        frameControl.MenuShown = true;
        Assert.False(OnOtherThread(() => PreTranslateMessage(KeyMessage(256, 65)), true));
        Assert.Equal(handleCount, handles.Count);
    }

    [Fact]
    public void KeyWithNoPumpCountsAsHandled()
    {
        int handleCount = handles.Count;
        // not a shortcut: true only from the timeout
        var keyMessage = KeyMessage(256, 67);
        Assert.True(OnOtherThread(() => PreTranslateMessage(keyMessage)));
        // The timed-out wait leaves one handle behind until the frame thread pumps.
        Assert.Equal(handleCount + 1, handles.Count);
        PumpMessages();
        Assert.Equal(handleCount, handles.Count);
    }

    [Fact]
    public void BusyCursor()
    {
        // the handler's answer plus the cursor it set
        int AnswerAndCursor() => SendMessageW(frameWindow, 0x20, 0, 0) + SetCursor(0);
        // Idle, the handler returns 0 and no cursor is set, so the sum is 0.
        Assert.Equal(0, AnswerAndCursor());
        Assert.False(IsBusy());
        busyCount = 1;
        Assert.Equal(32515, AnswerAndCursor());
        Assert.True(IsBusy());
        busyCount = 0;
        // A busy window count still makes IsBusy true, but the exempt frame window gets no cursor
        // until the exemption is cleared.
        windowBusyCount = 1;
        busyExemptWindow = frameWindow;
        Assert.Equal(0, AnswerAndCursor());
        Assert.True(IsBusy());
        busyExemptWindow = null;
        Assert.Equal(32515, AnswerAndCursor());
    }

    [Fact]
    public void FrameHandlers()
    {
        activeFrameWindow = 0;
        frameControl.MenuShown = true;
        // Message 0x21 makes this frame the active one and clears MenuShown.
        SendMessageW(frameWindow, 0x21, 0, 0);
        Assert.Equal((int)frameWindow, activeFrameWindow);
        Assert.False(frameControl.MenuShown);
        var windowPosition = Make.New<tagWINDOWPOS>();
        windowPosition->flags = 0x1FF;
        // The handler clears bit 0x100 of the flags: 0x1FF becomes 0xFF.
        SendMessageW(frameWindow, 0x46, 0, windowPosition);
        Assert.Equal(0xFFu, windowPosition->flags);
        Assert.Equal(4, SendMessageW(frameWindow, 0x87, 0, 0));
        int threadHandle = 0;
        // Writes a key into threadHandle that maps back to the calling thread.
        Assert.Equal(1, DuplicateThreadHandle(frame, 0, (int)&threadHandle));
        Assert.Same(Thread.CurrentThread, handles[threadHandle]);
        // egz and eha take the frame's part at +116
        var framePart = (byte*)frame + 116;
        // egz returns the frame window until byte 384 of the part is set, then null; eha clears
        // bytes 387 and 621.
        Assert.True(egz((CmxuExplorerFrame*)framePart) == frameWindow);
        framePart[384] = 1;
        Assert.True(egz((CmxuExplorerFrame*)framePart) == null);
        framePart[387] = 1;
        framePart[621] = 1;
        eha((CmxuExplorerFrame*)framePart);
        Assert.Equal(0, framePart[387] + framePart[621]);
    }
}
