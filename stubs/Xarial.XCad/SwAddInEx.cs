// Stand-in for the xCAD host framework that loads the add-in into SolidWorks (Xarial.XCad.SolidWorks).
// The framework and SolidWorks itself are not available here: SolidWorks calls ConnectToSW/DisconnectFromSW,
// which hand the running application to the add-in and start/stop it.
using SolidWorks.Interop.sldworks;
using Xarial.XCad.SolidWorks.UI;
using Xarial.XCad.UI.TaskPane;

namespace Xarial.XCad.SolidWorks
{
    /// <summary>The running SolidWorks application as the add-in sees it.</summary>
    public interface ISwApplication
    {
        ISldWorks Sw { get; }
    }

    public abstract class SwAddInEx
    {
        private sealed class SwApplication(ISldWorks sw) : ISwApplication
        {
            public ISldWorks Sw { get; } = sw;
        }

        private sealed class SwTaskPane<TControl>(TControl control) : ISwTaskPane<TControl>
        {
            public TControl Control { get; } = control;
        }

        public ISwApplication Application { get; private set; } = null!;

        public abstract void OnConnect();

        public virtual void OnDisconnect()
        {
        }

        /// <summary>Called by SolidWorks when the add-in is loaded.</summary>
        public bool ConnectToSW(ISldWorks sw, int cookie)
        {
            Application = new SwApplication(sw);
            OnConnect();
            return true;
        }

        /// <summary>Called by SolidWorks when the add-in is unloaded.</summary>
        public bool DisconnectFromSW()
        {
            OnDisconnect();
            return true;
        }

        /// <summary>Creates the pane's control; the host docks it in the SolidWorks task pane.</summary>
        public ISwTaskPane<TControl> CreateTaskPane<TControl>(TaskPaneSpec spec) where TControl : new()
            => new SwTaskPane<TControl>(new TControl());
    }
}

namespace Xarial.XCad.SolidWorks.UI
{
    public interface ISwTaskPane<TControl>
    {
        TControl Control { get; }
    }
}

namespace Xarial.XCad.UI.TaskPane
{
    public class TaskPaneSpec
    {
        public string? Title { get; set; }
        public string? Tooltip { get; set; }
    }
}
