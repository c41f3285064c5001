using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class ValueTests
{
    static int[] R(CniRect* r) => new[] { ((int*)r)[0], ((int*)r)[1], ((int*)r)[2], ((int*)r)[3] };
    static int H(object o) => (int)GCHandle.ToIntPtr(GCHandle.Alloc(o));
    static uint Find(std.at* s, string p, uint off) { fixed (char* c = p) return Module1.dbu(s, c, off); }
    static byte* Filled() { var p = (byte*)Module1.@new(52); for (int i = 0; i < 52; i++) p[i] = 0xFF; return p; }
    static int Sum(byte* p) { int s = 0; for (int i = 0; i < 52; i++) s += p[i]; return s; }

    [Fact]
    public void RectCopiedAndMovedKeepsSize()
    {
        var d = Make.New<CniRect>();
        var src = new tagRECT { left = 1, top = 2, right = 11, bottom = 22 };
        Assert.True(Module1.cib(d, &src) == d);
        Assert.Equal(new[] { 1, 2, 11, 22 }, R(d));
        var size = Make.New<CniSize>();
        ((int*)size)[0] = 5; ((int*)size)[1] = -1;
        Module1.edd(d, size);
        Assert.Equal(new[] { 6, 1, 16, 21 }, R(d));
        Module1.edd(d, -6, 3);
        Assert.Equal(new[] { 0, 4, 10, 24 }, R(d));
    }

    [Fact]
    public void ScreenPointBecomesClientPoint()
    {
        var w = (CWnd*)Make.New<CWnd>();
        Module1.CreateWindow(w, null, 100, 50);
        var pt = new tagPOINT { x = 130, y = 70 };
        Module1.ecz(w, &pt);
        Assert.Equal((30, 20), (pt.x, pt.y));
    }

    [Fact]
    public void BStrLengthAndNull()
    {
        var block = (int*)Module1.@new(12);
        block[0] = 6;
        var b = Make.New<CniBStr>();
        *(int*)b = (int)(block + 1);
        Assert.Equal(3u, Module1.edb(b));
        *(int*)b = 0;
        Assert.Equal(0u, Module1.edb(b));
    }

    [Fact]
    public void StreamReadsInBothByteOrders()
    {
        var s = (byte*)Make.New<CniInStream>();
        *(int*)(s + 4) = H(new MemoryStream(new byte[] { 0, 0, 1, 2, 2, 1, 0, 0, 0, 0, 1, 2, 2, 1, 0, 0 }));
        for (int i = 0; i < 4; i++)
        {
            int v = 0;
            *(int*)(s + 24) = i & 1;
            var d = (CniInStream*)s;
            Assert.True((i < 2 ? Module1.edc(d, &v) : Module1.fjg(d, &v)) == d);
            Assert.Equal(258, v);
        }
    }

    [Fact]
    public void FindFromOffset()
    {
        var s = Make.Text("abcabc");
        Assert.Equal(4u, Find(s, "bc", 2));
        Assert.Equal(uint.MaxValue, Find(s, "bd", 0));
        Assert.Equal(3u, Find(s, "", 3));
    }

    [Fact]
    public void FreeingGcHandleZeroesField()
    {
        var s = Make.New<sn>();
        *(int*)s = H("x");
        Module1.ele(s);
        Assert.Equal(0, *(int*)s);
        var h = Make.New<ha>();
        *(int*)h = H("y");
        Module1.elu(h);
        Assert.Equal(0, *(int*)h);
    }

    [Fact]
    public void DelegateProxyMadeOnce()
    {
        var map = Make.New<msclr.delegate_map.@internal.gu>();
        Module1.ConstructDelegateMap(map);
        var p = Module1.eky(map, Make.New<CmxuExplorerFrame>());
        Assert.NotNull(p);
        Assert.Same(p, Module1.eky(map, Make.New<CmxuExplorerFrame>()));
    }

    [Fact]
    public void InfoCleanupsZeroIds()
    {
        var a = Filled();
        Module1.efv((CmxuExplorerFrame.ItemViewInfo*)a);
        Assert.Equal(0, Sum(a));
        var b = Filled();
        Module1.eku((CmxuExplorerFrame.StatusBarTextInfo*)b);
        Assert.Equal(0, Sum(b));
    }
}
