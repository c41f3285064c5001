/*
 * Tests the help bookkeeping in CmxuHelpInfo, where three setters (SetHelp, SetPreferredHelp,
 * SetOverrideHelp) each store default and detailed text with a context ID and the Effective
 * getters pick by precedence. The helpers read and write these blocks at fixed byte offsets: help
 * info 172 bytes into a help window, ids 28 bytes past each text slot, pane pointers at +120 in
 * 16-byte steps, handles at +32. NewHelpWindow wires a help window to two panes and a managed
 * Splitter reached through a GCHandle, which the pane-click and deferral tests share. Static
 * module settings changed by a test are restored before it ends.
 */
using System.Runtime.InteropServices;
using Xunit;
using static Module1;
using HelpType = __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016;

public unsafe class HelpTests
{
    const HelpType Default = HelpType.mxHelpTypeDefault;
    const HelpType Detailed = HelpType.mxHelpTypeDetailed;

    /// <summary>
    /// One shape for all three setters, so one test body runs over each.
    /// </summary>
    delegate bool Setter(CmxuHelpInfo* info, HelpType helpType, std.wstring* help, uint helpContextID);

    static std.wstring* Text(string value) => Make.Text(value);

    static string ReadText(void* block, int offset = 0) => Make.Read((std.wstring*)((byte*)block + offset));

    static ref int ContextId(void* block, int slot) => ref *(int*)((byte*)block + slot + 28);

    static CmxuHelpInfo* HelpInfoOf(void* window) => (CmxuHelpInfo*)((byte*)window + 172);

    /// <summary>
    /// Effective default text and id, then detailed text and id: default b with id 2 and detailed c
    /// with id 4 give b2c4.
    /// </summary>
    static string HelpInEffect(CmxuHelpInfo* info) => ReadText(EffectiveHelp(info)) + EffectiveHelpContextID(info) + ReadText(EffectiveDetailedHelp(info)) + EffectiveDetailedHelpContextID(info);

    static HWND__* HandleOf(void* window) => *(HWND__**)((byte*)window + 32);

    static byte* PaneOf(void* helpWindow, int index) => *(byte**)((byte*)helpWindow + 120 + 16 * index);

    /// <summary>
    /// Looks up the module's recorded state for the window's handle, such as Invalidated or
    /// Visible.
    /// </summary>
    static Window StateOf(void* window) => windows[(int)HandleOf(window)];

    static int Send(void* window, uint message, int lParam = 0) => SendMessageW(HandleOf(window), message, 0, lParam);

    static void ClickPane(void* helpWindow, int index)
    {
        var header = new tagNMHDR();
        Send(PaneOf(helpWindow, index), 0x4E, (int)&header);
    }

    static CmxuItemHelpWnd* NewHelpWindow(out Splitter splitter)
    {
        var helpWindow = Make.New<CmxuItemHelpWnd>();
        CreateWindow((CWnd*)helpWindow, GetHelpWndThisMessageMap(), 0, 0);
        // Each pane gets a back pointer to the help window at +132 and is stored in the window's
        // pane slot.
        for (int i = 0; i < 2; i++)
        {
            var pane = Make.New<CmxuItemHelpPane>();
            CreateWindow((CWnd*)pane, GetHelpPaneThisMessageMap(), 0, 0);
            *(CmxuItemHelpWnd**)((byte*)pane + 132) = helpWindow;
            *(void**)((byte*)helpWindow + 120 + 16 * i) = pane;
        }
        // The splitter knows both pane handles; the window reaches it through the GCHandle stored
        // at +148.
        splitter = new Splitter((int)HandleOf(PaneOf(helpWindow, 0)), (int)HandleOf(PaneOf(helpWindow, 1)));
        *(int*)((byte*)helpWindow + 148) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(splitter));
        // Both panes need text for a click to single one out, as the detached-pane loop below
        // shows.
        SetHelp(HelpInfoOf(helpWindow), Default, Text("one"), 1);
        SetHelp(HelpInfoOf(helpWindow), Detailed, Text("two"), 2);
        return helpWindow;
    }

    [Fact]
    public void SettersReportChangesOfTheHelpInEffect()
    {
        var setters = new Setter[] { SetHelp, SetPreferredHelp, SetOverrideHelp };
        // Setter i's flag byte is flagOffsets[i]: 32 for SetHelp, 104 for SetPreferredHelp, 68 for
        // SetOverrideHelp.
        int[] flagOffsets = { 32, 104, 68 };
        for (int i = 0; i < 3; i++)
        {
            var info = Make.New<CmxuHelpInfo>();
            bool Set(HelpType helpType, string help, uint helpContextID) => setters[i](info, helpType, Text(help), helpContextID);
            // Repeating a1 reports no change, while a new id alone does.
            Assert.True(Set(Default, "a", 1));
            Assert.Equal(1, ((byte*)info)[flagOffsets[i]]);
            Assert.False(Set(Default, "a", 1));
            Assert.True(Set(Default, "a", 2));
            // Type 2 also sets the default text, and clears the flag that Default set.
            Assert.True(Set((HelpType)2, "b", 2));
            Assert.Equal(0, ((byte*)info)[flagOffsets[i]]);
            Assert.True(Set(Detailed, "a long detailed text", 3));
            Assert.False(Set(Detailed, "a long detailed text", 3));
            Assert.True(Set(Detailed, "c", 3));
            Assert.True(Set(Detailed, "c", 4));
            Assert.Equal("b2c4", HelpInEffect(info));
        }
        var empty = Make.New<CmxuHelpInfo>();
        // Empty text with id 0 on a fresh block still reports a change.
        Assert.True(SetHelp(empty, Default, Text(""), 0));
    }

    [Fact]
    public void HelpInEffectFollowsPrecedence()
    {
        var info = Make.New<CmxuHelpInfo>();
        SetHelp(info, Default, Text("a"), 1);
        SetHelp(info, Detailed, Text("x"), 4);
        SetPreferredHelp(info, Default, Text("b"), 2);
        SetPreferredHelp(info, Detailed, Text("y"), 5);
        SetOverrideHelp(info, Default, Text("c"), 3);
        SetOverrideHelp(info, Detailed, Text("z"), 6);
        // Override wins over preferred, which wins over SetHelp's values.
        Assert.Equal("c3z6", HelpInEffect(info));
        // The return compares with the help in effect: restoring a1 is true because c3 is in
        // effect, and c3 is false though it still replaces a1, as the last check shows.
        Assert.True(SetHelp(info, Default, Text("a"), 1));
        Assert.False(SetHelp(info, Default, Text("c"), 3));
        // Clearing override with empty text and id 0 falls back to preferred; clearing preferred
        // falls back further.
        SetOverrideHelp(info, Default, Text(""), 0);
        SetOverrideHelp(info, Detailed, Text(""), 0);
        Assert.Equal("b2y5", HelpInEffect(info));
        SetPreferredHelp(info, Default, Text(""), 0);
        SetPreferredHelp(info, Detailed, Text(""), 0);
        Assert.Equal("c3x4", HelpInEffect(info));
        ((byte*)info)[69] = 1;
        Assert.Equal("", ReadText(EffectiveHelp(info)) + ReadText(EffectiveDetailedHelp(info)));
    }

    [Fact]
    public void AssignClearAndCompleteness()
    {
        int[] slots = { 0, 36, 72, 108, 140, 172 };
        int[] flagOffsets = { 32, 68, 69, 104 };
        var source = Make.New<CmxuHelpInfo>();
        var helpWindow = Make.New<CmxuItemHelpWnd>();
        var info = HelpInfoOf(helpWindow);
        for (int i = 0; i < 6; i++)
        {
            // Even slots get short strings and odd slots longer ones, so both lengths are copied
            // and cleared.
            Make.Text((std.wstring*)((byte*)source + slots[i]), i % 2 == 0 ? "s" + i : "a longer string " + i);
            ContextId(source, slots[i]) = i + 1;
        }
        for (int i = 0; i < 4; i++)
        {
            ((byte*)source)[flagOffsets[i]] = (byte)(i + 1);
        }
        AssignHelpInfo(info, source);
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal(ReadText(source, slots[i]) + (i + 1), ReadText(info, slots[i]) + ContextId(info, slots[i]));
        }
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(i + 1, ((byte*)info)[flagOffsets[i]]);
        }
        *(int*)((byte*)helpWindow + 152) = 7;
        int item = 7;
        // Item 7 matches the one stored at +152, so nothing is cleared; item 8 does not, and every
        // text, id and flag is zeroed.
        ClearHelpIfItemNotSelected(helpWindow, (ItemReference*)&item);
        Assert.Equal("s0", ReadText(info));
        item = 8;
        ClearHelpIfItemNotSelected(helpWindow, (ItemReference*)&item);
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal("0", ReadText(info, slots[i]) + ContextId(info, slots[i]));
        }
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(0, ((byte*)info)[flagOffsets[i]]);
        }
        // Complete help needs both default and detailed text, and byte 69 makes it incomplete
        // again.
        SetPreferredHelp(info, Default, Text("first"), 1);
        Assert.False(HasCompleteHelp(helpWindow));
        SetPreferredHelp(info, Detailed, Text("second"), 2);
        Assert.True(HasCompleteHelp(helpWindow));
        ((byte*)info)[69] = 1;
        Assert.False(HasCompleteHelp(helpWindow));
    }

    [Fact]
    public void ClickingAPaneSinglesItOutAndBack()
    {
        var helpWindow = NewHelpWindow(out var splitter);
        var bytes = (byte*)helpWindow;
        (int, int, int, int, double) Selection() => (bytes[128], bytes[144], PaneOf(helpWindow, 0)[164], PaneOf(helpWindow, 1)[164], *(double*)(bytes + 160));
        bool[] States() => new[] { splitter.States[0, 0], splitter.States[0, 1], splitter.States[1, 0], splitter.States[1, 1] };
        // Clicking pane 0 singles it out, saves its 0.3 share at +160, invalidates pane 1 and sets
        // three of the four splitter states.
        splitter.Shares = new[] { 0.3, 0.7 };
        ClickPane(helpWindow, 0);
        Assert.Equal((1, 0, 1, 0, 0.3), Selection());
        Assert.True(StateOf(PaneOf(helpWindow, 1)).Invalidated);
        Assert.Equal(new[] { true, true, false, true }, States());
        Assert.Equal(0, splitter.SingledOut);
        splitter.Shares = new[] { 1.0, 0.0 };
        // Switching to pane 1 keeps the saved 0.3 rather than the current 1.0.
        ClickPane(helpWindow, 1);
        Assert.Equal((0, 1, 0, 1, 0.3), Selection());
        Assert.Equal(new[] { false, true, true, true }, States());
        Assert.Equal(1, splitter.SingledOut);
        // Clicking the singled-out pane again clears every flag and state and restores shares 0.3
        // and 0.7.
        ClickPane(helpWindow, 1);
        Assert.Equal((0, 0, 0, 0, 0.3), Selection());
        Assert.Equal(new[] { false, false, false, false }, States());
        Assert.Equal(new[] { 0.3, 0.7 }, splitter.Shares);
        // Offset 129 marks pane 0 detached; 0 stands for clearing the detailed help. Either way
        // the click singles nothing out.
        foreach (int detachedOffset in new[] { 129, 0 })
        {
            helpWindow = NewHelpWindow(out splitter);
            bytes = (byte*)helpWindow;
            if (detachedOffset > 0)
            {
                bytes[detachedOffset] = 1;
            }
            else
            {
                SetHelp(HelpInfoOf(helpWindow), Detailed, Text(""), 0);
            }
            ClickPane(helpWindow, 0);
            Assert.Equal(0, bytes[128]);
            Assert.Equal(-1, splitter.SingledOut);
        }
    }

    [Fact]
    public void DeferUpdatesRefreshesOnOutermostRelease()
    {
        var helpWindow = NewHelpWindow(out _);
        void Defer(bool defer) => DeferUpdates(helpWindow, defer);
        string PaneTexts() => ReadText(PaneOf(helpWindow, 0), 136) + ReadText(PaneOf(helpWindow, 1), 136);
        // Defers nest: two requests and one release still hold the panes back.
        Defer(true);
        Defer(true);
        Defer(false);
        Assert.Equal("", PaneTexts());
        // The outermost release fills both panes from the help in effect and invalidates the
        // window.
        Defer(false);
        Assert.Equal("onetwo", PaneTexts());
        Assert.True(StateOf(helpWindow).Invalidated);
        // After this unmatched release, a defer and release pair leaves the panes showing one and
        // two though override help is three.
        Defer(false);
        SetOverrideHelp(HelpInfoOf(helpWindow), Default, Text("three"), 3);
        Defer(true);
        Defer(false);
        Assert.Equal("onetwo", PaneTexts());
    }

    [Fact]
    public void EitherPaneDetachedObeysTheSetting()
    {
        var helpWindow = Make.New<CmxuItemHelpWnd>();
        var bytes = (byte*)helpWindow;
        // Bytes 129 and 145 mark each pane detached, but only while the static panesCanDetach
        // allows it.
        panesCanDetach = true;
        Assert.False(IsEitherPaneDetached(helpWindow));
        bytes[129] = 1;
        Assert.True(IsEitherPaneDetached(helpWindow));
        bytes[129] = 0;
        bytes[145] = 1;
        Assert.True(IsEitherPaneDetached(helpWindow));
        panesCanDetach = false;
        Assert.False(IsEitherPaneDetached(helpWindow));
        panesCanDetach = true;
    }

    [Fact]
    public void HandlersAnswerThroughTheMaps()
    {
        var helpBase = (byte*)Make.New<CmxuItemHelpBase>();
        var header = new tagNMHDR();
        CreateWindow((CWnd*)helpBase, GetHelpBaseThisMessageMap(), 0, 0);
        // Resets the static outputs so the first sends show the handlers do nothing while the
        // values at +116 and +120 are zero.
        focusWindow = -1;
        notifiedItems.Clear();
        Send(helpBase, 7);
        Send(helpBase, 0x4E, (int)&header);
        Assert.Equal(-1, focusWindow);
        Assert.Empty(notifiedItems);
        *(int*)(helpBase + 116) = 77;
        *(int*)(helpBase + 120) = 55;
        // Once those are set, message 7 focuses window 77 and the notify reports item 55.
        Send(helpBase, 7);
        Send(helpBase, 0x4E, (int)&header);
        Assert.Equal(77, focusWindow);
        Assert.Equal(55u, notifiedItems[0]);
        var helpWindow = NewHelpWindow(out _);
        // Message 0x14 answers 0 through the base map and 1 through the help window's.
        Assert.Equal(0, Send(helpBase, 0x14));
        Assert.Equal(1, Send(helpWindow, 0x14));
        Send(helpWindow, 5, 0x00400030);
        Assert.True(StateOf(helpWindow).Invalidated);
        var floatingFrame = Make.New<CmxuItemHelpFloatingFrame>();
        CreateWindow((CWnd*)floatingFrame, null, 0, 0);
        // Closing the floating frame leaves its window hidden.
        FloatingFrameOnClose(floatingFrame);
        Assert.False(StateOf(floatingFrame).Visible);
    }
}
