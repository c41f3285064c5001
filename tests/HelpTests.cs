using System.Runtime.InteropServices;
using Xunit;
using HelpType = __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016;
using HW = CmxuItemHelpWnd;

public unsafe class HelpTests
{
    const HelpType F = HelpType.mxHelpTypeDefault, D = HelpType.mxHelpTypeDetailed;
    static std.at* T(string s) => Make.Text(s);
    static string R(void* b, int o = 0) => Make.Read((std.at*)((byte*)b + o));
    static ref int Id(void* b, int o) => ref *(int*)((byte*)b + o + 28);
    static CmxuHelpInfo* I(void* w = null) => w == null ? Make.New<CmxuHelpInfo>() : (CmxuHelpInfo*)((byte*)w + 172);
    static string E(CmxuHelpInfo* i) => R(Module1.ecu(i)) + Module1.ecv(i) + R(Module1.ecw(i)) + Module1.ecx(i);
    static HWND__* W(void* p) => *(HWND__**)((byte*)p + 32);
    static byte* P(void* w, int k) => *(byte**)((byte*)w + 120 + 16 * k);
    static Module1.Window V(void* p) => Module1.windows[(int)W(p)];
    static int Send(void* p, uint msg, int l = 0) => Module1.SendMessageW(W(p), msg, 0, l);
    static void Click(void* w, int k) { var n = new tagNMHDR(); Send(P(w, k), 0x4E, (int)&n); }

    static HW* Wnd(out Splitter sp)
    {
        var w = Make.New<HW>();
        Module1.CreateWindow((CWnd*)w, Module1.ebm(), 0, 0);
        for (int k = 0; k < 2; k++)
        {
            var p = Make.New<CmxuItemHelpPane>();
            Module1.CreateWindow((CWnd*)p, Module1.eba(), 0, 0);
            *(HW**)((byte*)p + 132) = w;
            *(void**)((byte*)w + 120 + 16 * k) = p;
        }
        sp = new Splitter((int)W(P(w, 0)), (int)W(P(w, 1)));
        *(int*)((byte*)w + 148) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(sp));
        Module1.SetHelp(I(w), F, T("one"), 1); Module1.SetHelp(I(w), D, T("two"), 2);
        return w;
    }

    [Fact]
    public void SettersReportChangesOfTheHelpInEffect()
    {
        int[] flags = { 32, 104, 68 };
        for (int k = 0; k < 3; k++)
        {
            var i = I();
            bool set(HelpType t, string s, uint id) => k == 0 ? Module1.SetHelp(i, t, T(s), id) : k == 1 ? Module1.ecs(i, t, T(s), id) : Module1.ect(i, t, T(s), id);
            Assert.True(set(F, "a", 1)); Assert.Equal(1, ((byte*)i)[flags[k]]);
            Assert.Equal((false, true, true), (set(F, "a", 1), set(F, "a", 2), set((HelpType)2, "b", 2)));
            Assert.Equal(0, ((byte*)i)[flags[k]]);
            Assert.True(set(D, "a long detailed text", 3));
            Assert.Equal((false, true, true), (set(D, "a long detailed text", 3), set(D, "c", 3), set(D, "c", 4)));
            Assert.Equal("b2c4", E(i));
        }
        var e = I();
        Assert.True(Module1.SetHelp(e, F, T(""), 0) & Module1.SetHelp(e, F, T(""), 0) & Module1.SetHelp(e, D, T(""), 0));
    }

    [Fact]
    public void HelpInEffectFollowsPrecedence()
    {
        var i = I();
        Module1.SetHelp(i, F, T("a"), 1); Module1.SetHelp(i, D, T("x"), 4);
        Module1.ecs(i, F, T("b"), 2); Module1.ecs(i, D, T("y"), 5);
        Module1.ect(i, F, T("c"), 3); Module1.ect(i, D, T("z"), 6);
        Assert.Equal("c3z6", E(i));
        Assert.Equal((true, false, true), (Module1.SetHelp(i, F, T("a"), 1), Module1.SetHelp(i, F, T("c"), 3), Module1.SetHelp(i, D, T("x"), 4)));
        Module1.ect(i, F, T(""), 0); Module1.ect(i, D, T(""), 0);
        Assert.Equal("b2y5", E(i));
        Module1.ecs(i, F, T(""), 0); Module1.ecs(i, D, T(""), 0);
        Assert.Equal("c3x4", E(i));
        ((byte*)i)[69] = 1;
        Assert.Equal("", R(Module1.ecu(i)) + R(Module1.ecw(i)));
    }

    [Fact]
    public void AssignClearAndCompleteness()
    {
        int[] slots = { 0, 36, 72, 108, 140, 172 }, flags = { 32, 68, 69, 104 };
        var s = I(); var w = Make.New<HW>(); var i = I(w);
        for (int k = 0; k < 6; k++)
        {
            Make.Text((std.at*)((byte*)s + slots[k]), k % 2 == 0 ? "s" + k : "a longer string " + k);
            Id(s, slots[k]) = k + 1;
        }
        for (int k = 0; k < 4; k++) ((byte*)s)[flags[k]] = (byte)(k + 1);
        Module1.AssignHelpInfo(i, s);
        for (int k = 0; k < 6; k++) Assert.Equal(R(s, slots[k]) + (k + 1), R(i, slots[k]) + Id(i, slots[k]));
        for (int k = 0; k < 4; k++) Assert.Equal(k + 1, ((byte*)i)[flags[k]]);
        bool C() => Module1.HasCompleteHelp(w);
        Assert.True(C());
        *(int*)((byte*)w + 152) = 7; int id = 7;
        Module1.ClearHelpIfItemNotSelected(w, (fv*)&id); Assert.Equal("s0", R(i));
        id = 8; Module1.ClearHelpIfItemNotSelected(w, (fv*)&id);
        for (int k = 0; k < 6; k++) Assert.Equal("0", R(i, slots[k]) + Id(i, slots[k]));
        for (int k = 0; k < 4; k++) Assert.Equal(0, ((byte*)i)[flags[k]]);
        Module1.ecs(i, F, T("first"), 1); Assert.False(C());
        Module1.ecs(i, D, T("second"), 2); Assert.True(C());
        ((byte*)i)[69] = 1; Assert.False(C());
        ((byte*)i)[69] = 0; Module1.ecs(i, F, T(""), 1); Assert.False(C());
    }

    [Fact]
    public void ClickingAPaneSinglesItOutAndBack()
    {
        var w = Wnd(out var sp); var b = (byte*)w;
        sp.Shares = new[] { 0.3, 0.7 }; Click(w, 0);
        Assert.Equal((1, 0, 0, 0, 0.3), (b[128], b[144], P(w, 0)[164], P(w, 1)[164], *(double*)(b + 160)));
        Assert.True(V(P(w, 0)).Invalidated && V(P(w, 1)).Invalidated);
        Assert.True(sp.States[0, 0] && sp.States[0, 1] && !sp.States[1, 0] && sp.States[1, 1]);
        Assert.Equal(0, sp.SingledOut);
        sp.Shares = new[] { 1.0, 0.0 }; Click(w, 1);
        Assert.Equal((0, 1, 1, 1, 0.3), (b[128], b[144], P(w, 0)[164], P(w, 1)[164], *(double*)(b + 160)));
        Assert.True(!sp.States[0, 0] && sp.States[1, 0] && sp.States[1, 1]);
        Assert.Equal(1, sp.SingledOut);
        Click(w, 1);
        Assert.Equal((0, 0, 1, 0), (b[128], b[144], P(w, 0)[164], P(w, 1)[164]));
        Assert.True(!sp.States[0, 1] && !sp.States[1, 0] && !sp.States[1, 1]);
        Assert.Equal(new[] { 0.3, 0.7 }, sp.Shares);
        foreach (int o in new[] { 129, 145, 0 })
        {
            b = (byte*)(w = Wnd(out sp));
            if (o > 0) b[o] = 1; else Module1.SetHelp(I(w), D, T(""), 0);
            Click(w, 0);
            Assert.Equal((0, -1), (b[128], sp.SingledOut));
        }
    }

    [Fact]
    public void DeferUpdatesRefreshesOnOutermostRelease()
    {
        var w = Wnd(out _);
        void Df(bool d) => Module1.DeferUpdates(w, d);
        string Tx() => R(P(w, 0), 136) + R(P(w, 1), 136);
        Df(true); Df(true); Df(false); Assert.Equal("", Tx()); Assert.False(V(w).Invalidated);
        Df(false); Assert.Equal("onetwo", Tx()); Assert.True(V(w).Invalidated);
        Module1.fgd((CWnd*)w); Df(false);
        Module1.ect(I(w), F, T("three"), 3);
        Df(true); Df(false); Assert.Equal("onetwo", Tx()); Assert.False(V(w).Invalidated);
    }

    [Fact]
    public void EitherPaneDetachedObeysTheSetting()
    {
        var w = Make.New<HW>(); var b = (byte*)w;
        bool X() => Module1.IsEitherPaneDetached(w);
        Module1.panesCanDetach = true; Assert.False(X());
        b[129] = 1; Assert.True(X());
        b[129] = 0; b[145] = 1; Assert.True(X());
        Module1.panesCanDetach = false; try { Assert.False(X()); }
        finally { Module1.panesCanDetach = true; }
    }

    [Fact]
    public void HandlersAnswerThroughTheMaps()
    {
        var h = (byte*)Make.New<CmxuItemHelpBase>(); var n = new tagNMHDR();
        Module1.CreateWindow((CWnd*)h, Module1.ead(), 0, 0);
        Module1.focusWindow = -1; Module1.notifiedItems.Clear();
        Send(h, 7); Send(h, 0x4E, (int)&n);
        Assert.Equal((-1, 0), (Module1.focusWindow, Module1.notifiedItems.Count));
        *(int*)(h + 116) = 77; *(int*)(h + 120) = 55;
        Send(h, 7); Send(h, 0x4E, (int)&n);
        Assert.Equal((77, 55u), (Module1.focusWindow, Module1.notifiedItems[0]));
        var w = Wnd(out _);
        Assert.Equal((0, 1), (Send(h, 0x14), Send(w, 0x14)));
        Send(w, 5, 0x00400030); Assert.True(V(w).Invalidated);
        var f = Make.New<CmxuItemHelpFloatingFrame>();
        Module1.CreateWindow((CWnd*)f, null, 0, 0); Module1.FloatingFrameOnClose(f);
        Assert.False(V(f).Visible);
    }
}
