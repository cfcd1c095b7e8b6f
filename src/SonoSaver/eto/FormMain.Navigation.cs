/*
 * Drives the main window's step-by-step wizard for backup, restore and export, and the scan that
 * finds Sonos players before any of those actions can start. Each action button stores an ordered
 * step list in m_steps and sets CurrentStep, whose setter swaps the body layout, sets the
 * navigation buttons and shows the step's info text; Next and Back walk that same list. Scan runs
 * discovery and device queries on a BackgroundWorker, then enables the action buttons and may run
 * itself again in refresh mode. The playlist tree handlers toggle selection, keep each location's
 * parent row in step with its children and save the selection to settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Sonos;
using Eto.Drawing;
using Eto.Forms;
using SonoSaver.eto.Export2Text;
using SonoSaver.Base;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using SonoSaver.eto.Data;

namespace SonoSaver.eto
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Setting this rebuilds the whole page: the body is cleared, every step-specific button is
        /// hidden, and each case then adds back only its own layout and buttons. m_steps must
        /// already hold the chosen flow, because Next is judged by the new step's position in that
        /// list.
        /// </summary>
        private Step CurrentStep
        {
            get { return m_currentStep; }
            set
            {
                m_currentStep = value;

                ctrlLayoutBody.Items.Clear();
                ctrlBtnHome.Enabled = ctrlBtnBack.Enabled = true;
                // Next is disabled only on the last step of the current flow, for example
                // Backup_Progress at index 3 of the four backup steps; later cases may disable it
                // further.
                ctrlBtnNext.Enabled = m_steps.IndexOf(m_currentStep) < m_steps.Count - 1;
                ctrlBtnReloadPlaylists.Visible = ctrlLayoutRestoreOptions.Visible = ctrlBtnStartBackup.Visible =
                ctrlBtnStartRestore.Visible = ctrlBtnStartExport.Visible = false;
                // The ID is reset on every step change so that only Export_Selection uses the
                // export key. Playlist_PlaylistRowChanged stores the selection under a key built
                // from this ID, so backup and export keep separate saved selections.
                ctrlPlaylists.ID = "ctrlPlaylists";

                switch (m_currentStep)
                {
                    case Step.Home:
                        // The home page is the start of every flow, so Home, Back and Next are all
                        // turned off here.
                        ctrlBtnHome.Enabled = ctrlBtnBack.Enabled = ctrlBtnNext.Enabled = false;
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutHome, Expand = true });
                        ctrlInfo.Text = GetMessageText("msgChooseAction");
                        break;

                    case Step.Backup_Selection:
                        SetSelectedPlaylistsFromSettings();
                        ctrlBtnReloadPlaylists.Visible = true;
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutBackupSelection, Expand = true });
                        // Next stays off until at least one playlist is ticked;
                        // Playlist_PlaylistRowChanged updates it again as the ticks change.
                        ctrlBtnNext.Enabled = GetSelectedPlaylists(ctrlPlaylists).Count > 0;
                        ctrlInfo.Text = GetMessageText("msgBackupSelection");
                        break;

                    case Step.Backup_Location:
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutBackupLocation, Expand = true });
                        ctrlInfo.Text = GetMessageText("msgBackupSelectLocation");
                        break;

                    case Step.Backup_Progress:
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutProgress, Expand = true });
                        ctrlBtnStartBackup.Visible = true;
                        ctrlInfo.Text = GetMessageText("msgBackupReady");
                        OutputBackupSummary();
                        break;

                    case Step.Restore_Location:
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutRestoreLocation, Expand = true });
                        ctrlInfo.Text = GetMessageText("msgRestoreLocation");
                        // Runs the path-changed handler once for the path already in the picker,
                        // as if the user had just picked it, so the page matches a path chosen on
                        // an earlier visit.
                        ctrlFilePickerRestore_FilePathChanged(null, null);
                        break;
                       
                    case Step.Restore_Selection:
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutRestoreSelection, Expand = true });
                        ctrlInfo.Text = GetMessageText("msgRestoreSelection");

                        // The backup file is read only while no data set is loaded, so moving back
                        // and forth between the restore steps does not read it again; a zone
                        // rescan clears the data sets and forces a fresh load.
                        if (m_dataSetsSonos.Count == 0)
                        {
                            LoadBackupFile();
                        }
                        break;

                    case Step.Restore_Progress:
                        ctrlLayoutRestoreOptions.Visible = true;
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutProgress, Expand = true });
                        ctrlBtnStartRestore.Visible = true;
                        ctrlInfo.Text = GetMessageText("msgRestoreReady");

                        // Picks the first zone when zones exist and none is selected, so the
                        // restore summary always has a target to show.
                        if (ctrlZones.Items.Count > 0 && ctrlZones.SelectedIndex < 0)
                        {
                            ctrlZones.SelectedIndex = 0;
                        }
                        OutputRestoreSummary();
                        break;

                    case Step.Export_Selection:
                        ctrlPlaylists.ID = "ctrlPlaylistsExport";
                        SetSelectedPlaylistsFromSettings();
                        ctrlBtnReloadPlaylists.Visible = true;
                        // The export selection reuses the backup selection layout and playlist
                        // tree; only the ID above and the info text differ.
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutBackupSelection, Expand = true });
                        ctrlBtnNext.Enabled = GetSelectedPlaylists(ctrlPlaylists).Count > 0;
                        ctrlInfo.Text = GetMessageText("msgExportSelection");
                        break;
                        
                    case Step.Export_Options:
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutExportOptions, Expand = true });
                        ctrlBtnNext.Enabled = GetSelectedPlaylists(ctrlPlaylists).Count > 0;
                        ctrlInfo.Text = GetMessageText("msgExportOptions");
                        break;
                        
                    case Step.Export_OptionsCsv:
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutCsvOptions, Expand = true });
                        // Both column-list handlers are run once with no sender so the CSV page
                        // reflects the lists as they stand on entry.
                        ctrlColumns_SelectedValueChanged(null, null);
                        ctrlColumnsSelected_SelectionChanged(null, null);
                        ctrlInfo.Text = GetMessageText("msgExportOptionsCSV");
                        break;

                    case Step.Export_Progress:
                        ctrlLayoutBody.Items.Add(new StackLayoutItem { Control = ctrlLayoutProgress, Expand = true });
                        ctrlBtnStartExport.Visible = true;
                        ctrlInfo.Text = GetMessageText("msgExportReady");
                        OutputExportSummary();
                        break;
                }
            }
        }

        /// <summary>
        /// After the add-zone dialog is confirmed, all loaded data and the system list are dropped
        /// and the action buttons are locked until the new scan completes.
        /// </summary>
        private void ctrlLinkBtnConnected_Click(object sender, EventArgs e)
        {
            using (DialogAddZone dlg = new DialogAddZone())
            {
                if (dlg.ShowDialog(this) == DialogResult.Ok)
                {
                    lblSonosSystems.Text = GetMessageText("msgGetZoneAttributes");
                    m_dataSetsSonos.Clear();

                    ctrlSystems.Items.Clear();
                    ctrlBtnBackup.Enabled = ctrlBtnRestore.Enabled = ctrlBtnExport.Enabled = ctrlBtnRegister.Enabled = false;
                    Scan();
                }
            }
        }

        private void ctrlBtnScan_Click(object sender, EventArgs e)
        {
            Scan();
        }

        /// <summary>
        /// With refreshMode false this is the visible scan: it updates the info text, loads the ID
        /// and playlists, and restores saved control settings. With refreshMode true it runs
        /// quietly and only rebuilds the system list when the number of systems has changed.
        /// </summary>
        private void Scan(bool refreshMode = false)
        {
            if (!refreshMode)
            {
                // The scan and add-zone buttons stay disabled until the completed handler turns
                // them back on.
                ctrlBtnScan.Enabled = ctrlLinkBtnConnected.Enabled = false;
            }
            // Set by the worker when the saved zone list still matches after querying; the
            // completed handler then starts a second, refresh-mode scan.
            bool doRefresh = false;

            using (BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true })
            {
                worker.DoWork += (doWork_sender, doWork_e) =>
                {
                    try
                    {
                        string zonesSetting = CSettings.GetValue("Zones");
                        int discoverCount = 0;
                        // On a normal scan with zones saved in settings, network discovery is
                        // skipped and Discovery.Zones is seeded with the saved locations, adding
                        // each location only once; discoverCount remembers how many there were
                        // before querying.
                        if (!refreshMode && !string.IsNullOrEmpty(zonesSetting))
                        {
                            foreach (string zone in (List<string>)ControlHelper.ConvertToType(zonesSetting, typeof(List<string>)))
                            {
                                if (Discovery.Zones.Where(z => z.Location.Equals(zone)).FirstOrDefault() == null)
                                {
                                    Discovery.Zones.Add(new Zone(zone, string.Empty));
                                }
                            }
                            discoverCount = Discovery.Zones.Count;
                        }
                        else
                        {
                            ReportProgress(worker, GetMessageText("msgDiscoverSonos"));
                            // the address the search is sent to, the SSDP multicast address unless Settings.xml names another
                            Discovery.BroadcastIP = CSettings.GetValue("DiscoveryAddress") ?? Discovery.BroadcastIP;
                            CSettings.SetValue("DiscoveryAddress", Discovery.BroadcastIP);
                            // m_discoverTimeout is raised by 10 after each visible scan that finds
                            // nothing, so every retry waits longer.
                            Discovery.Discover(m_discoverTimeout);

                            if (Discovery.Zones.Count == 0)
                            {
                                if (!refreshMode)
                                {
                                    ReportProgress(worker, GetMessageText("msgSonosNotFound"));
                                    m_discoverTimeout += 10;
                                }
                                // Returning here still runs the completed handler, which then
                                // shows no connection and leaves the scan button visible.
                                return;
                            }
                        }

                        ReportProgress(worker, GetMessageText("msgGetZoneAttributes"));
                        QueryDevice.QueryZoneAttributes(true, 10000);
                        // If no zone answers the attribute query, the saved list is cleared so the
                        // next scan falls back to network discovery.
                        if (Discovery.Zones.Count == 0)
                        {
                            CSettings.SetValue("Zones", string.Empty);
                            ReportProgress(worker, GetMessageText("msgSonosNotFound"));
                            return;
                        }
                        // A change in count, for example three saved zones of which only two
                        // remain, rewrites the saved locations. An unchanged count sets doRefresh,
                        // so a refresh scan checks the network for zones that are not in the saved
                        // list. In refresh mode discoverCount is 0, so the list is always saved
                        // and doRefresh stays false, which stops the refresh from repeating.
                        if (discoverCount != Discovery.Zones.Count)
                        {
                            CSettings.SetValue("Zones", ControlHelper.ConvertToString(Discovery.Zones.Select(z => z.Location).ToList()));
                        }
                        else
                        {
                            doRefresh = true;
                        }

                        ReportProgress(worker, GetMessageText("msgGetZoneMasters"));
                        QueryDevice.FindMasters(true);
                        ReportProgress(worker, GetMessageText("msgGetZoneDetails"));
                        QueryDevice.QueryZonePlayerXml(true);

                        QueryDevice.FindSystems();
                        // The customer ID and the playlists are read only on the visible scan; a
                        // refresh only updates zones and systems.
                        if (!refreshMode)
                        {
                            ReportProgress(worker, GetMessageText("msgGetSonosID"));
                            m_sonosID = QueryDevice.GetSystemProperty("R_CustomerID");
                            ReportProgress(worker, GetMessageText("msgLoadPlaylists"));
                            QueryDevice.GetPlaylists();
                            worker.ReportProgress(100, GetMessageText("msgChooseAction"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the steps above is shown as an error message, and the
                        // completed handler still runs afterwards.
                        ReportProgress(worker, string.Format(GetMessageText("msgError"), ex.Message));
                    }
                };

                worker.ProgressChanged += (progressChanged_sender, progressChanged_e) =>
                {
                    if (!refreshMode)
                    {
                        ctrlInfo.Text = progressChanged_e.UserState.ToString();
                    }
                };

                worker.RunWorkerCompleted += (runWorkerCompleted_sender, runWorkerCompleted_e) =>
                {
                    if (!refreshMode && Discovery.SonosSystems.Count == 0)
                    {
                        lblSonosSystems.Text = GetMessageText("msgNoConnection");
                    }

                    if (!refreshMode && !string.IsNullOrEmpty(m_sonosID))
                    {
                        if (Discovery.SonosSystems.Count > 0)
                        {
                            // Each system is listed on its own line as its name followed by the
                            // host part of its Location URI in brackets.
                            lblSonosSystems.Text = string.Join(Environment.NewLine, (Discovery.SonosSystems.Select(s => s.Name + " (" + new Uri(s.Location).Host + ")")));
                        }
                        ctrlSonosID.Text = string.Format(GetMessageText("msgSonosID"), m_sonosID);
                        // The key file is checked only once a customer ID has been read, since
                        // registration depends on that ID.
                        CheckKeyFile(false);
                    }

                    // The list is rebuilt only when the number of systems differs. The change
                    // handler is detached during the rebuild so that clearing, adding and
                    // restoring the saved choice do not fire it halfway through.
                    if (ctrlSystems.Items.Count != Discovery.SonosSystems.Count)
                    {
                        ctrlSystems.SelectedValueChanged -= ctrlSystems_SelectedValueChanged;

                        ctrlSystems.Items.Clear();
                        IEnumerable<ListItem> dsSource = Discovery.SonosSystems.Select(i => new ListItem { Key = i.Location, Text = i.Name });
                        ctrlSystems.Items.AddRange(dsSource);
                        lblSystems.Visible = ctrlSystems.Visible = Discovery.SonosSystems.Count > 1;

                        if (!refreshMode)
                        {
                            CSettings.RegisterControl(ctrlSystems, this);
                            CSettings.ApplySettingsToControl(ctrlSystems, this);
                        }
                        // Falls back to the first system when no saved choice matched.
                        if (ctrlSystems.SelectedIndex < 0)
                        {
                            ctrlSystems.SelectedIndex = 0;
                        }
                        ctrlSystems.SelectedValueChanged += ctrlSystems_SelectedValueChanged;
                    }

                    // Called directly in every case, so the rest of the window follows the current
                    // system even when the list was left unchanged.
                    ctrlSystems_SelectedValueChanged(null, null);

                    if (!refreshMode)
                    {
                        CSettings.RegisterControl(ctrlZones, this);
                        CSettings.ApplySettingsToControl(ctrlZones, this);
                        ctrlBtnScan.Enabled = ctrlLinkBtnConnected.Enabled = true;
                        // The action buttons are enabled only when at least one zone is known;
                        // otherwise the scan button is shown and focused for a retry.
                        if (Discovery.Zones.Count > 0)
                        {
                            LoadPlaylists();
                            ctrlBtnScan.Visible = false;
                            ctrlBtnBackup.Enabled = ctrlBtnRestore.Enabled = ctrlBtnExport.Enabled = ctrlBtnRegister.Enabled = true;
                        }
                        else
                        {
                            ctrlBtnScan.Visible = true;
                            ctrlBtnScan.Focus();
                        }

                        if (!refreshMode && m_menuItem_AutoCheckUpdate.Checked)
                        {
                            // When the automatic update check returns false, the pending refresh
                            // scan is dropped.
                            if (!CheckForUpdate(false))
                            {
                                doRefresh = false;
                            }
                        }

                        if (doRefresh)
                        {
                            Scan(true);
                        }
                    }
                };
                worker.RunWorkerAsync();
            }
        }

        private void ctrlBtnRegister_Click(object sender, EventArgs e)
        {
            using (DialogRegister dlg = new DialogRegister(m_lic, m_sonosID))
            {
                if (dlg.ShowDialog(this) == DialogResult.Ok)
                {
                    // The key is accepted only if its Sonos ID list contains this system's ID,
                    // ignoring case. Only then is it written to the settings, saved and applied.
                    if (m_lic.SonosIDs.Contains(m_sonosID, StringComparer.InvariantCultureIgnoreCase))
                    {
                        CSettings.SetValue("KeyFile", m_lic.KeyStr);
                        CSettings.SaveSettings();

                        CheckKeyFile(true);

                        iMessageBox.ShowInfo(string.Format(GetMessageText("msgKeyApplied"), m_lic.UserName, m_lic.SonosID));
                    }
                    else
                    {
                        iMessageBox.Show(string.Format(GetMessageText("msgInvalidSonosID"), m_sonosID, m_lic.SonosID));
                    }
                }
            }
        }

        private void ctrlLinkBtnName_Click(object sender, EventArgs e)
        {
            using (DialogRegisterInfo dlg = new DialogRegisterInfo(m_lic))
            {
                if (dlg.ShowDialog(this) == DialogResult.Ok)
                {
                    Unregister();
                }
            }
        }

        private void ctrlBtnBackup_Click(object sender, EventArgs e)
        {
            // Index 0 is always Home, so each flow starts at index 1, and pressing Back on the
            // first step of a flow returns home.
            m_steps = new List<Step> { Step.Home, Step.Backup_Selection, Step.Backup_Location, Step.Backup_Progress };
            CurrentStep = m_steps[1];
        }
        
        private void ctrlBtnRestore_Click(object sender, EventArgs e)
        {
            m_steps = new List<Step> { Step.Home, Step.Restore_Location, Step.Restore_Selection, Step.Restore_Progress };
            CurrentStep = m_steps[1];
        }

        private void ctrlBtnExport_Click(object sender, EventArgs e)
        {
            m_steps = new List<Step> { Step.Home, Step.Export_Selection, Step.Export_Options, Step.Export_OptionsCsv, Step.Export_Progress };
            CurrentStep = m_steps[1];
        }

        private void ctrlBtnHome_Click(object sender, EventArgs e)
        {
            CurrentStep = Step.Home;
        }

        private void ctrlBtnNext_Click(object sender, EventArgs e)
        {
            // When the next step is the CSV options page and the chosen export type is not CSV,
            // that page is skipped. For example, in the export flow, from Export_Options at index
            // 2 the index is raised to 3 and Export_Progress at index 4 is shown.
            int index = m_steps.IndexOf(CurrentStep);
            if (index < m_steps.Count - 1)
            {
                if (m_steps[index + 1] == Step.Export_OptionsCsv && !(m_exportTypes[ctrlExportType.SelectedKey] is Export2TextCSV))
                {
                    index++;
                }
                CurrentStep = m_steps[index + 1];
            }
        }

        private void ctrlBtnBack_Click(object sender, EventArgs e)
        {
            // Mirrors Next: from Export_Progress at index 4 with a non-CSV export type,
            // Export_OptionsCsv at index 3 is skipped and Export_Options at index 2 is shown.
            int index = m_steps.IndexOf(CurrentStep);
            if (index > 0)
            {
                if (m_steps[index - 1] == Step.Export_OptionsCsv && !(m_exportTypes[ctrlExportType.SelectedKey] is Export2TextCSV))
                {
                    index--;
                }
                CurrentStep = m_steps[index - 1];
            }
        }

        private void ctrlBtnReloadPlaylists_Click(object sender, EventArgs e)
        {
            // The button and the tree stay disabled while the playlists are read in the
            // background, so the list cannot be edited while it is being replaced.
            ctrlBtnReloadPlaylists.Enabled = ctrlPlaylists.Enabled = false;
            ctrlInfo.Text = GetMessageText("msgReloadPlaylists");

            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.DoWork += (doWork_sender, doWork_e) =>
                {
                    QueryDevice.GetPlaylists();
                };
                worker.RunWorkerCompleted += (runWorkerCompleted_sender, runWorkerCompleted_e) =>
                {
                    LoadPlaylists();
                    // An exception thrown in DoWork arrives here as Error, so a failure shows the
                    // error text instead of the step's message, and the controls are enabled again
                    // in both cases.
                    ctrlInfo.Text = runWorkerCompleted_e.Error != null ? string.Format(GetMessageText("msgError"), runWorkerCompleted_e.Error.Message)
                        : GetMessageText(CurrentStep == Step.Export_Selection ? "msgExportSelection" : "msgBackupSelection");
                    ctrlBtnReloadPlaylists.Enabled = ctrlPlaylists.Enabled = true;
                };
                worker.RunWorkerAsync();
            }
        }

        private void ctrlTreeGridView_CellDoubleClick(object sender, GridCellMouseEventArgs e)
        {
            // Only double clicks on the Name column toggle the tick. A row whose Selected is null,
            // as a partly ticked parent is, becomes ticked.
            if (e.GridColumn != null && e.GridColumn.ID == "Name")
            {
                TreeGridItem item = (TreeGridItem)e.Item;
                DataSetSonos.PlaylistRow row = (DataSetSonos.PlaylistRow)item.GetValue(0);
                row.Selected = row.IsSelectedNull() || !row.Selected;

                TreeGridView view = (TreeGridView)sender;
                // The row index is saved before ReloadItem and assigned back after it, so the
                // highlight stays on the same row.
                int currentRow = view.SelectedRow;
                view.ReloadItem(item);
                view.SelectedRow = currentRow;
            }
        }

        private void ctrlTreeGridView_KeyDown(object sender, KeyEventArgs e)
        {
            TreeGridView view = (TreeGridView)sender;
            switch (e.Key)
            {
                case Keys.Left: // collapse
                    // On WPF, Left and Right expand and collapse the selected node here, and the
                    // key is marked as handled. On other platforms the key is left to the control.
                    if (Platform.IsWpf && view.SelectedItem != null && view.SelectedItem.Expandable && view.SelectedItem.Expanded)
                    {
                        view.SelectedItem.Expanded = false;
                        view.ReloadItem(view.SelectedItem, true);
                        e.Handled = true;
                        return;
                    }
                    break;
                case Keys.Right: // expand
                    if (Platform.IsWpf && view.SelectedItem != null && view.SelectedItem.Expandable && !view.SelectedItem.Expanded)
                    {
                        view.SelectedItem.Expanded = true;
                        view.ReloadItem(view.SelectedItem, true);
                        e.Handled = true;
                    }
                    break;
                case Keys.Space:
                case Keys.Enter:
                    if (view.SelectedItem is TreeGridItem item)
                    {
                        DataSetSonos.PlaylistRow row = (DataSetSonos.PlaylistRow)item.GetValue(0);
                        row.Selected = row.IsSelectedNull() || !row.Selected;

                        int currentRow = view.SelectedRow;
                        view.ReloadItem(item);
                        view.SelectedRow = currentRow;

                        // On Mac, Enter also moves the highlight down one row so several playlists
                        // can be ticked in a row. If the move leaves no row selected, the row just
                        // toggled is selected again.
                        if (Platform.IsMac && e.Key == Keys.Enter)
                        {
                            //scroll to next item
                            view.SelectedRow++;

                            // restore if last one failed
                            if (view.SelectedRow < 0)
                            {
                                view.SelectedRow = currentRow;
                            }

                            e.Handled = true;
                        }
                    }
                    break;
            }
        }

        private void ctrlTreeGridView_SizeChanged(object sender, EventArgs e)
        {
            if (Platform.IsWpf)
            {
                TreeGridView view = (TreeGridView)sender;
                int countFullTree = GetTreeGridItemsRecursive((TreeGridItemCollection)view.DataStore, true).Count;
                // Assumes 18 pixels per row: when every row fits in the height, no space is kept
                // for a vertical scroll bar; otherwise 18 pixels are kept. For example, with a
                // width of 400, a first column 30 wide and 10 rows, the second column gets 368;
                // with 30 rows it gets 350.
                int vscroll = view.Height - 1 > countFullTree * 18 ? 0 : 18;
                view.Columns[1].Width = view.Width - view.Columns[0].Width - vscroll - 2;
            }
        }

        private void Playlist_PlaylistRowChanged(object sender, DataSetSonos.PlaylistRowChangeEvent e)
        {
            // The handler is detached while it updates other rows, because setting Selected on
            // those rows would otherwise raise it again for each one.
            m_dataTablePlaylists.PlaylistRowChanged -= Playlist_PlaylistRowChanged;
            string[] idParts = e.Row.Id.Split(ID_LOCATION_SEPARATOR);
            // A row ID that does not split into exactly two parts has no location, and its parent
            // is looked up with an empty location.
            string location = idParts.Length == 2 ? idParts[1] : string.Empty;

            DataSetSonos.PlaylistRow plRow = m_dataTablePlaylists.FindById(BuildPlaylistID(PLAYLISTS_ID, location));
            // When the changed row is a location's parent, its state is copied to every row whose
            // ID ends with that location. For any other row, the parent is recomputed instead.
            if (plRow == e.Row)
            {
                foreach (DataSetSonos.PlaylistRow row in e.Row.Table.Rows)
                {
                    if (row != e.Row && row.Id.EndsWith(location))
                    {
                        row.Selected = e.Row.Selected;
                    }
                }
                ctrlPlaylists.ReloadData();
            }
            else
            {
                List<DataSetSonos.PlaylistRow> selected = GetSelectedPlaylists(ctrlPlaylists);
                if (!string.IsNullOrEmpty(location))
                {
                    selected = selected.Where(r => r.Id.EndsWith(location)).ToList();
                }
                int count = selected.Count;
                // The parent is ticked when all of its location's playlists are ticked, unticked
                // when none are, and null when only some are. For example, 2 of 5 ticked gives a
                // count of 2, not 5, so the parent becomes null.
                plRow.Selected = count == GetPlaylists(location).Count;
                if (!plRow.Selected && count > 0)
                {
                    plRow.SetSelectedNull();
                }
                // Only the parent's tree item is reloaded, found by comparing its first value with
                // the parent row; if no item matches, nothing is reloaded.
                TreeGridItem item = (TreeGridItem)((TreeGridItemCollection)ctrlPlaylists.DataStore)
                                        .Where(i => ((TreeGridItem)i).Values[0].Equals(plRow))
                                        .FirstOrDefault();
                if (item != null)
                {
                    ctrlPlaylists.ReloadItem(item, false);
                }
            }
            m_dataTablePlaylists.PlaylistRowChanged += Playlist_PlaylistRowChanged;

            List<DataSetSonos.PlaylistRow> selectedPl = GetSelectedPlaylists(ctrlPlaylists);
            // After every change the IDs of all ticked playlists are saved under the form ID
            // joined to the tree's current ID.
            CSettings.SetValue(ID + "_" + ctrlPlaylists.ID, ControlHelper.ConvertToString(selectedPl.Select(r => r.Id).ToList()));
            // Next is updated only on the two selection steps, where at least one ticked playlist
            // is needed to continue.
            if (CurrentStep == Step.Backup_Selection || CurrentStep == Step.Export_Selection)
            {
                ctrlBtnNext.Enabled = selectedPl.Count > 0;
            }
        }
    }
}
