/*
 * Builds the text shown in the form's log box and handles a few form-level tasks around it:
 * restore naming, license reset, update checks, saving the log, and gathering export options. The
 * three summary methods follow the same order: clear the log, add a separator and a version line,
 * then log one large message built from the current control values. That message is followed by an
 * unregistered notice whenever CheckKeyFile(true) fails. Log stamps every entry with the time and
 * stores it in m_lastLogDate. GetLogFilename reads that value, so an automatically saved log is
 * named after its most recent entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;
using SonoSaver.Base;
using SonoSaver.eto.Export2Text;
using Sonos;
using static Sonos.Discovery;

namespace SonoSaver.eto
{
    public partial class FormMain : Form
    {
        private string GetPlaylistRestoreName(Data.DataSetSonos.PlaylistRow row)
        {
            // Starts from the backup's own playlist name, and suffixes are added to it below.
            string ret = row.Name;
            // Device playlist names are compared exactly and case-sensitively, across all systems
            // QueryDevice knows of.
            bool existing = QueryDevice.Playlists.Select(p => p.Name).ToList().Contains(ret);
            // Counts the selected backup rows that have this same name. A count above one means
            // two backups in the selection hold playlists with the same name.
            int duplicates = GetSelectedPlaylists(ctrlBackupContent).Where(r => r.Name.Equals(ret)).Count();

            // The backup's name is added in two cases: the name already exists and the mode is
            // PostfixOnNew, or several selected rows share the name. For example, two selected
            // "Party" rows from different backup files each get their own backup name appended,
            // whatever the mode.
            if (existing && (RestoreNameMode)ctrlRestoreNameModes.Tag == RestoreNameMode.PostfixOnNew || duplicates > 1)
            {
                // The row's DataSetName serves as the backup's id, which is looked up in
                // m_dataTableBackups to get a display name.
                ret += " (" + m_dataTableBackups.FindById(row.Table.DataSet.DataSetName).Name + ")";
            }

            // Without a SonosID, or when m_sonosID is not among the license's SonosIDs (compared
            // case-insensitively), every restored name also gets the unregistered marker.
            if (string.IsNullOrEmpty(m_lic.SonosID) || !m_lic.SonosIDs.Contains(m_sonosID, StringComparer.InvariantCultureIgnoreCase))
            {
                ret += " (" + GetMessageText("msgUnregistered") + ")";
            }

            return ret;
        }

        private void Unregister()
        {
            // Replaces the license with an empty Lic and clears the stored key path before saving.
            // CheckKeyFile(true) then re-evaluates the form against the now missing key.
            m_lic = new Lic();
            CSettings.SetValue("KeyFile", string.Empty);
            CSettings.SaveSettings();
            CheckKeyFile(true);

            iMessageBox.ShowInfo(GetMessageText("msgKeyRemoved"));
        }

        private void OutputBackupSummary()
        {
            ClearLog();
            LogAddSeperator();
            Log(Func.GetApplicationName() + " " + Func.GetVersionString(Assembly.GetExecutingAssembly()), false);
            // Only the first master zone is reported. With none, masterZone is null, and the ?.
            // operators below leave empty text in the zone line instead of throwing.
            var masterZone = QueryDevice.GetMasterZones().FirstOrDefault();

            // Every list entry goes on its own line, prefixed with "- ".
            string seperator = Environment.NewLine + "- ";
            string msg = GetMessageText("msgBackupSummary") + Environment.NewLine + 
                LOG_SEPARATOR + Environment.NewLine + 
                GetMessageText("msgSelectedPlaylists") + seperator +
                string.Join(seperator, GetSelectedPlaylists(ctrlPlaylists).Select(p => p.Name).ToList()) + Environment.NewLine +
                GetMessageText("msgBackupLocation") + " " + ctrlFilePickerBackup.FilePath + Environment.NewLine +
                ctrlCheckBackupAppend.Text + ": " + GetMessageText(ctrlCheckBackupAppend.Checked.Value ? "msgYes" : "msgNo") + Environment.NewLine +
                GetMessageText("msgBackupZone") + " " + masterZone?.Name + " (" +
                masterZone?.Location.Replace("/xml/device_description.xml", string.Empty) + ")";

            Log(msg, true);

            if (!CheckKeyFile(true))
            {
                Log(GetMessageText("msgUnregisteredVersion"), true);
            }

            // The overwrite warning is repeated in the log only while the form is showing it.
            if (ctrlOverwriteWarning.Visible)
            {
                Log(ctrlOverwriteWarning.Text, true);
            }
        }

        private void OutputRestoreSummary()
        {
            // The selected index picks the display text for the mode. The enum stored in Tag is
            // what decides the rename behaviour further down.
            int restoreMode = ctrlRestoreNameModes.SelectedIndex;
            ClearLog();
            LogAddSeperator();
            Log(Func.GetApplicationName() + " " + Func.GetVersionString(Assembly.GetExecutingAssembly()), false);

            string seperator = Environment.NewLine + "- ";
            string msg = GetMessageText("msgRestoreSummary") + Environment.NewLine + 
                LOG_SEPARATOR + Environment.NewLine +
                GetMessageText("msgRestoreFromFile") + " " + ctrlFilePickerRestore.FilePath +
                (SonosSystems.Count > 1 ? string.Format("{0}{1} {2}", Environment.NewLine, lblSystems.Text, ctrlSystems.SelectedValue) : string.Empty) +
                string.Format("{0}{1} {2}.", Environment.NewLine, lblRestoreNameModes.Text, ctrlRestoreNameModes.Items[restoreMode]);

            List<Data.DataSetSonos.PlaylistRow> selectedPlaylists = GetSelectedPlaylists(ctrlBackupContent);
            // The heading switches between singular and plural text based on the number of
            // selected playlists.
            msg += Environment.NewLine + GetMessageText(selectedPlaylists.Count > 1 ? "msgRestoreSelectedPlaylists" : "msgRestoreSelectedPlaylist") + seperator +
                string.Join(seperator, selectedPlaylists.Select(p => GetPlaylistRestoreName(p)).ToList());

            // Playlist Rename warnings
            if ((RestoreNameMode)ctrlRestoreNameModes.Tag == RestoreNameMode.RenameExisting)
            {
                // These are the names the restore will actually use, including any suffixes from
                // GetPlaylistRestoreName, so existing playlists are matched against final names.
                List<string> selectedPlaylistNames = selectedPlaylists.Select(p => GetPlaylistRestoreName(p)).ToList();
                // Only device playlists on the selected system count. That system is found by
                // comparing the playlist's system Location with ctrlSystems.SelectedKey, so a
                // same-named playlist on another system is not listed.
                List<string> toRename = QueryDevice.Playlists.Where(p => selectedPlaylistNames.Contains(p.Name) && p.SonosSystem.Location == ctrlSystems.SelectedKey).Select(p => p.Name).ToList();
                if (toRename.Count > 0)
                {
                    // Each existing playlist appears with m_renamePostfix added, which shows the
                    // name it will be renamed to.
                    msg += Environment.NewLine + Environment.NewLine + GetMessageText(toRename.Count > 1 ? "msgRestorePlaylistsToRename" : "msgRestorePlaylistToRename") + seperator +
                        string.Join(seperator, toRename.Select(p => p + " (" + m_renamePostfix + ")").ToList());
                }
            }

            Log(msg, true);
            if (!CheckKeyFile(true))
            {
                Log(GetMessageText("msgUnregisteredVersion"), true);
            }
        }

        private void OutputExportSummary()
        {
            ClearLog();
            LogAddSeperator();
            Log(Func.GetApplicationName() + " " + Func.GetVersionString(Assembly.GetExecutingAssembly()), false);

            string seperator = Environment.NewLine + "- ";
            // Tabs line up the label and value columns in the log. The number of tabs differs per
            // line to fit the label lengths.
            string msg = GetMessageText("msgExportSummary") + Environment.NewLine + 
                LOG_SEPARATOR + Environment.NewLine +
                lblExportFolder.Text + ":\t\t" + ctrlFilePickerExportFolder.FilePath +
                string.Format("{0}{1}:\t\t{2}", Environment.NewLine, lblExportType.Text, ctrlExportType.Items[ctrlExportType.SelectedIndex]) +
                string.Format("{0}{1}:\t\t{2}", Environment.NewLine, lblEncoding.Text, ctrlEncoding.Items[ctrlEncoding.SelectedIndex]) +
                string.Format("{0}{1}:\t{2}", Environment.NewLine, lblNewline.Text, ctrlNewline.Items[ctrlNewline.SelectedIndex]) + Environment.NewLine +
                lblDirectorySeparator.Text + ":\t" + ctrlDirectorySeparator.Text + Environment.NewLine +
                ctrlCheckConvertToLocalPath.Text + ": " + GetMessageText(ctrlCheckConvertToLocalPath.Checked.Value ? "msgYes" : "msgNo") + Environment.NewLine +
                ctrlCheckConvertToSpotifyURL.Text + " " + (ctrlCheckConvertToSpotifyURL.Checked.Value ? ctrlSpotifyURL.Text : GetMessageText("msgNo")) + Environment.NewLine +
                ctrlCheckExportOverwrite.Text + ": " + GetMessageText(ctrlCheckExportOverwrite.Checked.Value ? "msgYes" : "msgNo");

            // CSV settings are listed only when the selected export type is an Export2TextCSV or
            // derives from it.
            if (m_exportTypes[ctrlExportType.SelectedKey] is Export2TextCSV)
            {
                msg += Environment.NewLine + lblCsvRecordSeparator.Text + ":\t" + ctrlCsvRecordSeparator.Text +
                    Environment.NewLine + lblCsvStringEnclosure.Text + ":\t" + ctrlCsvStringEnclosure.Text +
                    Environment.NewLine + lblCsvEscapeString.Text + ":\t\t" + ctrlCsvEscapeString.Text +
                    Environment.NewLine + ctrlCheckCsvWriteHeaderRow.Text + ":\t" + GetMessageText(ctrlCheckCsvWriteHeaderRow.Checked.Value ? "msgYes" : "msgNo") +
                    Environment.NewLine + ctrlCheckCsvEncloseStringsOnlyIfNecessary.Text + ": " + GetMessageText(ctrlCheckCsvEncloseStringsOnlyIfNecessary.Checked.Value ? "msgYes" : "msgNo") +
                    Environment.NewLine + ctrlGbColumnsSelected.Text + ":\t\t" + string.Join(", ", m_selectedCsvColumns.Select(c => c.Values[0].Equals(c.Values[1]) ? string.Format("{0}", c.Values[0]) : string.Format("{0} ({1})", c.Values[1], c.Values[0])).ToList());
            }

            List<Data.DataSetSonos.PlaylistRow> selectedPlaylists = GetSelectedPlaylists(ctrlPlaylists);
            msg += Environment.NewLine + GetMessageText("msgSelectedPlaylists") + seperator +
                string.Join(seperator, selectedPlaylists.Select(p => p.Name).ToList());

            Log(msg, true);
            if (!CheckKeyFile(true))
            {
                Log(GetMessageText("msgUnregisteredVersion"), true);
            }
        }

        private bool CheckForUpdate(bool showMsgIfUsingLatestVersion)
        {
            // When no update site is stored, the default is used and written back with SetValue.
            string updateSite = CSettings.GetValue("UpdateSite") ?? "https://downloads.example/";
            CSettings.SetValue("UpdateSite", updateSite);
            using (WebClient web = new WebClient())
            {
                string lastDownloadedVersion = null;
                try
                {
                    // Network and download errors are swallowed and leave the version null. The
                    // method then skips the check without a message and still returns true.
                    lastDownloadedVersion = web.DownloadString(updateSite + VERSION_JS);
                }
                catch { }
                if (!string.IsNullOrEmpty(lastDownloadedVersion))
                {
                    // Takes the text between the first two double quotes of the downloaded script.
                    // For example, var v = "2.1.0"; splits into three parts, and arr[1] is 2.1.0.
                    // Fewer than two quotes gives two parts or fewer, and nothing happens.
                    string[] arr = lastDownloadedVersion.Split(new char[] { '"' });
                    if (arr.Length > 2)
                    {
                        lastDownloadedVersion = arr[1];

                        var assmbl = Assembly.GetExecutingAssembly();
                        if (Func.IsVersionHigher(assmbl, lastDownloadedVersion))
                        {
                            bool openSite = false;

                            // The download-and-install path is offered only on WPF, when the
                            // application can quit itself. Other platforms only offer to open the
                            // website.
                            if (Platform.IsWpf && Application.Instance.QuitIsSupported)
                            {
                                //Using WPF, update setup can be downloaded and executed
                                switch (iMessageBox.ShowCancelableRequest(string.Format(GetMessageText("msgNewVersion"), Func.GetVersionString(assmbl), lastDownloadedVersion) + Environment.NewLine + Environment.NewLine + GetMessageText("msgNewVersionSetup")))
                                {
                                    case DialogResult.Yes:
                                        // The installer is stored in a Setup folder under the
                                        // settings folder, which is created first if missing.
                                        string setupPath = Path.Combine(CSettings.FolderPath, "Setup");
                                        if (!Directory.Exists(setupPath))
                                        {
                                            Directory.CreateDirectory(setupPath);
                                        }
                                        string setupFile = Path.Combine(setupPath, "SonoSaverSetup.msi");
                                        try
                                        {
                                            web.DownloadFile(updateSite + "Downloads/SonoSaverSetup.msi", setupFile);
                                            string targetFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                                            // The running assembly's folder is passed as the
                                            // install target, so the setup updates this
                                            // installation in place.
                                            System.Diagnostics.Process.Start(setupFile, "TARGETDIR=\"" + targetFolder + "\" UPDATE=1 /passive"); // Begin the Setup application and close this window
                                            Application.Instance.Quit();
                                            // The only path that returns false: the setup was
                                            // started and the application asked to quit.
                                            return false;
                                        }
                                        catch (Exception ex)
                                        {
                                            // If the download or launch fails, the error is shown
                                            // and the user is sent to the download page.
                                            openSite = true;
                                            iMessageBox.ShowError(ex, "CheckForUpdate()");
                                        }
                                        break;

                                    case DialogResult.No:
                                        openSite = true;
                                        break;
                                }
                            }
                            else
                            {
                                //MessageBox that allows websitelink without downloading the Setup
                                openSite = iMessageBox.ShowRequest(string.Format(GetMessageText("msgNewVersion"), Func.GetVersionString(assmbl), lastDownloadedVersion) + Environment.NewLine + Environment.NewLine + GetMessageText("msgNewVersionWebsite")) == DialogResult.Yes;
                            }

                            // Opens the downloads section of the update site after the user agreed
                            // or the setup attempt failed.
                            if (openSite)
                            {
                                System.Diagnostics.Process.Start(updateSite + "index.html#downloads");
                            }
                        }
                        else if (showMsgIfUsingLatestVersion)
                        {
                            iMessageBox.ShowInfo(GetMessageText("msgUsingLatestVersion"));
                        }
                    }
                }
            }

            return true;
        }

        private string GetLogFilename()
        {
            // Uses the application name plus the time of the last log entry, formatted so the name
            // has no colons or slashes. The format yyyy-MM-dd--HH-mm-ss also makes such names sort
            // in time order.
            return string.Format("{0}_{1:yyyy-MM-dd--HH-mm-ss}.log", Func.GetApplicationName(), m_lastLogDate);
        }

        public void ClearLog()
        {
            ctrlLog.Text = string.Empty;
        }

        public void LogAddSeperator()
        {
            // Passing null makes Log write only the separator line, but it still updates
            // m_lastLogDate.
            Log(null, true);
        }

        public void Log(string text, bool addSeperator = false)
        {
            // The time is updated even when nothing but a separator is written, which affects the
            // name GetLogFilename produces.
            m_lastLogDate = DateTime.Now;
            // Null, empty or whitespace-only text writes no line. Only the separator, when
            // requested, is added.
            if (!string.IsNullOrWhiteSpace(text))
            {
                ctrlLog.Append(m_lastLogDate.ToShortDateString() + " " + m_lastLogDate.ToLongTimeString() + ": " + text + Environment.NewLine, true);
            }

            if (addSeperator)
            {
                ctrlLog.Append(LOG_SEPARATOR + Environment.NewLine, true);
            }
        }

        private bool SaveLog(string fileName = null)
        {
            bool saved = false;

            // Without an explicit name, the log is saved only when auto-save is checked and a log
            // folder is set. Otherwise fileName stays null, nothing is written and the method
            // returns false.
            if (fileName == null)
            {
                if (ctrlCheckAutoSaveLog.Checked.Value && !string.IsNullOrWhiteSpace(ctrlFilePickerLogFolder.FilePath))
                {
                    fileName = Path.Combine(ctrlFilePickerLogFolder.FilePath, GetLogFilename());
                }
            }

            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    // Missing folders on the target path are created so that WriteAllText does not
                    // fail on them.
                    string folder = Path.GetDirectoryName(fileName);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    // Saves the log box's whole current text and replaces any existing file.
                    File.WriteAllText(fileName, ctrlLog.Text);
                    saved = true;
                }
                catch (Exception ex)
                {
                    // Errors are shown to the user, and the method returns false instead of
                    // throwing.
                    iMessageBox.ShowError(ex);
                }
            }

            return saved;
        }

        private Export2Text.ExportOptions GetExportOptions(Export2TextBase export2Text)
        {
            Export2Text.ExportOptions exportOptions;
            // Compares exact types, so CSV-specific options are built only for Export2TextCSV
            // itself. Any other type gets the base options.
            if (export2Text.GetType() == typeof(Export2TextCSV))
            {
                List<(string, string)> columnMapping = new List<(string, string)>();
                m_selectedCsvColumns.ForEach(item => {
                    // Each selected column becomes a pair of its two values as strings, in the
                    // same order as m_selectedCsvColumns, which keeps the user's column order.
                    columnMapping.Add((item.Values[0].ToString(), item.Values[1].ToString()));
                });

                exportOptions = new ExportOptionsCSV()
                {
                    ColumnMapping = columnMapping,
                    EscapeString = ctrlCsvEscapeString.Text,
                    RecordSeparator = ctrlCsvRecordSeparator.Text.Replace(@"\t", "\t"),
                    StringEnclosure = ctrlCsvStringEnclosure.Text,
                    EncloseStringsOnlyIfNecessary = ctrlCheckCsvEncloseStringsOnlyIfNecessary.Checked.Value,
                    WriteHeaderRow = ctrlCheckCsvWriteHeaderRow.Checked.Value
                };
            }
            else
            {
                exportOptions = new Export2Text.ExportOptions { };
            }

            exportOptions.ConvertToLocalPath = ctrlCheckConvertToLocalPath.Checked.Value;
            exportOptions.DirectorySeparator = ctrlDirectorySeparator.Text;
            // The encoding and newline come from the selected keys, not from the displayed items.
            // ctrlEncoding's key indexes m_encodings.
            exportOptions.EncodingInfo = m_encodings[ctrlEncoding.SelectedKey];
            exportOptions.ExportFolder = ctrlFilePickerExportFolder.FilePath;
            exportOptions.NewLine = ctrlNewline.SelectedKey;
            // An empty string means no Spotify URL conversion. The URL is trimmed before use.
            exportOptions.OpenSpotifyUrl = ctrlCheckConvertToSpotifyURL.Checked.Value ? ctrlSpotifyURL.Text.Trim() : string.Empty;
            exportOptions.Overwrite = ctrlCheckExportOverwrite.Checked.Value;

            // The registration state is read at the moment options are built, through the same key
            // check the summaries use.
            exportOptions.Registered = CheckKeyFile(true);

            return exportOptions;
        }

        private string BuildPlaylistID(string id, string location)
        {
            // The location is added only when several systems exist and the location is not empty.
            // For example, id "A" with location "L" becomes "A", then ID_LOCATION_SEPARATOR, then
            // "L". With a single system it stays "A".
            return id + (SonosSystems.Count > 1 && !string.IsNullOrEmpty(location) ? $"{ID_LOCATION_SEPARATOR}{location}" : string.Empty);
        }
    }
}
