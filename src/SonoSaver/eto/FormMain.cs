using Eto.Forms;
using Eto.Drawing;
using SonoSaver.Base;
using SonoSaver.eto.Data;
using SonoSaver.eto.Data.Models;
using SonoSaver.eto.Export2Text;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SonoSaver.eto
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Order matters here. The language is fixed and translation initialised before the
        /// translated texts are read. The restore-mode handler is wired before the first selection.
        /// Stored update settings are applied before their change handler is attached. The step
        /// loop and the startup actions run last.
        /// </summary>
        public FormMain()
        {
            m_lastLogDate = DateTime.Now;
            m_exportTypes = new System.Collections.Generic.Dictionary<String, Export2TextBase>();
            m_encodings = new System.Collections.Generic.Dictionary<String, iEncodingInfo>();
            m_backupExtension = ".sonosbackup";
            // This is a placeholder. The translated text is assigned once the language has been
            // settled below.
            m_renamePostfix = string.Empty;
            m_lic = new Lic();
            m_sonosID = string.Empty;
            m_discoverTimeout = 10;
            m_steps = new System.Collections.Generic.List<Step>();
            m_dataTablePlaylists = new DataSetSonos.PlaylistDataTable();
            m_dataSetSonos = new DataSetSonos();
            m_dataSetsSonos = new System.Collections.Generic.List<DataSetSonos>();
            m_dataTableBackups = new DataSetSonos.PlaylistDataTable();
            m_csvColumns = new System.Collections.Generic.List<string>();
            m_selectedCsvColumns = new System.Collections.Generic.List<GridItem>();
            m_space = 8;

            lblCsvRecordSeparator = new Label() { ID = nameof(lblCsvRecordSeparator), Text = "Record separator", VerticalAlignment = VerticalAlignment.Center };
            ctrlCsvRecordSeparator = new ComboBox() { ID = nameof(ctrlCsvRecordSeparator), Width = 40 };
            ctrlCheckCsvWriteHeaderRow = new CheckBox() { ID = nameof(ctrlCheckCsvWriteHeaderRow), Text = "Write header row", Checked = true };

            lblCsvStringEnclosure = new Label() { ID = nameof(lblCsvStringEnclosure), Text = "String enclosure", VerticalAlignment = VerticalAlignment.Center };
            ctrlCsvStringEnclosure = new ComboBox() { ID = nameof(ctrlCsvStringEnclosure), Width = 40 };
            ctrlCheckCsvEncloseStringsOnlyIfNecessary = new CheckBox() { ID = nameof(ctrlCheckCsvEncloseStringsOnlyIfNecessary), Text = "Enclose only strings that contain the record separator" };

            lblCsvEscapeString = new Label() { ID = nameof(lblCsvEscapeString), Text = "Escape string" };
            ctrlCsvEscapeString = new ComboBox() { ID = nameof(ctrlCsvEscapeString), Width = 40 };

            ctrlColumns = new ListBox() { ID = nameof(ctrlColumns) };
            ctrlGbColumnsSelected = new GroupBox() { ID = nameof(ctrlGbColumnsSelected), Text = "Selected Columns" };
            ctrlColumnsSelected = new GridView() { ID = nameof(ctrlColumnsSelected) };
            ctrlBtnColumnAdd = new Button() { ID = nameof(ctrlBtnColumnAdd), Text = "Add >>" };
            ctrlBtnColumnRemove = new Button() { ID = nameof(ctrlBtnColumnRemove), Text = "<< Remove" };
            ctrlBtnColumnUp = new Button() { ID = nameof(ctrlBtnColumnUp), Text = "Move Up" };
            ctrlBtnColumnDown = new Button() { ID = nameof(ctrlBtnColumnDown), Text = "Move Down" };

            ctrlBtnStartExport = new Button() { ID = nameof(ctrlBtnStartExport), Text = "Start Export" };
            ctrlCheckExportOverwrite = new CheckBox() { ID = nameof(ctrlCheckExportOverwrite), Text = "Overwrite existing files" };

            ctrlSpotifyURL = new TextBox() { ID = nameof(ctrlSpotifyURL), Text = "https://open.spotify.com/track/{id}" };
            ctrlCheckConvertToSpotifyURL = new CheckBox() { ID = nameof(ctrlCheckConvertToSpotifyURL), Text = "Convert Spotify links to weblinks:" };

            ctrlCheckConvertToLocalPath = new CheckBox() { ID = nameof(ctrlCheckConvertToLocalPath), Text = "Convert Sonos file paths to local file paths", Checked = true };

            // Defaults to the directory separator of the platform the app runs on; + "" turns the
            // char into a string.
            ctrlDirectorySeparator = new TextBox() { ID = nameof(ctrlDirectorySeparator), Text = Path.DirectorySeparatorChar + "", Width = 30, TextAlignment = TextAlignment.Center };
            lblDirectorySeparator = new Label() { ID = nameof(lblDirectorySeparator), Text = "Directory separator", VerticalAlignment = VerticalAlignment.Center };

            ctrlNewline = new DropDown() { ID = nameof(ctrlNewline) };
            lblNewline = new Label() { ID = nameof(lblNewline), Text = "Newline sequence", VerticalAlignment = VerticalAlignment.Center };

            ctrlEncoding = new DropDown() { ID = nameof(ctrlEncoding) };
            lblEncoding = new Label() { ID = nameof(lblEncoding), Text = "Encoding", VerticalAlignment = VerticalAlignment.Center };

            ctrlExportType = new DropDown() { ID = nameof(ctrlExportType) };
            lblExportType = new Label() { ID = nameof(lblExportType), Text = "Export type", VerticalAlignment = VerticalAlignment.Center };

            ctrlFilePickerExportFolder = new FilePicker() { ID = nameof(ctrlFilePickerExportFolder), FileAction = FileAction.SelectFolder };
            lblExportFolder = new Label() { ID = nameof(lblExportFolder), Text = "Export folder", VerticalAlignment = VerticalAlignment.Center };

            ctrlBtnExport = new Button() { ID = nameof(ctrlBtnExport), Text = "Export to Files", Enabled = false };

            ctrlGbITunesInfo = new GroupBox() { ID = nameof(ctrlGbITunesInfo), BackgroundColor = Colors.LightYellow };
            ctrlLinkBtnITunes2Spotify = new LinkButton();

            ctrlBtnRegister = new Button() { ID = nameof(ctrlBtnRegister), Text = "Register", Enabled = false };
            ctrlLinkBtnName = new LinkButton();

            lblSonosID = new Label();
            lblSystems = new Label() { ID = nameof(lblSystems), Text = "Sonos system to restore to:", VerticalAlignment = VerticalAlignment.Center };
            ctrlSystems = new DropDown() { ID = nameof(ctrlSystems) };
            ctrlZones = new DropDown() { ID = nameof(ctrlZones) };
            lblRestoreNameModes = new Label() { ID = nameof(lblRestoreNameModes), Text = "If restoring a playlist that already exists then", VerticalAlignment = VerticalAlignment.Center };
            ctrlRestoreNameModes = new DropDown() { ID = nameof(ctrlRestoreNameModes) };
            ctrlFilePickerRestore = new FilePicker() { ID = nameof(ctrlFilePickerRestore), FileAction = FileAction.OpenFile };
            ctrlLinkBtnConnected = new LinkButton() { ID = nameof(ctrlLinkBtnConnected), Text = "Connected to:" };
            lblSonosSystems = new Label() { TextAlignment = TextAlignment.Center };
            ctrlBtnScan = new Button() { ID = nameof(ctrlBtnScan), Text = "Scan network for Sonos", Visible = false };
            ctrlBtnBackup = new Button() { ID = nameof(ctrlBtnBackup), Text = "Backup", Enabled = false };
            ctrlBtnRestore = new Button() { ID = nameof(ctrlBtnRestore), Text = "Restore", Enabled = false };
            ctrlBtnHome = new Button() { ID = nameof(ctrlBtnHome), Text = "Home" };
            ctrlBtnNext = new Button() { ID = nameof(ctrlBtnNext), Text = "Next ->", Enabled = false };
            ctrlBtnBack = new Button() { ID = nameof(ctrlBtnBack), Text = "<- Back" };
            ctrlBtnReloadPlaylists = new Button() { ID = nameof(ctrlBtnReloadPlaylists), Text = "Reload playlists", Visible = false };
            ctrlFilePickerBackup = new FilePicker() { ID = nameof(ctrlFilePickerBackup), FileAction = FileAction.SaveFile };

            ctrlCheckBackupAppend = new CheckBox() { ID = nameof(ctrlCheckBackupAppend), Text = "Append to existing backup file", Checked = true };

            ctrlBtnStartBackup = new Button() { ID = nameof(ctrlBtnStartBackup), Text = "Start Backup" };
            ctrlBtnStartRestore = new Button() { ID = nameof(ctrlBtnStartRestore), Text = "Start Restore" };

            ctrlLog = new TextArea() { ReadOnly = true, Cursor = Cursors.Arrow };
            ctrlProgressBar = new ProgressBar();

            ctrlCheckAutoSaveLog = new CheckBox() { ID = nameof(ctrlCheckAutoSaveLog), Text = "Save logfile to folder" };

            ctrlBtnResetLog = new Button() { ID = nameof(ctrlBtnResetLog), Text = "Reset log" };
            ctrlBtnSaveLog = new Button() { ID = nameof(ctrlBtnSaveLog), Text = "Save log..." };

            ctrlFilePickerLogFolder = new FilePicker() { ID = nameof(ctrlFilePickerLogFolder), FileAction = FileAction.SelectFolder, Enabled = false };

            m_menuItem_About = new Command() { ID = nameof(m_menuItem_About), MenuText = "About..." };
            m_menuItem_Website = new Command() { ID = nameof(m_menuItem_Website), MenuText = "Visit website" };
            m_menuItem_Feedback = new Command() { ID = nameof(m_menuItem_Feedback), MenuText = "Feedback" };
            m_menuItem_CheckUpdate = new Command() { ID = nameof(m_menuItem_CheckUpdate), MenuText = "Check for update now" };
            // Defaults to on. A valid stored "AutoCheckUpdate" value replaces this further down.
            m_menuItem_AutoCheckUpdate = new CheckMenuItem() { ID = nameof(m_menuItem_AutoCheckUpdate), Text = "Check for update on startup", Checked = true };
            InitializeComponent();

            // The grid shows this exact list instance, which GetExportOptions, the export summary
            // and the Closed handler also read. It has to be changed in place, not replaced.
            ctrlColumnsSelected.DataStore = m_selectedCsvColumns;

            // Holding Shift+Ctrl at launch forces English. This check must come before
            // InitTranslation.
            if (Keyboard.Modifiers == (Keys.Shift | Keys.Control))
                Translation.Language = "en";

            ControlHelper.InitTranslation();

            //fix to maximum Texts
            if (Translation.Language == "de")
                ClientSize = new Size(830, ClientSize.Height);

            string appName = Func.GetApplicationName();
            string version = Func.GetVersionString(Assembly.GetExecutingAssembly());
            Title = string.Format("{0} {1} © 2020-{2} by Alex Sample", appName, version, DateTime.Today.Year);
            // This is read only now, after the language has been settled above, so the postfix is
            // in the chosen language.
            m_renamePostfix = GetMessageText("msgOld");

            //events
            m_menuItem_About.Executed += (sender, e) =>
            {
                // The dialog is owned by this form, so the form is shown first if it is hidden.
                if (!Visible) Visible = true;
                using (var dlg = new AboutDialog()
                {
                    Logo = new Bitmap(eto.Properties.Resources.Logo),
                    ProgramName = appName,
                    Version = version,
                    WebsiteLabel = WEBSITE,
                    Website = new Uri(WEBSITE),
                    Developers = new[] { "Alex Sample" },
                    Copyright = string.Format("Copyright © 2020-{0} by Alex Sample", DateTime.Today.Year),
                    ProgramDescription = string.Format(GetMessageText("msgProgramDescription"), appName)
                })
                    dlg.ShowDialog(this);
            };
            m_menuItem_Website.Executed += (sender, e) => { Process.Start(WEBSITE); };
            // The subject is "<app name> v<version>", with the space written as %20.
            m_menuItem_Feedback.Executed += (sender, e) => { Process.Start("mailto:feedback@sonosaver.example?subject=" + appName + "%20v" + version); };
            // Passing true also reports when the installed version is already the latest. The
            // return value is ignored here.
            m_menuItem_CheckUpdate.Executed += (sender, e) => { CheckForUpdate(true); };

            ctrlBtnScan.Click += ctrlBtnScan_Click;
            ctrlBtnHome.Click += ctrlBtnHome_Click;
            ctrlBtnNext.Click += ctrlBtnNext_Click;
            ctrlBtnBack.Click += ctrlBtnBack_Click;

            ctrlLinkBtnConnected.Click += ctrlLinkBtnConnected_Click;
            ctrlLinkBtnName.Click += ctrlLinkBtnName_Click;
            ctrlBtnRegister.Click += ctrlBtnRegister_Click;

            ctrlBtnBackup.Click += ctrlBtnBackup_Click;
            ctrlBtnStartBackup.Click += ctrlBtnStartBackup_Click;

            ctrlBtnRestore.Click += ctrlBtnRestore_Click;
            ctrlBtnStartRestore.Click += ctrlBtnStartRestore_Click;

            ctrlBtnReloadPlaylists.Click += ctrlBtnReloadPlaylists_Click;

            ctrlBtnExport.Click += ctrlBtnExport_Click;
            ctrlBtnStartExport.Click += ctrlBtnStartExport_Click;
            ctrlExportType.SelectedValueChanged += ctrlExportType_SelectedValueChanged;

            // The link text drops the trailing slash, but a click still opens WEBSITE_IT2S
            // unchanged.
            ctrlLinkBtnITunes2Spotify.Text = WEBSITE_IT2S.TrimEnd('/');
            ctrlLinkBtnITunes2Spotify.Click += (sender, e) => { Process.Start(WEBSITE_IT2S); };

            //double click Playlist/Backup -> select all/none items
            ctrlPlaylists.CellDoubleClick += ctrlTreeGridView_CellDoubleClick;
            // Both tree grids share these handlers. Expanding and collapsing go through the same
            // handler as a resize.
            ctrlPlaylists.KeyDown += ctrlTreeGridView_KeyDown;
            ctrlPlaylists.SizeChanged += ctrlTreeGridView_SizeChanged;
            ctrlPlaylists.Expanded += ctrlTreeGridView_SizeChanged;
            ctrlPlaylists.Collapsed += ctrlTreeGridView_SizeChanged;

            ctrlBackupContent.CellDoubleClick += ctrlTreeGridView_CellDoubleClick;
            ctrlBackupContent.KeyDown += ctrlTreeGridView_KeyDown;
            ctrlBackupContent.SizeChanged += ctrlTreeGridView_SizeChanged;
            ctrlBackupContent.Expanded += ctrlTreeGridView_SizeChanged;
            ctrlBackupContent.Collapsed += ctrlTreeGridView_SizeChanged;

            ctrlFilePickerBackup.FilePathChanged += ctrlFilePickerBackup_FilePathChanged;
            ctrlFilePickerBackup.LostFocus += ctrlFilePickerBackup_LostFocus;

            ctrlCheckBackupAppend.CheckedChanged += ctrlCheckBackupAppend_CheckedChanged;

            ctrlFilePickerRestore.FilePathChanged += ctrlFilePickerRestore_FilePathChanged;

            ctrlColumns.MouseDoubleClick += ctrlColumns_MouseDoubleClick;
            ctrlColumns.SelectedValueChanged += ctrlColumns_SelectedValueChanged;
            ctrlColumnsSelected.MouseDoubleClick += ctrlColumnsSelected_MouseDoubleClick;
            ctrlColumnsSelected.SelectionChanged += ctrlColumnsSelected_SelectionChanged;
            ctrlColumnsSelected.CellEdited += ctrlColumnsSelected_CellEdited;
            ctrlBtnColumnAdd.Click += ctrlBtnColumnAdd_Click;
            ctrlBtnColumnRemove.Click += ctrlBtnColumnRemove_Click;
            ctrlBtnColumnUp.Click += ctrlBtnColumnUp_Click;
            ctrlBtnColumnDown.Click += ctrlBtnColumnDown_Click;

            ctrlCheckAutoSaveLog.CheckedChanged += ctrlCheckAutoSaveLog_CheckedChanged;
            ctrlBtnResetLog.Click += ctrlBtnResetLog_Click;
            ctrlBtnSaveLog.Click += ctrlBtnSaveLog_Click;

            //init
            string sFileName = BACKUP_DEFAULT_FILENAME + m_backupExtension;
            // Backup and restore both default to the same file in the app folder under Documents,
            // so a restore finds a backup made with the defaults. These defaults are set before
            // the pickers are registered with CSettings below.
            ctrlFilePickerBackup.FilePath = ctrlFilePickerRestore.FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Func.GetApplicationNameForFileSystem(), sFileName);
            ctrlFilePickerExportFolder.FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Func.GetApplicationNameForFileSystem());

            // Item keys are the RestoreNameMode names. OutputRestoreSummary reads Items by
            // SelectedIndex, so the order of these two entries matters.
            ctrlRestoreNameModes.Items.Add(GetMessageText("lblPostfixOnNew"), RestoreNameMode.PostfixOnNew.ToString());
            ctrlRestoreNameModes.Items.Add(GetMessageText("lblRenameExisting"), RestoreNameMode.RenameExisting.ToString());
            // The handler is attached before SelectedIndex is set, so the initial selection of
            // index 0 also passes through it.
            ctrlRestoreNameModes.SelectedIndexChanged += ctrlRestoreNameModes_SelectedIndexChanged;
            ctrlRestoreNameModes.SelectedIndex = 0;

            ctrlFilePickerBackup.Filters.Add(new FileFilter(GetMessageText("lblSonoSaverBackupFiles"), m_backupExtension));
            ctrlFilePickerRestore.Filters.Add(new FileFilter(GetMessageText("lblSonoSaverBackupFiles"), m_backupExtension));

            FillCBs();

            // The form registers with no parent, and every control below registers with this form
            // as its parent.
            CSettings.RegisterControl(this, null);
            CSettings.RegisterControl(ctrlFilePickerBackup, this);
            CSettings.RegisterControl(ctrlCheckBackupAppend, this);
            CSettings.RegisterControl(ctrlFilePickerRestore, this);
            CSettings.RegisterControl(ctrlRestoreNameModes, this);
            CSettings.RegisterControl(ctrlFilePickerExportFolder, this);
            CSettings.RegisterControl(ctrlExportType, this);
            CSettings.RegisterControl(ctrlEncoding, this);
            CSettings.RegisterControl(ctrlNewline, this);
            CSettings.RegisterControl(ctrlDirectorySeparator, this);
            CSettings.RegisterControl(ctrlCheckConvertToLocalPath, this);
            CSettings.RegisterControl(ctrlCheckConvertToSpotifyURL, this);
            CSettings.RegisterControl(ctrlSpotifyURL, this);
            CSettings.RegisterControl(ctrlCheckExportOverwrite, this);
            CSettings.RegisterControl(ctrlCheckAutoSaveLog, this);
            CSettings.RegisterControl(ctrlFilePickerLogFolder, this);
            CSettings.RegisterControl(ctrlCsvRecordSeparator, this);
            CSettings.RegisterControl(ctrlCsvStringEnclosure, this);
            CSettings.RegisterControl(ctrlCsvEscapeString, this);
            CSettings.RegisterControl(ctrlCheckCsvWriteHeaderRow, this);
            CSettings.RegisterControl(ctrlCheckCsvEncloseStringsOnlyIfNecessary, this);

            Closed += (sender, e) =>
            {
                // Selected CSV columns are saved as one string. Each pair is Values[0], U+001E,
                // Values[1], and pairs are joined with U+001D. For example, ("Title","Song") and
                // ("Artist","Artist") give Title<1E>Song<1D>Artist<1E>Artist. The key is
                // nameof(m_selectedCsvColumns), so renaming the field changes the key and stored
                // selections are no longer found.
                string selectedColumns = string.Join(string.Format("{0}", '\u001D'), m_selectedCsvColumns.Select(c => string.Format("{0}{1}{2}", c.Values[0], '\u001E', c.Values[1])).ToArray());
                CSettings.SetValue(nameof(m_selectedCsvColumns), selectedColumns);

                // Settings are saved after the column string is set, so it is written together
                // with the rest.
                CSettings.SaveSettings();
            };

            //lic+update check
            CheckKeyFile(true);
            var sCheckUpdate = CSettings.GetValue("AutoCheckUpdate");
            // A missing or non-boolean value keeps the default checked state.
            if (!string.IsNullOrEmpty(sCheckUpdate) && bool.TryParse(sCheckUpdate, out var autoCheckUpdate)) m_menuItem_AutoCheckUpdate.Checked = autoCheckUpdate;
            // The handler is attached after the stored value is applied, so loading it does not
            // trigger a save. Each later toggle is saved immediately.
            m_menuItem_AutoCheckUpdate.CheckedChanged += (sender, e) => { CSettings.SetValue("AutoCheckUpdate", m_menuItem_AutoCheckUpdate.Checked); CSettings.SaveSettings(); };

            // Each Step is made current once and the form is translated under it. CurrentStep is
            // left at the last enum value until the Home handler below runs.
            foreach (Step step in Enum.GetValues(typeof(Step)))
            {
                CurrentStep = step;
                ControlHelper.Translate(this);
            }

            //Sonos
            ctrlBtnHome_Click(null, null);
            // Both handlers are called directly with null sender and args, so neither may use
            // them. A network scan starts while the form is still being constructed.
            ctrlBtnScan_Click(null, null);
        }
    }
}
