using System.Runtime.InteropServices;
using Xunit;
using A = Xunit.Assert;
using H = __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016;
using HW = CmxuItemHelpWnd;
using M = Module1;

public unsafe class HelpTests
{
    const H F = H.mxHelpTypeDefault, D = H.mxHelpTypeDetailed;
    static std.at* T(string s) => Make.Text(s);
    static string R(void* b, int o = 0) => Make.Read((std.at*)((byte*)b + o));
    static ref int Id(void* b, int o) => ref *(int*)((byte*)b + o + 28);
    static CmxuHelpInfo* I(void* w = null) => w == null ? Make.New<CmxuHelpInfo>() : (CmxuHelpInfo*)((byte*)w + 172);
    static string E(CmxuHelpInfo* i) => R(M.ecu(i)) + M.ecv(i) + R(M.ecw(i)) + M.ecx(i);
    static HWND__* W(void* p) => *(HWND__**)((byte*)p + 32);
    static byte* P(void* w, int k) => *(byte**)((byte*)w + 120 + 16 * k);
    static M.Window V(void* p) => M.windows[(int)W(p)];
    static int Send(void* p, uint msg, int l = 0) => M.SendMessageW(W(p), msg, 0, l);
    static void Click(void* w, int k) { var n = new tagNMHDR(); Send(P(w, k), 0x4E, (int)&n); }

    static HW* Wnd(out Splitter sp)
    {
        var w = Make.New<HW>();
        M.CreateWindow((CWnd*)w, M.ebm(), 0, 0);
        for (int k = 0; k < 2; k++)
        {
            var p = Make.New<CmxuItemHelpPane>();
            M.CreateWindow((CWnd*)p, M.eba(), 0, 0);
            *(HW**)((byte*)p + 132) = w;
            *(void**)((byte*)w + 120 + 16 * k) = p;
        }
        sp = new Splitter((int)W(P(w, 0)), (int)W(P(w, 1)));
        *(int*)((byte*)w + 148) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(sp));
        M.SetHelp(I(w), F, T("one"), 1); M.SetHelp(I(w), D, T("two"), 2);
        return w;
    }

    [Fact]
    public void SettersReportChangesOfTheHelpInEffect()
    {
        int[] flags = { 32, 104, 68 };
        for (int k = 0; k < 3; k++)
        {
            var i = I();
            bool set(H t, string s, uint id) => k == 0 ? M.SetHelp(i, t, T(s), id) : k == 1 ? M.ecs(i, t, T(s), id) : M.ect(i, t, T(s), id);
            A.True(set(F, "a", 1)); A.Equal(1, ((byte*)i)[flags[k]]);
            A.Equal((false, true, true), (set(F, "a", 1), set(F, "a", 2), set((H)2, "b", 2)));
            A.Equal(0, ((byte*)i)[flags[k]]);
            A.True(set(D, "a long detailed text", 3));
            A.Equal((false, true, true), (set(D, "a long detailed text", 3), set(D, "c", 3), set(D, "c", 4)));
            A.Equal("b2c4", E(i));
        }
        var e = I();
        A.True(M.SetHelp(e, F, T(""), 0) & M.SetHelp(e, F, T(""), 0) & M.SetHelp(e, D, T(""), 0));
    }

    [Fact]
    public void HelpInEffectFollowsPrecedence()
    {
        var i = I();
        M.SetHelp(i, F, T("a"), 1); M.SetHelp(i, D, T("x"), 4);
        M.ecs(i, F, T("b"), 2); M.ecs(i, D, T("y"), 5);
        M.ect(i, F, T("c"), 3); M.ect(i, D, T("z"), 6);
        A.Equal("c3z6", E(i));
        A.Equal((true, false, true), (M.SetHelp(i, F, T("a"), 1), M.SetHelp(i, F, T("c"), 3), M.SetHelp(i, D, T("x"), 4)));
        M.ect(i, F, T(""), 0); M.ect(i, D, T(""), 0);
        A.Equal("b2y5", E(i));
        M.ecs(i, F, T(""), 0); M.ecs(i, D, T(""), 0);
        A.Equal("c3x4", E(i));
        ((byte*)i)[69] = 1;
        A.Equal("", R(M.ecu(i)) + R(M.ecw(i)));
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
        M.AssignHelpInfo(i, s);
        for (int k = 0; k < 6; k++) A.Equal(R(s, slots[k]) + (k + 1), R(i, slots[k]) + Id(i, slots[k]));
        for (int k = 0; k < 4; k++) A.Equal(k + 1, ((byte*)i)[flags[k]]);
        bool C() => M.HasCompleteHelp(w);
        A.True(C());
        *(int*)((byte*)w + 152) = 7; int id = 7;
        M.ClearHelpIfItemNotSelected(w, (fv*)&id); A.Equal("s0", R(i));
        id = 8; M.ClearHelpIfItemNotSelected(w, (fv*)&id);
        for (int k = 0; k < 6; k++) A.Equal("0", R(i, slots[k]) + Id(i, slots[k]));
        for (int k = 0; k < 4; k++) A.Equal(0, ((byte*)i)[flags[k]]);
        M.ecs(i, F, T("first"), 1); A.False(C());
        M.ecs(i, D, T("second"), 2); A.True(C());
        ((byte*)i)[69] = 1; A.False(C());
        ((byte*)i)[69] = 0; M.ecs(i, F, T(""), 1); A.False(C());
    }

    [Fact]
    public void ClickingAPaneSinglesItOutAndBack()
    {
        var w = Wnd(out var sp); var b = (byte*)w;
        sp.Shares = new[] { 0.3, 0.7 }; Click(w, 0);
        A.Equal((1, 0, 0, 0, 0.3), (b[128], b[144], P(w, 0)[164], P(w, 1)[164], *(double*)(b + 160)));
        A.True(V(P(w, 0)).Invalidated && V(P(w, 1)).Invalidated);
        A.True(sp.States[0, 0] && sp.States[0, 1] && !sp.States[1, 0] && sp.States[1, 1]);
        A.Equal(0, sp.SingledOut);
        sp.Shares = new[] { 1.0, 0.0 }; Click(w, 1);
        A.Equal((0, 1, 1, 1, 0.3), (b[128], b[144], P(w, 0)[164], P(w, 1)[164], *(double*)(b + 160)));
        A.True(!sp.States[0, 0] && sp.States[1, 0] && sp.States[1, 1]);
        A.Equal(1, sp.SingledOut);
        Click(w, 1);
        A.Equal((0, 0, 1, 0), (b[128], b[144], P(w, 0)[164], P(w, 1)[164]));
        A.True(!sp.States[0, 1] && !sp.States[1, 0] && !sp.States[1, 1]);
        A.Equal(new[] { 0.3, 0.7 }, sp.Shares);
        foreach (int o in new[] { 129, 145, 0 })
        {
            b = (byte*)(w = Wnd(out sp));
            if (o > 0) b[o] = 1; else M.SetHelp(I(w), D, T(""), 0);
            Click(w, 0);
            A.Equal((0, -1), (b[128], sp.SingledOut));
        }
    }

    [Fact]
    public void DeferUpdatesRefreshesOnOutermostRelease()
    {
        var w = Wnd(out _);
        void Df(bool d) => M.DeferUpdates(w, d);
        string Tx() => R(P(w, 0), 136) + R(P(w, 1), 136);
        Df(true); Df(true); Df(false); A.Equal("", Tx()); A.False(V(w).Invalidated);
        Df(false); A.Equal("onetwo", Tx()); A.True(V(w).Invalidated);
        M.fgd((CWnd*)w); Df(false);
        M.ect(I(w), F, T("three"), 3);
        Df(true); Df(false); A.Equal("onetwo", Tx()); A.False(V(w).Invalidated);
    }

    [Fact]
    public void EitherPaneDetachedObeysTheSetting()
    {
        var w = Make.New<HW>(); var b = (byte*)w;
        bool X() => M.IsEitherPaneDetached(w);
        M.panesCanDetach = true; A.False(X());
        b[129] = 1; A.True(X());
        b[129] = 0; b[145] = 1; A.True(X());
        M.panesCanDetach = false; try { A.False(X()); }
        finally { M.panesCanDetach = true; }
    }

    [Fact]
    public void HandlersAnswerThroughTheMaps()
    {
        var h = (byte*)Make.New<CmxuItemHelpBase>(); var n = new tagNMHDR();
        M.CreateWindow((CWnd*)h, M.ead(), 0, 0);
        M.focusWindow = -1; M.notifiedItems.Clear();
        Send(h, 7); Send(h, 0x4E, (int)&n);
        A.Equal((-1, 0), (M.focusWindow, M.notifiedItems.Count));
        *(int*)(h + 116) = 77; *(int*)(h + 120) = 55;
        Send(h, 7); Send(h, 0x4E, (int)&n);
        A.Equal((77, 55u), (M.focusWindow, M.notifiedItems[0]));
        var w = Wnd(out _);
        A.Equal((0, 1), (Send(h, 0x14), Send(w, 0x14)));
        Send(w, 5, 0x00400030); A.True(V(w).Invalidated);
        var f = Make.New<CmxuItemHelpFloatingFrame>();
        M.CreateWindow((CWnd*)f, null, 0, 0); M.FloatingFrameOnClose(f);
        A.False(V(f).Visible);
    }
}
