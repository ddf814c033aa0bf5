/*
 * A single, reusable Word dialog finds and replaces a word together with all its inflected forms,
 * for the languages listed in the registry Options key. Each Find next, Replace or Replace All
 * click builds an InWF32ml stemmer for the selected language. It asks the stemmer for a wildcard
 * template plus every form of the word, and terminates the stemmer before returning, also on
 * exceptions. PerformTemplateSearch drives Word's Find with the template and keeps only hits that
 * IsRightWord finds in the form list. DoSingleFindReplace then gets the matching form of the
 * replacement word and inserts it, or lets the user pick one. The TextChanged handlers keep the
 * buttons and the status line in step with per-language character rules, while inReplaceAllMode,
 * didTurnAround and countReplacements carry state between methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;
using Word = Microsoft.Office.Interop.Word;

namespace TryAddin
{
    public class FindReplaceDlg : Form
    {
        #region Private Variables

        /// <summary>
        /// Container owning the designer components that need disposal, such as the tooltip;
        /// Dispose releases it.
        /// </summary>
        private IContainer components;
        private TabControl tabFindReplace;
        private TabPage tabFind;
        private Button btnCancel2;
        private Button btnFind2;
        /// <summary>
        /// Find box of the Find tab; textFind2 is its twin on the Replace tab, both use
        /// textFind1_TextChanged, and switching tabs copies the text from one to the other.
        /// </summary>
        private TextBox textFind1;
        private Label label3;
        private TabPage tabReplace;
        private Button btnCancel;
        private Button btnFind;
        private Button btnReplaceAll;
        private Button btnReplace;
        private Label label2;
        private TextBox textReplace;
        private TextBox textFind2;
        private Label label1;
        private GroupBox groupBox1;
        private CheckBox checkYoReplace;
        private CheckBox checkYoSearch;
        private CheckBox checkMatchCase;
        /// <summary>
        /// Holds Item objects built by FillLanguageBox; the Value of its SelectedItem is the
        /// language code that searching, validation and teaching all read.
        /// </summary>
        private ComboBox comboLanguage;
        private ComboBox comboDirection;
        private Label label5;
        private Label label4;
        private Label labelReplacements;
        private Label label6;
        /// <summary>
        /// Balloon tooltip that ShowToolTip uses to explain rejected input; setting an empty tip
        /// text removes it.
        /// </summary>
        private ToolTip dlgTip;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusName;
        private ToolStripStatusLabel statusValue;

        #endregion

        #region Constants

        /// <summary>
        /// Marker a replacement array can hold for a form with no counterpart; when it is the only
        /// candidate, DoSingleFindReplace inserts nothing and, outside Replace All, says why.
        /// </summary>
        public const string NA_CONST = "[N/A]";

        #endregion

        #region Public static variables

        // languages that are supported by OBRIZO
        public static short[] langCodes = { ObrizoConst.LANGID_RU, ObrizoConst.LANGID_UA, ObrizoConst.LANGID_US };

        // names of these languages in English, Russian and German
        public static string[,] langsNames = {{ "Russian",  "Русский"  , "Russisch"},
                                              { "Ukrainian","Украинский","Ukrainisch"},
                                              { "English",  "Английский","Englisch"}};

        // UI languages for messages in this dialog (declared in new order!)
        public static short[] UILangCodes = { ObrizoConst.LANGID_RU, ObrizoConst.LANGID_US, 1031 };

        /// <summary>
        /// Each message array holds the Russian, English and German text in the order of
        /// UILangCodes, and callers pick a string with Array.IndexOf(UILangCodes, UILang). For
        /// example, UILang equal to LANGID_US gives index 1, the English text. Adding a UI language
        /// means adding its code to UILangCodes and a string at the same position in every array.
        /// </summary>
        public static string[] wordSearchNotFound = 
            { "Слово для поиска не найдено. Добавить в словарь пользователя?",       // rus
              "Word for Find is not found. Add to user dictionary?",                 // eng
              "Das Wort für Suche ist nicht vorhanden in das OBRIZO-Wörterbuch. Hinzufügen?" // ger
            };

        public static string[] wordReplaceNotFound = 
            { "Слово для замены не найдено. Добавить в словарь пользователя?",       // rus
              "Word for Replace is not found. Add to user dictionary?",              // eng
              "Das Wort für Ersetzung ist nicht vorhanden in das OBRIZO-Wörterbuch. Hinzufügen?" // ger
            };

        /// <summary>
        /// Shown when both words are known but the stemmer cannot map the find word onto any form
        /// of the replacement word.
        /// </summary>
        public static string[] wordDoNotCorrespond = 
            { "Части речи введеных слов не допускают взаимооднозначное соответствие!",
              "Incompatible parts of speech!",
              "Mißverhältnis der Wortarten!"
            };

        /// <summary>
        /// Shown by BuildTemplatesAndWordForms when the user agreed to add a word but AddTeachWord
        /// returned false.
        /// </summary>
        public static string[] teachNotPossible = 
            { "Ошибка при добавлении слова. \r\n Возможно вам нужно сделать активным морфологический словарь.",
              "Learning error. Maybe you need to setup morphological dictionary as active.",
              "Learning error. Maybe you need to setup morphological dictionary as active."
            };

        /// <summary>
        /// Tooltip for a Find or Replace box whose text fails IsTextOK, for example text with a
        /// space, a digit or a letter from another alphabet.
        /// </summary>
        public static string[] toolTipWrongText = 
            { "Введенный текст содержит более одного слова \nили недопустимые символы для выбранного языка",
              "This input field contains more than one word or incorrect symbols for specified language",
              "Die Eingabefeld enthält mehr als ein Wort oder eine falsche Symbole für bestimmte Sprache"
            };

        /// <summary>
        /// Status strip texts that textFind1_TextChanged and textReplace_TextChanged choose
        /// between: incorrect input, ready to find or replace, or a prompt when the box is empty.
        /// </summary>
        public static string[] incorrectInput =
            { "Некорректный ввод",
              "Incorrect input",
              "Falsche Eingabe"
            };

        public static string[] readyToFind =
            { "Готов к поиску",
              "Ready to find",
              "Bereit zu finden"
            };

        public static string[] readyToReplace =
            { "Готов к поиску/замене",
              "Ready to find/replace",
              "Bereit zu finden/ersetzen"
            };

        public static string[] enterFind =
            { "Введите слово для поиска",
              "Enter word to find",
              "Geben Sie ein Wort finden"
            };

        public static string[] enterReplace =
            { "Введите слово для замены",
              "Enter word to replace",
              "Geben Sie ein Wort zu ersetzen"
            };

        /// <summary>
        /// Shown after a single hit when NA_CONST is the only replacement candidate left.
        /// </summary>
        public static string[] cantReplace = 
            { "Для данной формы слова не существует замены из-за не полного соответствия частей речи.",
              "For this wordform there is no replacement because of incomplete correspondence of parts of speeches.",
              "For this wordform there is no replacement because of incomplete correspondence of parts of speeches."
            };

        /// <summary>
        /// Shown instead of wordDoNotCorrespond when the stemmer's toBeDetected flag is set after a
        /// failed correspondence check.
        /// </summary>
        public static string[] verbToBeDetected = 
            { "Глагол 'to be' не может участвовать в заменах в виду особой парадигмы",
              "Verb 'to be' can not take part in replacements due to specific paradigm",
              "Verb 'to be' can not take part in replacements due to specific paradigm"
            };

        #endregion

        #region Public variables

        // paths to .lex files for corresponding languages
        public string[] lexPathes;
        // paths to .voc files for corresponding languages
        public string[] vocPathes;
        // UI language for current session
        public short UILang;

        #endregion

        #region Private variables

        /// <summary>
        /// Replacements made by this dialog instance, shown in labelReplacements. It is only ever
        /// incremented, so it counts over the dialog's whole life, and a nonzero value also changes
        /// the wording of ShowTextNotFoundMessage.
        /// </summary>
        private int countReplacements;
        // true if in replace all mode
        private bool inReplaceAllMode = false;
        // true if started searching from first occurrence of template to the end
        // used to check that nothing is found
        private bool didTurnAround = false;

        /// <summary>
        /// The one live instance that CreateDialog hands out; FindReplaceDlg_FormClosed sets it
        /// back to null so the next request builds a fresh dialog.
        /// </summary>
        private static FindReplaceDlg findReplaceDlg = null;

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            // Releases the designer-owned components only on an explicit dispose, then lets Form
            // dispose its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabFindReplace = new System.Windows.Forms.TabControl();
            this.tabFind = new System.Windows.Forms.TabPage();
            this.btnCancel2 = new System.Windows.Forms.Button();
            this.btnFind2 = new System.Windows.Forms.Button();
            this.textFind1 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tabReplace = new System.Windows.Forms.TabPage();
            this.labelReplacements = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnFind = new System.Windows.Forms.Button();
            this.btnReplaceAll = new System.Windows.Forms.Button();
            this.btnReplace = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textReplace = new System.Windows.Forms.TextBox();
            this.textFind2 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkYoReplace = new System.Windows.Forms.CheckBox();
            this.checkYoSearch = new System.Windows.Forms.CheckBox();
            this.checkMatchCase = new System.Windows.Forms.CheckBox();
            this.comboLanguage = new System.Windows.Forms.ComboBox();
            this.comboDirection = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.dlgTip = new System.Windows.Forms.ToolTip(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusValue = new System.Windows.Forms.ToolStripStatusLabel();
            this.tabFindReplace.SuspendLayout();
            this.tabFind.SuspendLayout();
            this.tabReplace.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabFindReplace
            // 
            this.tabFindReplace.Controls.Add(this.tabFind);
            this.tabFindReplace.Controls.Add(this.tabReplace);
            this.tabFindReplace.Location = new System.Drawing.Point(12, 12);
            this.tabFindReplace.Name = "tabFindReplace";
            this.tabFindReplace.SelectedIndex = 0;
            this.tabFindReplace.Size = new System.Drawing.Size(349, 163);
            this.tabFindReplace.TabIndex = 0;
            this.tabFindReplace.SelectedIndexChanged += new System.EventHandler(this.tabFindReplace_SelectedIndexChanged);
            // 
            // tabFind
            // 
            this.tabFind.Controls.Add(this.btnCancel2);
            this.tabFind.Controls.Add(this.btnFind2);
            this.tabFind.Controls.Add(this.textFind1);
            this.tabFind.Controls.Add(this.label3);
            this.tabFind.Location = new System.Drawing.Point(4, 22);
            this.tabFind.Name = "tabFind";
            this.tabFind.Padding = new System.Windows.Forms.Padding(3);
            this.tabFind.Size = new System.Drawing.Size(341, 137);
            this.tabFind.TabIndex = 0;
            this.tabFind.Text = "Find";
            this.tabFind.UseVisualStyleBackColor = true;
            // 
            // btnCancel2
            // 
            this.btnCancel2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel2.Location = new System.Drawing.Point(252, 100);
            this.btnCancel2.Name = "btnCancel2";
            this.btnCancel2.Size = new System.Drawing.Size(75, 23);
            this.btnCancel2.TabIndex = 11;
            this.btnCancel2.Text = "Cancel";
            this.btnCancel2.UseVisualStyleBackColor = true;
            this.btnCancel2.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnFind2
            // 
            this.btnFind2.Enabled = false;
            this.btnFind2.Location = new System.Drawing.Point(173, 100);
            this.btnFind2.Name = "btnFind2";
            this.btnFind2.Size = new System.Drawing.Size(75, 23);
            this.btnFind2.TabIndex = 10;
            this.btnFind2.Text = "Find next";
            this.btnFind2.UseVisualStyleBackColor = true;
            this.btnFind2.Click += new System.EventHandler(this.btnFind2_Click);
            // 
            // textFind1
            // 
            this.textFind1.Location = new System.Drawing.Point(118, 16);
            this.textFind1.Name = "textFind1";
            this.textFind1.Size = new System.Drawing.Size(205, 20);
            this.textFind1.TabIndex = 9;
            this.textFind1.TextChanged += new System.EventHandler(this.textFind1_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(30, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Find:";
            // 
            // tabReplace
            // 
            this.tabReplace.Controls.Add(this.labelReplacements);
            this.tabReplace.Controls.Add(this.label6);
            this.tabReplace.Controls.Add(this.btnCancel);
            this.tabReplace.Controls.Add(this.btnFind);
            this.tabReplace.Controls.Add(this.btnReplaceAll);
            this.tabReplace.Controls.Add(this.btnReplace);
            this.tabReplace.Controls.Add(this.label2);
            this.tabReplace.Controls.Add(this.textReplace);
            this.tabReplace.Controls.Add(this.textFind2);
            this.tabReplace.Controls.Add(this.label1);
            this.tabReplace.Location = new System.Drawing.Point(4, 22);
            this.tabReplace.Name = "tabReplace";
            this.tabReplace.Padding = new System.Windows.Forms.Padding(3);
            this.tabReplace.Size = new System.Drawing.Size(341, 137);
            this.tabReplace.TabIndex = 1;
            this.tabReplace.Text = "Replace";
            this.tabReplace.UseVisualStyleBackColor = true;
            // 
            // labelReplacements
            // 
            this.labelReplacements.AutoSize = true;
            this.labelReplacements.Location = new System.Drawing.Point(115, 82);
            this.labelReplacements.Name = "labelReplacements";
            this.labelReplacements.Size = new System.Drawing.Size(13, 13);
            this.labelReplacements.TabIndex = 9;
            this.labelReplacements.Text = "0";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 82);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(78, 13);
            this.label6.TabIndex = 8;
            this.label6.Text = "Replacements:";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(252, 100);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnFind
            // 
            this.btnFind.Enabled = false;
            this.btnFind.Location = new System.Drawing.Point(174, 100);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(75, 23);
            this.btnFind.TabIndex = 6;
            this.btnFind.Text = "Find next";
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind2_Click);
            // 
            // btnReplaceAll
            // 
            this.btnReplaceAll.Enabled = false;
            this.btnReplaceAll.Location = new System.Drawing.Point(82, 100);
            this.btnReplaceAll.Name = "btnReplaceAll";
            this.btnReplaceAll.Size = new System.Drawing.Size(90, 23);
            this.btnReplaceAll.TabIndex = 5;
            this.btnReplaceAll.Text = "Replace all";
            this.btnReplaceAll.UseVisualStyleBackColor = true;
            this.btnReplaceAll.Click += new System.EventHandler(this.btnReplaceAll_Click);
            // 
            // btnReplace
            // 
            this.btnReplace.Enabled = false;
            this.btnReplace.Location = new System.Drawing.Point(4, 100);
            this.btnReplace.Name = "btnReplace";
            this.btnReplace.Size = new System.Drawing.Size(75, 23);
            this.btnReplace.TabIndex = 4;
            this.btnReplace.Text = "Replace";
            this.btnReplace.UseVisualStyleBackColor = true;
            this.btnReplace.Click += new System.EventHandler(this.btnReplace_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Change to:";
            // 
            // textReplace
            // 
            this.textReplace.Location = new System.Drawing.Point(118, 51);
            this.textReplace.Name = "textReplace";
            this.textReplace.Size = new System.Drawing.Size(205, 20);
            this.textReplace.TabIndex = 2;
            this.textReplace.TextChanged += new System.EventHandler(this.textReplace_TextChanged);
            // 
            // textFind2
            // 
            this.textFind2.Location = new System.Drawing.Point(118, 16);
            this.textFind2.Name = "textFind2";
            this.textFind2.Size = new System.Drawing.Size(205, 20);
            this.textFind2.TabIndex = 1;
            this.textFind2.TextChanged += new System.EventHandler(this.textFind1_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(30, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Find:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkYoReplace);
            this.groupBox1.Controls.Add(this.checkYoSearch);
            this.groupBox1.Controls.Add(this.checkMatchCase);
            this.groupBox1.Controls.Add(this.comboLanguage);
            this.groupBox1.Controls.Add(this.comboDirection);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Location = new System.Drawing.Point(12, 178);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(345, 164);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Parameters";
            // 
            // checkYoReplace
            // 
            this.checkYoReplace.AutoSize = true;
            this.checkYoReplace.Location = new System.Drawing.Point(9, 137);
            this.checkYoReplace.Name = "checkYoReplace";
            this.checkYoReplace.Size = new System.Drawing.Size(105, 17);
            this.checkYoReplace.TabIndex = 15;
            this.checkYoReplace.Text = "Use Ё to replace";
            this.checkYoReplace.UseVisualStyleBackColor = true;
            // 
            // checkYoSearch
            // 
            this.checkYoSearch.AutoSize = true;
            this.checkYoSearch.Location = new System.Drawing.Point(9, 114);
            this.checkYoSearch.Name = "checkYoSearch";
            this.checkYoSearch.Size = new System.Drawing.Size(110, 17);
            this.checkYoSearch.TabIndex = 14;
            this.checkYoSearch.Text = "Strict Ё for search";
            this.checkYoSearch.UseVisualStyleBackColor = true;
            // 
            // checkMatchCase
            // 
            this.checkMatchCase.AutoSize = true;
            this.checkMatchCase.Location = new System.Drawing.Point(9, 91);
            this.checkMatchCase.Name = "checkMatchCase";
            this.checkMatchCase.Size = new System.Drawing.Size(82, 17);
            this.checkMatchCase.TabIndex = 13;
            this.checkMatchCase.Text = "Match case";
            this.checkMatchCase.UseVisualStyleBackColor = true;
            // 
            // comboLanguage
            // 
            this.comboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLanguage.FormattingEnabled = true;
            this.comboLanguage.Location = new System.Drawing.Point(94, 58);
            this.comboLanguage.Name = "comboLanguage";
            this.comboLanguage.Size = new System.Drawing.Size(233, 21);
            this.comboLanguage.TabIndex = 12;
            this.comboLanguage.SelectedIndexChanged += new System.EventHandler(this.comboLanguage_SelectedIndexChanged);
            // 
            // comboDirection
            // 
            this.comboDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDirection.FormattingEnabled = true;
            this.comboDirection.Items.AddRange(new object[] {
            "Both",
            "Forward",
            "Backward"});
            this.comboDirection.Location = new System.Drawing.Point(95, 31);
            this.comboDirection.Name = "comboDirection";
            this.comboDirection.Size = new System.Drawing.Size(233, 21);
            this.comboDirection.TabIndex = 11;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 60);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Language:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 34);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(52, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Direction:";
            // 
            // dlgTip
            // 
            this.dlgTip.AutomaticDelay = 1;
            this.dlgTip.AutoPopDelay = 5000;
            this.dlgTip.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.dlgTip.InitialDelay = 1;
            this.dlgTip.IsBalloon = true;
            this.dlgTip.ReshowDelay = 1;
            this.dlgTip.ShowAlways = true;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusName,
            this.statusValue});
            this.statusStrip1.Location = new System.Drawing.Point(0, 351);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(367, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip";
            // 
            // statusName
            // 
            this.statusName.Name = "statusName";
            this.statusName.Size = new System.Drawing.Size(42, 17);
            this.statusName.Text = "Status:";
            // 
            // statusValue
            // 
            this.statusValue.Name = "statusValue";
            this.statusValue.Size = new System.Drawing.Size(39, 17);
            this.statusValue.Text = "Ready";
            // 
            // FindReplaceDlg
            // 
            this.AcceptButton = this.btnFind;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(367, 373);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.tabFindReplace);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindReplaceDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Find&Replace (all forms)";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FindReplaceDlg_FormClosed);
            this.Shown += new System.EventHandler(this.FindReplaceDlg_Shown);
            this.tabFindReplace.ResumeLayout(false);
            this.tabFind.ResumeLayout(false);
            this.tabFind.PerformLayout();
            this.tabReplace.ResumeLayout(false);
            this.tabReplace.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

        /// <summary>
        /// Returns the open dialog, building it on first use. For an existing dialog only the tab
        /// changes and activeLanguage is not applied, so the language choice, texts and options the
        /// user set stay as they were.
        /// </summary>
        public static FindReplaceDlg CreateDialog(int activeTab = 0, short activeLanguage = ObrizoConst.LANGID_RU)
        {
            if (findReplaceDlg == null)
                findReplaceDlg = new FindReplaceDlg(activeTab, activeLanguage);
            else
                // only selected tab is changing
                // other values are for replacement and parameters
                findReplaceDlg.tabFindReplace.SelectedIndex = activeTab;

            return findReplaceDlg;
        }
        /// <summary>
        /// Constructor that initializes all fields of the dialog window according to the arguments
        /// </summary>
        /// <param name="activeTab">tab to be selected initially</param>
        /// <param name="selLanguage">language to be selected initially in the language box</param>
        private FindReplaceDlg(int activeTab = 0, short selLanguage = ObrizoConst.LANGID_RU)
        {
            //
            // Required for Windows Form Designer support
            //
            
            InitializeComponent();

            //
            // Localize the language of the program
            //
            LocalizeDialog();
            
            // Index 0 is Both (wraps around the document), 1 is Forward and 2 is Backward;
            // PerformTemplateSearch and btnFind2_Click compare this index with 0 and 2.
            comboDirection.SelectedIndex = 0;
            tabFindReplace.SelectedIndex = activeTab;

            // Selects the entry whose code equals selLanguage, overriding the UI-language choice
            // FillLanguageBox made; if no installed language matches, that earlier choice stays.
            for (int i = 0; i < comboLanguage.Items.Count; ++i)
            {
                if (((Item)(comboLanguage.Items[i])).Value == selLanguage)
                    comboLanguage.SelectedIndex = i;
            }
        }

        /// <summary>
        /// This method adds any post-processing after dialog has shown
        /// </summary>
        private void FindReplaceDlg_Shown(object sender, EventArgs e)
        {
            // set cursor 
            if (tabFindReplace.SelectedIndex == 0)
                textFind1.Focus();
            else
                textFind2.Focus();
        }

        /// <summary>
        /// Localize the dialog to specified language.
        /// Uses UILang variable that is UI language specified by user
        /// in the installer.
        /// </summary>
        private void LocalizeDialog()
        {
            // The UI language comes from Ribbon1; it picks the string in every message array and
            // the column of langsNames.
            UILang = (short)Ribbon1.GetLidUIFromInf();

            // if Russian than localize, otherwise default is English
            if (UILang == ObrizoConst.LANGID_RU)
            {
                // Only a Russian UI replaces the designer's English texts. Clear drops the current
                // selection, so index 0 is set again to keep a valid direction.
                comboDirection.Items.Clear();
                comboDirection.Items.Add("Везде");
                comboDirection.Items.Add("Вперед");
                comboDirection.Items.Add("Назад");

                comboDirection.SelectedIndex = 0;

                tabFindReplace.TabPages[0].Text = "Найти";
                tabFindReplace.TabPages[1].Text = "Заменить";

                label1.Text = label3.Text = "Найти";
                label2.Text = "Заменить на";
                label4.Text = "Направление";
                label5.Text = "Язык";
                groupBox1.Text = "Параметры";

                checkMatchCase.Text = "Учитывать регистр";
                checkYoSearch.Text = "Строгое Ё при поиске";
                checkYoReplace.Text = "Ставить Ё при замене";
                               
                btnReplace.Text = "Заменить";
                btnReplaceAll.Text = "Заменить всё";
                btnFind.Text = btnFind2.Text = "Найти";
                btnCancel.Text = btnCancel2.Text = "Отмена";

                Text = "Поиск и замена (во всех формах)";

                label6.Text = "Сделано замен:";
                statusName.Text = "Состояние:";
            }
            // Runs for every UI language, not only Russian, because it also fills lexPathes and
            // vocPathes, which every search needs.
            FillLanguageBox(UILang);
        }
        
        /// <summary>
        /// Must be called after InitializeComponent()!!
        /// Fill language combo box and localize it
        /// </summary>
        /// <param name="UILang">specifies the language for messages in the form</param>
        private void FillLanguageBox(short UILang)
        {
            // Options key of the installed version; each numeric subkey under it describes one
            // installed language.
            string registryKeyPath = "SOFTWARE\\Renrilix\\Obrizo\\" + ObrizoService.GetObrizoVersion() + "\\Options";
            
            // language for localization
            int lang;

            // Maps the UI language to a column of langsNames, whose columns are English, Russian,
            // German: a Russian UI uses column 1, English column 0, anything else column 2.
            switch (UILang)
            {
                case ObrizoConst.LANGID_RU: lang = 1; break;
                case ObrizoConst.LANGID_US: lang = 0; break;
                default:
                    lang = 2;
                    break;
            }

            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKeyPath);
            int i = 0;

            // Both path arrays are indexed by position in langCodes, not by combo position, so a
            // language absent from the registry leaves a null slot.
            lexPathes = new string[langCodes.Length];
            vocPathes = new string[langCodes.Length];

            // Subkey names are language codes: Convert.ToInt16 throws on a name that is not a
            // number, and codes not in langCodes are skipped. With subkeys for LANGID_US and
            // LANGID_RU and an English UI, the combo gets "English" and "Russian" in the order
            // GetSubKeyNames returns them, and i counts only added items, so it equals the combo
            // index.
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                short valueID = Convert.ToInt16(subKeyName);
                int index = Array.IndexOf(langCodes, valueID);
                
                if (index != -1)
                {
                    string langStr = langsNames[index, lang];

                    comboLanguage.Items.Add(new Item(langStr, valueID));

                    // current language in the editor must be selected
                    // initially in our language box
                    if (valueID == UILang)
                        comboLanguage.SelectedIndex = i;

                    RegistryKey langKey = key.OpenSubKey(subKeyName);
                    // "Dictionary" holds the main lexicon path, while "Active" names the active
                    // user dictionary's subkey, which CorrectVocPathes turns into a file path.
                    lexPathes[index] = langKey.GetValue("Dictionary").ToString();
                    vocPathes[index] = langKey.GetValue("Active").ToString();
                    langKey.Close();

                    ++i;
                }
            }

            // Про всякий случай
            if (comboLanguage.SelectedIndex < 0)
                comboLanguage.SelectedIndex = 0;

            key.Close();
            
            // Must run after the loop, once every "Active" entry has been read into vocPathes.
            CorrectVocPathes();
        }

        /// <summary>
        /// This method takes paths to voc files (vocPathes) that actually stores indices
        /// to voc-file. This method gets the full path for those.
        /// </summary>
        private void CorrectVocPathes()
        {
            // Each "Active" name read by FillLanguageBox is a subkey under User Dictionaries, and
            // that subkey's own "Dictionary" value is the file path.
            string registryUserDictionariesPath = "SOFTWARE\\Renrilix\\Obrizo\\" + ObrizoService.GetObrizoVersion() + "\\User Dictionaries";
            RegistryKey userVocsKey = Registry.LocalMachine.OpenSubKey(registryUserDictionariesPath);

            for (int i = 0; i < vocPathes.Length; ++i)
            {
                // A language that is not installed has no entry.
                if (String.IsNullOrEmpty(vocPathes[i])) continue;
                RegistryKey vocKey = userVocsKey.OpenSubKey(vocPathes[i]);
                // Lowercased so the case-sensitive EndsWith(".voc") test in AddTeachWord also
                // accepts a path stored with ".VOC".
                vocPathes[i] = vocKey.GetValue("Dictionary").ToString().ToLower();
                vocKey.Close();
            }
            userVocsKey.Close();
        }

        /// <summary>
        /// Performs replace
        /// </summary>
        private void btnReplace_Click(object sender, EventArgs e)
        {
            // The stemmer is created per click and terminated on every exit path: the early
            // return, the normal end and the catch below.
            InWF32ml stemmer = null;
            try
            {
                this.didTurnAround = false;

                // get selected language
                Item item = (Item)comboLanguage.SelectedItem;
                // true tells the stemmer it serves a replacement rather than a plain search.
                InitStemmer(item, out stemmer, true);

                string[] allWFReplace = null;
                string[] allWordForms = null;

                // The find text comes from whichever tab is active and is trimmed of surrounding
                // white space; the Replace button sits on tab 1, so this is textFind2 in practice.
                string wordFind = (tabFindReplace.SelectedIndex == 0 ? textFind1.Text : textFind2.Text).Trim();
                string wordReplace = textReplace.Text.Trim();

                string template1, template2;
                // False means a word is unknown or the words do not correspond, and teaching did
                // not resolve it; nothing is searched then.
                if (!BuildTemplatesAndWordForms(item, stemmer, ref allWordForms, ref allWFReplace, wordFind, wordReplace, out template1, out template2))
                {
                    stemmer.Terminate();
                    return;
                }

                int firstFound = -1;
                // A single search with at most one replacement. PerformTemplateSearch first
                // collapses the selection to its start, so a hit still selected from an earlier
                // Find next is found again and replaced.
                DoSingleFindReplace(stemmer, allWordForms, allWFReplace, wordFind, wordReplace, template1, firstFound);

                stemmer.Terminate();
            }
            catch (Exception ex)
            {
                if (stemmer != null) stemmer.Terminate();
                // Any failure shows a generic error message and writes the full exception to the
                // log through Ribbon1.
                MessageBox.Show(Ribbon1.GetInternalErrorMessage(), Ribbon1.obrizoHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Ribbon1.SaveExceptionToLog(ex.ToString());
            }
        }
        
        /// <summary>
        /// Replaces all occurrences of the word in the current selection 
        /// (if there is no selection, then in all document)
        /// </summary>
        private void btnReplaceAll_Click(object sender, EventArgs e)
        {
            InWF32ml stemmer = null;
            try
            {
                this.didTurnAround = false;

                // get selected language
                Item item = (Item)comboLanguage.SelectedItem;
                InitStemmer(item, out stemmer, true);

                string[] allWFReplace = null;
                string[] allWordForms = null;

                string wordFind = (tabFindReplace.SelectedIndex == 0 ? textFind1.Text : textFind2.Text).Trim();
                string wordReplace = textReplace.Text.Trim();

                string template1, template2;
                if (!BuildTemplatesAndWordForms(item, stemmer, ref allWordForms, ref allWFReplace, wordFind, wordReplace, out template1, out template2))
                {
                    stemmer.Terminate();
                    return;
                }

                int firstFound = -1;              
                
                // hide this window so that under it all replacements will be visible
                // will be shown at the end of this method
                Hide();
                // Set after hiding: in this mode PerformTemplateSearch leaves the selection where
                // the last replacement put it, and the not-found and can't-replace messages stay
                // silent.
                inReplaceAllMode = true;

                // search/replace until an ESC-message is interrupting
                do
                {
                    // Each pass searches on from the current selection and replaces one hit. The
                    // loop ends when Esc is pressed in the foreground window or a pass returns -1:
                    // nothing more was found, the search came back to its first hit, or the user
                    // picked no variant. doShowHide is false because the dialog is already hidden.
                    firstFound = DoSingleFindReplace(stemmer, allWordForms, allWFReplace, wordFind, wordReplace, template1, firstFound, false);
                }
                while (!ObrizoService.CheckEscapePressed(Ribbon1.GetForegroundWindow()) && firstFound != -1);
                // Cleared before showing the dialog again so later single searches collapse the
                // selection and report results normally.
                inReplaceAllMode = false;

                // return window visible after everything is done
                Show();

                stemmer.Terminate();
            }
            catch (Exception ex)
            {
                if (stemmer != null) stemmer.Terminate();
                // The dialog comes back, and later searches are not taken for Replace All.
                if (inReplaceAllMode)
                {
                    inReplaceAllMode = false;
                    Show();
                }
                MessageBox.Show(Ribbon1.GetInternalErrorMessage(), Ribbon1.obrizoHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Ribbon1.SaveExceptionToLog(ex.ToString());
            }
        }

        /// <summary>
        /// Searches once and, on a hit, replaces it with the matching form of the replacement word;
        /// returns the hit's start, or -1. Candidates come from stemmer.Correspond for the exact
        /// text found; if that gives none, all forms of the replacement word minus the missing ones
        /// are offered. After PostProcessReplacements, a single candidate is inserted directly and
        /// several go to AskUserChoice.
        /// </summary>
        private int DoSingleFindReplace(InWF32ml stemmer, string[] allWordForms, string[] allWFReplace,
            string wordFind, string wordReplace, string template1, int firstFound,
            bool doShowHide = true)
        {
            // The incoming value is reset, so the wrap check in PerformTemplateSearch compares
            // only against the first hit of this call.
            firstFound = -1;

            PerformTemplateSearch(allWordForms, wordFind, template1, ref firstFound);

            Word.Selection selection = Globals.ThisAddIn.Application.Selection;

            // A collapsed selection leaves no text to replace, even when firstFound was set.
            if (firstFound != -1 && selection.Start != selection.End)
            {
                string foundWord = selection.Text;

                // Asks the stemmer for the forms of wordReplace that correspond to the exact text
                // found.
                string[] replacement = stemmer.Correspond(wordFind, wordReplace, foundWord);

                if (replacement.Length == 0)
                {
                    // Cloned because RemoveMissingForms rewrites the array through ref;
                    // allWFReplace must stay intact for later passes of Replace All.
                    replacement = (string[])allWFReplace.Clone();
                    InWF32ml.RemoveMissingForms(ref replacement);
                }

                // Applies the Ё option and the found word's capital first letter, then removes
                // duplicates, so two candidates that become equal end up as one and skip the
                // choice menu.
                PostProcessReplacements(ref replacement);

                if (replacement.Length == 1)
                {
                    // With NA_CONST as the only candidate nothing is inserted and the counter
                    // stays unchanged.
                    if (replacement[0] != NA_CONST)
                    {
                        ++countReplacements;

                        // insert replacement
                        selection.Text = replacement[0];
                    }
                    else if (!inReplaceAllMode)
                        MessageBox.Show(cantReplace[Array.IndexOf(UILangCodes, UILang)],
                                        Ribbon1.obrizoHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // Hidden so the topmost dialog does not cover the menu and the document; in
                    // Replace All the caller has already hidden it.
                    if (doShowHide)
                        Hide();

                    string replString = AskUserChoice(replacement);

                    // An empty choice means the menu was dismissed without a pick; returning -1
                    // then also stops Replace All.
                    if (!String.IsNullOrEmpty(replString))
                    {
                        // insert replacement
                        selection.Text = replString;
                        ++countReplacements;
                    }
                    else
                    {
                        // if empty string than selected no variant
                        firstFound = -1;
                    }

                    if (doShowHide)
                        Show();
                }

                // Refreshed after every hit, including hits where nothing was inserted.
                labelReplacements.Text = countReplacements.ToString();
            }

            return firstFound;
        }

        /// <summary>
        /// This method post-processes words from replacement
        /// taking into account the parameters specified by user
        /// in the dialog (strict YO for replacement, etc).
        /// New array of results will NOT have duplicates!
        /// </summary>
        /// <param name="replacement">array of replacement words</param>
        private void PostProcessReplacements(ref string[] replacement)
        {
            // get capitalization mask
            Word.Selection selRange = Globals.ThisAddIn.Application.Selection;
            // Only bit 0 of the mask, the first letter of the selected text, is used below.
            ulong capMask = GetCapMask(selRange.Text);

            // if YO for replacement is not checked than replacing Ё/ё with Е/е
            int i = 0;
            // Unless "Use Ё to replace" is checked, every ё/Ё in the candidates becomes е/Е.
            while (!checkYoReplace.Checked && i < replacement.Length)
            {
                replacement[i] = replacement[i].Replace('ё', 'е').Replace('Ё', 'Е');
                ++i;
            }

            Array.Sort(replacement);

            // restore the capitalization of a word
            for (i = 0; i < replacement.Length; ++i)
            {
                // If the found word starts with a capital, every candidate gets a capital first
                // letter and the rest keeps the stemmer's case; for example, found "Дома" turns
                // "домам" and "дома" into "Домам" and "Дома".
                if ((capMask & 1) != 0)
                {
                    replacement[i] = Char.ToUpper(replacement[i][0]) + replacement[i].Remove(0, 1);
                }
            }

            // The HashSet drops duplicates produced by the Ё and capital changes, for example
            // "ёлка" and "елка" both becoming "елка"; the result follows the set's enumeration
            // order.
            HashSet<string> set = new HashSet<string>(replacement);
            string[] replAnswer = new string[set.Count];
            set.CopyTo(replAnswer);

            replacement = replAnswer;
        }

        /// <summary>
        /// Shows the candidates as a context menu under the selection and returns the picked text,
        /// or "" when there is nothing to offer or nothing was picked.
        /// </summary>
        private string AskUserChoice(string[] replacements)
        {
            if (replacements == null || replacements.Length == 0)
                return "";

            AskYoForm askYoForm = new AskYoForm();

            int left, top, width, height;
            // GetPoint gives the selection's screen position and size in pixels, used to place the
            // menu.
            Globals.ThisAddIn.Application.ActiveWindow.GetPoint(out left, out top, out width, out height,
                                                                Globals.ThisAddIn.Application.Selection.Range);

            // if window is close to the bottom of the screen then scroll selected text upwards
            if (Globals.ThisAddIn.Application.Top + Globals.ThisAddIn.Application.Height - top < 100)
            {
                // When the selection lies within 100 pixels of the bottom of Word's window, the
                // view scrolls 4 lines, brings the selection back into view and measures it again,
                // so the menu has room below it.
                object numLinesUp = 4;
                object missing = System.Reflection.Missing.Value;
                Globals.ThisAddIn.Application.ActiveWindow.SmallScroll(ref numLinesUp, ref missing,
                                                                        ref missing, ref missing);

                object toStart = System.Reflection.Missing.Value;

                // scroll window so that text cursor is visible
                Globals.ThisAddIn.Application.ActiveWindow.ScrollIntoView(Globals.ThisAddIn.Application.Selection,
                                                                          ref toStart);

                // get the new coordinates for context menu
                Globals.ThisAddIn.Application.ActiveWindow.GetPoint(out left, out top, out width, out height,
                                                                    Globals.ThisAddIn.Application.Selection.Range);
            }
            
            // The menu opens at the selection's left edge, just under its bottom (top + height).
            askYoForm.SetContextMenu(replacements, left, top + height);
            askYoForm.ShowDialog();

            // The choice is read before Dispose releases the form.
            string choice = askYoForm.choice;
            askYoForm.Dispose();
            return choice;
        }

        /// <summary>
        /// Builds templates for word forms to search in current document and
        /// checks nothing strange is going on.
        /// </summary>
        /// <returns>true if operation was successful and false if user canceled an operation</returns>
        private bool BuildTemplatesAndWordForms(Item item, InWF32ml stemmer, ref string[] allWordForms,
                                                ref string[] allWFReplace,
                                                string wordFind, string wordReplace,
                                                out string template1,
                                                out string template2)
        {
            // template2 starts empty so it has a value on every path, including when the find word
            // is unknown.
            template2 = "";
 
            // Fills allWordForms with every form of the find word and returns its wildcard
            // template; an empty template means the dictionaries do not know the word.
            template1 = stemmer.GetTemplateForWordAndAllForms(wordFind, (short)item.Value, 
                                                                checkYoSearch.Checked, ref allWordForms);
            DialogResult res = DialogResult.None;
            // res stays None unless a message box was shown, and only the Yes/No "not found" boxes
            // can return Yes.
            bool succeeded = BuildTemplateAndCorrespond(item, stemmer, ref allWFReplace,
                                                        wordFind, wordReplace, template1,
                                                        ref template2, ref res);
		
            // Yes means the user agreed to add the unknown word. That is the find word when
            // template1 is empty, otherwise the replacement word, because
            // BuildTemplateAndCorrespond asks about the replacement only once the find word is
            // known.
            if (!succeeded && res == DialogResult.Yes)
            {
                bool didTeach = AddTeachWord(String.IsNullOrEmpty(template1) ? wordFind : wordReplace);
                
                // reopen user dictionary and rebuild templates
                if (didTeach)
                {
                    // The stemmer rereads the user dictionary so the taught word becomes visible,
                    // then the whole build repeats recursively. This goes on until it succeeds,
                    // the user answers No, or teaching fails.
                    stemmer.ReopenUserVoc();
                    succeeded = BuildTemplatesAndWordForms(item, stemmer, ref allWordForms,
                                                           ref allWFReplace, wordFind, wordReplace,
                                                           out template1, out template2);
                }
                else
                {
                    MessageBox.Show(teachNotPossible[Array.IndexOf(UILangCodes, UILang)], Ribbon1.obrizoHeader,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
                        
            return succeeded;
        }

        /// <summary>
        /// Teaches user word that was not found 
        /// </summary>
        /// <returns>true if learned successfully and false otherwise</returns>
        private bool AddTeachWord(string wordToTeach)
        {
            // Uses the same lookup by position in langCodes as InitStemmer.
            Item item = (Item)comboLanguage.SelectedItem;

            string lexPath = lexPathes[Array.IndexOf(langCodes, (short)item.Value)];
            string vocPath = vocPathes[Array.IndexOf(langCodes, (short)item.Value)];

            // path to the teaching library in the folder where OBRIZO is installed
            string startupDir = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\" +
                                                   "SOFTWARE\\Renrilix\\Obrizo\\" + ObrizoService.GetObrizoVersion() + "\\Options", 
                                                   "Obrizo startup dir", "").ToString() + "\\" +
                                                   "Inte32ML.dll";
            bool didTeach = false;

            // Teaching needs a user dictionary file; without a path ending in ".voc" the method
            // returns false and the caller shows teachNotPossible.
            if (!String.IsNullOrEmpty(vocPath) && vocPath.EndsWith(".voc"))
            {
                // The teaching library path, both dictionaries and both language codes go to the
                // teaching dialog, which is terminated right after its single use.
                RunTeachDialog teachDlg = new RunTeachDialog(startupDir, lexPath, vocPath, UILang, (short)item.Value);
                didTeach = teachDlg.TeachDialogShow(wordToTeach);
                teachDlg.Terminate();
            }
            return didTeach;
        }

        /// <summary>
        /// Builds template for word to insert and checks correspondence between them.
        /// If everything nice than returns true.
        /// </summary>
        /// <param name="item">current language item</param>
        /// <param name="stemmer">class for build templates and word forms</param>
        /// <param name="allWFReplace">all word forms of the word to insert</param>
        /// <param name="wordFind">word to find</param>
        /// <param name="wordReplace">word to replace</param>
        /// <param name="template1">template to search</param>
        /// <param name="template2">out: template to insert</param>
        /// <param name="r">out: result of the MessageBox shown to the user</param>
        /// <returns>true if build was successful and false otherwise</returns>
        private bool BuildTemplateAndCorrespond(Item item, InWF32ml stemmer, ref string[] allWFReplace,
                                                string wordFind, string wordReplace,
                                                string template1, ref string template2,
                                                ref DialogResult r)
        {
            // Outcomes: an unknown find word gives false with a Yes/No offer; a known find word
            // with an empty replacement gives true; an unknown replacement gives false with a
            // Yes/No offer; words that do not correspond give false with an OK warning; anything
            // else gives true with template2 set.
            bool succeeded = false;

            if (!String.IsNullOrEmpty(template1))
            {
                if (!String.IsNullOrEmpty(wordReplace))
                {
                    // Same call as for the find word; it fills allWFReplace with the replacement
                    // word's forms.
                    template2 = stemmer.GetTemplateForWordAndAllForms(wordReplace, (short)item.Value,
                                                                      checkYoSearch.Checked, ref allWFReplace);
                    if (String.IsNullOrEmpty(template2))
                    {
                        r = MessageBox.Show(wordReplaceNotFound[Array.IndexOf(UILangCodes, UILang)],
                                            Ribbon1.obrizoHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    else if (stemmer.Correspond(wordFind, wordReplace, wordFind).Length == 0)
                    {
                        // Applying Correspond to the find word itself tests whether the two words
                        // can be mapped at all; an empty result clears template2, so the method
                        // reports failure.
                        template2 = "";
                        if (!stemmer.toBeDetected)
                            r = MessageBox.Show(wordDoNotCorrespond[Array.IndexOf(UILangCodes, UILang)],
                                                Ribbon1.obrizoHeader, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            r = MessageBox.Show(verbToBeDetected[Array.IndexOf(UILangCodes, UILang)],
                                                Ribbon1.obrizoHeader, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                // A null or empty replacement is a find-only request and succeeds as soon as
                // template1 exists.
                succeeded = String.IsNullOrEmpty(wordReplace) || !String.IsNullOrEmpty(template2);
            }
            else
                r = MessageBox.Show(wordSearchNotFound[Array.IndexOf(UILangCodes, UILang)],
                                    Ribbon1.obrizoHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            return succeeded;
        }

        /// <summary>
        /// Searches next occurrence of the word
        /// </summary>
        private void btnFind2_Click(object sender, EventArgs e)
        {
            // Serves both Find next buttons. It passes null as the replacement and the same array
            // for both form lists, so only the find word's forms are built.
            InWF32ml stemmer = null;
            try
            {
                this.didTurnAround = false;

                // get selected language
                Item item = (Item)comboLanguage.SelectedItem;
                // false tells the stemmer it serves a search only.
                InitStemmer(item, out stemmer, false);

                string[] allWordForms = null;
                string word = (tabFindReplace.SelectedIndex == 0 ? textFind1.Text : textFind2.Text).Trim();

                string t1, t2;
                int firstFound;
                if (!BuildTemplatesAndWordForms(item, stemmer, ref allWordForms, ref allWordForms,
                    word, null, out t1, out t2))
                {
                    stemmer.Terminate();
                    return;
                }
                else
                { 
                    // deselect text, toward the side the search goes on from
                    if (comboDirection.SelectedIndex < 2)
                        Globals.ThisAddIn.Application.Selection.Start = Globals.ThisAddIn.Application.Selection.End;
                    else
                        Globals.ThisAddIn.Application.Selection.End = Globals.ThisAddIn.Application.Selection.Start;

                    firstFound = -1;
                }
                
                // The selection was already collapsed past the current hit (after it going
                // forward, before it going backward), so the collapse inside PerformTemplateSearch
                // changes nothing and the next occurrence is found, not the one already selected.
                PerformTemplateSearch(allWordForms, word, t1, ref firstFound);

                stemmer.Terminate();
            }
            catch (Exception ex)
            {
                if (stemmer != null) stemmer.Terminate();
                MessageBox.Show(Ribbon1.GetInternalErrorMessage(), Ribbon1.obrizoHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Ribbon1.SaveExceptionToLog(ex.ToString());
            }
        }

        /// <summary>
        /// Builds a stemmer for the selected language, which the caller owns and must Terminate.
        /// Dictionary paths come from the langCodes-indexed arrays, and the library path from the
        /// startup directory value in the Options key.
        /// </summary>
        private void InitStemmer(Item item, out InWF32ml stemmer, bool calledFromReplace)
        {
            // get paths to required dictionaries
            string lexFilePath = lexPathes[Array.IndexOf(langCodes, (short)item.Value)];
            string vocFilePath = vocPathes[Array.IndexOf(langCodes, (short)item.Value)];

            // path to the word forms library in the folder where OBRIZO is installed
            string startupDir = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\" +
                                                   "SOFTWARE\\Renrilix\\Obrizo\\" + ObrizoService.GetObrizoVersion() + "\\Options",
                                                   "Obrizo startup dir", "").ToString() +
                                "\\InWF32ML.dll";

            // build list of used dictionaries
            string[] dictionaries = BuildLEXList(lexFilePath, (short)item.Value);

            stemmer = new InWF32ml(startupDir, dictionaries, vocFilePath, (short)item.Value, UILang, calledFromReplace);
        }

        /// <summary>
        /// Builds a list of dictionaries involved in replacement
        /// </summary>
        /// <param name="lexPath">path to the main dictionary</param>
        /// <param name="lang">language of the dictionaries</param>
        private string[] BuildLEXList(string lexPath, short lang)
        {
            string obrizoVersion = ObrizoService.GetObrizoVersion();

            string supplements = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\" +
                                                   "SOFTWARE\\Renrilix\\Obrizo\\" + obrizoVersion +
                                                   "\\Products\\ORFOEDITOR\\" + obrizoVersion + "\\Spelling\\" + 
                                                    lang.ToString(),
                                                   "Supplement dictionaries", "").ToString();

            // The supplement list is one registry string: "Normal" is removed and the rest is
            // split on commas, semicolons and spaces. For example, "Normal,Med; Law" gives "Med"
            // and "Law".
            string[] suppFiles = supplements.Replace("Normal", null).Split(",; ".ToCharArray(), 
                StringSplitOptions.RemoveEmptyEntries);

            // Index 0 always holds the main lexicon, followed by the supplements in list order, so
            // the example above gives three paths.
            string[] dictionaries = new string[suppFiles.Length + 1];
            dictionaries[0] = lexPath;

            for (int i = 0; i < suppFiles.Length; ++i)
            {
                // Each supplement name needs a subkey with a Dictionary value under Proofing
                // Tools\Spelling\<lang>.
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                                    "SOFTWARE\\Renrilix\\Obrizo\\" + 
                                                        obrizoVersion + "\\Proofing Tools\\" +
                                                        "Spelling\\" + lang.ToString() +
                                                        "\\" + suppFiles[i]);
                
                dictionaries[i + 1] = key.GetValue("Dictionary").ToString();
                key.Close();
            }

            return dictionaries;
        }

        /// <summary>
        /// Does search for the specified template 
        /// All word forms are necessary to find capitalized word forms
        /// </summary>
        /// <param name="allWordForms">all word forms of the word being searched for</param>
        /// <param name="template">template to search</param>
        private void PerformTemplateSearch(string[] allWordForms, string wordSearch, string template, ref int firstFound)
        {
            // don't change cursor if we call this method from replace all
            if (!inReplaceAllMode)
            {
                // Collapsing to the start (forward) or end (backward) lets a hit that is still
                // selected be found again, which Replace relies on; Find next collapses the other
                // way first, so it moves on.
                if (comboDirection.SelectedIndex < 2)
                    // Forward search
                    Globals.ThisAddIn.Application.Selection.End = Globals.ThisAddIn.Application.Selection.Start;                
                else
                    // Backward search
                    Globals.ThisAddIn.Application.Selection.Start = Globals.ThisAddIn.Application.Selection.End;
            }

            // Position before searching: a later hit before it going forward, or after it going
            // backward, means Word wrapped around.
            int oldStart = Globals.ThisAddIn.Application.Selection.Start;

            while (true)
            {
                // The template is a wildcard pattern, hence MatchWildcards is true below; Word
                // ignores case here, and case is checked afterwards with GetCapMask.
                object where = template;

                object falseVal = false;
                object trueVal  = true;

                object isForward;
                // Both (0) and Forward (1) search forward; only Backward (2) searches backward.
                if (comboDirection.SelectedIndex < 2)
                    isForward = true;
                else
                    isForward = false;

                // Only Both wraps, and only until a wrap has been seen. didTurnAround is reset
                // only at the start of a click, so once a wrap has happened, later searches in the
                // same click, including later Replace All passes, stop at the document end.
                object wdAll = comboDirection.SelectedIndex == 0 && !didTurnAround ? Word.WdFindWrap.wdFindContinue : Word.WdFindWrap.wdFindStop;  // поиск по всему документу

                object stringSpace = "";  // string-заглушка для Replace

                // Find only: with wdReplaceNone, the empty replacement text is never used.
                object wdReplace = Word.WdReplace.wdReplaceNone;

                Globals.ThisAddIn.Application.Selection.Find.Execute(
                        ref where,
                        ref falseVal,   // MATCHCASE
                        ref trueVal,    // MATCHWHOLEWORD
                        ref trueVal,    // MATCHWILDCARDS
                        ref falseVal,   // MATCHSOUNDSLIKE
                        ref falseVal,   // MATCHALLWORDFORMS
                        ref isForward,  // FORWARD
                        ref wdAll,      // FIND_WRAP
                        ref falseVal,   // FORMAT
                        ref stringSpace,
                        ref wdReplace,
                        ref falseVal,   // MATCHKASHIDA
                        ref falseVal,   // MATCHDIAC
                        ref falseVal,   // MATCHALEF
                        ref falseVal);  // MATCHCONTROL


                // Leaves with Find.Found false, which the check after the loop reports.
                if (!Globals.ThisAddIn.Application.Selection.Find.Found)
                    break;

                // Once set, the flag stays true for the rest of the click; it switches wrapping
                // off in the next iteration.
                if (!this.didTurnAround)
                    this.didTurnAround = comboDirection.SelectedIndex < 2 
                                        ? oldStart > Globals.ThisAddIn.Application.Selection.Start 
                                        : oldStart < Globals.ThisAddIn.Application.Selection.Start;

                // prevent infinite loop
                // if it happened that wrapping occurred
                if (comboDirection.SelectedIndex == 0 && firstFound == Globals.ThisAddIn.Application.Selection.Start)
                {
                    // restore the cursor position
                    Globals.ThisAddIn.Application.Selection.Start = oldStart;
                    Globals.ThisAddIn.Application.Selection.End = oldStart;

                    // In Both mode, coming back to this call's first hit means every match was
                    // seen and rejected, for example because all had the wrong case.
                    ShowTextNotFoundMessage();

                    // -1 tells callers nothing usable was found, which also ends Replace All.
                    firstFound = -1;
                    return;
                }

                // remember the start
                if (firstFound == -1)
                    firstFound = Globals.ThisAddIn.Application.Selection.Start;

                string foundWord = Globals.ThisAddIn.Application.Selection.Text;


                // Word can appear "divided into parts" !!!! correct that
                if (wordSearch.IndexOf('-') > 0)
                {
                    // For a hyphenated search word such as "по-русски", Word can select only part
                    // of it; extending the selection keeps the comparison against whole forms.
                    ExpandSelection();
                    foundWord = Globals.ThisAddIn.Application.Selection.Text;
                }

                // The wildcard template can match words that are not forms of the search word, so
                // only exact forms are accepted; any other hit makes the loop search again from
                // the current match.
                if (IsRightWord(allWordForms, foundWord))
                {
                    // if capitalization must match
                    if (checkMatchCase.Checked)
                    {
                        // With Match case, every letter's case must equal that of the typed word:
                        // typed "Дом" (mask 1) accepts "Домами" (mask 1) but rejects "ДОМ" (mask
                        // 7).
                        if (GetCapMask(foundWord) != GetCapMask(wordSearch))
                            continue;
                        else
                            break;
                    }
                    else
                        break;
                }
            }

            // if we are here then nothing was found
            if (!Globals.ThisAddIn.Application.Selection.Find.Found)
            {
                ShowTextNotFoundMessage();
                // A rejected hit may still be selected: it is not for the caller to replace.
                firstFound = -1;
            }
        }

        /// <summary>
        /// Expands current selection rightwards (in value of start) as long as
        /// it is a part of word (e.x. before a hyphen).
        /// </summary>
        private void ExpandSelection()
        {
            // Extends the selection word by word while its last character is a letter or a hyphen.
            // At the first other character, End is pulled back by the returned move count, one
            // character for a count of 1, such as a space or comma after the word. It stops when
            // MoveRight moves nothing, as at the document end.
            object wdWord = Word.WdUnits.wdWord;
            object count = 1;
            object wdExtend = Word.WdMovementType.wdExtend;

            int actuallyMoved = Globals.ThisAddIn.Application.Selection.MoveRight(ref wdWord, ref count, ref wdExtend);
            while (actuallyMoved > 0)
            {
                string selText = Globals.ThisAddIn.Application.Selection.Text;

                // if word is terminated then
                if (selText[selText.Length - 1] != '-' && !Char.IsLetter(selText[selText.Length - 1]))
                {
                    // move end of selection backwards until end of word
                    Globals.ThisAddIn.Application.Selection.End -= actuallyMoved;
                    break;
                }
                actuallyMoved = Globals.ThisAddIn.Application.Selection.MoveRight(ref wdWord, ref count, ref wdExtend);
            }
        }

        /// <summary>
        /// Shows messagebox with notification that text was not found specified times
        /// </summary>
        private void ShowTextNotFoundMessage()
        {
            // Silent in Replace All so the loop runs without prompts.
            if (!inReplaceAllMode)
            {
                string message;
                // After any replacement, the message also covers the case where the remaining hits
                // could not be replaced.
                if (countReplacements == 0)
                {
                    message = "Text not found!";
                    if (UILang == ObrizoConst.LANGID_RU)
                        message = "Текст не найден!";
                    MessageBox.Show(message, Ribbon1.obrizoHeader, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    message = "Text not found or replacement is impossible!";
                    if (UILang == ObrizoConst.LANGID_RU)
                        message = "Текст не найден или замена не возможна!";
                    MessageBox.Show(message, Ribbon1.obrizoHeader, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Returns integer mask representing letter capitalization of a given word
        /// Each bit corresponds to each letter (1 if upper case and 0 if lower case)
        /// The first letter corresponds to the bit 0, etc.
        /// E.x. example:
        /// AbcDeFg => 0101001b = 29h
        /// This option allows to implement little faster method of comparing capitalizations.
        /// </summary>
        private ulong GetCapMask(string foundWord)
        {
            // Characters are visited last to first, with a shift before each OR, so the first
            // character lands in bit 0. A 64-bit mask keeps only the first 64 characters of a
            // longer word, because bits shifted in earlier fall off the top.
            ulong capMask = 0;
            for (int i = foundWord.Length; --i >= 0; )
            {
                capMask = capMask << 1;
                capMask |= Char.IsUpper(foundWord[i]) ? 1u : 0u;
            }

            return capMask;
        }

        /// <summary>
        /// Word is checked for if it belongs to the found word forms
        /// List can be used for capitalization check.
        /// </summary>
        /// <param name="allWordForms">contains all forms of with capitalized forms</param>
        /// <param name="foundWord">found word in text</param>
        /// <returns>true if foundWord exists in allWordForms list and false otherwise</returns>
        private bool IsRightWord(string[] allWordForms, string foundWord)
        {
            // Linear scan over the forms that returns true at the first equal one.
            bool res = false;

            bool checkYo = checkYoSearch.Checked;
            int langID = ((Item)comboLanguage.SelectedItem).Value;

            // convert to lowercase for convenience
            string foundWordLower = foundWord.ToLower().Replace('’', '\'').Replace('‘', '\'');

            // The found text is lowercased and its curly apostrophes ’ and ‘ become '. Each form
            // is compared twice: lowercased as is, and either apostrophe-normalized or, for
            // Russian without strict Ё, with ё turned to е. So with strict Ё off, text "елка"
            // matches the form "ёлка", while text "ёлка" matches only through the plain
            // comparison.
            foreach (string word_i in allWordForms)
            {
                string wordLower_i = word_i.ToLower(); 
                string wordLower_iYo = wordLower_i.Replace('’', '\'').Replace('‘', '\'');

                if (!checkYo && langID == ObrizoConst.LANGID_RU)
                    wordLower_iYo = wordLower_i.Replace('ё', 'е').Replace('Ё', 'Е');

                if (foundWordLower.Equals(wordLower_i) || foundWordLower.Equals(wordLower_iYo))
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Used to switch between writing text in field Find for tabs
        /// </summary>
        private void tabFindReplace_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting Text fires TextChanged only when the value differs, so the explicit call
            // below also refreshes the buttons when both boxes already held the same text.
            if (tabFindReplace.SelectedIndex == 0)
            {
                textFind1.Focus();
                textFind1.Text = textFind2.Text;
            }
            else
            {
                textFind2.Focus();
                textFind2.Text = textFind1.Text;
            }           

            // re-check the state of the controls
            textFind1_TextChanged(null, null);
        }

        /// <summary>
        /// Handles a closing of the dialog box
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Shared by both Cancel buttons; closing fires FormClosed, which clears the singleton.
            Close();
        }

        /// <summary>
        /// This method checks the parameters for each replacement language
        /// </summary>
        private void comboLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            Item item = (Item)comboLanguage.SelectedItem;
            // The Ё options apply only to Russian; for other languages they are unchecked and
            // disabled. Validation depends on the language's alphabet, so both text boxes are
            // checked again below.
            checkYoSearch.Enabled = checkYoReplace.Enabled = item.Value == ObrizoConst.LANGID_RU;
            if (item.Value != ObrizoConst.LANGID_RU)
                checkYoSearch.Checked = checkYoReplace.Checked = false;

            // re-check the state of the controls
            textReplace_TextChanged(null, null);

            // textFindXXX must also be checked
            textFind1_TextChanged(null, null);
        }

        private void FindReplaceDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The next CreateDialog call builds a new dialog, with the counter back at zero.
            findReplaceDlg = null;
        }

        /// <summary>
        /// Event for changing text in textFind
        /// </summary>
        private void textFind1_TextChanged(object sender, EventArgs e)
        {
            // Shared by both find boxes and also called with null arguments from other handlers,
            // so it always reads the box of the active tab.
            string text = (tabFindReplace.SelectedIndex == 0 ? textFind1.Text : textFind2.Text);
            btnFind.Enabled = btnFind2.Enabled = IsTextOK(text);

            // An empty box shows the prompt, valid text shows "ready", and invalid text shows
            // "incorrect input" together with the balloon tip below.
            if (text.Length > 0)
                statusValue.Text = (btnFind.Enabled ? readyToFind[Array.IndexOf(UILangCodes, UILang)] :
                                                      incorrectInput[Array.IndexOf(UILangCodes, UILang)]);
            else
                statusValue.Text = enterFind[Array.IndexOf(UILangCodes, UILang)];

            // show balloon tip if text is incorrect so that user can see what's wrong
            ShowToolTip(tabFindReplace.SelectedIndex == 0 ? textFind1 : textFind2,
                        !btnFind.Enabled && text.Length > 0);

            // Replace buttons are enabled only on the Replace tab and only with valid find text;
            // textReplace_TextChanged then decides based on the replacement text.
            if (btnFind.Enabled && tabFindReplace.SelectedIndex == 1)
                // check it
                textReplace_TextChanged(null, null);
            else
                btnReplace.Enabled = btnReplaceAll.Enabled = false;
        }

        private void ShowToolTip(TextBox curInput, bool doShow)
        {
            // Setting the tip only while input is wrong means valid input carries no tooltip.
            if (doShow)
            {
                string text = toolTipWrongText[Array.IndexOf(UILangCodes, UILang)];
                dlgTip.SetToolTip(curInput, text);
            }
            else
                dlgTip.SetToolTip(curInput, "");
        }

        /// <summary>
        /// Event for changing text in textReplace
        /// </summary>
        private void textReplace_TextChanged(object sender, EventArgs e)
        {
            // Recomputes find validity because it can run on its own, for example from
            // comboLanguage_SelectedIndexChanged after a language change.
            string text = (tabFindReplace.SelectedIndex == 0 ? textFind1.Text : textFind2.Text);
            btnFind.Enabled = btnFind2.Enabled = IsTextOK(text);
            btnReplace.Enabled = btnReplaceAll.Enabled = btnFind.Enabled && IsTextOK(textReplace.Text);

            // Invalid find text hands over to textFind1_TextChanged, which disables the replace
            // buttons and sets the find status. That handler calls back only when the find text is
            // valid, so the two never loop.
            if (!btnFind.Enabled)
            {
                textFind1_TextChanged(null, null);
                return;
            }

            if (textReplace.Text.Length > 0)
                statusValue.Text = (btnReplace.Enabled ?  readyToReplace[Array.IndexOf(UILangCodes, UILang)] :
                                                          incorrectInput[Array.IndexOf(UILangCodes, UILang)]);
            else
                statusValue.Text = enterReplace[Array.IndexOf(UILangCodes, UILang)];

            // show balloon tip if text is incorrect so that user can see what's wrong
            ShowToolTip(textReplace, !btnReplace.Enabled && textReplace.Text.Length > 0);
        }

        /// <summary>
        /// True only for nonempty text whose every character passes CharValidForLang; a space
        /// therefore rejects multi-word input. For example, "по-русски" passes for Russian but "два
        /// слова" fails.
        /// </summary>
        private bool IsTextOK(string text)
        {
            bool isOK = !String.IsNullOrEmpty(text);

            if (isOK)
            {
                short langID = (short)((Item)comboLanguage.SelectedItem).Value;
                foreach (char c in text)
                {
                    // The loop goes on after a failure, but && keeps the result false.
                    isOK = isOK && CharValidForLang(c, langID);
                }
            }

            return isOK;
        }

        private bool CharValidForLang(char c, short langID)
        {
            // Non-letters fail before the switch; only the hyphen and the straight apostrophe are
            // let back in afterwards, while ’ is still rejected.
            bool res = Char.IsLetter(c);

            if (res)
                switch (langID)
                {
                    case ObrizoConst.LANGID_RU:
                        // ё and Ё lie outside the contiguous а–я and А–Я ranges, so they are
                        // listed separately.
                        res = c >= 'а' && c <= 'я' || c == 'ё' || c >= 'А' && c <= 'Я' || c == 'Ё';
                        break;
                    case ObrizoConst.LANGID_UA:
                        // А..я covers the contiguous basic Cyrillic capitals and small letters; Ъ,
                        // Ы, Э and their small forms are excluded, and Ґ, Є, І, Ї with their small
                        // forms, which lie outside that range, are added.
                        res = c >= 'А' && c <= 'я' && c != 'Ъ' && c != 'ъ' && c != 'Ы' && c != 'ы' && c != 'Э' && c != 'э' ||
                              c == 'Ґ' || c == 'ґ' || c == 'Є' || c == 'є' ||
                              c == 'І' || c == 'і' || c == 'Ї' || c == 'ї';
                        break;
                    default:
                        // Any other language accepts only ASCII Latin letters, so accented letters
                        // fail.
                        res = c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z';
                        break;
                }

            // hyphens and apostrophes are allowed too
            res |= (c == '-' || c == '\'');

            return res;
        }

        /// <summary>
        /// Combo entry pairing a display name with a language code; the ComboBox shows ToString,
        /// which returns Name.
        /// </summary>
        public class Item
        {
            public string Name;
            public int Value;

            public Item(string name, int value)
            {
                Name = name;
                Value = value;
            }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
