/*
 * Registers the add-in with SolidWorks through xCAD and wires it on connect. It loads the stored
 * session, builds an API client factory over it, creates the capture view model, and opens a task
 * pane hosting CapturePanel bound to that view model. On disconnect it disposes the view model and
 * drops its references.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using SyviRa.SwAddIn.Api;
using SyviRa.SwAddIn.ViewModels;
using Xarial.XCad.Base.Attributes;
using Xarial.XCad.SolidWorks;
using Xarial.XCad.SolidWorks.UI;
using Xarial.XCad.UI.TaskPane;

namespace SyviRa.SwAddIn
{
    /// <summary>
    /// The GUID and ProgId identify the COM registration, so changing them makes SolidWorks see a
    /// different add-in.
    /// </summary>
    [Guid(AddInGuid)]
    [ComVisible(true)]
    [ProgId("SyviRa.SwAddIn")]
    [Title(AddInTitle)]
    [Description(AddInDescription)]
    public class SyviRaAddIn : SwAddInEx
    {
        public const string AddInGuid = "B7B4F1A2-3D9C-4E8B-9C5A-2F1E7D9B4C30";
        public const string AddInTitle = "SyviRa Capture";
        public const string AddInDescription = "Captura de modelos, dimensiones y propiedades para SyviRa.";

        private SessionStore _session;
        private CapturePanel _panel;
        private CapturePanelViewModel _vm;

        public override void OnConnect()
        {
            _session = new SessionStore();
            // Load runs first so the factory and view model start from the persisted session.
            _session.Load();

            var apiClientFactory = new ApiClientFactory(_session);

            var sw = Application.Sw;   // ISldWorks
            _vm = new CapturePanelViewModel(sw, _session, apiClientFactory);

            var taskPaneSpec = new TaskPaneSpec
            {
                Title = AddInTitle,
                Tooltip = AddInDescription
            };

            var pane = CreateTaskPane<CapturePanel>(taskPaneSpec);
            _panel = pane.Control;
            _panel.Bind(_vm);
        }

        public override void OnDisconnect()
        {
            _vm?.Dispose();
            _vm = null;
            _panel = null;
            _session = null;
        }
    }
}
