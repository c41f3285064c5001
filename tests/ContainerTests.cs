using Xunit;
using N = CmxuNotifyTarget;

public unsafe class ContainerTests
{
    delegate void F(void* a, void* b);
    delegate void* C(byte* a);
    static byte* B(int n) => (byte*)Module1.@new((uint)n);
    static int I(void* p, int o) => *(int*)((byte*)p + o);
    static int[] Is(void* p, int n)
    {
        var a = new int[n];
        for (int i = 0; i < n; i++) a[i] = ((int*)p)[i];
        return a;
    }
    static int[] Vec(void* v) => Is(*(int**)v, (I(v, 4) - I(v, 0)) / 4);
    static int[] Tidy(void* v) => new[] { Module1.liveBlocks, I(v, 0), I(v, 4), I(v, 8) };
    static std.si* Si(int cap, params int[] xs)
    {
        int* v = (int*)B(12), f = (int*)B(cap * 4);
        for (int i = 0; i < xs.Length; i++) f[i] = xs[i];
        v[0] = (int)f; v[1] = (int)(f + xs.Length); v[2] = (int)(f + cap);
        return (std.si*)v;
    }
    static byte* Pat(int n)
    {
        var p = B(n);
        for (int i = 0; i < n; i++) p[i] = (byte)(i * 7 + 1);
        return p;
    }
    static void Same(int n, C clone, int str = 0, string s = null)
    {
        var p = Pat(n); var t = (std.at*)(p + str);
        if (s != null) { *t = default; Make.Text(t, s); }
        var c = (byte*)clone(p);
        bool lng = s?.Length >= 8;
        for (int i = 12; i < n; i++) if (!lng || i < str || i >= str + 4) Assert.Equal(p[i], c[i]);
        if (lng) Assert.True(Make.Read((std.at*)(c + str)) == s && I(p, str) != I(c, str));
    }
    // Head; root, left (with a right child), right.
    static byte* Tree(int size, int nil, bool vec = false)
    {
        var t = B(12); byte* h = null;
        byte* Node(byte* l, byte* r)
        {
            var n = B(size);
            for (int i = 12; i < nil; i++) n[i] = 17;
            if (vec && h != null) *(byte**)(n + 12) = B(4);
            *(byte**)n = l; *(byte**)(n + 8) = r;
            return n;
        }
        h = Node(null, null); h[nil] = 1; *(byte**)(t + 4) = h;
        *(byte**)(h + 4) = Node(Node(h, Node(h, h)), Node(h, h));
        return t;
    }
    static int Freed(void* t, F f, void* r = null)
    {
        int n = Module1.liveBlocks;
        f(t, r);
        return n - Module1.liveBlocks;
    }
    static void Frees(int size, int nil, F erase, bool vec = false)
    {
        var t = Tree(size, nil, vec); var h = *(byte**)(t + 4);
        Assert.Equal(new[] { 0, vec ? 8 : 4 }, new[] { Freed(t, erase, h), Freed(t, erase, *(byte**)(h + 4)) });
    }
    static void Cleans(int n, F f)
    {
        var v = Pat(n);
        f(v, null);
        for (int i = 0; i < n; i++) Assert.Equal(i >= 4 && i < 56 ? 0 : i * 7 + 1 & 255, v[i]);
    }

    [Fact]
    public void ClonesEqualSources()
    {
        Same(68, p => Module1.CloneNotifyDelayedSelectedDispatch((N.NotifyDelayedSelectedDispatch*)p));
        Same(76, p => Module1.CloneNotifyUpdateUIDispatch((N.NotifyUpdateUIDispatch*)p));
        Same(84, p => Module1.CloneNotifyUpdateItemViewsDispatch((N.NotifyUpdateItemViewsDispatch*)p));
        foreach (var s in new[] { "short", "eight ch" })
        {
            Same(104, p => Module1.CloneNotifySetActiveHelpDispatch((N.NotifySetActiveHelpDispatch*)p), 72, s);
            Same(124, p => Module1.CloneNotifySetActiveViewHelpDispatch((N.NotifySetActiveViewHelpDispatch*)p), 92, s);
        }
    }

    [Fact]
    public void DispatchVector()
    {
        var v = (std.po*)B(12);
        for (int x = 11; x < 40; x += 11) Module1.PushBackDispatch(v, (N.BaseDispatch**)&x);
        var f = *(N.BaseDispatch***)v;
        Module1.PushBackDispatch(v, f);
        Assert.Equal(new[] { 11, 22, 33, 11 }, Vec(v));
        f = *(N.BaseDispatch***)v;
        Assert.True(f + 4 == Module1.CopyDispatches(v, f, f + 3, f + 1));
        Assert.Equal(new[] { 11, 11, 22, 33 }, Vec(v));
        int n = Module1.liveBlocks;
        Module1.TidyDispatchVector(v); Module1.TidyDispatchVector(v);
        Assert.Equal(new[] { n - 1, 0, 0, 0 }, Tidy(v));
    }

    [Fact]
    public void DequePopFront()
    {
        foreach (var pop in new F[] { (d, _) => Module1.PopFront((std.pz*)d), (d, _) => Module1.elk((std.sq*)d) })
        {
            int* q = stackalloc[] { 0, 0, 2, 6, 3 };
            pop(q, null); Assert.Equal(new[] { 7, 2 }, Is(q + 3, 2));
            pop(q, null); Assert.Equal(new[] { 0, 1 }, Is(q + 3, 2));
            q[3] = 2; pop(q, null); Assert.Equal(new[] { 0, 0 }, Is(q + 3, 2));
            q[3] = 5; pop(q, null); Assert.Equal(new[] { 5, 0 }, Is(q + 3, 2));
        }
    }

    [Fact]
    public void TreesFreeEveryNode()
    {
        Frees(74, 73, (t, r) => Module1.EraseSubtree((std.pt*)t, (std.qn._Node*)r));
        Frees(70, 69, (t, r) => Module1.EraseSubtree((std.pw*)t, (std.qq._Node*)r));
        Frees(26, 25, (t, r) => Module1.EraseSubtree((std.pr*)t, (std.qj._Node*)r));
        Frees(66, 65, (t, r) => Module1.elz((std.sm*)t, (std.tp._Node*)r));
        Frees(26, 25, (t, r) => Module1.emx((std.sr*)t, (std.tx._Node*)r), true);
        var e = B(12); var h = B(26); h[25] = 1; *(byte**)(h + 4) = h; *(byte**)(e + 4) = h;
        Assert.Equal(new[] { 5, 9, 1 }, new[] { Freed(Tree(42, 41), (t, _) => Module1.eet((std.se*)t)),
            Freed(Tree(26, 25, true), (t, _) => Module1.eeu((std.sf*)t)), Freed(e, (t, _) => Module1.eev((std.sg*)t)) });
    }

    [Fact]
    public void WindowValues()
    {
        var s = Pat(60); var c = B(60);
        Module1.ConstructValue(null, (std.qb*)c, (std.qb*)s); Module1.ConstructValue(null, null, (std.qb*)s);
        Assert.Equal(Is(s, 15), Is(c, 15));
        c = B(56); Module1.ConstructValue(null, (std.qc*)c, (std.qc*)s);
        Assert.Equal(Is(s, 14), Is(c, 14));
        Cleans(60, (v, _) => Module1.DestroyValue(null, (std.qb*)v)); Cleans(60, (v, _) => Module1.DestroyEntry((std.qb*)v));
        Cleans(56, (v, _) => Module1.DestroyValue(null, (std.qc*)v)); Cleans(56, (v, _) => Module1.DestroyEntry((std.qc*)v));
        bool L(int x, int y) => Module1.LessWindow(null, (HWND__**)&x, (HWND__**)&y);
        bool E(int x, int y) => Module1.IteratorsEqual((std.ph*)&x, (std.ph*)&y);
        bool Ei(int x, int y) => Module1.IteratorsEqual((std.pi*)&x, (std.pi*)&y);
        bool Ne(int x, int y) => Module1.els((std.rp*)&x, (std.rp*)&y);
        Assert.True(L(1, -9) && !L(-9, 1) && !L(1, 1) && E(1, 1) && !E(1, 2) && Ei(1, 1) && !Ei(1, 2) && !Ne(1, 1) && Ne(1, 2));
    }

    [Fact]
    public void WindowList()
    {
        var d = Si(4, 1, 2, 3); int f = I(d, 0);
        Module1.ela(d, Si(2, 7, 8)); Assert.Equal(new[] { 7, 8 }, Vec(d));
        Module1.ela(d, Si(3, 4, 5, 6)); Assert.Equal(new[] { 4, 5, 6 }, Vec(d));
        Module1.ela(d, (std.si*)B(12)); Assert.Empty(Vec(d));
        Assert.True(Module1.ela(d, d) == d && f == I(d, 0) && I(d, 8) == f + 16);
        var r = Si(5, 1, 2, 3, 4, 5); int n = Module1.liveBlocks; Module1.ela(d, r); Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Vec(d));
        Assert.True(n == Module1.liveBlocks && I(d, 8) == I(d, 0) + 20);
        d = Si(2, 1, 2); Module1.eld(d, (HWND__**)I(d, 0));
        int x = 9; Module1.eld(d, (HWND__**)&x);
        Assert.Equal(new[] { 1, 2, 1, 9 }, Vec(d));
        n = Module1.liveBlocks; Module1.eka((std.sj*)d); Module1.ekz(d);
        Assert.Equal(new[] { n - 1, 0, 0, 0 }, Tidy(d));
    }
}
