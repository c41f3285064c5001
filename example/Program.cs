// Builds the module's objects with input of its own and prints what a few jobs give back.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using NationalInstruments.SignalExpress.UI;
using NationalInstruments.SignalExpress.UI.mxTypes;
using HelpType = __MIDL___MIDL_itf_MxProviderInterface_0000_0000_0016;

internal static unsafe class Program
{
    /// <summary>
    /// Main runs four sections in order. The key section runs after ConstructExplorerFrame has
    /// recorded its window as activeFrameWindow.
    /// </summary>
    private static void Main()
    {
        Console.WriteLine("Help texts");
        // This one help info block serves every call in this section and is later copied into the
        // help window at +172.
        CmxuHelpInfo* info = Make.New<CmxuHelpInfo>();
        Console.WriteLine($"  set 'Opens a file' (id 7): changed {Module1.SetHelp(info, HelpType.mxHelpTypeDefault, Make.Text("Opens a file"), 7u)}");
        Console.WriteLine($"  set detailed 'Opens a file from disk into the active view' (id 8): changed {Module1.SetHelp(info, HelpType.mxHelpTypeDetailed, Make.Text("Opens a file from disk into the active view"), 8u)}");
        // Repeats the first call with the same text and id, so the printed flag shows how SetHelp
        // reports a value that is already in place.
        Console.WriteLine($"  set 'Opens a file' (id 7) again: changed {Module1.SetHelp(info, HelpType.mxHelpTypeDefault, Make.Text("Opens a file"), 7u)}");
        Console.WriteLine($"  override 'Opens a project' (id 9): changed {Module1.SetOverrideHelp(info, HelpType.mxHelpTypeDefault, Make.Text("Opens a project"), 9u)}");
        Console.WriteLine($"  in effect: '{Make.Read(Module1.EffectiveHelp(info))}' (id {Module1.EffectiveHelpContextID(info)}), detailed '{Make.Read(Module1.EffectiveDetailedHelp(info))}' (id {Module1.EffectiveDetailedHelpContextID(info)})");

        Console.WriteLine("Help window");
        // Held as a byte pointer so CmxuItemHelpWnd fields can be written at their offsets: the
        // splitter handle at +148 and the help info at +172.
        byte* window = (byte*)Make.New<CmxuItemHelpWnd>();
        Module1.CreateWindow((CWnd*)window, Module1.GetHelpWndThisMessageMap(), 0, 0);
        int[] paneWindows = new int[2];
        for (int index = 0; index < 2; index++)
        {
            byte* pane = (byte*)Make.New<CmxuItemHelpPane>();
            // The pane's HWND is kept for the splitter. The links that follow point both ways: the
            // owner goes to pane +132, and the pane goes to window +120 + 16 * index, which gives
            // +120 and then +136.
            paneWindows[index] = (int)Module1.CreateWindow((CWnd*)pane, Module1.GetHelpPaneThisMessageMap(), 0, 0);
            *(byte**)(pane + 132) = window;
            *(byte**)(window + 120 + 16 * index) = pane;
        }
        // The shares start at 0.3 and 0.7 rather than the default halves, so any change the clicks
        // make shows up in the output.
        Splitter splitter = new Splitter(paneWindows[0], paneWindows[1]) { Shares = new[] { 0.3, 0.7 } };
        *(int*)(window + 148) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(splitter));
        Module1.AssignHelpInfo((CmxuHelpInfo*)(window + 172), info);
        tagNMHDR notification = default;
        // Pane 0 is clicked once and pane 1 twice, so the output also shows what a repeat click on
        // the same pane does.
        foreach (int pane in new[] { 0, 1, 1 })
        {
            // 0x004E is WM_NOTIFY, which the pane message map routes to HelpPaneOnNotify.
            Module1.SendMessageW((HWND__*)paneWindows[pane], 0x004Eu, 0u, &notification);
            string singled = window[128] != 0 ? "0" : window[144] != 0 ? "1" : "none";
            Console.WriteLine($"  click on pane {pane}: pane singled out {singled}, shares {splitter.Shares[0]} and {splitter.Shares[1]}");
        }

        Console.WriteLine("Explorer frame");
        ViewInfo[] views = { new ViewInfo { Id = new mxViewID(Guid.NewGuid(), 1) }, new ViewInfo { Id = new mxViewID(Guid.NewGuid(), 2) } };
        ExplorerFrameControl control = new ExplorerFrameControl();
        control.Views.AddRange(views);
        // 'S' is registered and 'X' is not, so the key section tries one of each.
        control.ShortcutKeys.Add('S');
        Module1.ConstructExplorerFrame(Make.New<CmxuExplorerFrame>(), control);
        Module1.HideView(null, ViewID(views[0].Id));
        Module1.PinView(null, ViewID(views[1].Id), 1);
        foreach (ViewInfo view in views)
        {
            Console.WriteLine($"  view {view.Id.Instance}: hidden {view.Hidden}, pinned {view.Pinned}");
        }

        Console.WriteLine("Keys from another thread");
        foreach (char key in "SX")
        {
            tagMSG* message = Make.New<tagMSG>();
            // 256 is WM_KEYDOWN, and wParam carries the character code.
            message->message = 256u;
            message->wParam = key;
            bool handled = false;
            Thread sender = new Thread(() => handled = Module1.PreTranslateMessage(message));
            sender.Start();
            // The main thread keeps pumping messages until the sender finishes. This lets
            // OnPretranslateMessage, the UI thread's half of the exchange, store the result and
            // signal the waiting thread.
            while (sender.IsAlive)
            {
                Module1.PumpMessages();
                Thread.Sleep(1);
            }
            Console.WriteLine($"  key '{key}' down: handled by the UI thread {handled}");
        }
    }

    /// <summary>
    /// Packs the Guid at 0 and the instance at 16, the layout that ToNETmxViewID reads back.
    /// </summary>
    private static _mxViewID ViewID(mxViewID id)
    {
        _mxViewID viewID = default;
        *(Guid*)&viewID = id.Type;
        *(int*)((byte*)&viewID + 16) = id.Instance;
        return viewID;
    }
}
