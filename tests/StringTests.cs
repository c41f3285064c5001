using Xunit;

public unsafe class StringTests
{
    [Fact]
    public void TextRoundTrips()
    {
        Assert.Equal("short", Make.Read(Make.Text("short")));
        Assert.Equal("a longer text", Make.Read(Make.Text("a longer text")));
    }
}
