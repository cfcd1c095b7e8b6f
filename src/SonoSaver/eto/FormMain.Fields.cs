/*
 * Holds the shared state of the main Eto.Forms window as one part of the partial FormMain class.
 * It declares text and character constants, private fields for export types, encodings, Sonos data
 * sets and a list of Step objects, references to the window's layouts, inputs and buttons, and the
 * menu commands. Every part of FormMain sees these fields. The instance fields have no
 * initializers, so references start as null and value fields such as m_discoverTimeout and m_space
 * start at zero until assigned.
 */
using Eto.Drawing;
using Eto.Forms;
using SonoSaver.Base;
using System;
using System.Collections.Generic;

namespace SonoSaver.eto
{
    public partial class FormMain : Form
    {
        #region public members

        /// <summary>
        /// Public constants are compiled as literal values into any code that references them, so
        /// changing one needs that code rebuilt.
        /// </summary>
        public const string WEBSITE = "https://sonosaver.example/";
        private const string WEBSITE_IT2S = "https://itunes2spotify.example/";
        private const string WEBSITE_OBRINEX = "https://obrinex.example/";
        private const string VERSION_JS = "JS/Version.js";
        public const string EMAIL = "support@sonosaver.example";

        private const string PLAYLISTS_ID = "SQ:";
        private const string BACKUP_DEFAULT_FILENAME = "Sonos";

        private const string LOG_SEPARATOR = "--------------------------------------------------------------------";
        private const char ID_LOCATION_SEPARATOR = ';';

        #endregion

        #region private members

        /// <summary>
        /// Starts as DateTime.MinValue until a value is assigned.
        /// </summary>
        private DateTime m_lastLogDate;

        /// <summary>
        /// Maps a string key to an export writer. Dictionary.Add throws on a duplicate key, and the
        /// indexer throws on a missing key, while TryGetValue returns false instead.
        /// </summary>
        private Dictionary<string, Export2Text.Export2TextBase> m_exportTypes;
        private Dictionary<string, Data.Models.iEncodingInfo> m_encodings;
        private string m_backupExtension;
        private string m_renamePostfix;
        /// <summary>
        /// Lic is the only type for this field and is shown nowhere here, so nothing is implied
        /// about its contents.
        /// </summary>
        private Lic m_lic;

        private string m_sonosID;
        private int m_discoverTimeout;

        private List<Step> m_steps;
        /// <summary>
        /// Has the same table type as m_dataTableBackups but is a separate reference, so the two
        /// can hold different rows.
        /// </summary>
        private Data.DataSetSonos.PlaylistDataTable m_dataTablePlaylists;
        private Data.DataSetSonos m_dataSetSonos;
        /// <summary>
        /// A list of data sets kept alongside the single m_dataSetSonos, so several loaded sets can
        /// be held at once.
        /// </summary>
        private List<Data.DataSetSonos> m_dataSetsSonos;
        private Data.DataSetSonos.PlaylistDataTable m_dataTableBackups;

        private List<string> m_csvColumns;
        /// <summary>
        /// Holds GridItem objects, while m_csvColumns holds plain strings.
        /// </summary>
        private List<GridItem> m_selectedCsvColumns;
        private Step m_currentStep;
        private int m_space;
        #endregion

        #region Controls

        /// <summary>
        /// These control fields are plain references with no initializers, so each one is null
        /// until it is assigned.
        /// </summary>
        private StackLayout ctrlLayoutCsvOptions;
        private Label lblCsvRecordSeparator;
        private ComboBox ctrlCsvRecordSeparator;
        private CheckBox ctrlCheckCsvWriteHeaderRow;
        private Label lblCsvStringEnclosure;
        private ComboBox ctrlCsvStringEnclosure;
        private CheckBox ctrlCheckCsvEncloseStringsOnlyIfNecessary;
        private Label lblCsvEscapeString;
        private ComboBox ctrlCsvEscapeString;
        private ListBox ctrlColumns;
        private GroupBox ctrlGbColumnsSelected;
        private GridView ctrlColumnsSelected;
        private Button ctrlBtnColumnAdd;
        private Button ctrlBtnColumnRemove;
        private Button ctrlBtnColumnUp;
        private Button ctrlBtnColumnDown;
        private Button ctrlBtnStartExport;
        private CheckBox ctrlCheckExportOverwrite;
        private TextBox ctrlSpotifyURL;
        private CheckBox ctrlCheckConvertToSpotifyURL;
        private CheckBox ctrlCheckConvertToLocalPath;
        private TextBox ctrlDirectorySeparator;
        private Label lblDirectorySeparator;
        private DropDown ctrlNewline;
        private Label lblNewline;
        private DropDown ctrlEncoding;
        private Label lblEncoding;
        private DropDown ctrlExportType;
        private Label lblExportType;
        private FilePicker ctrlFilePickerExportFolder;
        private Label lblExportFolder;
        private StackLayout ctrlLayoutExportOptions;
        private Button ctrlBtnExport;
        private GroupBox ctrlGbITunesInfo;
        private LinkButton ctrlLinkBtnITunes2Spotify;
        private Button ctrlBtnRegister;
        private GroupBox ctrlGbUnregistered;
        private LinkButton ctrlLinkBtnName;
        private Label lblSonosID;
        private GroupBox ctrlGbRegistered;
        private Label lblSystems;
        private DropDown ctrlSystems;
        private DropDown ctrlZones;
        private Label lblRestoreNameModes;
        private DropDown ctrlRestoreNameModes;
        private TableLayout ctrlLayoutRestoreOptions;
        private TreeGridView ctrlBackupContent;
        private TableLayout ctrlLayoutRestoreSelection;
        private FilePicker ctrlFilePickerRestore;
        private TableLayout ctrlLayoutRestoreLocation;
        private TextBox ctrlInfo;
        private TextBox ctrlSonosID;
        private LinkButton ctrlLinkBtnConnected;
        private Label lblSonosSystems;
        private Button ctrlBtnScan;

        private Button ctrlBtnBackup;
        private Button ctrlBtnRestore;
        private Button ctrlBtnHome;
        private Button ctrlBtnNext;
        private Button ctrlBtnBack;
        private StackLayout ctrlLayoutNavigation;
        private StackLayout ctrlLayoutBody;
        private StackLayout ctrlLayoutHome;
        private TableLayout ctrlLayoutBackupSelection;
        private Button ctrlBtnReloadPlaylists;
        private TreeGridView ctrlPlaylists;
        private TableLayout ctrlLayoutBackupLocation;
        private FilePicker ctrlFilePickerBackup;
        private CheckBox ctrlCheckBackupAppend;
        private TextBox ctrlOverwriteWarning;
        private StackLayout ctrlLayoutProgress;
        private Button ctrlBtnStartBackup;
        private Button ctrlBtnStartRestore;
        private TextArea ctrlLog;
        private ProgressBar ctrlProgressBar;
        private CheckBox ctrlCheckAutoSaveLog;
        private Button ctrlBtnResetLog;
        private Button ctrlBtnSaveLog;
        private FilePicker ctrlFilePickerLogFolder;

        #endregion

        #region Commands
        /// <summary>
        /// Eto Command objects carry a handler and text that menus and buttons can share.
        /// </summary>
        private Command m_menuItem_About;
        private Command m_menuItem_Website;
        private Command m_menuItem_Feedback;
        private Command m_menuItem_CheckUpdate;
        /// <summary>
        /// A CheckMenuItem rather than a Command, so it carries its own Checked state.
        /// </summary>
        private CheckMenuItem m_menuItem_AutoCheckUpdate;
        #endregion
    }
}
