/*
 * Shows the application's user settings in a tabbed modal dialog and hands the edited values back
 * through public properties. The constructor copies each value from the session's user settings
 * into a control through a private property setter, and the caller reads the same properties back
 * after the dialog closes with OK; apart from a default dictionary path, nothing here writes
 * edited values into the session. In the networked edition the server list lives in a DataTable
 * bound to the grid, is edited through cell parsing and validation handlers, and is probed over
 * TCP by the Test button; otherwise the server tab and network-only groups are removed.
 * Terminology highlighting and automatic revision keep their choice as 1, 2 or 3 in backing fields
 * that the radio-button handlers update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Security;
using System.Windows.Forms;

using Telvinia.AutoCompletion;
using Telvinia.Globalization;
using Telvinia.DbFactory;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;


namespace TranslationEditor3
{
	/// <summary>
	/// Options dialog
	/// </summary>
	public class frmOptions : System.Windows.Forms.Form
	{
		/// <summary>
		/// Container for designer components; Dispose releases it together with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
		#region Dialog controls
		private Button btnCancel;
		private Button btnOK;
		private TabControl tabOptions;
		private TabPage tbpgUI;
		private CheckBox chkActivateIME;
		private CheckBox chkEnableRTL;
		private ComboBox cbxMenuLanguage;
		private Label lblLanguage;
		private TabPage tbpgServers;
		private Button btnAdd;
		private Button btnTest;
		private Button btnRemove;
		private DataGridView dgServers;
		private TabPage tbpgFiles;
		private CheckBox chkValidLanguages;
		private Label lblNumRowHeight;
		private NumericUpDown numRowHeight;
		private CheckBox chkAutoRowHeight;
		private Label lblLines;
		private GroupBox gbxView;
		private GroupBox gbxInput;
		private CheckBox chkCompressedNumber;
		private Label lblHighlightLength;
		private PJLControls.ColorPicker colorHighlightLength;
		private CheckBox chkHighlightLength;
		private Button btnDown;
		private Button btnUp;
		private TextBox txtDictionaryPath;
		private Label lblDictionaryPath;
		private Button btnDictionaryPath;
		private CheckBox chkActivateSpellCheck;
		private TabPage tbpgDirectories;
		private Button btnUserDictionaryPath;
		private TextBox txtUserDictionaryPath;
		private Label lblUserDictionaryPath;
		/// <summary>
		/// Backs the server grid with two text columns, Server and Master. It is only created in
		/// the networked edition, so Servers and the server buttons need the dialog to be built
		/// with isnetversion true.
		/// </summary>
		private System.Data.DataTable m_servers;
		private Label lblAutosaveInterval;
		private NumericUpDown numAutosaveInterval;
		private CheckBox chkAutosave;
		private GroupBox gbxUpdates;
		private CheckBox chkUpdates;
		private GroupBox grpExternalPrograms;
		private GroupBox grpSpellcheck;
		private Button btnSelectPath;
		private TextBox txtPGDump;
		private Label lblPGDump;
		private CheckBox chkBackup;
		private ComboBox cboBackupFormat;
		private Label lblBackupFormat;
		private CheckBox chkCloseOnExitButton;
		private TabPage tbpgAT;
		private GroupBox grpGoogleTranslate;
		private Label lblGoogleAPIkey;
		private TextBox txtGoogleAPIkey;
		private GroupBox gbxTerm;
		private RadioButton rbTermAll;
		private RadioButton rbTermSingle;
		private RadioButton rbTermNone;
		private GroupBox gbxAutoRevision;
		private RadioButton rbAutoRevAlways;
		private RadioButton rbAutoRevDialog;
		private RadioButton rbAutoRevNever;
		private GroupBox gbxServerConfig;
		private GroupBox gbxAutoComplete;
		private CheckBox chkAutoCompleteEnable;
		private GroupBox gbxAutosaveBackup;
		private GroupBox gbxLoadFiles;
		private GroupBox grpDeepLTranslate;
		private Label lblDeepLAPIkey;
		private TextBox txtDeeplAPIkey;
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region private void InitializeComponent()
		/// <summary>
		/// This method is called from the constructor to initialize the components.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkValidLanguages = new System.Windows.Forms.CheckBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.tabOptions = new System.Windows.Forms.TabControl();
			this.tbpgUI = new System.Windows.Forms.TabPage();
			this.gbxAutoComplete = new System.Windows.Forms.GroupBox();
			this.chkAutoCompleteEnable = new System.Windows.Forms.CheckBox();
			this.gbxTerm = new System.Windows.Forms.GroupBox();
			this.rbTermAll = new System.Windows.Forms.RadioButton();
			this.rbTermSingle = new System.Windows.Forms.RadioButton();
			this.rbTermNone = new System.Windows.Forms.RadioButton();
			this.gbxUpdates = new System.Windows.Forms.GroupBox();
			this.chkCloseOnExitButton = new System.Windows.Forms.CheckBox();
			this.chkUpdates = new System.Windows.Forms.CheckBox();
			this.gbxInput = new System.Windows.Forms.GroupBox();
			this.chkActivateIME = new System.Windows.Forms.CheckBox();
			this.gbxView = new System.Windows.Forms.GroupBox();
			this.lblHighlightLength = new System.Windows.Forms.Label();
			this.chkEnableRTL = new System.Windows.Forms.CheckBox();
			this.colorHighlightLength = new PJLControls.ColorPicker();
			this.chkCompressedNumber = new System.Windows.Forms.CheckBox();
			this.chkHighlightLength = new System.Windows.Forms.CheckBox();
			this.chkAutoRowHeight = new System.Windows.Forms.CheckBox();
			this.lblLines = new System.Windows.Forms.Label();
			this.lblLanguage = new System.Windows.Forms.Label();
			this.cbxMenuLanguage = new System.Windows.Forms.ComboBox();
			this.lblNumRowHeight = new System.Windows.Forms.Label();
			this.numRowHeight = new System.Windows.Forms.NumericUpDown();
			this.tbpgFiles = new System.Windows.Forms.TabPage();
			this.gbxAutosaveBackup = new System.Windows.Forms.GroupBox();
			this.chkBackup = new System.Windows.Forms.CheckBox();
			this.chkAutosave = new System.Windows.Forms.CheckBox();
			this.cboBackupFormat = new System.Windows.Forms.ComboBox();
			this.numAutosaveInterval = new System.Windows.Forms.NumericUpDown();
			this.lblBackupFormat = new System.Windows.Forms.Label();
			this.lblAutosaveInterval = new System.Windows.Forms.Label();
			this.gbxLoadFiles = new System.Windows.Forms.GroupBox();
			this.tbpgDirectories = new System.Windows.Forms.TabPage();
			this.grpExternalPrograms = new System.Windows.Forms.GroupBox();
			this.btnSelectPath = new System.Windows.Forms.Button();
			this.txtPGDump = new System.Windows.Forms.TextBox();
			this.lblPGDump = new System.Windows.Forms.Label();
			this.grpSpellcheck = new System.Windows.Forms.GroupBox();
			this.txtUserDictionaryPath = new System.Windows.Forms.TextBox();
			this.lblUserDictionaryPath = new System.Windows.Forms.Label();
			this.btnUserDictionaryPath = new System.Windows.Forms.Button();
			this.chkActivateSpellCheck = new System.Windows.Forms.CheckBox();
			this.lblDictionaryPath = new System.Windows.Forms.Label();
			this.txtDictionaryPath = new System.Windows.Forms.TextBox();
			this.btnDictionaryPath = new System.Windows.Forms.Button();
			this.tbpgAT = new System.Windows.Forms.TabPage();
			this.grpDeepLTranslate = new System.Windows.Forms.GroupBox();
			this.lblDeepLAPIkey = new System.Windows.Forms.Label();
			this.txtDeeplAPIkey = new System.Windows.Forms.TextBox();
			this.grpGoogleTranslate = new System.Windows.Forms.GroupBox();
			this.lblGoogleAPIkey = new System.Windows.Forms.Label();
			this.txtGoogleAPIkey = new System.Windows.Forms.TextBox();
			this.tbpgServers = new System.Windows.Forms.TabPage();
			this.gbxServerConfig = new System.Windows.Forms.GroupBox();
			this.dgServers = new System.Windows.Forms.DataGridView();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnDown = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.btnTest = new System.Windows.Forms.Button();
			this.gbxAutoRevision = new System.Windows.Forms.GroupBox();
			this.rbAutoRevAlways = new System.Windows.Forms.RadioButton();
			this.rbAutoRevDialog = new System.Windows.Forms.RadioButton();
			this.rbAutoRevNever = new System.Windows.Forms.RadioButton();
			this.tabOptions.SuspendLayout();
			this.tbpgUI.SuspendLayout();
			this.gbxAutoComplete.SuspendLayout();
			this.gbxTerm.SuspendLayout();
			this.gbxUpdates.SuspendLayout();
			this.gbxInput.SuspendLayout();
			this.gbxView.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numRowHeight)).BeginInit();
			this.tbpgFiles.SuspendLayout();
			this.gbxAutosaveBackup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numAutosaveInterval)).BeginInit();
			this.gbxLoadFiles.SuspendLayout();
			this.tbpgDirectories.SuspendLayout();
			this.grpExternalPrograms.SuspendLayout();
			this.grpSpellcheck.SuspendLayout();
			this.tbpgAT.SuspendLayout();
			this.grpDeepLTranslate.SuspendLayout();
			this.grpGoogleTranslate.SuspendLayout();
			this.tbpgServers.SuspendLayout();
			this.gbxServerConfig.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgServers)).BeginInit();
			this.gbxAutoRevision.SuspendLayout();
			this.SuspendLayout();
			// 
			// chkValidLanguages
			// 
			this.chkValidLanguages.AutoSize = true;
			this.chkValidLanguages.Location = new System.Drawing.Point(6, 19);
			this.chkValidLanguages.Name = "chkValidLanguages";
			this.chkValidLanguages.Size = new System.Drawing.Size(188, 17);
			this.chkValidLanguages.TabIndex = 0;
			this.chkValidLanguages.Text = "&Validate language settings on load";
			this.chkValidLanguages.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(381, 545);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(285, 545);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(90, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "&OK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// tabOptions
			// 
			this.tabOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabOptions.Controls.Add(this.tbpgUI);
			this.tabOptions.Controls.Add(this.tbpgFiles);
			this.tabOptions.Controls.Add(this.tbpgDirectories);
			this.tabOptions.Controls.Add(this.tbpgAT);
			this.tabOptions.Controls.Add(this.tbpgServers);
			this.tabOptions.Location = new System.Drawing.Point(12, 12);
			this.tabOptions.Name = "tabOptions";
			this.tabOptions.SelectedIndex = 0;
			this.tabOptions.Size = new System.Drawing.Size(459, 527);
			this.tabOptions.TabIndex = 0;
			// 
			// tbpgUI
			// 
			this.tbpgUI.Controls.Add(this.gbxAutoComplete);
			this.tbpgUI.Controls.Add(this.gbxTerm);
			this.tbpgUI.Controls.Add(this.gbxUpdates);
			this.tbpgUI.Controls.Add(this.gbxInput);
			this.tbpgUI.Controls.Add(this.gbxView);
			this.tbpgUI.Location = new System.Drawing.Point(4, 22);
			this.tbpgUI.Name = "tbpgUI";
			this.tbpgUI.Padding = new System.Windows.Forms.Padding(3);
			this.tbpgUI.Size = new System.Drawing.Size(451, 501);
			this.tbpgUI.TabIndex = 0;
			this.tbpgUI.Text = "User Interface";
			this.tbpgUI.UseVisualStyleBackColor = true;
			// 
			// gbxAutoComplete
			// 
			this.gbxAutoComplete.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbxAutoComplete.Controls.Add(this.chkAutoCompleteEnable);
			this.gbxAutoComplete.Location = new System.Drawing.Point(7, 351);
			this.gbxAutoComplete.Name = "gbxAutoComplete";
			this.gbxAutoComplete.Size = new System.Drawing.Size(438, 45);
			this.gbxAutoComplete.TabIndex = 4;
			this.gbxAutoComplete.TabStop = false;
			this.gbxAutoComplete.Text = "Autocomplete";
			// 
			// chkAutoCompleteEnable
			// 
			this.chkAutoCompleteEnable.AutoSize = true;
			this.chkAutoCompleteEnable.Location = new System.Drawing.Point(6, 19);
			this.chkAutoCompleteEnable.Name = "chkAutoCompleteEnable";
			this.chkAutoCompleteEnable.Size = new System.Drawing.Size(65, 17);
			this.chkAutoCompleteEnable.TabIndex = 0;
			this.chkAutoCompleteEnable.Text = "Enabled";
			this.chkAutoCompleteEnable.UseVisualStyleBackColor = true;
			this.chkAutoCompleteEnable.CheckedChanged += new System.EventHandler(this.chkboxAutoCompletion_CheckChanged);
			// 
			// gbxTerm
			// 
			this.gbxTerm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbxTerm.Controls.Add(this.rbTermAll);
			this.gbxTerm.Controls.Add(this.rbTermSingle);
			this.gbxTerm.Controls.Add(this.rbTermNone);
			this.gbxTerm.Location = new System.Drawing.Point(6, 405);
			this.gbxTerm.Name = "gbxTerm";
			this.gbxTerm.Size = new System.Drawing.Size(438, 90);
			this.gbxTerm.TabIndex = 3;
			this.gbxTerm.TabStop = false;
			this.gbxTerm.Text = "Terminology";
			// 
			// rbTermAll
			// 
			this.rbTermAll.AutoSize = true;
			this.rbTermAll.Location = new System.Drawing.Point(8, 65);
			this.rbTermAll.Name = "rbTermAll";
			this.rbTermAll.Size = new System.Drawing.Size(57, 17);
			this.rbTermAll.TabIndex = 2;
			this.rbTermAll.TabStop = true;
			this.rbTermAll.Text = "always";
			this.rbTermAll.UseVisualStyleBackColor = true;
			this.rbTermAll.CheckedChanged += new System.EventHandler(this.terminologyMarkModeButtongroup_CheckedChanged);
			// 
			// rbTermSingle
			// 
			this.rbTermSingle.AutoSize = true;
			this.rbTermSingle.Location = new System.Drawing.Point(8, 42);
			this.rbTermSingle.Name = "rbTermSingle";
			this.rbTermSingle.Size = new System.Drawing.Size(78, 17);
			this.rbTermSingle.TabIndex = 1;
			this.rbTermSingle.TabStop = true;
			this.rbTermSingle.Text = "current row";
			this.rbTermSingle.UseVisualStyleBackColor = true;
			this.rbTermSingle.CheckedChanged += new System.EventHandler(this.terminologyMarkModeButtongroup_CheckedChanged);
			// 
			// rbTermNone
			// 
			this.rbTermNone.AutoSize = true;
			this.rbTermNone.Location = new System.Drawing.Point(8, 19);
			this.rbTermNone.Name = "rbTermNone";
			this.rbTermNone.Size = new System.Drawing.Size(52, 17);
			this.rbTermNone.TabIndex = 0;
			this.rbTermNone.TabStop = true;
			this.rbTermNone.Text = "never";
			this.rbTermNone.UseVisualStyleBackColor = true;
			this.rbTermNone.CheckedChanged += new System.EventHandler(this.terminologyMarkModeButtongroup_CheckedChanged);
			// 
			// gbxUpdates
			// 
			this.gbxUpdates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbxUpdates.Controls.Add(this.chkCloseOnExitButton);
			this.gbxUpdates.Controls.Add(this.chkUpdates);
			this.gbxUpdates.Location = new System.Drawing.Point(6, 270);
			this.gbxUpdates.Name = "gbxUpdates";
			this.gbxUpdates.Size = new System.Drawing.Size(438, 75);
			this.gbxUpdates.TabIndex = 2;
			this.gbxUpdates.TabStop = false;
			this.gbxUpdates.Text = "General";
			// 
			// chkCloseOnExitButton
			// 
			this.chkCloseOnExitButton.AutoSize = true;
			this.chkCloseOnExitButton.Location = new System.Drawing.Point(9, 45);
			this.chkCloseOnExitButton.Name = "chkCloseOnExitButton";
			this.chkCloseOnExitButton.Size = new System.Drawing.Size(249, 17);
			this.chkCloseOnExitButton.TabIndex = 1;
			this.chkCloseOnExitButton.Text = "Close application when pressing the Exit Button";
			this.chkCloseOnExitButton.UseVisualStyleBackColor = true;
			// 
			// chkUpdates
			// 
			this.chkUpdates.AutoSize = true;
			this.chkUpdates.Location = new System.Drawing.Point(9, 22);
			this.chkUpdates.Name = "chkUpdates";
			this.chkUpdates.Size = new System.Drawing.Size(191, 17);
			this.chkUpdates.TabIndex = 0;
			this.chkUpdates.Text = "Check for &Updates at program start";
			this.chkUpdates.UseVisualStyleBackColor = true;
			// 
			// gbxInput
			// 
			this.gbxInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbxInput.Controls.Add(this.chkActivateIME);
			this.gbxInput.Location = new System.Drawing.Point(6, 213);
			this.gbxInput.Name = "gbxInput";
			this.gbxInput.Size = new System.Drawing.Size(438, 51);
			this.gbxInput.TabIndex = 1;
			this.gbxInput.TabStop = false;
			this.gbxInput.Text = "Input";
			// 
			// chkActivateIME
			// 
			this.chkActivateIME.AutoSize = true;
			this.chkActivateIME.Location = new System.Drawing.Point(9, 22);
			this.chkActivateIME.Name = "chkActivateIME";
			this.chkActivateIME.Size = new System.Drawing.Size(165, 17);
			this.chkActivateIME.TabIndex = 0;
			this.chkActivateIME.Text = "&Activate IME for new projects";
			this.chkActivateIME.UseVisualStyleBackColor = true;
			// 
			// gbxView
			// 
			this.gbxView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbxView.Controls.Add(this.lblHighlightLength);
			this.gbxView.Controls.Add(this.chkEnableRTL);
			this.gbxView.Controls.Add(this.colorHighlightLength);
			this.gbxView.Controls.Add(this.chkCompressedNumber);
			this.gbxView.Controls.Add(this.chkHighlightLength);
			this.gbxView.Controls.Add(this.chkAutoRowHeight);
			this.gbxView.Controls.Add(this.lblLines);
			this.gbxView.Controls.Add(this.lblLanguage);
			this.gbxView.Controls.Add(this.cbxMenuLanguage);
			this.gbxView.Controls.Add(this.lblNumRowHeight);
			this.gbxView.Controls.Add(this.numRowHeight);
			this.gbxView.Location = new System.Drawing.Point(6, 6);
			this.gbxView.Name = "gbxView";
			this.gbxView.Size = new System.Drawing.Size(438, 201);
			this.gbxView.TabIndex = 0;
			this.gbxView.TabStop = false;
			this.gbxView.Text = "View";
			// 
			// lblHighlightLength
			// 
			this.lblHighlightLength.AutoSize = true;
			this.lblHighlightLength.Location = new System.Drawing.Point(24, 133);
			this.lblHighlightLength.Name = "lblHighlightLength";
			this.lblHighlightLength.Size = new System.Drawing.Size(80, 13);
			this.lblHighlightLength.TabIndex = 7;
			this.lblHighlightLength.Text = "Hi&ghtlight color:";
			// 
			// chkEnableRTL
			// 
			this.chkEnableRTL.AutoSize = true;
			this.chkEnableRTL.Location = new System.Drawing.Point(9, 178);
			this.chkEnableRTL.Name = "chkEnableRTL";
			this.chkEnableRTL.Size = new System.Drawing.Size(118, 17);
			this.chkEnableRTL.TabIndex = 10;
			this.chkEnableRTL.Text = "Righ&t-to-left support";
			this.chkEnableRTL.UseVisualStyleBackColor = true;
			// 
			// colorHighlightLength
			// 
			this.colorHighlightLength.Color = System.Drawing.Color.White;
			this.colorHighlightLength.Columns = 10;
			this.colorHighlightLength.Location = new System.Drawing.Point(134, 130);
			this.colorHighlightLength.Name = "colorHighlightLength";
			this.colorHighlightLength.Size = new System.Drawing.Size(61, 19);
			this.colorHighlightLength.TabIndex = 8;
			// 
			// chkCompressedNumber
			// 
			this.chkCompressedNumber.AutoSize = true;
			this.chkCompressedNumber.Location = new System.Drawing.Point(9, 155);
			this.chkCompressedNumber.Name = "chkCompressedNumber";
			this.chkCompressedNumber.Size = new System.Drawing.Size(262, 17);
			this.chkCompressedNumber.TabIndex = 9;
			this.chkCompressedNumber.Text = "Display c&ompressed number of texts for databases";
			this.chkCompressedNumber.UseVisualStyleBackColor = true;
			// 
			// chkHighlightLength
			// 
			this.chkHighlightLength.AutoSize = true;
			this.chkHighlightLength.Location = new System.Drawing.Point(9, 107);
			this.chkHighlightLength.Name = "chkHighlightLength";
			this.chkHighlightLength.Size = new System.Drawing.Size(259, 17);
			this.chkHighlightLength.TabIndex = 6;
			this.chkHighlightLength.Text = "Acti&vate highlighting of long texts for new projects";
			this.chkHighlightLength.UseVisualStyleBackColor = true;
			// 
			// chkAutoRowHeight
			// 
			this.chkAutoRowHeight.AutoSize = true;
			this.chkAutoRowHeight.Location = new System.Drawing.Point(9, 58);
			this.chkAutoRowHeight.Name = "chkAutoRowHeight";
			this.chkAutoRowHeight.Size = new System.Drawing.Size(130, 17);
			this.chkAutoRowHeight.TabIndex = 2;
			this.chkAutoRowHeight.Text = "Automatic &row heights";
			this.chkAutoRowHeight.UseVisualStyleBackColor = true;
			this.chkAutoRowHeight.CheckedChanged += new System.EventHandler(this.chkAutoRowHeight_CheckedChanged);
			// 
			// lblLines
			// 
			this.lblLines.AutoSize = true;
			this.lblLines.Location = new System.Drawing.Point(201, 83);
			this.lblLines.Name = "lblLines";
			this.lblLines.Size = new System.Drawing.Size(28, 13);
			this.lblLines.TabIndex = 5;
			this.lblLines.Text = "lines";
			// 
			// lblLanguage
			// 
			this.lblLanguage.AutoSize = true;
			this.lblLanguage.Location = new System.Drawing.Point(6, 15);
			this.lblLanguage.Name = "lblLanguage";
			this.lblLanguage.Size = new System.Drawing.Size(58, 13);
			this.lblLanguage.TabIndex = 0;
			this.lblLanguage.Text = "&Language:";
			// 
			// cbxMenuLanguage
			// 
			this.cbxMenuLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxMenuLanguage.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.cbxMenuLanguage.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cbxMenuLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxMenuLanguage.FormattingEnabled = true;
			this.cbxMenuLanguage.Location = new System.Drawing.Point(9, 31);
			this.cbxMenuLanguage.Name = "cbxMenuLanguage";
			this.cbxMenuLanguage.Size = new System.Drawing.Size(423, 21);
			this.cbxMenuLanguage.TabIndex = 1;
			// 
			// lblNumRowHeight
			// 
			this.lblNumRowHeight.AutoSize = true;
			this.lblNumRowHeight.Location = new System.Drawing.Point(24, 83);
			this.lblNumRowHeight.Name = "lblNumRowHeight";
			this.lblNumRowHeight.Size = new System.Drawing.Size(106, 13);
			this.lblNumRowHeight.TabIndex = 3;
			this.lblNumRowHeight.Text = "Maximum row &height:";
			// 
			// numRowHeight
			// 
			this.numRowHeight.Location = new System.Drawing.Point(134, 81);
			this.numRowHeight.Maximum = new decimal(new int[] {
            40,
            0,
            0,
            0});
			this.numRowHeight.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numRowHeight.Name = "numRowHeight";
			this.numRowHeight.Size = new System.Drawing.Size(61, 20);
			this.numRowHeight.TabIndex = 4;
			this.numRowHeight.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// tbpgFiles
			// 
			this.tbpgFiles.Controls.Add(this.gbxAutosaveBackup);
			this.tbpgFiles.Controls.Add(this.gbxLoadFiles);
			this.tbpgFiles.Location = new System.Drawing.Point(4, 22);
			this.tbpgFiles.Name = "tbpgFiles";
			this.tbpgFiles.Padding = new System.Windows.Forms.Padding(3);
			this.tbpgFiles.Size = new System.Drawing.Size(451, 501);
			this.tbpgFiles.TabIndex = 2;
			this.tbpgFiles.Text = "Files";
			this.tbpgFiles.UseVisualStyleBackColor = true;
			// 
			// gbxAutosaveBackup
			// 
			this.gbxAutosaveBackup.Controls.Add(this.chkBackup);
			this.gbxAutosaveBackup.Controls.Add(this.chkAutosave);
			this.gbxAutosaveBackup.Controls.Add(this.cboBackupFormat);
			this.gbxAutosaveBackup.Controls.Add(this.numAutosaveInterval);
			this.gbxAutosaveBackup.Controls.Add(this.lblBackupFormat);
			this.gbxAutosaveBackup.Controls.Add(this.lblAutosaveInterval);
			this.gbxAutosaveBackup.Location = new System.Drawing.Point(6, 64);
			this.gbxAutosaveBackup.Name = "gbxAutosaveBackup";
			this.gbxAutosaveBackup.Size = new System.Drawing.Size(438, 126);
			this.gbxAutosaveBackup.TabIndex = 8;
			this.gbxAutosaveBackup.TabStop = false;
			this.gbxAutosaveBackup.Text = "Autosave";
			// 
			// chkBackup
			// 
			this.chkBackup.AutoSize = true;
			this.chkBackup.Location = new System.Drawing.Point(6, 72);
			this.chkBackup.Name = "chkBackup";
			this.chkBackup.Size = new System.Drawing.Size(238, 17);
			this.chkBackup.TabIndex = 4;
			this.chkBackup.Text = "Create backup when saving or exporting files";
			this.chkBackup.UseVisualStyleBackColor = true;
			this.chkBackup.CheckedChanged += new System.EventHandler(this.chkBackup_CheckedChanged);
			// 
			// chkAutosave
			// 
			this.chkAutosave.AutoSize = true;
			this.chkAutosave.Location = new System.Drawing.Point(6, 22);
			this.chkAutosave.Name = "chkAutosave";
			this.chkAutosave.Size = new System.Drawing.Size(92, 17);
			this.chkAutosave.TabIndex = 1;
			this.chkAutosave.Text = "&Autosave files";
			this.chkAutosave.UseVisualStyleBackColor = true;
			this.chkAutosave.CheckedChanged += new System.EventHandler(this.chkAutosave_CheckedChanged);
			// 
			// cboBackupFormat
			// 
			this.cboBackupFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboBackupFormat.FormattingEnabled = true;
			this.cboBackupFormat.Items.AddRange(new object[] {
            ".000.bak.<ext>",
            ".<ext>.000.bak"});
			this.cboBackupFormat.Location = new System.Drawing.Point(299, 93);
			this.cboBackupFormat.Name = "cboBackupFormat";
			this.cboBackupFormat.Size = new System.Drawing.Size(121, 21);
			this.cboBackupFormat.TabIndex = 6;
			// 
			// numAutosaveInterval
			// 
			this.numAutosaveInterval.Location = new System.Drawing.Point(299, 45);
			this.numAutosaveInterval.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numAutosaveInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numAutosaveInterval.Name = "numAutosaveInterval";
			this.numAutosaveInterval.Size = new System.Drawing.Size(46, 20);
			this.numAutosaveInterval.TabIndex = 2;
			this.numAutosaveInterval.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// lblBackupFormat
			// 
			this.lblBackupFormat.AutoSize = true;
			this.lblBackupFormat.Location = new System.Drawing.Point(26, 96);
			this.lblBackupFormat.Name = "lblBackupFormat";
			this.lblBackupFormat.Size = new System.Drawing.Size(124, 13);
			this.lblBackupFormat.TabIndex = 5;
			this.lblBackupFormat.Text = "Backup file name format:";
			// 
			// lblAutosaveInterval
			// 
			this.lblAutosaveInterval.AutoSize = true;
			this.lblAutosaveInterval.Location = new System.Drawing.Point(23, 47);
			this.lblAutosaveInterval.Name = "lblAutosaveInterval";
			this.lblAutosaveInterval.Size = new System.Drawing.Size(142, 13);
			this.lblAutosaveInterval.TabIndex = 3;
			this.lblAutosaveInterval.Text = "Autosave &interval in minutes:";
			// 
			// gbxLoadFiles
			// 
			this.gbxLoadFiles.Controls.Add(this.chkValidLanguages);
			this.gbxLoadFiles.Location = new System.Drawing.Point(6, 6);
			this.gbxLoadFiles.Name = "gbxLoadFiles";
			this.gbxLoadFiles.Size = new System.Drawing.Size(438, 52);
			this.gbxLoadFiles.TabIndex = 7;
			this.gbxLoadFiles.TabStop = false;
			this.gbxLoadFiles.Text = "Load file";
			// 
			// tbpgDirectories
			// 
			this.tbpgDirectories.Controls.Add(this.grpExternalPrograms);
			this.tbpgDirectories.Controls.Add(this.grpSpellcheck);
			this.tbpgDirectories.Location = new System.Drawing.Point(4, 22);
			this.tbpgDirectories.Name = "tbpgDirectories";
			this.tbpgDirectories.Padding = new System.Windows.Forms.Padding(3);
			this.tbpgDirectories.Size = new System.Drawing.Size(451, 501);
			this.tbpgDirectories.TabIndex = 3;
			this.tbpgDirectories.Text = "Directories";
			this.tbpgDirectories.UseVisualStyleBackColor = true;
			// 
			// grpExternalPrograms
			// 
			this.grpExternalPrograms.Controls.Add(this.btnSelectPath);
			this.grpExternalPrograms.Controls.Add(this.txtPGDump);
			this.grpExternalPrograms.Controls.Add(this.lblPGDump);
			this.grpExternalPrograms.Location = new System.Drawing.Point(6, 149);
			this.grpExternalPrograms.Name = "grpExternalPrograms";
			this.grpExternalPrograms.Size = new System.Drawing.Size(439, 68);
			this.grpExternalPrograms.TabIndex = 8;
			this.grpExternalPrograms.TabStop = false;
			this.grpExternalPrograms.Text = "External programs";
			// 
			// btnSelectPath
			// 
			this.btnSelectPath.Location = new System.Drawing.Point(408, 38);
			this.btnSelectPath.Name = "btnSelectPath";
			this.btnSelectPath.Size = new System.Drawing.Size(25, 23);
			this.btnSelectPath.TabIndex = 12;
			this.btnSelectPath.Text = "...";
			this.btnSelectPath.UseVisualStyleBackColor = true;
			this.btnSelectPath.Click += new System.EventHandler(this.btnSelectPath_Click);
			// 
			// txtPGDump
			// 
			this.txtPGDump.Location = new System.Drawing.Point(6, 38);
			this.txtPGDump.Name = "txtPGDump";
			this.txtPGDump.Size = new System.Drawing.Size(396, 20);
			this.txtPGDump.TabIndex = 11;
			// 
			// lblPGDump
			// 
			this.lblPGDump.AutoSize = true;
			this.lblPGDump.Location = new System.Drawing.Point(3, 22);
			this.lblPGDump.Name = "lblPGDump";
			this.lblPGDump.Size = new System.Drawing.Size(111, 13);
			this.lblPGDump.TabIndex = 10;
			this.lblPGDump.Text = "Path to pg_dump.exe:";
			// 
			// grpSpellcheck
			// 
			this.grpSpellcheck.Controls.Add(this.txtUserDictionaryPath);
			this.grpSpellcheck.Controls.Add(this.lblUserDictionaryPath);
			this.grpSpellcheck.Controls.Add(this.btnUserDictionaryPath);
			this.grpSpellcheck.Controls.Add(this.chkActivateSpellCheck);
			this.grpSpellcheck.Controls.Add(this.lblDictionaryPath);
			this.grpSpellcheck.Controls.Add(this.txtDictionaryPath);
			this.grpSpellcheck.Controls.Add(this.btnDictionaryPath);
			this.grpSpellcheck.Location = new System.Drawing.Point(6, 6);
			this.grpSpellcheck.Name = "grpSpellcheck";
			this.grpSpellcheck.Size = new System.Drawing.Size(439, 131);
			this.grpSpellcheck.TabIndex = 7;
			this.grpSpellcheck.TabStop = false;
			this.grpSpellcheck.Text = "Spell check";
			// 
			// txtUserDictionaryPath
			// 
			this.txtUserDictionaryPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtUserDictionaryPath.Location = new System.Drawing.Point(6, 101);
			this.txtUserDictionaryPath.Name = "txtUserDictionaryPath";
			this.txtUserDictionaryPath.Size = new System.Drawing.Size(396, 20);
			this.txtUserDictionaryPath.TabIndex = 5;
			// 
			// lblUserDictionaryPath
			// 
			this.lblUserDictionaryPath.AutoSize = true;
			this.lblUserDictionaryPath.Location = new System.Drawing.Point(3, 85);
			this.lblUserDictionaryPath.Name = "lblUserDictionaryPath";
			this.lblUserDictionaryPath.Size = new System.Drawing.Size(107, 13);
			this.lblUserDictionaryPath.TabIndex = 4;
			this.lblUserDictionaryPath.Text = "&User Dictionary Path:";
			// 
			// btnUserDictionaryPath
			// 
			this.btnUserDictionaryPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUserDictionaryPath.Location = new System.Drawing.Point(408, 98);
			this.btnUserDictionaryPath.Name = "btnUserDictionaryPath";
			this.btnUserDictionaryPath.Size = new System.Drawing.Size(25, 23);
			this.btnUserDictionaryPath.TabIndex = 6;
			this.btnUserDictionaryPath.Text = "...";
			this.btnUserDictionaryPath.UseVisualStyleBackColor = true;
			this.btnUserDictionaryPath.Click += new System.EventHandler(this.btnUserDictionaryPath_Click);
			// 
			// chkActivateSpellCheck
			// 
			this.chkActivateSpellCheck.AutoSize = true;
			this.chkActivateSpellCheck.Location = new System.Drawing.Point(6, 25);
			this.chkActivateSpellCheck.Name = "chkActivateSpellCheck";
			this.chkActivateSpellCheck.Size = new System.Drawing.Size(200, 17);
			this.chkActivateSpellCheck.TabIndex = 0;
			this.chkActivateSpellCheck.Text = "&Activate spell check for new projects";
			this.chkActivateSpellCheck.UseVisualStyleBackColor = true;
			// 
			// lblDictionaryPath
			// 
			this.lblDictionaryPath.AutoSize = true;
			this.lblDictionaryPath.Location = new System.Drawing.Point(3, 45);
			this.lblDictionaryPath.Name = "lblDictionaryPath";
			this.lblDictionaryPath.Size = new System.Drawing.Size(115, 13);
			this.lblDictionaryPath.TabIndex = 1;
			this.lblDictionaryPath.Text = "&Global Dictionary Path:";
			// 
			// txtDictionaryPath
			// 
			this.txtDictionaryPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtDictionaryPath.Location = new System.Drawing.Point(6, 61);
			this.txtDictionaryPath.Name = "txtDictionaryPath";
			this.txtDictionaryPath.Size = new System.Drawing.Size(396, 20);
			this.txtDictionaryPath.TabIndex = 2;
			// 
			// btnDictionaryPath
			// 
			this.btnDictionaryPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDictionaryPath.Location = new System.Drawing.Point(408, 59);
			this.btnDictionaryPath.Name = "btnDictionaryPath";
			this.btnDictionaryPath.Size = new System.Drawing.Size(25, 23);
			this.btnDictionaryPath.TabIndex = 3;
			this.btnDictionaryPath.Text = "...";
			this.btnDictionaryPath.UseVisualStyleBackColor = true;
			this.btnDictionaryPath.Click += new System.EventHandler(this.btnDictionaryPath_Click);
			// 
			// tbpgAT
			// 
			this.tbpgAT.Controls.Add(this.grpDeepLTranslate);
			this.tbpgAT.Controls.Add(this.grpGoogleTranslate);
			this.tbpgAT.Location = new System.Drawing.Point(4, 22);
			this.tbpgAT.Name = "tbpgAT";
			this.tbpgAT.Padding = new System.Windows.Forms.Padding(3);
			this.tbpgAT.Size = new System.Drawing.Size(451, 501);
			this.tbpgAT.TabIndex = 4;
			this.tbpgAT.Text = "AutoTranslation";
			this.tbpgAT.UseVisualStyleBackColor = true;
			// 
			// grpDeepLTranslate
			// 
			this.grpDeepLTranslate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grpDeepLTranslate.Controls.Add(this.lblDeepLAPIkey);
			this.grpDeepLTranslate.Controls.Add(this.txtDeeplAPIkey);
			this.grpDeepLTranslate.Location = new System.Drawing.Point(7, 93);
			this.grpDeepLTranslate.Name = "grpDeepLTranslate";
			this.grpDeepLTranslate.Size = new System.Drawing.Size(438, 81);
			this.grpDeepLTranslate.TabIndex = 3;
			this.grpDeepLTranslate.TabStop = false;
			this.grpDeepLTranslate.Text = "DeepL Translator";
			// 
			// lblDeepLAPIkey
			// 
			this.lblDeepLAPIkey.AutoSize = true;
			this.lblDeepLAPIkey.Location = new System.Drawing.Point(3, 22);
			this.lblDeepLAPIkey.Name = "lblDeepLAPIkey";
			this.lblDeepLAPIkey.Size = new System.Drawing.Size(47, 13);
			this.lblDeepLAPIkey.TabIndex = 1;
			this.lblDeepLAPIkey.Text = "API key:";
			// 
			// txtDeeplAPIkey
			// 
			this.txtDeeplAPIkey.Location = new System.Drawing.Point(6, 38);
			this.txtDeeplAPIkey.Name = "txtDeeplAPIkey";
			this.txtDeeplAPIkey.Size = new System.Drawing.Size(406, 20);
			this.txtDeeplAPIkey.TabIndex = 0;
			// 
			// grpGoogleTranslate
			// 
			this.grpGoogleTranslate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grpGoogleTranslate.Controls.Add(this.lblGoogleAPIkey);
			this.grpGoogleTranslate.Controls.Add(this.txtGoogleAPIkey);
			this.grpGoogleTranslate.Location = new System.Drawing.Point(6, 6);
			this.grpGoogleTranslate.Name = "grpGoogleTranslate";
			this.grpGoogleTranslate.Size = new System.Drawing.Size(438, 81);
			this.grpGoogleTranslate.TabIndex = 2;
			this.grpGoogleTranslate.TabStop = false;
			this.grpGoogleTranslate.Text = "Google Translate";
			// 
			// lblGoogleAPIkey
			// 
			this.lblGoogleAPIkey.AutoSize = true;
			this.lblGoogleAPIkey.Location = new System.Drawing.Point(3, 22);
			this.lblGoogleAPIkey.Name = "lblGoogleAPIkey";
			this.lblGoogleAPIkey.Size = new System.Drawing.Size(47, 13);
			this.lblGoogleAPIkey.TabIndex = 1;
			this.lblGoogleAPIkey.Text = "API key:";
			// 
			// txtGoogleAPIkey
			// 
			this.txtGoogleAPIkey.Location = new System.Drawing.Point(6, 38);
			this.txtGoogleAPIkey.Name = "txtGoogleAPIkey";
			this.txtGoogleAPIkey.Size = new System.Drawing.Size(406, 20);
			this.txtGoogleAPIkey.TabIndex = 0;
			// 
			// tbpgServers
			// 
			this.tbpgServers.Controls.Add(this.gbxServerConfig);
			this.tbpgServers.Controls.Add(this.gbxAutoRevision);
			this.tbpgServers.Location = new System.Drawing.Point(4, 22);
			this.tbpgServers.Name = "tbpgServers";
			this.tbpgServers.Padding = new System.Windows.Forms.Padding(3);
			this.tbpgServers.Size = new System.Drawing.Size(451, 501);
			this.tbpgServers.TabIndex = 1;
			this.tbpgServers.Text = "Servers";
			this.tbpgServers.UseVisualStyleBackColor = true;
			// 
			// gbxServerConfig
			// 
			this.gbxServerConfig.Controls.Add(this.dgServers);
			this.gbxServerConfig.Controls.Add(this.btnAdd);
			this.gbxServerConfig.Controls.Add(this.btnDown);
			this.gbxServerConfig.Controls.Add(this.btnRemove);
			this.gbxServerConfig.Controls.Add(this.btnUp);
			this.gbxServerConfig.Controls.Add(this.btnTest);
			this.gbxServerConfig.Location = new System.Drawing.Point(6, 6);
			this.gbxServerConfig.Name = "gbxServerConfig";
			this.gbxServerConfig.Size = new System.Drawing.Size(439, 252);
			this.gbxServerConfig.TabIndex = 8;
			this.gbxServerConfig.TabStop = false;
			this.gbxServerConfig.Text = "Server configuation";
			// 
			// dgServers
			// 
			this.dgServers.AllowUserToAddRows = false;
			this.dgServers.AllowUserToDeleteRows = false;
			this.dgServers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.dgServers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgServers.Location = new System.Drawing.Point(6, 19);
			this.dgServers.MultiSelect = false;
			this.dgServers.Name = "dgServers";
			this.dgServers.RowHeadersVisible = false;
			this.dgServers.Size = new System.Drawing.Size(331, 227);
			this.dgServers.TabIndex = 0;
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.Location = new System.Drawing.Point(343, 19);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(90, 23);
			this.btnAdd.TabIndex = 1;
			this.btnAdd.Text = "&Add";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnDown
			// 
			this.btnDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDown.Location = new System.Drawing.Point(343, 106);
			this.btnDown.Name = "btnDown";
			this.btnDown.Size = new System.Drawing.Size(90, 23);
			this.btnDown.TabIndex = 4;
			this.btnDown.Text = "&Down";
			this.btnDown.UseVisualStyleBackColor = true;
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRemove.Location = new System.Drawing.Point(343, 48);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(90, 23);
			this.btnRemove.TabIndex = 2;
			this.btnRemove.Text = "&Remove";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnUp
			// 
			this.btnUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUp.Location = new System.Drawing.Point(343, 77);
			this.btnUp.Name = "btnUp";
			this.btnUp.Size = new System.Drawing.Size(90, 23);
			this.btnUp.TabIndex = 3;
			this.btnUp.Text = "&Up";
			this.btnUp.UseVisualStyleBackColor = true;
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// btnTest
			// 
			this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnTest.Location = new System.Drawing.Point(343, 223);
			this.btnTest.Name = "btnTest";
			this.btnTest.Size = new System.Drawing.Size(90, 23);
			this.btnTest.TabIndex = 6;
			this.btnTest.Text = "&Test";
			this.btnTest.UseVisualStyleBackColor = true;
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// gbxAutoRevision
			// 
			this.gbxAutoRevision.Controls.Add(this.rbAutoRevAlways);
			this.gbxAutoRevision.Controls.Add(this.rbAutoRevDialog);
			this.gbxAutoRevision.Controls.Add(this.rbAutoRevNever);
			this.gbxAutoRevision.Location = new System.Drawing.Point(6, 264);
			this.gbxAutoRevision.Name = "gbxAutoRevision";
			this.gbxAutoRevision.Size = new System.Drawing.Size(439, 89);
			this.gbxAutoRevision.TabIndex = 7;
			this.gbxAutoRevision.TabStop = false;
			this.gbxAutoRevision.Text = "Automatic revisions";
			// 
			// rbAutoRevAlways
			// 
			this.rbAutoRevAlways.AutoSize = true;
			this.rbAutoRevAlways.Location = new System.Drawing.Point(6, 65);
			this.rbAutoRevAlways.Name = "rbAutoRevAlways";
			this.rbAutoRevAlways.Size = new System.Drawing.Size(120, 17);
			this.rbAutoRevAlways.TabIndex = 2;
			this.rbAutoRevAlways.TabStop = true;
			this.rbAutoRevAlways.Text = "automatic Revisions";
			this.rbAutoRevAlways.UseVisualStyleBackColor = true;
			this.rbAutoRevAlways.CheckedChanged += new System.EventHandler(this.RBtnAutoRevGrp_CheckedChanged);
			// 
			// rbAutoRevDialog
			// 
			this.rbAutoRevDialog.AutoSize = true;
			this.rbAutoRevDialog.Location = new System.Drawing.Point(6, 42);
			this.rbAutoRevDialog.Name = "rbAutoRevDialog";
			this.rbAutoRevDialog.Size = new System.Drawing.Size(85, 17);
			this.rbAutoRevDialog.TabIndex = 1;
			this.rbAutoRevDialog.TabStop = true;
			this.rbAutoRevDialog.Text = "Show Dialog";
			this.rbAutoRevDialog.UseVisualStyleBackColor = true;
			this.rbAutoRevDialog.CheckedChanged += new System.EventHandler(this.RBtnAutoRevGrp_CheckedChanged);
			// 
			// rbAutoRevNever
			// 
			this.rbAutoRevNever.AutoSize = true;
			this.rbAutoRevNever.Location = new System.Drawing.Point(6, 19);
			this.rbAutoRevNever.Name = "rbAutoRevNever";
			this.rbAutoRevNever.Size = new System.Drawing.Size(88, 17);
			this.rbAutoRevNever.TabIndex = 0;
			this.rbAutoRevNever.Text = "No Revisions";
			this.rbAutoRevNever.UseVisualStyleBackColor = true;
			this.rbAutoRevNever.CheckedChanged += new System.EventHandler(this.RBtnAutoRevGrp_CheckedChanged);
			// 
			// frmOptions
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(483, 580);
			this.Controls.Add(this.tabOptions);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmOptions";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.tabOptions.ResumeLayout(false);
			this.tbpgUI.ResumeLayout(false);
			this.gbxAutoComplete.ResumeLayout(false);
			this.gbxAutoComplete.PerformLayout();
			this.gbxTerm.ResumeLayout(false);
			this.gbxTerm.PerformLayout();
			this.gbxUpdates.ResumeLayout(false);
			this.gbxUpdates.PerformLayout();
			this.gbxInput.ResumeLayout(false);
			this.gbxInput.PerformLayout();
			this.gbxView.ResumeLayout(false);
			this.gbxView.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numRowHeight)).EndInit();
			this.tbpgFiles.ResumeLayout(false);
			this.gbxAutosaveBackup.ResumeLayout(false);
			this.gbxAutosaveBackup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numAutosaveInterval)).EndInit();
			this.gbxLoadFiles.ResumeLayout(false);
			this.gbxLoadFiles.PerformLayout();
			this.tbpgDirectories.ResumeLayout(false);
			this.grpExternalPrograms.ResumeLayout(false);
			this.grpExternalPrograms.PerformLayout();
			this.grpSpellcheck.ResumeLayout(false);
			this.grpSpellcheck.PerformLayout();
			this.tbpgAT.ResumeLayout(false);
			this.grpDeepLTranslate.ResumeLayout(false);
			this.grpDeepLTranslate.PerformLayout();
			this.grpGoogleTranslate.ResumeLayout(false);
			this.grpGoogleTranslate.PerformLayout();
			this.tbpgServers.ResumeLayout(false);
			this.gbxServerConfig.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgServers)).EndInit();
			this.gbxAutoRevision.ResumeLayout(false);
			this.gbxAutoRevision.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="session">session data</param>
		public frmOptions(Telvinia.Globalization.Cul[] languages, bool isnetversion, SessionData session)
		{
			InitializeComponent();
            
			// Runs after InitializeComponent, so the controls to be localized already exist and
			// the form name is set.
			LanguageTexts.DefaultTexts.LocalizeControls(this, this.Name);

            // The data source must be set before MenuLanguage is assigned below, because that
            // setter selects an item from this list.
            cbxMenuLanguage.DataSource = languages;
            cbxMenuLanguage.DisplayMember = "NativeName";

            // The stored UI language is turned into a Cul and selected by object. MenuLanguage
            // reads it back through SelectedValue, which is the selected item itself because no
            // ValueMember is set.
            MenuLanguage = CulFac.FromSG(session.UserSettings.UILanguage, false);

            EnableRTL = session.UserSettings.EnableRTLInput;
            ActivateIME = session.UserSettings.ActivateIME;

            ValidateLanguages = session.UserSettings.ValidateLanguages;

			// AutoRowHeight is set before RowHeightLines, and its setter also syncs the enabled
			// state of the row-height controls.
			AutoRowHeight = session.UserSettings.AutoRowHeight;
			RowHeightLines = session.UserSettings.RowHeightLines;
            ShowCompressedNumbers = session.UserSettings.ShowCompressedNumbers;

            ActivateTargetHighlight = session.UserSettings.ActivateTargetHighlight;
            HighlightColor = session.UserSettings.HighlightColor;

            SpellCheckDictionaryPath = session.UserSettings.SpellCheckDictionaryPath;
			// An empty user dictionary path is replaced by the application data directory and
			// written back into the session settings, so the session changes even if the dialog is
			// cancelled.
			if (String.IsNullOrEmpty(session.UserSettings.SpellCheckUserDictionaryPath))
				session.UserSettings.SpellCheckUserDictionaryPath = TranslationEditor3.Constants.APP_DATA_DIR;
            SpellCheckUserDictionaryPath = session.UserSettings.SpellCheckUserDictionaryPath;
            ActivateSpellCheck = session.UserSettings.ActivateSpellCheck;

            AutosaveInterval = session.UserSettings.AutosaveInterval;
            CheckForUpdates = session.UserSettings.CheckForUpdates;

            PGDumpPath = session.UserSettings.PGDumpPath;

			BackupFiles = session.UserSettings.BackupFiles;
			BackupFileFormat = session.UserSettings.BackupFilesFormat;
			CloseOnExitButton = session.UserSettings.CloseOnExitButton;

            GoogleAPIkey = session.UserSettings.GoogleAPIkey;
	        DeeplAPIkey = session.UserSettings.DeeplAPIkey;

            // An unknown term-match value leaves all three radio buttons unchecked, because the
            // setter ignores anything but "1", "2" or "3".
            this.matchTermChoice = session.UserSettings.TermMatchOption;
            // Int32.Parse throws on non-numeric text, and the AutorevisionState setter throws for
            // numbers outside 1 to 3, so a bad stored value stops the dialog from being created.
            AutorevisionState = Int32.Parse(session.UserSettings.AutoRevision);
            // Boolean.Parse accepts only "True" or "False", ignoring case, and throws otherwise.
            // Checking the box raises CheckedChanged, which copies the state into
            // AutoCompletionEnabled.
            chkAutoCompleteEnable.Checked = Boolean.Parse(session.UserSettings.AutoCompletionEnabled);

			if (isnetversion)
			{
				// Each stored server/master pair becomes one row, in the dictionary's enumeration
				// order.
				m_servers = new DataTable();
				m_servers.Columns.Add("Server");
				m_servers.Columns.Add("Master");
				foreach (KeyValuePair<string, string> pair in session.UserSettings.Servers)
				{
					DataRow r = m_servers.NewRow();
					r["Server"] = pair.Key;
					r["Master"] = pair.Value;
					m_servers.Rows.Add(r);
				}
				this.dgServers.DataSource = m_servers;
				this.dgServers.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
				// Only the first column header is localized; the Master column keeps its column
				// name as its header.
				this.dgServers.Columns[0].HeaderText = LanguageTexts.DefaultTexts.GetText("frmOptions.HeaderServer");
				// The handlers are attached only here, so the non-networked edition never parses
				// or validates server cells.
				this.dgServers.CellParsing += new DataGridViewCellParsingEventHandler(dgServers_CellParsing);
				this.dgServers.CellValidating += new DataGridViewCellValidatingEventHandler(dgServers_CellValidating);
			}
			else
			{
				// Without servers, the Servers tab and the compressed-number option are removed,
				// and the form shrinks by the heights of the two hidden groups: 90 + 45 = 135
				// pixels with the designer sizes.
				this.tabOptions.TabPages.Remove(this.tbpgServers);
				this.gbxView.Controls.Remove(this.chkCompressedNumber);
				this.Height -= this.gbxTerm.Height;
				this.Height -= this.gbxAutoComplete.Height;
				this.grpExternalPrograms.Visible = false;
				this.gbxAutoComplete.Hide();      
				this.gbxTerm.Hide();
			}
            // Automatic revision needs a database data source; otherwise the group and each radio
            // button in it are disabled.
            if (session.DataSource == null || !(session.DataSource is Telvinia.TE.DataSource.IDbDataSource))
            {
                this.gbxAutoRevision.Enabled = false;
                foreach (Control ctrl in this.gbxAutoRevision.Controls)
                {
                    ctrl.Enabled = false;
                }
            }

			// Terminology highlighting is disabled unless a data source and a current terminology
			// exist. The checks run left to right, so Count and CurrentTerminology are only read
			// when Terminologies is not null.
			if ((session.DataSource == null) || (session.Terminologies == null) || (session.Terminologies.Count == 0) || (session.Terminologies.CurrentTerminology == null))
			{
				this.gbxTerm.Enabled = false;
				foreach (Control ctrl in this.gbxTerm.Controls)
				{
					ctrl.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Rejects an empty or whitespace-only server name. Cancelling keeps the cell in edit mode
		/// with an error mark until a name is typed. Other columns are not checked.
		/// </summary>
		private void dgServers_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{

			if (e.ColumnIndex == 0)
			{
				if (e.FormattedValue.ToString().Trim() == "")
				{
					this.dgServers[e.ColumnIndex, e.RowIndex].ErrorText = "Server name must not be empty";
					e.Cancel = true;
				}
				else
				{
					this.dgServers[e.ColumnIndex, e.RowIndex].ErrorText = "";
				}
			}
		}

		/// <summary>
		/// Adds a default port to server names that have none. For example, "dbhost" becomes
		/// "dbhost:5432", while "dbhost:6000" is stored unchanged. ParsingApplied stops the grid
		/// from converting the value again.
		/// </summary>
		private void dgServers_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			if (e.ColumnIndex == 0 && e.Value != null)
			{
				if (!e.Value.ToString().Contains(":"))
					e.Value = e.Value.ToString() + ":5432";
				else
					e.Value = e.Value.ToString();
				e.ParsingApplied = true;
			}
		}

		#region public accessors
		/// <summary>
		/// Collection of Servers where the key is the Server and the value is the associated Master
		/// </summary>
		public Dictionary<string, string> Servers
		{
			// Builds a new dictionary from the table rows on each call; when two rows name the
			// same server, the first row wins. It needs the networked edition, since m_servers is
			// null otherwise.
			get
			{
				Dictionary<string, string> servers = new Dictionary<string, string>();

				foreach (DataRow row in m_servers.Rows)
				{
					if (!servers.ContainsKey(row["Server"].ToString()))
						servers.Add(row["Server"].ToString(), row["Master"].ToString());
				}
				return servers;
			}
		}

		/// <summary>
		/// Highlight long texts
		/// </summary>
		public bool ActivateTargetHighlight
		{
			get { return this.chkHighlightLength.Checked; }
			private set { this.chkHighlightLength.Checked = value; }
		}

		/// <summary>
		/// Highlight color for long texts
		/// </summary>
		public Color HighlightColor
		{
			get { return this.colorHighlightLength.Color; }
			private set { this.colorHighlightLength.Color = value; }
		}

		/// <summary>
		/// Enable right-to-left support for RTL languages
		/// </summary>
		public bool EnableRTL
		{
			get { return this.chkEnableRTL.Checked; }
			private set { this.chkEnableRTL.Checked = value; }
		}

		/// <summary>
		/// Activate IME for new projects
		/// </summary>
		public bool ActivateIME
		{
			get { return this.chkActivateIME.Checked; }
			private set { this.chkActivateIME.Checked = value; }
		}

		/// <summary>
		/// Language for menus
		/// </summary>
		public Cul MenuLanguage
		{
			get { return this.cbxMenuLanguage.SelectedValue as Cul; }
            private set { this.cbxMenuLanguage.SelectedItem = value; }
		}

        /// <summary>
        /// Parameter that indicates if language settings should be validated on load
        /// </summary>
        public bool ValidateLanguages
        {
            get { return chkValidLanguages.Checked; }
            private set { chkValidLanguages.Checked = value; }
        }

		/// <summary>
			/// Show the number of texts for a database in compressed format, example 22345 -> "2.3K"
			/// </summary>
		public bool ShowCompressedNumbers
		{
			get { return this.chkCompressedNumber.Checked; }
			private set { this.chkCompressedNumber.Checked = value; }
		}

		/// <summary>
		/// Row heights are determined automatically
		/// </summary>
		public bool AutoRowHeight
		{
			get { return this.chkAutoRowHeight.Checked; }
			// Calls the handler directly because CheckedChanged does not fire when the assigned
			// value equals the current one, and the dependent controls must still match the
			// initial state.
			private set { this.chkAutoRowHeight.Checked = value;
						  this.chkAutoRowHeight_CheckedChanged(this, EventArgs.Empty); }
		}

		/// <summary>
		/// Maximum number of lines for automatic row heights
		/// </summary>
		public int RowHeightLines
		{
			// The numeric box is limited to 1 to 40 lines; assigning a value outside that range
			// throws from NumericUpDown.
			get { return Convert.ToInt32(this.numRowHeight.Value); }
			private set { this.numRowHeight.Value = (decimal)value; }
		}

		/// <summary>
		/// Global dictionary directory for spell check
		/// </summary>
		public string SpellCheckDictionaryPath
		{
			get { return this.txtDictionaryPath.Text; }
			private set { this.txtDictionaryPath.Text = value; }
		}

		/// <summary>
		/// user dictionary for spell check
		/// </summary>
		public string SpellCheckUserDictionaryPath
		{
			get { return this.txtUserDictionaryPath.Text; }
			private set { this.txtUserDictionaryPath.Text = value; }
		}

		/// <summary>
		/// Activate Spell Check for new projects
		/// </summary>
        public bool ActivateSpellCheck
		{
			get { return this.chkActivateSpellCheck.Checked; }
			private set { this.chkActivateSpellCheck.Checked = value; }
		}

		/// <summary>
		/// Interval in minutes for autosaving
		/// </summary>
		public int AutosaveInterval
		{
			get
			{
				// Returns -1 whenever autosave is unchecked, whatever the numeric box shows; when
				// checked with 15, it returns 15.
				if (this.chkAutosave.Checked)
					return (int)numAutosaveInterval.Value;
				else
					return -1;
			}
			private set
			{
				// -1 unchecks autosave and resets the interval box to its minimum of 1, while 15
				// checks it and shows 15. Any other value outside 1 to 1000 throws from
				// NumericUpDown.
				if (value == -1)
				{
					this.chkAutosave.Checked = false;
					this.numAutosaveInterval.Value = new decimal(1);
				}
				else
				{
					this.chkAutosave.Checked = true;
					this.numAutosaveInterval.Value = (decimal)value;
				}
			}
		}

        /// <summary>
        /// API Key for google translate
        /// </summary>
        public string GoogleAPIkey 
        { 
            get { return this.txtGoogleAPIkey.Text; }
            private set { this.txtGoogleAPIkey.Text = value; } 
        }

        /// <summary>
        /// API Key for DeepL Translator
        /// </summary>
        public string DeeplAPIkey 
        { 
            get { return this.txtDeeplAPIkey.Text; }
            private set { this.txtDeeplAPIkey.Text = value; } 
        }

		/// <summary>
		/// Flag indicating if a backup should be created when saving or exporting files
		/// </summary>
		public bool BackupFiles
		{
			get { return this.chkBackup.Checked; }
			private set
			{
				this.chkBackup.Checked = value;
				// Called directly for the same reason as in AutoRowHeight, so the format controls
				// start enabled or disabled to match the checkbox.
				this.chkBackup_CheckedChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Backup file format
		/// </summary>
		public BackupFileFormat BackupFileFormat
		{
			get
			{
				// Index 0 is BakCsv and index 1 is CsvBak, matching the order of the two items
				// added in InitializeComponent; no selection gives Unknown.
				switch(this.cboBackupFormat.SelectedIndex)
				{
					case 0 : return BackupFileFormat.BakCsv;
					case 1 : return BackupFileFormat.CsvBak;
					default : return BackupFileFormat.Unknown;
				}
			}
			private set
			{
				switch(value)
				{
					case BackupFileFormat.BakCsv : this.cboBackupFormat.SelectedIndex = 0; break;
					case BackupFileFormat.CsvBak : this.cboBackupFormat.SelectedIndex = 1; break;
					// Unknown or any other value falls back to the first format, so the box
					// always has a selection after construction.
					default : this.cboBackupFormat.SelectedIndex = 0; break;
				}
			}
		}

		/// <summary>
		/// Check for updates on program start
		/// </summary>
		public bool CheckForUpdates
		{
			get { return this.chkUpdates.Checked; }
			private set { this.chkUpdates.Checked = value; }
		}

		/// <summary>
		/// Flag indicating if the close Button should close the application
		/// or just hide it
		/// </summary>
		public bool CloseOnExitButton
		{
			get { return this.chkCloseOnExitButton.Checked; }
			private set { this.chkCloseOnExitButton.Checked = value; }
		}


		/// <summary>
		/// Path to pg_dump.exe
		/// </summary>
		public string PGDumpPath
		{
			get { return this.txtPGDump.Text; }
			private set { this.txtPGDump.Text = value; }
		}

		#endregion


		#region private event handlers

		/// <summary>
		/// The new row has only a Master value. The row is last in the grid, so its empty Server
		/// cell becomes current and is opened for editing, and validation keeps it open until a
		/// name is entered.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			DataRow r = m_servers.NewRow();
			r["Master"] = "TEMaster";
			m_servers.Rows.Add(r);
			this.dgServers.CurrentCell = this.dgServers[0, this.dgServers.Rows.Count-1];
			this.dgServers.BeginEdit(true);
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			// With no current row, as in an empty grid, the click does nothing.
			if (this.dgServers.CurrentRow == null) return;
			this.dgServers.Rows.Remove(this.dgServers.CurrentRow);
		}

		private void btnUp_Click(object sender, EventArgs e)
		{
			if (this.dgServers.CurrentCell == null) return;
		}

		private void btnDown_Click(object sender, EventArgs e)
		{
			if (this.dgServers.CurrentCell == null) return;
		}

		private void btnTest_Click(object sender, EventArgs e)
		{
			HostState state = HostState.Unknown;
			Color color;
			string message = null;

			// The wait cursor covers the whole loop, which checks each server one after another on
			// the UI thread.
			this.Cursor = Cursors.WaitCursor;
			// With single selection, selecting each row in turn clears the previous row's
			// highlight, so only the row being checked is marked. The loop ends by switching to
			// multiple selection.
			this.dgServers.MultiSelect = false;
			foreach (DataGridViewRow row in this.dgServers.Rows)
			{
				row.Selected = true;
				this.dgServers.Invalidate();
				// DoEvents lets the grid repaint the new selection before the blocking connection
				// attempt.
				Application.DoEvents();
				state = CheckHostAvailabilty((string)row.Cells[0].Value);
				// Dark red is the default for every state except Valid, which alone also clears
				// the message.
				color = Color.DarkRed;
				switch (state)
				{
					case HostState.Valid : color = Color.LightGreen; message = null;
						break;
					case HostState.InvalidPort : message = LanguageTexts.DefaultTexts.GetText("frmOptions.MessageInvalidPort");
						break;
					case HostState.InvalidURI : message = LanguageTexts.DefaultTexts.GetText("frmOptions.MessageInvalidUri");
						break;
					case HostState.Unreachable : message = LanguageTexts.DefaultTexts.GetText("frmOptions.MessageUnreachable");
						break;
					case HostState.SecurityError : message = LanguageTexts.DefaultTexts.GetText("frmOptions.MessageSecurityError");
						break;
					case HostState.SocketError : message = LanguageTexts.DefaultTexts.GetText("frmOptions.MessageSocketError");
						break;
                    case HostState.PostGresError: message = LanguageTexts.DefaultTexts.GetText("frmOptions.MessagePostgresError");
					    break;
					case HostState.Unknown: 
					default : message = LanguageTexts.DefaultTexts.GetText("frmOptions.MessageUnknownError");
						break;
				}
				// The result stays visible in the first cell as its back color and error text.
				row.Cells[0].Style.BackColor = color;
                row.Cells[0].ErrorText = message;
			}
			this.dgServers.MultiSelect = true;
			this.Cursor = Cursors.Default;
		}

		#endregion

		#region private methods

		/// <summary>
		/// Maps a connection attempt to a HostState. TelviniaDbFactory.GetServerAndPort splits the
		/// server text into host and port, then a TCP connection is opened and closed. Each
		/// expected exception becomes one state: a DataSourceException from splitting gives
		/// InvalidURI, and a refused connection, a SocketException, gives SocketError. Exceptions
		/// of other types are not caught here and reach btnTest_Click.
		/// </summary>
		private HostState CheckHostAvailabilty(string server)
		{
			HostState state = HostState.Unknown;
			TcpClient client = null;
			string url = null;
			int port = 0;

			try
			{
				TelviniaDbFactory.GetServerAndPort(server, out url, out port);
				client = new TcpClient();
				client.SendTimeout = 5;
				client.ReceiveTimeout = 5;
				client.Connect(url, port);
				// Connect throws when it fails, so Unreachable is only reached if it returns
				// without being connected.
				if (!client.Connected)
				{
					state = HostState.Unreachable;
				}
				else
				{
					state = HostState.Valid;
				}
				client.Close();
			}
			catch (DataSourceException)
			{
				state = HostState.InvalidURI;
			}
			catch (System.ObjectDisposedException)
			{
				state = HostState.SocketError;
			}
			catch (System.InvalidOperationException)
			{
				// Both the invalid-operation and out-of-range cases are reported as InvalidPort;
				// TcpClient.Connect throws ArgumentOutOfRangeException for a port outside the
				// valid range.
				state = HostState.InvalidPort;
			}
			catch (System.ArgumentOutOfRangeException)
			{
				state = HostState.InvalidPort;
			}
			catch (SocketException)
			{
				state = HostState.SocketError;
			}
			catch (SecurityException)
			{
				state = HostState.SecurityError;
			}
			finally
			{
				if (client != null) client.Close();
			}
			return state;
		}

		#endregion

		/// <summary>
		/// The maximum-lines setting applies only to automatic heights, so its label, box and unit
		/// label are enabled only while the box is checked.
		/// </summary>
		private void chkAutoRowHeight_CheckedChanged(object sender, EventArgs e)
		{
			this.lblNumRowHeight.Enabled = this.chkAutoRowHeight.Checked;
			this.lblLines.Enabled = this.chkAutoRowHeight.Checked;
			this.numRowHeight.Enabled = this.chkAutoRowHeight.Checked;
		}       

        private void btnDictionaryPath_Click(object sender, EventArgs e)
        {
            // Both dictionary buttons use the same prompt text; the text box only changes when the
            // user confirms with OK.
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = LanguageTexts.DefaultTexts.GetText("frmOptions.msgChooseSpellCheckFolder");
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                this.txtDictionaryPath.Text = folderDialog.SelectedPath;
            }
        }

        private void btnUserDictionaryPath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = LanguageTexts.DefaultTexts.GetText("frmOptions.msgChooseSpellCheckFolder");
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                this.txtUserDictionaryPath.Text = folderDialog.SelectedPath;
            }
        }

		/// <summary>
		/// The interval controls follow the checkbox and keep their values while disabled, but
		/// AutosaveInterval then reports -1.
		/// </summary>
		private void chkAutosave_CheckedChanged(object sender, System.EventArgs e)
		{
			this.lblAutosaveInterval.Enabled = this.chkAutosave.Checked;
			this.numAutosaveInterval.Enabled = this.chkAutosave.Checked;
		}

		private void btnSelectPath_Click(object sender, EventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.FileName = "pg_dump.exe";
            fileDialog.AutoUpgradeEnabled = true;
            fileDialog.Filter = "pg_dump.exe|pg_dump.exe";
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            fileDialog.Multiselect = false;
            fileDialog.Title = "pg_dump.exe";
            fileDialog.CheckFileExists = true;
			// Any result other than Cancel, normally OK, stores the selection.
			if (fileDialog.ShowDialog() == DialogResult.Cancel) return;

            // Only the folder is stored: selecting ...\bin\pg_dump.exe puts ...\bin into the text
            // box.
            this.txtPGDump.Text = Path.GetDirectoryName(fileDialog.FileName);
		}

		private void chkBackup_CheckedChanged(object sender, System.EventArgs e)
		{
			this.lblBackupFormat.Enabled = this.chkBackup.Checked;
			this.cboBackupFormat.Enabled = this.chkBackup.Checked;
		}

		#region terminology mark match option

		/// <summary>
		/// Holds "1", "2" or "3" for never, current row and always, or null while no valid value
		/// has been set.
		/// </summary>
		private string _matchTermChoice;
		public string matchTermChoice
		{
			get { return this._matchTermChoice; }
			set
			{
				// Only a single digit 1, 2 or 3 is accepted; anything else, including an empty
				// string, is ignored and leaves the field and buttons unchanged. A null value
				// throws from Regex.IsMatch.
				if (new Regex("^[123]$").IsMatch(value))
				{
					switch (Convert.ToInt32(value))
					{
						case 1:
							// Checking a button also raises its CheckedChanged handler, which
							// stores the same digit, so the assignment after the switch only
							// confirms it.
							this.rbTermNone.Checked = true;
							break;
						case 2:
							this.rbTermSingle.Checked = true;
							break;
						case 3:
							this.rbTermAll.Checked = true;
							break;
					}
					this._matchTermChoice = value;
				}
			}
		}

		/// <summary>
		/// Shared by the three term buttons. Only the newly checked button acts, because the button
		/// being unchecked raises the event too. Buttons are identified by their Name strings, so
		/// renaming a control breaks the mapping.
		/// </summary>
		private void terminologyMarkModeButtongroup_CheckedChanged(object sender, EventArgs e)
		{
			RadioButton rb = sender as RadioButton;
			if (rb == null) return;

			if (rb.Checked)
			{
				if (rb.Name.Equals("rbTermNone"))
					this._matchTermChoice = "1";
				if (rb.Name.Equals("rbTermSingle"))
					this._matchTermChoice = "2";
				if (rb.Name.Equals("rbTermAll"))
					this._matchTermChoice = "3";
			}
		}

		#endregion

		#region autorevision options

		/// <summary>
		/// 1 means never, 2 dialog and 3 always; the field stays 0 only until the constructor
		/// assigns a value.
		/// </summary>
		private int _autoRevState;
		public int AutorevisionState
		{
			get { return this._autoRevState; }
			set
			{
				switch (value)
				{
					case 1:
						this.rbAutoRevNever.Checked = true;
						break;
					case 2:
						this.rbAutoRevDialog.Checked = true;
						break;
					case 3:
						this.rbAutoRevAlways.Checked = true;
						break;
					default:
						// Anything outside 1 to 3 throws before the field changes, so the stored
						// state always matches a checked button.
						throw new System.ArgumentException("frmOpt: accepting value range 1, 2, 3", "Autorevisionstate");
				}
				this._autoRevState = value;
			}
		}

		/// <summary>
		/// Follows the same pattern as the terminology handler but compares the sender by
		/// reference, so control names do not matter here.
		/// </summary>
		private void RBtnAutoRevGrp_CheckedChanged(object sender, EventArgs e)
		{
			RadioButton rb = sender as RadioButton;
			if (rb == null) return;

			if (rb.Checked)
			{
				if (rb == this.rbAutoRevNever)
					this._autoRevState = 1;
				if (rb == this.rbAutoRevDialog)
					this._autoRevState = 2;
				if (rb == this.rbAutoRevAlways)
					this._autoRevState = 3;
			}
		}

		#endregion

		/// <summary>
		/// Kept in step with the checkbox by chkboxAutoCompletion_CheckChanged. If the stored
		/// setting is false, the box never changes, and the default false already matches.
		/// </summary>
		public bool AutoCompletionEnabled
		{ get; private set; }
		private void chkboxAutoCompletion_CheckChanged(object sender, EventArgs e)
		{
			this.AutoCompletionEnabled = this.chkAutoCompleteEnable.Checked;
		}
	}
}
