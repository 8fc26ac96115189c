// Stand-in for the Revit API (Autodesk.Revit.UI UIControlledApplication, Autodesk.Revit.ApplicationServices
// ControlledApplication): plain in-memory model, not Revit.
//
// What an IExternalApplication sees in OnStartup/OnShutdown: a view of one UIApplication session (see
// UIApplication.cs). Ribbon, panes and UI events are the session's; ControlledApplication forwards the version,
// the language and the document events to the ApplicationServices.Application, and holds ApplicationInitialized,
// which the host raises with UIApplication.RaiseApplicationInitialized().
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public class UIControlledApplication
    {
        readonly UIApplication _application;

        public UIControlledApplication(UIApplication application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public ControlledApplication ControlledApplication => _application.ControlledApplication;
        /// <summary>
        /// Always IntPtr.Zero here, taken from the UIApplication stub, unlike Revit, where it is
        /// the handle of Revit's main window.
        /// </summary>
        public IntPtr MainWindowHandle => _application.MainWindowHandle;

        public event EventHandler<IdlingEventArgs>? Idling
        {
            add => _application.Idling += value;
            remove => _application.Idling -= value;
        }

        public event EventHandler<ViewActivatedEventArgs>? ViewActivated
        {
            add => _application.ViewActivated += value;
            remove => _application.ViewActivated -= value;
        }

        public event EventHandler<SelectionChangedEventArgs>? SelectionChanged
        {
            add => _application.SelectionChanged += value;
            remove => _application.SelectionChanged -= value;
        }

        public event EventHandler<DockableFrameVisibilityChangedEventArgs>? DockableFrameVisibilityChanged
        {
            add => _application.DockableFrameVisibilityChanged += value;
            remove => _application.DockableFrameVisibilityChanged -= value;
        }

        public void CreateRibbonTab(string tabName) => _application.CreateRibbonTab(tabName);
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => _application.CreateRibbonPanel(tabName, panelName);
        public List<RibbonPanel> GetRibbonPanels(string tabName) => _application.GetRibbonPanels(tabName);

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) =>
            _application.RegisterDockablePane(id, title, provider);
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        readonly Application _application;

        internal ControlledApplication(Application application) { _application = application; }

        public string VersionNumber => _application.VersionNumber;
        public LanguageType Language => _application.Language;

        public event EventHandler<DocumentChangedEventArgs>? DocumentChanged
        {
            add => _application.DocumentChanged += value;
            remove => _application.DocumentChanged -= value;
        }

        public event EventHandler<DocumentClosedEventArgs>? DocumentClosed
        {
            add => _application.DocumentClosed += value;
            remove => _application.DocumentClosed -= value;
        }

        public event EventHandler<ApplicationInitializedEventArgs>? ApplicationInitialized;

        internal void OnApplicationInitialized() =>
            ApplicationInitialized?.Invoke(_application, new ApplicationInitializedEventArgs());
    }
}
