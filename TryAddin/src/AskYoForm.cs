/*
 * Shows a borderless, topmost list of variants at a screen point: the caller fills it with
 * SetContextMenu, shows it and reads choice once it closes. A click or Enter stores the selected
 * item and closes the form. Escape closes it and leaves choice unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TryAddin
{
    /// <summary>
    /// A small menu of replacement variants at a screen point. choice holds the picked variant, or
    /// "" when the menu was closed without one.
    /// </summary>
    public class AskYoForm : Form
    {
        public string choice = "";
        private ListBox listChoices;

        public AskYoForm()
        {
            listChoices = new ListBox();
            listChoices.Dock = DockStyle.Fill;
            // Off, so the list can fill the exact height SetContextMenu computes instead of
            // snapping to whole rows.
            listChoices.IntegralHeight = false;
            listChoices.Click += new EventHandler(this.listChoices_Pick);
            listChoices.KeyDown += new KeyEventHandler(this.listChoices_KeyDown);
            Controls.Add(listChoices);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            KeyPreview = true;
        }

        public void SetContextMenu(string[] variants, int x, int y)
        {
            listChoices.Items.Clear();
            listChoices.Items.AddRange(variants);
            // Needs at least one variant, as selecting index 0 of an empty list throws.
            listChoices.SelectedIndex = 0;
            Location = new Point(x, y);
            // One row per variant plus 4 pixels: with ItemHeight 15 and four variants the client
            // area is 160 by 64.
            ClientSize = new Size(160, listChoices.ItemHeight * variants.Length + 4);
        }

        private void listChoices_Pick(object sender, EventArgs e)
        {
            if (listChoices.SelectedItem != null)
                choice = listChoices.SelectedItem.ToString();
            Close();
        }

        private void listChoices_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                listChoices_Pick(sender, e);
            else if (e.KeyCode == Keys.Escape)
                Close();
        }
    }
}
