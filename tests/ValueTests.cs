/*
 * Checks small value helpers in Module1: rectangle copy and offset, BSTR length, a stream reader
 * over a managed MemoryStream reached through a GCHandle, wstring search, GC handle release and
 * the delegate proxy factory. Each test lays out its input by hand in module memory and reads
 * results back at fixed offsets.
 */
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using static Module1;

public unsafe class ValueTests
{
    /// <summary>
    /// Reads left, top, right and bottom in that order.
    /// </summary>
    static int[] Corners(CniRect* rectangle) => new[] { ((int*)rectangle)[0], ((int*)rectangle)[1], ((int*)rectangle)[2], ((int*)rectangle)[3] };

    /// <summary>
    /// The handle stays allocated; the module stores it as an int.
    /// </summary>
    static int GcHandleTo(object target) => (int)GCHandle.ToIntPtr(GCHandle.Alloc(target));

    static uint Find(std.wstring* text, string pattern, uint offset)
    {
        fixed (char* chars = pattern)
        {
            return Module1.Find(text, chars, offset);
        }
    }

    [Fact]
    public void RectCopiedAndMovedKeepsSize()
    {
        var rectangle = Make.New<CniRect>();
        var source = new tagRECT { left = 1, top = 2, right = 11, bottom = 22 };
        Assert.True(AssignRect(rectangle, &source) == rectangle);
        Assert.Equal(new[] { 1, 2, 11, 22 }, Corners(rectangle));
        var size = Make.New<CniSize>();
        ((int*)size)[0] = 5;
        ((int*)size)[1] = -1;
        // Offsetting by (5, -1): 1+5=6, 2-1=1, 11+5=16, 22-1=21, so the 10 by 20 size holds.
        OffsetRect(rectangle, size);
        Assert.Equal(new[] { 6, 1, 16, 21 }, Corners(rectangle));
        OffsetRect(rectangle, -6, 3);
        Assert.Equal(new[] { 0, 4, 10, 24 }, Corners(rectangle));
    }

    [Fact]
    public void BStrLengthAndNull()
    {
        // A length prefix of 6 bytes precedes the text and the BSTR points past it, so the length
        // is 3 characters; a zero pointer gives 0.
        var block = (int*)@new(12);
        block[0] = 6;
        var bstr = Make.New<CniBStr>();
        *(int*)bstr = (int)(block + 1);
        Assert.Equal(3u, BStrLength(bstr));
        *(int*)bstr = 0;
        Assert.Equal(0u, BStrLength(bstr));
    }

    [Fact]
    public void StreamReadsInBothByteOrders()
    {
        var stream = (byte*)Make.New<CniInStream>();
        *(int*)(stream + 4) = GcHandleTo(new MemoryStream(new byte[] { 0, 0, 1, 2, 2, 1, 0, 0, 0, 0, 1, 2, 2, 1, 0, 0 }));
        // The int at +24 picks byte order: 0 reads 0,0,1,2 and 1 reads 2,1,0,0, both as 258; each
        // read takes the next four bytes.
        for (int i = 0; i < 4; i++)
        {
            int value = 0;
            *(int*)(stream + 24) = i & 1;
            var inStream = (CniInStream*)stream;
            Assert.True((i < 2 ? ReadInteger(inStream, &value) : ReadLong(inStream, &value)) == inStream);
            Assert.Equal(258, value);
        }
    }

    [Fact]
    public void FindFromOffset()
    {
        var text = Make.Text("abcabc");
        // From offset 2 the match at 1 is skipped and 4 is found; an empty pattern matches at the
        // offset itself.
        Assert.Equal(4u, Find(text, "bc", 2));
        Assert.Equal(3u, Find(text, "", 3));
    }

    [Fact]
    public void FreeingGcHandleZeroesField()
    {
        var delegateHandle = Make.New<gcroot>();
        *(int*)delegateHandle = GcHandleTo("x");
        FreeGcHandle(delegateHandle);
        Assert.Equal(0, *(int*)delegateHandle);
    }

    [Fact]
    public void DelegateProxyMadeOnce()
    {
        var delegateMap = Make.New<msclr.delegate_map.@internal.delegate_proxy_factory>();
        ConstructDelegateMap(delegateMap);
        var proxy = get_proxy(delegateMap, Make.New<CmxuExplorerFrame>());
        Assert.NotNull(proxy);
        // A second frame gets the same proxy, so the factory makes it only once.
        Assert.Same(proxy, get_proxy(delegateMap, Make.New<CmxuExplorerFrame>()));
    }
}
