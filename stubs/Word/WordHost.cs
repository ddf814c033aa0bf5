// Stand-in for Word itself, the host program: opens a text file (UTF-8) as the document, loads the
// add-in as Word would (its ribbon, its start, its automation object), offers the ribbon's buttons,
// and when the user is done prints the document's text.
//   mono Word.exe document.txt [language id]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Word = Microsoft.Office.Interop.Word;

namespace WordStub
{
    public class Host
    {
        public readonly Word.Application Application = new Word.Application();
        public readonly Dictionary<string, RibbonButton> Buttons = new Dictionary<string, RibbonButton>();
        public AddInBase AddIn;

        /// <summary>Opens the text as the active document and loads the add-in from its assembly.</summary>
        public static Host Open(string name, string text, string addInPath, int language)
        {
            var host = new Host();
            host.Application.Language = (Microsoft.Office.Core.MsoLanguageID)language;
            host.Application.Documents.Open(Path.GetFileName(name), Path.GetDirectoryName(Path.GetFullPath(name)), text);
            Type type = Assembly.LoadFrom(addInPath).GetTypes().First(t => typeof(AddInBase).IsAssignableFrom(t));
            host.AddIn = (AddInBase)Activator.CreateInstance(type);
            foreach (IRibbonExtension ribbon in host.AddIn.Load(host.Application))
                foreach (FieldInfo f in ribbon.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.FieldType == typeof(RibbonButton))
                        host.Buttons[f.Name] = (RibbonButton)f.GetValue(ribbon);
            return host;
        }

        public void Click(string button) { Buttons[button].PerformClick(); }

        /// <summary>Word's window: the ribbon's buttons above the document.</summary>
        public Form CreateWindow()
        {
            var form = new Form { Text = Application.ActiveDocument.Name + " - Word", Width = 640, Height = 400 };
            var view = new TextBox { Multiline = true, ReadOnly = true, HideSelection = false, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            foreach (var b in Buttons)
            {
                var button = new Button { Text = b.Value.Label, Name = b.Key, AutoSize = true };
                RibbonButton rb = b.Value;
                button.Click += (s, e) => rb.PerformClick();
                ribbon.Controls.Add(button);
            }
            var close = new Button { Text = "Close", Name = "close", AutoSize = true };
            close.Click += (s, e) => form.Close();
            ribbon.Controls.Add(close);
            form.Controls.Add(view);
            form.Controls.Add(ribbon);
            var timer = new Timer { Interval = 300, Enabled = true };
            timer.Tick += (s, e) =>
            {
                if (Application.Documents.Count == 0) return;
                string document = Application.ActiveDocument.Text, text = ViewText(document);
                if (view.Text != text) view.Text = text;
                // The view shows each line break as "\r\n": the selection's ends are counted in its text.
                int start = ViewText(document.Substring(0, Application.Selection.Start)).Length;
                view.Select(start, ViewText(document.Substring(0, Application.Selection.End)).Length - start);
            };
            return form;
        }

        static string ViewText(string text) { return text.Replace("\r\n", "\n").Replace("\n", "\r\n"); }
    }

    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Word.exe document.txt [language id]");
                return 2;
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Host host = Host.Open(args[0], File.ReadAllText(args[0], Encoding.UTF8), Path.Combine(dir, "TryAddin.dll"),
                                  args.Length > 1 ? int.Parse(args[1]) : 1033);
            System.Windows.Forms.Application.Run(host.CreateWindow());
            if (host.Application.Documents.Count > 0)
                Console.Out.Write(host.Application.ActiveDocument.Text);
            return 0;
        }
    }
}
