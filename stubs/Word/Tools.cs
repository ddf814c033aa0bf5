// Stand-in for the Office add-in runtime (Microsoft.Office.Tools, Microsoft.Office.Tools.Word,
// Microsoft.Office.Tools.Ribbon): the base of an add-in and of its ribbon, as Word loads them.
using System;

namespace Microsoft.Office.Tools
{
    public class AddInBase
    {
        global::Microsoft.Office.Interop.Word.Application host;
        internal object automationObject;

        public event EventHandler Startup;

        /// <summary>The host's object of the given type, e.g. Word's Application.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)(object)host;
        }

        protected virtual void Initialize() { }

        /// <summary>The object the add-in hands to other programs through the host (COMAddIn.Object).</summary>
        protected virtual object RequestComAddInAutomationService() { return null; }

        protected virtual Ribbon.IRibbonExtension[] CreateRibbonObjects() { return new Ribbon.IRibbonExtension[0]; }

        /// <summary>What the host does when it loads the add-in: initialize, ribbons, start, automation object.</summary>
        internal Ribbon.IRibbonExtension[] Load(global::Microsoft.Office.Interop.Word.Application application)
        {
            host = application;
            Initialize();
            Ribbon.IRibbonExtension[] ribbons = CreateRibbonObjects();
            if (Startup != null) Startup(this, EventArgs.Empty);
            automationObject = RequestComAddInAutomationService();
            application.COMAddIns.Add(GetType().Assembly.GetName().Name, automationObject);
            return ribbons;
        }
    }
}

namespace Microsoft.Office.Tools.Word
{
    /// <summary>The add-in's view of its host document type (nothing the add-in calls yet).</summary>
    public interface ApplicationFactory { }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public interface IRibbonExtension { }

    public class RibbonBase : IRibbonExtension { }

    public class RibbonControlEventArgs : EventArgs { }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonButton
    {
        public string Label = "";
        public event RibbonControlEventHandler Click;

        /// <summary>The host's click on the button.</summary>
        internal void PerformClick()
        {
            if (Click != null) Click(this, new RibbonControlEventArgs());
        }
    }
}
