/// <summary>
/// Test input in the module's own layouts: zeroed blocks, and wstrings made from and read back
/// as managed strings.
/// </summary>
internal static unsafe class Make
{
    internal static T* New<T>() where T : unmanaged => (T*)Module1.@new((uint)sizeof(T));

    internal static std.wstring* Text(string value) => Text(New<std.wstring>(), value);

    internal static std.wstring* Text(std.wstring* text, string value)
    {
        fixed (char* chars = value)
        {
            std.wstring source = default;
            *(char**)&source = chars;
            *(int*)((byte*)&source + 16) = value.Length;
            *(int*)((byte*)&source + 20) = 8;
            return Module1.Assign(text, &source, 0u, uint.MaxValue);
        }
    }

    internal static string Read(std.wstring* text) => new string(Module1.StringChars(text), 0, *(int*)((byte*)text + 16));
}
