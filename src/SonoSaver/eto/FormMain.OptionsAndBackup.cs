/*
 * Runs the wizard's backup, restore-selection and CSV-column steps and the shared log tools.
 * Selection is kept in step between backup rows and their playlist rows, file paths are checked,
 * zones are listed and export columns are arranged. A backup starts on the UI thread and loads
 * each selected playlist's tracks in a BackgroundWorker, guarded by a UITimer that cancels the run
 * when a load stalls. On completion the dataset is written as XML with schema into a new or
 * appended zip file. The handlers share m_dataSetSonos, m_dataSetsSonos, m_dataTableBackups and
 * m_selectedCsvColumns, and many of them update the Next button according to CurrentStep.
 */
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SonoSaver.eto
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Pushes a backup row's Selected value down to every playlist row of the loaded dataset
        /// whose DataSetName equals the row Id. The reverse handler is detached during the loop so
        /// that each child change does not recompute the parent row and overwrite the value being
        /// applied. It is attached again after the tree reloads.
        /// </summary>
        private void Backups_PlaylistRowChanged(object sender, Data.DataSetSonos.PlaylistRowChangeEvent e)
        {
            // This is null when the dataset for that backup has not been loaded yet; only the Next
            // button is then updated.
            Data.DataSetSonos backupData = m_dataSetsSonos.Where(d => d.DataSetName == e.Row.Id).FirstOrDefault();

            if (backupData != null)
            {
                backupData.Playlist.PlaylistRowChanged -= RestorePlaylist_PlaylistRowChanged;
                foreach (var row in backupData.Playlist.Rows)
                    ((Data.DataSetSonos.PlaylistRow)row).Selected = e.Row.Selected;

                ctrlBackupContent.ReloadData();
                backupData.Playlist.PlaylistRowChanged += RestorePlaylist_PlaylistRowChanged;
            }
            // In the restore selection step, Next is enabled only while at least one playlist is
            // selected.
            if (CurrentStep == Step.Restore_Selection)
                ctrlBtnNext.Enabled = GetSelectedPlaylists(ctrlBackupContent).Count > 0;
        }

        /// <summary>
        /// Derives the backup row's three-state selection from its playlists. The changed row's
        /// table belongs to a dataset whose name is the backup Id. Example with 5 playlists: 5
        /// selected gives true; 0 selected gives false; 3 selected gives false first and is then
        /// set to null, which marks it as partly selected.
        /// </summary>
        private void RestorePlaylist_PlaylistRowChanged(object sender, Data.DataSetSonos.PlaylistRowChangeEvent e)
        {
            // Detached so that setting backupRow.Selected does not run Backups_PlaylistRowChanged,
            // which would push one value down to every playlist and lose the partial selection.
            m_dataTableBackups.PlaylistRowChanged -= Backups_PlaylistRowChanged;
            Data.DataSetSonos.PlaylistRow backupRow = m_dataTableBackups.FindById(e.Row.Table.DataSet.DataSetName);
            // Compute counts only the rows that match the filter, so this is the number of
            // selected playlists in the table.
            int selectedCount = (int)e.Row.Table.Compute("count(Selected)", "Selected = 1");
            backupRow.Selected = selectedCount == e.Row.Table.Rows.Count;
            if (!backupRow.Selected && selectedCount > 0)
                backupRow.SetSelectedNull();

            // Finds the top-level tree item holding this backup row and redraws only that item;
            // its children are not reloaded.
            TreeGridItem item = (TreeGridItem)((TreeGridItemCollection)ctrlBackupContent.DataStore).Where(i => ((GridItem)i).Values[0].Equals(backupRow)).FirstOrDefault();
            if (item != null)
                ctrlBackupContent.ReloadItem(item, false);
            m_dataTableBackups.PlaylistRowChanged += Backups_PlaylistRowChanged;
            if (CurrentStep == Step.Restore_Selection)
                ctrlBtnNext.Enabled = GetSelectedPlaylists(ctrlBackupContent).Count > 0;
        }

        /// <summary>
        /// Calls the append handler with null arguments so that the overwrite warning reflects the
        /// new path. In the location step, Next requires a non-blank path.
        /// </summary>
        private void ctrlFilePickerBackup_FilePathChanged(object sender, EventArgs e)
        {
            ctrlCheckBackupAppend_CheckedChanged(null, null);
            if (CurrentStep == Step.Backup_Location)
                ctrlBtnNext.Enabled = ctrlFilePickerBackup.FilePath.Trim().Length > 0;
        }

        /// <summary>
        /// When the typed path is an existing directory, the default backup file name and extension
        /// are appended. Example: an existing folder "D:\Backups" becomes "D:\Backups\" +
        /// BACKUP_DEFAULT_FILENAME + m_backupExtension.
        /// </summary>
        private void ctrlFilePickerBackup_LostFocus(object sender, EventArgs e)
        {
            if (Directory.Exists(ctrlFilePickerBackup.FilePath))
                // directory specified for backup filepath
                ctrlFilePickerBackup.FilePath = Path.Combine(ctrlFilePickerBackup.FilePath, BACKUP_DEFAULT_FILENAME + m_backupExtension);

            // Only on the WPF platform is a path without an extension given the backup extension.
            if (Platform.IsWpf && !Path.HasExtension(ctrlFilePickerBackup.FilePath))
                ctrlFilePickerBackup.FilePath = Path.ChangeExtension(ctrlFilePickerBackup.FilePath, m_backupExtension);
        }

        /// <summary>
        /// A user change (non-null sender) drops all loaded backup datasets, because they came from
        /// the previous file. Calls with a null sender keep them. Next also requires that the file
        /// exists.
        /// </summary>
        private void ctrlFilePickerRestore_FilePathChanged(object sender, EventArgs e)
        {
            if (sender != null)
                m_dataSetsSonos.Clear();

            if (CurrentStep == Step.Restore_Location)
                ctrlBtnNext.Enabled = ctrlFilePickerRestore.FilePath.Trim().Length > 0 && File.Exists(ctrlFilePickerRestore.FilePath);            
        }

        private void ctrlCheckBackupAppend_CheckedChanged(object sender, EventArgs e)
        {
            // The warning shows only when the user is not appending and the target file already
            // exists. The text is refreshed in every case.
            ctrlOverwriteWarning.Visible = !((bool)ctrlCheckBackupAppend.Checked) && File.Exists(ctrlFilePickerBackup.FilePath);
            ctrlOverwriteWarning.Text = string.Format(GetMessageText("msgBackupLocationWarning"), Path.GetFileName(ctrlFilePickerBackup.FilePath));
        }

        /// <summary>
        /// The parsed RestoreNameMode is kept in Tag for later reads; Enum.Parse throws if
        /// SelectedKey is not a member name. In the progress step the summary is redrawn to match.
        /// </summary>
        void ctrlRestoreNameModes_SelectedIndexChanged(object sender, EventArgs e)
        {
            ctrlRestoreNameModes.Tag = Enum.Parse(typeof(RestoreNameMode), ctrlRestoreNameModes.SelectedKey);
            if (CurrentStep == Step.Restore_Progress)
                OutputRestoreSummary();
        }

        /// <summary>
        /// Fills the zone list from the chosen system. Only members with a coordinator are listed;
        /// each is keyed by its coordinator's location and sorted by name. A null sender (a call
        /// from code) tries to keep the previous zone index, while a user change starts again from
        /// the first zone.
        /// </summary>
        private void ctrlSystems_SelectedValueChanged(object sender, EventArgs e)
        {
            if (ctrlSystems.SelectedIndex >= 0 && ctrlSystems.SelectedIndex < Sonos.Discovery.SonosSystems.Count)
            {
                // Captured before Clear, which resets the selection.
                int zoneIndex = sender == null ? ctrlZones.SelectedIndex : -1;

                ctrlZones.Items.Clear();
                var ordered = Sonos.Discovery.SonosSystems[ctrlSystems.SelectedIndex].Members.Where(i => i.Coordinator != null).Select(
                        i => new ListItem()
                        {
                            Key = i.Coordinator.Location,
                            Text = i.Name
                        }
                    ).OrderBy(i => i.Text);
                if (ordered != null)
                {
                    ctrlZones.Items.AddRange(ordered);
                    if (ctrlZones.Items.Count > 0)
                    {
                        if (zoneIndex >= 0)
                            ctrlZones.SelectedIndex = zoneIndex;
                        // Falls back to the first zone when nothing ends up selected.
                        if (ctrlZones.SelectedIndex < 0)
                            ctrlZones.SelectedIndex = 0;
                    }
                }

                if (CurrentStep == Step.Restore_Progress)
                    OutputRestoreSummary();
            }
        }

        private void ctrlColumns_SelectedValueChanged(object sender, EventArgs e)
        {
            ctrlBtnColumnAdd.Enabled = ctrlColumns.SelectedIndex >= 0;
        }

        /// <summary>
        /// Remove needs a selected row, Up needs one above row 0, and Down needs one above the last
        /// row. Example with 3 columns and row 2 selected: Remove and Up are enabled, Down is
        /// disabled. Next needs at least one column.
        /// </summary>
        private void ctrlColumnsSelected_SelectionChanged(object sender, EventArgs e)
        {
            ctrlBtnColumnRemove.Enabled = ctrlColumnsSelected.SelectedRow >= 0;
            ctrlBtnColumnUp.Enabled = ctrlColumnsSelected.SelectedRow > 0;
            ctrlBtnColumnDown.Enabled = ctrlColumnsSelected.SelectedRow >= 0 && ctrlColumnsSelected.SelectedRow < m_selectedCsvColumns.Count - 1;
            ctrlBtnNext.Enabled = m_selectedCsvColumns.Count > 0;
        }

        /// <summary>
        /// Values[0] holds the column name and Values[1] the caption; a caption edited to blank
        /// falls back to the column name.
        /// </summary>
        private void ctrlColumnsSelected_CellEdited(object sender, GridViewCellEventArgs e)
        {
            GridItem item = e.Item as GridItem;
            if (item != null && item.Values[1].ToString().Trim().Length == 0)
                item.Values[1] = item.Values[0];
        }

        private void ctrlColumns_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
                ctrlBtnColumnAdd_Click(sender, e);
        }

        /// <summary>
        /// Only a double-click on a non-editable cell removes the column, so double-clicking the
        /// editable caption cell still edits it.
        /// </summary>
        private void ctrlColumnsSelected_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                var cell = ctrlColumnsSelected.GetCellAt(e.Location);
                if (cell != null && cell.Column != null && !cell.Column.Editable)
                    ctrlBtnColumnRemove_Click(sender, e);
            }
        }

        /// <summary>
        /// Moves the chosen available column to the end of the selected list, with its caption set
        /// to its name. The available list keeps the same position selected, or the last item.
        /// Example: taking index 4 from 5 items leaves 4, so index 3 is selected.
        /// </summary>
        private void ctrlBtnColumnAdd_Click(object sender, EventArgs e)
        {
            if (ctrlColumns.SelectedIndex >= 0)
            {
                // Add column to column selection list
                int index = ctrlColumns.SelectedIndex;
                IListItem item = ctrlColumns.Items[ctrlColumns.SelectedIndex];
                ctrlColumns.Items.Remove(item);
                if (ctrlColumns.Items.Count > 0)
                    ctrlColumns.SelectedIndex = Math.Min(index, ctrlColumns.Items.Count - 1);
                m_selectedCsvColumns.Add(new GridItem(item.Text, item.Text));

                // Refresh grid
                ctrlColumnsSelected.DataStore = m_selectedCsvColumns;
                // Selects the newly added last row, which also runs the selection handler and
                // updates the buttons.
                ctrlColumnsSelected.SelectedRow = m_selectedCsvColumns.Count - 1;
            }
        }

        /// <summary>
        /// Removes the selected column and rebuilds the available list from m_csvColumns minus the
        /// columns still selected. Available columns therefore keep m_csvColumns order rather than
        /// removal order, and the removed column is selected there.
        /// </summary>
        private void ctrlBtnColumnRemove_Click(object sender, EventArgs e)
        {
            if (ctrlColumnsSelected.SelectedItem != null)
            {
                int index = ctrlColumnsSelected.SelectedRow;
                GridItem gridItem = (GridItem)ctrlColumnsSelected.SelectedItem;
                m_selectedCsvColumns.Remove(gridItem);

                // Refresh grid
                ctrlColumnsSelected.DataStore = m_selectedCsvColumns;
                if (m_selectedCsvColumns.Count > 0)
                    ctrlColumnsSelected.SelectedRow = Math.Min(index, m_selectedCsvColumns.Count - 1);

                // Add column to column selection list
                var selectedColumns = m_selectedCsvColumns.Select(g => g.Values[0].ToString()).ToList();
                var notSelectedColumns = m_csvColumns.Where(c => !selectedColumns.Contains(c)).ToList();
                ctrlColumns.Items.Clear();
                notSelectedColumns.ForEach(col => ctrlColumns.Items.Add(col));
                ctrlColumns.SelectedIndex = notSelectedColumns.IndexOf(gridItem.Values[0].ToString());
            }
        }

        /// <summary>
        /// Moves the row up by removing it and inserting it one position earlier, then keeps it
        /// selected at its new index.
        /// </summary>
        private void ctrlBtnColumnUp_Click(object sender, EventArgs e)
        {
            if (ctrlColumnsSelected.SelectedRow > 0)
            {
                int newIndex = ctrlColumnsSelected.SelectedRow - 1;
                GridItem gridItem = (GridItem)ctrlColumnsSelected.SelectedItem;
                m_selectedCsvColumns.Remove(gridItem);
                m_selectedCsvColumns.Insert(newIndex, gridItem);

                // Refresh grid
                ctrlColumnsSelected.DataStore = m_selectedCsvColumns;
                if (m_selectedCsvColumns.Count > 0)
                    ctrlColumnsSelected.SelectedRow = Math.Min(newIndex, m_selectedCsvColumns.Count - 1);
            }
        }

        /// <summary>
        /// Mirrors the Up button. The guard keeps newIndex at most equal to the shortened list's
        /// Count, so Insert stays valid, including a move to the end.
        /// </summary>
        private void ctrlBtnColumnDown_Click(object sender, EventArgs e)
        {
            if (ctrlColumnsSelected.SelectedRow >= 0 && ctrlColumnsSelected.SelectedRow < m_selectedCsvColumns.Count - 1)
            {
                int newIndex = ctrlColumnsSelected.SelectedRow + 1;
                GridItem gridItem = (GridItem)ctrlColumnsSelected.SelectedItem;
                m_selectedCsvColumns.Remove(gridItem);
                m_selectedCsvColumns.Insert(newIndex, gridItem);

                // Refresh grid
                ctrlColumnsSelected.DataStore = m_selectedCsvColumns;
                if (m_selectedCsvColumns.Count > 0)
                    ctrlColumnsSelected.SelectedRow = Math.Min(newIndex, m_selectedCsvColumns.Count - 1);
            }
        }

        /// <summary>
        /// The folder picker is enabled only while auto-save is on. When auto-save is switched on
        /// with an empty folder, the folder defaults to "Logs" next to the current step's backup or
        /// restore file, inside the export folder, or on the Desktop in other steps.
        /// </summary>
        private void ctrlCheckAutoSaveLog_CheckedChanged(object sender, EventArgs e)
        {
            ctrlFilePickerLogFolder.Enabled = ctrlCheckAutoSaveLog.Checked.Value;
            if (ctrlCheckAutoSaveLog.Checked.Value && ctrlFilePickerLogFolder.FilePath.Length == 0)
            {
                switch (CurrentStep)
                {
                    case Step.Backup_Progress:
                        ctrlFilePickerLogFolder.FilePath = Path.Combine(Path.GetDirectoryName(ctrlFilePickerBackup.FilePath), "Logs");
                        break;
                    case Step.Restore_Progress:
                        ctrlFilePickerLogFolder.FilePath = Path.Combine(Path.GetDirectoryName(ctrlFilePickerRestore.FilePath), "Logs");
                        break;
                    case Step.Export_Progress:
                        ctrlFilePickerLogFolder.FilePath = Path.Combine(ctrlFilePickerExportFolder.FilePath, "Logs");
                        break;
                    default:
                        ctrlFilePickerLogFolder.FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Logs");
                        break;
                }
            }
        }

        /// <summary>
        /// Resets the log by regenerating the current step's summary; it does nothing outside the
        /// three progress steps.
        /// </summary>
        private void ctrlBtnResetLog_Click(object sender, EventArgs e)
        {
            switch (CurrentStep)
            {
                case Step.Backup_Progress:
                    OutputBackupSummary();
                    break;
                case Step.Restore_Progress:
                    OutputRestoreSummary();
                    break;
                case Step.Export_Progress:
                    OutputExportSummary();
                    break;
            }
        }

        /// <summary>
        /// Offers the chosen log folder, or Desktop\Logs when none is set. Failure to create the
        /// folder is ignored and the dialog still opens. An info box appears only when SaveLog
        /// reports success.
        /// </summary>
        private void ctrlBtnSaveLog_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                var logFolderpath = ctrlFilePickerLogFolder.FilePath.Length > 0 ? ctrlFilePickerLogFolder.FilePath : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Logs");
                if (!Directory.Exists(logFolderpath))
                    try { Directory.CreateDirectory(logFolderpath); } catch { }

                dialog.Directory = new Uri(logFolderpath);
                dialog.FileName = GetLogFilename();

                if (dialog.ShowDialog(this) == DialogResult.Ok)
                    if (SaveLog(dialog.FileName))
                        SonoSaver.Base.iMessageBox.ShowInfo(string.Format(GetMessageText("msgLogSaved"), dialog.FileName));
            }
        }

        /// <summary>
        /// Clears earlier track data, locks navigation and sets the progress maximum to the number
        /// of selected playlists. The worker receives the timer as its argument. The timer runs
        /// only while one playlist's tracks are loading, so it measures a single stalled load, not
        /// the whole backup.
        /// </summary>
        private void ctrlBtnStartBackup_Click(object sender, EventArgs e)
        {
            Log(GetMessageText("msgBackupStarted"), true);

            m_dataSetSonos.PlaylistTrack.Clear();
            m_dataSetSonos.Track.Clear();
            ctrlLayoutNavigation.Enabled = ctrlBtnStartBackup.Enabled = ctrlBtnResetLog.Enabled = false;
            ctrlProgressBar.Value = 0;
            ctrlProgressBar.MaxValue = GetSelectedPlaylists(ctrlPlaylists).Count;
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                UITimer timer = new UITimer();
                timer.Interval = 20; // after 20 seconds
                // Timeout path: moves the current master zone to the end of Discovery.Zones and
                // saves the zone locations to the "Zones" setting, so that the next master zone is
                // a different one. It then logs the switch, cancels the worker and unlocks the
                // controls; the user must start the backup again.
                timer.Elapsed += (timer_sender, timer_e) =>
                    {
                        timer.Stop();

                        Sonos.Zone zone = Sonos.QueryDevice.GetMasterZones().FirstOrDefault();

                        Sonos.Discovery.Zones.Remove(zone);
                        Sonos.Discovery.Zones.Add(zone);
                        SonoSaver.Base.CSettings.SetValue("Zones", SonoSaver.Base.ControlHelper.ConvertToString(Sonos.Discovery.Zones.Select(z => z.Location).ToList()));

                        // Change master zone in order to try resolving timeout
                        zone = Sonos.QueryDevice.GetMasterZones().FirstOrDefault();
                        LogAddSeperator();
                        Log(string.Format(GetMessageText("msgLoadingTimeout"), ((UITimer)timer_sender).Interval), false);
                        // The logged location has "/xml/device_description.xml" removed so that
                        // only the device's base address appears.
                        Log(string.Format(GetMessageText("msgSwitchingZone"), zone.Name, zone.Location.Replace("/xml/device_description.xml", string.Empty)), true);

                        timer.Dispose();
                        worker.CancelAsync();
                        ctrlProgressBar.Value = 0;
                        ctrlLayoutNavigation.Enabled = ctrlBtnStartBackup.Enabled = ctrlBtnResetLog.Enabled = true;
                    };
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.ProgressChanged += Worker_ProgressChanged;
                worker.DoWork += BackupWorker_DoWork;
                worker.RunWorkerCompleted += BackupWorker_RunWorkerCompleted;
                worker.RunWorkerAsync(timer);
            }
        }
        /// <summary>
        /// Runs on the worker thread. Rebuilds the Playlist table from the selected rows and
        /// reports progress once per playlist, with the counter as the value. Timer Start, Stop and
        /// Dispose go through Application.Instance.Invoke so that they run on the UI thread. A
        /// failure is reported with progress -1 and the exception, and the loop moves to the next
        /// playlist.
        /// </summary>
        private void BackupWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var timer = (UITimer)e.Argument;
            BackgroundWorker worker = (BackgroundWorker)sender;
            var playlistRows = GetSelectedPlaylists(ctrlPlaylists);

            int playlistCounter = 0;
            m_dataSetSonos.Playlist.Clear();
            foreach (var row in playlistRows)
            {
                if (worker.CancellationPending)
                    break; // loading timeout: the timer's Elapsed handler has disposed the timer and ended the backup
                try
                {
                    string message = string.Format(GetMessageText("msgLoadingTracks"), row.Name);
                    worker.ReportProgress(++playlistCounter, message);

                    // ImportRow copies the row into the backup table; FindById then gets that copy
                    // so its tracks attach to it.
                    m_dataSetSonos.Playlist.ImportRow(row);
                    Data.DataSetSonos.PlaylistRow backupRow = m_dataSetSonos.Playlist.FindById(row.Id);
                    Application.Instance.Invoke(timer.Start);
                    int trackCounter = LoadTracksOfPlaylist(backupRow, worker);
                    Application.Instance.Invoke(timer.Stop);
                    // Playlists that loaded no tracks are left out of the backup and a note is
                    // logged.
                    if (trackCounter == 0)
                    {
                        m_dataSetSonos.Playlist.RemovePlaylistRow(backupRow);
                        message = string.Format(GetMessageText("msgEmptyPlaylistBackup"), row.Name);
                        worker.ReportProgress(playlistCounter, message);
                    }
                }
                catch (Exception ex)
                {
                    worker.ReportProgress(-1, ex);
                    continue;
                }
            }
            // After a timeout the result is marked cancelled and the timer is not disposed here,
            // because the timer's own handler already disposed it.
            e.Cancel = worker.CancellationPending;
            if (!e.Cancel)
                Application.Instance.Invoke(timer.Dispose);

        }
        /// <summary>
        /// Runs after the worker ends. A cancelled run returns at once. Otherwise an Info table is
        /// added to the dataset, the dataset is written as a time-stamped
        /// "yyyy-MM-dd--HH-mm-ss.xml" file with schema in a temp folder, and that file is added to
        /// the zip. Success or error, the finish message is logged and an automatic log save is
        /// tried.
        /// </summary>
        private void BackupWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                return; // loading timeout: logged and controls enabled again by the timer's Elapsed handler
            string info;
            try
            {
                LogAddSeperator();
                if (m_dataSetSonos.Playlist.Count == 0)
                {
                    info = GetMessageText("msgNoPlaylistsLeftToBackup");
                    ctrlInfo.Text = info;
                    Log(info);
                }
                else
                {
                    string fullPath = ctrlFilePickerBackup.FilePath;
                    info = string.Format(GetMessageText("msgWritingBackupFile"), fullPath);
                    ctrlInfo.Text = info;
                    Log(info);

                    // Make sure directory does exist
                    string dir = Path.GetDirectoryName(fullPath);
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);


                    // The temp folder is recreated empty so that CreateFromDirectory packs only
                    // this one XML file.
                    string path = Path.Combine(SonoSaver.Base.CSettings.FolderPath, "temp");
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                    Directory.CreateDirectory(path);

                    // Adding empty information element
                    DateTime now = DateTime.Now;
                    m_dataSetSonos.Info.Clear();
                    m_dataSetSonos.Info.AddInfoRow("SonosID", m_sonosID);
                    m_dataSetSonos.Info.AddInfoRow("Date", now);
                    m_dataSetSonos.Info.AddInfoRow("ApplicationName", SonoSaver.Base.Func.GetApplicationName());
                    m_dataSetSonos.Info.AddInfoRow("ApplicationVersion", SonoSaver.Base.Func.GetVersionString(System.Reflection.Assembly.GetExecutingAssembly()));
                    m_dataSetSonos.Info.AddInfoRow("Registered", CheckKeyFile(true));

                    // First write as xml
                    string xmlfilepath = Path.Combine(path, now.ToString("yyyy-MM-dd--HH-mm-ss") + ".xml");
                    m_dataSetSonos.WriteXml(xmlfilepath, XmlWriteMode.WriteSchema);

                    // Then zip it up
                    // http://stackoverflow.com/questions/16210145/how-to-zip-files-properly-in-c-sharp
                    if (File.Exists(fullPath))
                    {
                        // Without append, an existing file is deleted first, so the next check
                        // takes the branch that creates a new zip.
                        if (!ctrlCheckBackupAppend.Checked.Value)
                            File.Delete(fullPath);
                    }

                    if (File.Exists(fullPath))
                    {
                        // Append xml at existing zip
                        using (ZipArchive archive = ZipFile.Open(fullPath, System.IO.Compression.ZipArchiveMode.Update))
                            archive.CreateEntryFromFile(xmlfilepath, Path.GetFileName(xmlfilepath));
                    }
                    else
                    {
                        // Create new zip from directory path
                        ZipFile.CreateFromDirectory(path, fullPath);
                    }
                    Directory.Delete(path, true);
                    // If the file just written is the one chosen for restore (compared without
                    // regard to case), the loaded datasets are dropped so that they are read
                    // again.
                    if (fullPath.ToLower() == ctrlFilePickerRestore.FilePath.ToLower())
                        // Update of recently used restore path -> refresh datasets
                        m_dataSetsSonos.Clear();
                }
                info = GetMessageText("msgSuccess");
                ctrlInfo.Text = info;
            }
            catch (Exception ex)
            {
                info = string.Format(GetMessageText("msgError"), ex.Message);
                ctrlInfo.Text = info;
                LogAddSeperator();
                Log(info);
            }
            Log(GetMessageText("msgBackupFinished"));
            // SaveLog(null) saves the log only under its own conditions; the saved path is logged
            // only when it returns true.
            if (SaveLog(null))
            {
                string fullPath = Path.Combine(ctrlFilePickerLogFolder.FilePath, GetLogFilename());
                Log(string.Format(GetMessageText("msgLogSaved"), fullPath));
            }
            ctrlProgressBar.Value = 0;
            ctrlLayoutNavigation.Enabled = ctrlBtnStartBackup.Enabled = ctrlBtnResetLog.Enabled = true;
        }

        /// <summary>
        /// Runs on the UI thread. An exception in UserState is shown in an error box. Otherwise a
        /// non-negative value, which is a playlist count matching MaxValue, moves the progress bar.
        /// The message is then shown and logged; an empty message adds only a separator.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Exception exception = e.UserState as Exception;
            if (exception != null)
                SonoSaver.Base.iMessageBox.ShowError(exception);
            else
            {
                if (e.ProgressPercentage >= 0)
                    ctrlProgressBar.Value = e.ProgressPercentage;
            }
            string info = e.UserState.ToString();
            if (string.IsNullOrEmpty(info))
            {
                LogAddSeperator();
                return;
            }
            ctrlInfo.Text = info;
            Log(info, false);
        }
    }
}
