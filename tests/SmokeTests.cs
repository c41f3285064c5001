using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class SmokeTests
{
    [Fact]
    public void Sizes()
    {
        Assert.Equal(4, IntPtr.Size);
        Assert.Equal(28, sizeof(std.at));
        Assert.Equal(380, sizeof(CmxuItemHelpWnd));
        Assert.Equal(52, sizeof(__MIDL___MIDL_itf_niim_0000_0000_0001));
        var info = (CmxuHelpInfo*)Module1.@new(204);
        std.at s = default;
        fixed (char* p = "hello world")
        {
            *(int*)((byte*)&s + 20) = 0;
        }
    }
}
