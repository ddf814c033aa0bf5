using System;
using Word = Microsoft.Office.Interop.Word;

namespace TryAddin
{
    /// <summary>
    /// The add-in that Word loads: it takes Word's Application and offers the Find/Replace ribbon.
    /// </summary>
    public class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Word.Application Application;

        // The suite's engine calls back through this object's delegates, so it lives as long as the add-in.
        private Annotation annotation;

        public ThisAddIn()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Word.Application>(typeof(Word.Application), "Application");
            Globals.ThisAddIn = this;
        }

        protected override Microsoft.Office.Tools.Ribbon.IRibbonExtension[] CreateRibbonObjects()
        {
            return new Microsoft.Office.Tools.Ribbon.IRibbonExtension[] { new Ribbon1() };
        }

        // Word hands this object on (COMAddIn.Object); the engine asks it for CreateDelegates().
        protected override object RequestComAddInAutomationService()
        {
            return annotation;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            annotation = new Annotation();
        }
    }

    internal sealed class Globals
    {
        internal static ThisAddIn ThisAddIn;
    }
}
