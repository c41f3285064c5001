// Stand-in for the host's .NET UI assembly: the frame control with its views, tools, tool tip,
// menus, shortcut keys and events, and the shared image list.
using System;
using System.Collections.Generic;

namespace NationalInstruments.SignalExpress.UI.mxTypes
{
    internal struct mxViewID
    {
        internal Guid Type;
        internal int Instance;

        internal mxViewID(Guid type, int instance)
        {
            Type = type;
            Instance = instance;
        }
    }
}

namespace NationalInstruments.SignalExpress.UI
{
    internal enum BeginChangeType
    {
        Layout = 1,
        All = 2
    }

    internal enum ToolTipImageType
    {
        None = 0,
        Icon = 4
    }

    internal sealed class ViewInfo
    {
        internal mxTypes.mxViewID Id;
        internal bool Hidden;
        internal bool Pinned;
        internal bool AutoHidden;
        internal bool[] Options;
    }

    internal sealed class ToolInfo
    {
        internal int CommandId;
    }

    internal sealed class EventArgsWithView : EventArgs
    {
        internal ViewInfo View;
    }

    /// <summary>
    /// The frame's .NET control. Log records the batch and refresh calls in order.
    /// </summary>
    internal sealed class ExplorerFrameControl
    {
        internal readonly List<ViewInfo> Views = new List<ViewInfo>();
        internal readonly List<int> ShortcutKeys = new List<int>();
        internal readonly List<IntPtr> ImageList = new List<IntPtr>();
        internal readonly List<string> Log = new List<string>();
        internal bool MenuShown;
        internal bool CanClosePanes;
        internal (int X, int Y, string Title, string Text, ToolTipImageType Type, int ImageIndex)? ToolTip;
        internal EventHandler HandleRecreated;
        internal EventHandler MenuOpened;
        internal EventHandler MenuClosed;
        internal EventHandler ToolClicked;
        internal EventHandler<EventArgsWithView> ViewClosed;
        internal EventHandler LayoutChanged;
        internal EventHandler<EventArgsWithView> ViewActivated;

        internal bool IsMenuShown() => MenuShown;

        internal void CloseMenus() => MenuShown = false;

        internal bool FindView(mxTypes.mxViewID id, out ViewInfo view)
        {
            view = Views.Find(candidate => candidate.Id.Equals(id));
            return view != null;
        }

        internal void HideView(ViewInfo view) => view.Hidden = true;

        internal void PinView(ViewInfo view)
        {
            view.Pinned = true;
            view.AutoHidden = false;
        }

        internal void AutoHideView(ViewInfo view)
        {
            view.AutoHidden = true;
            view.Pinned = false;
        }

        internal void UpdateViewOptions(ViewInfo view, bool canClose, bool canFloat, bool canPin)
        {
            view.Options = new[] { canClose, canFloat, canPin };
        }

        internal void ShowToolTip(int x, int y, string title, string text, ToolTipImageType type, int imageIndex)
        {
            ToolTip = (x, y, title, text, type, imageIndex);
        }

        internal void HideToolTip() => ToolTip = null;

        /// <summary>
        /// A key down (WM_KEYDOWN, WM_SYSKEYDOWN) of one of the shortcut keys is handled here.
        /// </summary>
        internal bool PreProcessMessage(uint message, uint key)
        {
            return (message == 256u || message == 260u) && ShortcutKeys.Contains((int)key);
        }

        internal void BeginChanges(BeginChangeType type) => Log.Add("BeginChanges " + type);

        internal void EndChanges(BeginChangeType type) => Log.Add("EndChanges " + type);

        internal void RefreshViews() => Log.Add("RefreshViews");

        internal void RefreshTools() => Log.Add("RefreshTools");

        internal void RefreshStatusBar() => Log.Add("RefreshStatusBar");
    }
}

namespace NationalInstruments.SignalExpress.Shared
{
    internal static class SharedImageList
    {
        internal static int AddIcon(List<IntPtr> imageList, IntPtr icon)
        {
            imageList.Add(icon);
            return imageList.Count - 1;
        }
    }
}
