/*
 * Answers modal windows from a Windows Forms timer that ticks every 50 ms on the creating thread,
 * so the ticks still run inside a modal loop. Each visible, not yet answered message box or
 * AskYoForm is handled once. Its text or menu items go into Seen, and it is then dismissed with
 * the configured answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TryAddin;

namespace Tests
{
    /// <summary>
    /// Answers the modal windows a test's call opens (message boxes, the variants menu) from a timer
    /// on the test's own thread, and keeps what they showed.
    /// </summary>
    sealed class Modals : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        readonly Timer timer = new Timer { Interval = 50 };
        /// <summary>
        /// Remembers handled forms so that a form still open on the next tick is not recorded
        /// twice.
        /// </summary>
        readonly HashSet<Form> answered = new HashSet<Form>();

        /// <param name="yes">the answer to Yes/No questions</param>
        /// <param name="pick">the variant picked from the menu, "" for none</param>
        public Modals(bool yes = false, Func<string[], string> pick = null)
        {
            timer.Tick += (s, e) =>
            {
                // A snapshot is taken because closing a form changes OpenForms while it is being
                // walked.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (!f.Visible || answered.Contains(f)) continue;
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        answered.Add(f);
                        Seen.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        bool yesNo = (MessageBoxButtons)f.GetType().GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f) == MessageBoxButtons.YesNo;
                        // Setting DialogResult ends the modal loop. Buttons other than YesNo get
                        // OK.
                        f.DialogResult = yesNo ? (yes ? DialogResult.Yes : DialogResult.No) : DialogResult.OK;
                    }
                    else if (f is AskYoForm)
                    {
                        answered.Add(f);
                        var list = f.Controls.OfType<ListBox>().Single();
                        // Items are sorted so that Seen does not depend on the menu's order.
                        string[] items = list.Items.Cast<object>().Select(i => i.ToString()).OrderBy(i => i).ToArray();
                        Seen.Add("menu: " + string.Join(", ", items) + (Application.OpenForms.OfType<FindReplaceDlg>().Any(d => d.Visible) ? " over the dialog" : ""));
                        ((AskYoForm)f).choice = pick == null ? "" : pick(items);
                        f.Close();
                    }
                }
            };
            // Because the timer starts here, the object must exist before the call that opens the
            // modals.
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
