using System;
using System.Collections.Generic;
using System.Threading;
using NationalInstruments.SignalExpress.UI;
using NationalInstruments.SignalExpress.UI.mxTypes;
using Xunit;
using TT = __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0031;

public unsafe class FrameTests
{
    const int Fail = -2147467259;
    static readonly Guid G = Guid.NewGuid();
    static readonly List<(uint, int)> got = new();
    static int Rec(CWnd* w, uint p, int l) { got.Add((p, l)); return 0; }
    readonly ExplorerFrameControl c = new();
    readonly CmxuExplorerFrame* f = Make.New<CmxuExplorerFrame>();
    readonly HWND__* h;

    public FrameTests()
    {
        for (int n = 1; n < 3; n++) c.Views.Add(new ViewInfo { Id = new mxViewID(G, n) });
        c.ShortcutKeys.AddRange(new[] { 65, 66 });
        h = Module1.ConstructExplorerFrame(f, c);
        Module1.btp = Module1.brf = 0; Module1.bri = null; got.Clear();
    }

    static _mxViewID V(int n)
    {
        var v = new _mxViewID();
        *(Guid*)&v = G; *(int*)((byte*)&v + 16) = n;
        return v;
    }

    static tagMSG* Key(uint msg, uint key)
    {
        var m = Make.New<tagMSG>();
        m->message = msg; m->wParam = key;
        return m;
    }

    // a window recording msg's wParam and lParam
    static HWND__* Win(uint msg, void* owner = null) => Module1.CreateWindow((CWnd*)(owner == null ? Make.New<CWnd>() : owner),
        Module1.NewMessageMap(new AFX_MSGMAP_ENTRY { nMessage = msg, nSig = AfxSig.lwl, pfn = (delegate*<CWnd*, uint, int, int>)&Rec }), 0, 0);

    static T Off<T>(Func<T> run, bool pump = false)
    {
        T r = default;
        var t = new Thread(() => r = run()); t.Start();
        if (pump) while (t.IsAlive) Module1.PumpMessages();
        t.Join();
        return r;
    }

    [Fact]
    public void ViewCommands()
    {
        ViewInfo a = c.Views[0], b = c.Views[1];
        Assert.Equal(0, Module1.eko(null, V(1))); Assert.True(a.Hidden && !b.Hidden);
        Module1.ekp(null, V(2), 1); Assert.True(b.Pinned);
        Module1.ekp(null, V(2), 0); Assert.True(b.AutoHidden && !b.Pinned);
        Assert.Equal(0, Module1.eks(V(1), 1, 0, 0));
        Assert.Equal(new[] { true, false, false }, a.Options);
        Module1.eks(V(1), 0, 1, 0); Assert.Equal(new[] { false, true, false }, a.Options);
        Assert.Equal(Fail, Module1.eks(V(3), 1, 1, 1));
        Module1.ekp(null, V(3), 1); Assert.Equal(-2147467263, Module1.ekm(1, V(1)));
        Module1.btf = 0; Assert.Equal(Fail, Module1.eks(V(2), 1, 1, 1));
        Module1.eko(null, V(2)); Assert.True(b.Options == null && !b.Hidden && b.AutoHidden && !a.Pinned);
    }

    [Fact]
    public void ToolTipGetsIconIndex()
    {
        c.ImageList.Add((IntPtr)1);
        fixed (char* t = "T", x = "X")
        {
            Module1.ekr(1, 3, 4, t, x, (TT)4, (HICON__*)9);
            Assert.Equal((3, 4, "T", "X", ToolTipImageType.Icon, 1), c.ToolTip.Value);
            Assert.Equal((IntPtr)9, c.ImageList[1]);
            Module1.ekr(1, 5, 6, t, null, (TT)2, (HICON__*)9);
            Assert.Equal((5, 6, "T", (string)null, (ToolTipImageType)2, -1), c.ToolTip.Value);
            Assert.Equal(2, c.ImageList.Count);
            Assert.Equal(0, Module1.ekr(0, 0, 0, null, null, 0, null)); Assert.Null(c.ToolTip);
        }
    }

    [Fact]
    public void PanesCloseSetOnlyOnFrameThread()
    {
        Assert.Equal(0, Module1.ekn(1));
        Assert.Equal(1, Module1.ejc(f));
        Assert.Equal(Fail, Off(() => Module1.ekn(0))); Assert.True(c.CanClosePanes);
        Module1.ekn(0); Assert.Equal(0, Module1.ejc(f));
        Module1.btf = 0; Assert.Equal(Fail, Module1.ekn(1)); Assert.False(c.CanClosePanes);
    }

    [Fact]
    public void EventsReachHandlers()
    {
        var e = new EventArgsWithView { View = c.Views[1] };
        *((byte*)f + 739) = 1;
        c.LayoutChanged(c, e); Assert.Empty(c.Log);
        *(int*)((byte*)f + 496) = 1; c.LayoutChanged(c, e);
        Assert.Equal(new[] { "BeginChanges All", "RefreshViews", "RefreshTools", "RefreshStatusBar", "EndChanges All" }, c.Log);
        c.ViewActivated(c, e); Assert.Equal(10, c.Log.Count);
        *((byte*)f + 739) = 0; Module1.ekd(f); Assert.Equal(10, c.Log.Count);
        c.ViewClosed(c, e); Assert.True(e.View.Hidden);
        c.HandleRecreated(c, e); Assert.True(Module1.fav(h) == f);
        c.MenuOpened(c, e); c.MenuClosed(c, e);
        Win(0x111, f); // frame now on a recording window
        c.ToolClicked(new ToolInfo { CommandId = 7 }, e); Assert.Equal((7u, 0), got[0]);
    }

    [Fact]
    public void MessagesReachFrameWindow()
    {
        Assert.Equal(1, Module1.ehm()); c.MenuShown = true; Assert.Equal(0, Module1.ehm());
        Module1.btf = (int)Win(1134); Module1.eff(); Assert.Empty(got);
        Module1.PumpMessages();
        Module1.btf = (int)Win(1130); Module1.efo((ImxItemUI**)8);
        var w = Win(Module1.btc);
        Module1.egv(w, 5); Assert.Equal(new[] { (0u, 0), (0u, 8), (5u, 0) }, got);
        Off(() => Module1.egv(w, 6)); Assert.Equal(3, got.Count);
        Module1.PumpMessages(); Assert.Equal((6u, 0), got[3]);
        Module1.btf = 0; Assert.Equal(Fail, Module1.ehm());
    }

    [Fact]
    public void KeysOnFrameThread()
    {
        Assert.True(Module1.eik(Key(256, 65)));
        Assert.False(Module1.eik(Key(256, 67)));
        Assert.Equal(1, Module1.SendMessageW(h, 0x37F, 0, (int)Key(256, 65)));
        Assert.Equal(0, Module1.SendMessageW(h, 0x37F, 0, (int)Key(256, 67)));
        c.MenuShown = true; Assert.False(Module1.eik(Key(256, 65)));
        c.MenuShown = false; Module1.btf = 0; Assert.False(Module1.eik(Key(256, 65)));
    }

    [Fact]
    public void KeysFromOtherThreadGoThroughPump()
    {
        int n = Module1.handles.Count;
        Assert.True(Off(() => Module1.eik(Key(256, 65)), true));
        Assert.True(Off(() => Module1.eik(Key(260, 66)), true));
        Assert.False(Off(() => Module1.eik(Key(256, 67)), true));
        Assert.False(Off(() => Module1.eik(Key(257, 65))));
        Assert.False(Off(() => Module1.eim(f, Key(256, 65), true)));
        c.MenuShown = true; Assert.False(Off(() => Module1.eik(Key(256, 65)), true));
        Assert.Equal(n, Module1.handles.Count);
    }

    [Fact]
    public void KeyWithNoPumpCountsAsHandled()
    {
        int n = Module1.handles.Count;
        var m = Key(256, 67); // not a shortcut: true only from the timeout
        Assert.True(Off(() => Module1.eik(m))); Assert.Equal(n + 1, Module1.handles.Count);
        Module1.PumpMessages(); Assert.Equal(n, Module1.handles.Count);
    }

    [Fact]
    public void BusyCursor()
    {
        // handler's answer plus the cursor it set
        int Set() => Module1.SendMessageW(h, 0x20, 0, 0) + Module1.SetCursor(0);
        Assert.Equal(0, Set()); Assert.False(Module1.ejd());
        Module1.btp = 1; Assert.Equal(32515, Set()); Assert.True(Module1.ejd());
        Module1.btp = 0; Module1.brf = 1; Module1.bri = h; Assert.Equal(0, Set()); Assert.True(Module1.ejd());
        Module1.btp = 1; Assert.Equal(32515, Set());
        Module1.btp = 0; Module1.bri = null; Assert.Equal(32515, Set());
        Module1.brf = 0;
    }

    [Fact]
    public void FrameHandlers()
    {
        Module1.btf = 0; c.MenuShown = true;
        Module1.SendMessageW(h, 0x21, 0, 0); Assert.True(Module1.btf == (int)h && !c.MenuShown);
        var p = Make.New<tagWINDOWPOS>(); p->flags = 0x1FF;
        Module1.SendMessageW(h, 0x46, 0, p); Assert.Equal(0xFFu, p->flags);
        Assert.Equal(4, Module1.SendMessageW(h, 0x87, 0, 0));
        int t = 0; Assert.Equal(1, Module1.ejb(f, 0, (int)&t)); Assert.Same(Thread.CurrentThread, Module1.handles[t]);
        var g = (byte*)f + 116; // egz, eha take the frame's part at +116
        Assert.True(Module1.egz((CmxuExplorerFrame*)g) == h);
        g[384] = 1; Assert.True(Module1.egz((CmxuExplorerFrame*)g) == null);
        g[387] = g[621] = 1;
        Module1.eha((CmxuExplorerFrame*)g); Assert.Equal(0, g[387] + g[621]);
    }
}
