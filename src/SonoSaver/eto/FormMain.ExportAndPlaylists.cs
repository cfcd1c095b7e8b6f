/*
 * Exports the selected Sonos playlists to text files, fills the option lists, checks the key file,
 * builds the playlist and backup trees, and reads playlist tracks from DIDL-Lite XML. The export
 * button starts a BackgroundWorker that, for each selected playlist, clears m_dataSetSonos, copies
 * the playlist row in, loads its tracks and passes them to the exporter picked in ctrlExportType.
 * m_dataSetSonos is shared and reused per playlist, so its contents only ever describe the
 * playlist being exported. Selection state lives in the Selected column of rows held by the tree
 * items, and GetSelectedPlaylists reads it back from the tree.
 */
using SonoSaver.eto.Data;
using SonoSaver.eto.Export2Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

namespace SonoSaver.eto
{
  public partial class FormMain
  {
    /// <summary>
    /// Navigation and the start and reset buttons stay disabled until RunWorkerCompleted turns them
    /// back on, so a second export cannot start while one is running.
    /// </summary>
    private void ctrlBtnStartExport_Click(object sender, EventArgs e)
    {
      Log(GetMessageText("msgExportStarted"), true);

      m_dataSetSonos.PlaylistTrack.Clear();
      m_dataSetSonos.Track.Clear();
      ctrlLayoutNavigation.Enabled = ctrlBtnStartExport.Enabled = ctrlBtnResetLog.Enabled = false;
      ctrlProgressBar.Value = 0;
      // The progress count goes up by one per playlist, so with 3 selected playlists the reported
      // values are 1, 2 and 3 against a MaxValue of 3.
      ctrlProgressBar.MaxValue = GetSelectedPlaylists(ctrlPlaylists).Count;
      var export2Text = m_exportTypes[ctrlExportType.SelectedKey];
      var exportOptions = GetExportOptions(export2Text);
      bool dataExported = false;

      using (var worker = new System.ComponentModel.BackgroundWorker())
      {
        worker.WorkerReportsProgress = true;
        worker.ProgressChanged += Worker_ProgressChanged;

        worker.DoWork += (doWork_sender, doWork_e) =>
        {
          var selectedPlaylists = GetSelectedPlaylists(ctrlPlaylists);

          int percentage = 0;
          string unsavedContent = null; // format with multiple playlists: content not saved yet, ending with unsavedPlaylist
          DataSetSonos.PlaylistRow unsavedPlaylist = null;
          foreach (var playlist in selectedPlaylists)
          {
            try
            {
              percentage += 1;
              var message = string.Format(GetMessageText("msgLoadingTracks"), playlist.Name);
              worker.ReportProgress(percentage, message);

              // Clearing first means PlaylistTrack.DefaultView at the export call holds only this
              // playlist's tracks; ImportRow copies the row, so the copy is looked up again by Id.
              m_dataSetSonos.Clear();
              m_dataSetSonos.Playlist.ImportRow(playlist);
              var playlistRow = m_dataSetSonos.Playlist.FindById(playlist.Id);
              // A playlist with no tracks is dropped and not saved; for multi-playlist formats the
              // content held from an earlier playlist is written after the loop.
              if (LoadTracksOfPlaylist(playlistRow, worker) == 0)
              {
                m_dataSetSonos.Playlist.RemovePlaylistRow(playlistRow);
                message = string.Format(GetMessageText("msgEmptyPlaylistExport"), playlist.Name);
                worker.ReportProgress(percentage, message);
              }
              else
              {
                string content = export2Text.ExportPlaylist(playlist, m_dataSetSonos.PlaylistTrack.DefaultView, exportOptions);
                // Formats that hold several playlists in one file are only written at the last
                // selected playlist; until then the newest content and its playlist are kept and
                // the loop moves on.
                if (export2Text.ContainsMultiplePlaylists && playlist != selectedPlaylists[selectedPlaylists.Count - 1])
                {
                  unsavedContent = content;
                  unsavedPlaylist = playlist;
                  continue;
                }
                else
                {
                  unsavedContent = null;
                  bool isOverwritten;
                  // SavePlaylist builds the file name from the playlist name and reports through
                  // isOverwritten whether a file was replaced, which picks the message.
                  string fullFilename = export2Text.SavePlaylist(playlist.Name, content, out isOverwritten);
                  message = string.Format(GetMessageText(isOverwritten ? "msgOverwritingExportFile" : "msgWritingExportFile"), fullFilename);
                  worker.ReportProgress(percentage, message);
                  dataExported = true;
                }
              }
            }
            catch (Exception ex)
            {
              // A failure in one playlist, such as a missing element while reading tracks, is
              // reported and the loop goes on with the next playlist.
              worker.ReportProgress(-1, ex);
            }

            // Sent after every playlist, whether it was saved, skipped as empty or failed.
            worker.ReportProgress(-1, string.Empty);
          }

          if (unsavedContent != null)
          {
            // the last selected playlist was empty or failed to load: save the content of the playlists before
            try
            {
              bool isOverwritten;
              string fullFilename = export2Text.SavePlaylist(unsavedPlaylist.Name, unsavedContent, out isOverwritten);
              worker.ReportProgress(percentage, string.Format(GetMessageText(isOverwritten ? "msgOverwritingExportFile" : "msgWritingExportFile"), fullFilename));
              dataExported = true;
            }
            catch (Exception ex)
            {
              worker.ReportProgress(-1, ex);
            }
          }

          m_dataSetSonos.Clear();
        };

        // BackgroundWorker raises this on the thread that started it, so the controls can be
        // updated here directly.
        worker.RunWorkerCompleted += (runWorkerCompleted_sender, runWorkerCompleted_e) =>
        {
          try
          {
            // dataExported is false when every selected playlist was empty or failed, or when none
            // was selected.
            if (!dataExported)
            {
              string message = GetMessageText("msgNoPlaylistsLeftToExport");
              ctrlInfo.Text = message;
              Log(message, true);
            }
            else
              ctrlInfo.Text = GetMessageText("msgSuccess");
          }
          catch (Exception ex)
          {
            var message = string.Format(GetMessageText("msgError"), ex.Message);
            ctrlInfo.Text = message;
            LogAddSeperator();
            Log(message, true);
          }

          Log(GetMessageText("msgExportFinished"), true);
          // The saved-log message is added after SaveLog, so it is not part of the saved log
          // itself.
          if (SaveLog(null))
          {
            var fileName = Path.Combine(ctrlFilePickerLogFolder.FilePath, GetLogFilename());
            Log(string.Format(GetMessageText("msgLogSaved"), fileName), true);
          }

          ctrlProgressBar.Value = 0;
          ctrlLayoutNavigation.Enabled = ctrlBtnStartExport.Enabled = ctrlBtnResetLog.Enabled = true;
        };

        worker.RunWorkerAsync();
      }
    }

    /// <summary>
    /// The iTunes group is shown only while the iTunes exporter is selected and hidden for every
    /// other type.
    /// </summary>
    private void ctrlExportType_SelectedValueChanged(object sender, EventArgs e)
    {
      var export2Text = m_exportTypes[ctrlExportType.SelectedKey];

      ctrlGbITunesInfo.Visible = export2Text is Export2TextXMLiTunes;
    }

    private static string GetMessageText(string name)
    {
      return Base.ControlHelper.GetMessageText(name);
    }

    /// <summary>
    /// The export types must be in m_exportTypes before SelectedIndex is set, since the selection
    /// handler looks the selected key up there.
    /// </summary>
    private void FillCBs()
    {
      ArrayList exportTypes = new ArrayList();
      exportTypes.Add(new Export2TextCSV(this));
      exportTypes.Add(new Export2TextM3U(this));
      exportTypes.Add(new Export2TextM3UExtended(this));
      exportTypes.Add(new Export2TextPLS(this));
      exportTypes.Add(new Export2TextWPL(this));
      exportTypes.Add(new Export2TextXMLExcel(this));
      exportTypes.Add(new Export2TextXMLDidl(this));
      exportTypes.Add(new Export2TextXMLiTunes(this));

      foreach (Export2TextBase export2File in exportTypes)
      {
        // The same ToString text serves as the dictionary key and the list item, which is how
        // SelectedKey finds the exporter again.
        m_exportTypes.Add(export2File.ToString(), export2File);
        ctrlExportType.Items.Add(export2File.ToString());
      }
      ctrlExportType.SelectedIndex = 0;

      foreach (var ei in Encoding.GetEncodings().OrderBy(e => e.DisplayName))
      {
        var encodingInfo = new Data.Models.iEncodingInfo(ei);
        m_encodings.Add(ei.CodePage.ToString(), encodingInfo);
        ctrlEncoding.Items.Add(encodingInfo.ToString(), ei.CodePage.ToString());
      }
      // Encodings are keyed by their code page as text; the one matching Encoding.Default starts
      // selected.
      ctrlEncoding.SelectedKey = Encoding.Default.CodePage.ToString();

      ctrlNewline.Items.Add("MacOS Classic (CR)", "\r");
      ctrlNewline.Items.Add("MacOS X, Linux, Unix (LF)", "\n");
      ctrlNewline.Items.Add("Windows (CR LF)", "\r\n");
      // Selects the entry whose value equals Environment.NewLine, for example index 1 where that
      // is "\n"; if none matches, the selection is left as it is.
      for (int i=0; i< ctrlNewline.Items.Count; i++)
      {
        if (ctrlNewline.Items[i].Key == Environment.NewLine)
        {
          ctrlNewline.SelectedIndex = i;
          break;
        }
      }

      ctrlCsvRecordSeparator.Items.Add(",");
      ctrlCsvRecordSeparator.Items.Add(";");
      ctrlCsvRecordSeparator.Items.Add("\\t");
      ctrlCsvRecordSeparator.Text = ",";

      ctrlCsvStringEnclosure.Items.Add(string.Empty);
      ctrlCsvStringEnclosure.Items.Add("\"");
      ctrlCsvStringEnclosure.Items.Add("'");
      ctrlCsvStringEnclosure.Text = "\"";

      ctrlCsvEscapeString.Items.Add("\"");
      ctrlCsvEscapeString.Items.Add("'");
      ctrlCsvEscapeString.Items.Add("\\");
      ctrlCsvEscapeString.Text = "\"";

      // TotalTime and SpotifyID are offered as columns in addition to the Track table's own
      // columns.
      m_csvColumns = m_dataSetSonos.Track.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
      m_csvColumns.Add("TotalTime");
      m_csvColumns.Add("SpotifyID");

      // The saved setting uses the first character between columns and the second between a column
      // name and its header.
      string columnSeperator = "\u001D";
      string columnAndHeaderSeperator = "\u001E";

      // Each saved entry must hold both parts, for example column "Title" with header "Name"
      // becomes GridItem("Title", "Name"); an entry without the header separator makes index [1]
      // throw.
      var selectedColumns = Base.CSettings.GetValue("m_selectedCsvColumns");
      if (selectedColumns != null)
      {
        foreach (var s in selectedColumns.Split(columnSeperator.ToCharArray()))
        {
          var colAndHeaderArray = s.Split(columnAndHeaderSeperator.ToCharArray());
          m_selectedCsvColumns.Add(new Eto.Forms.GridItem(colAndHeaderArray[0], colAndHeaderArray[1]));
        }
        var selectedColumnNames = m_selectedCsvColumns.Select(c => c.Values[0].ToString()).ToList();
        // Only columns not already selected go into the available list, so no column appears in
        // both lists.
        m_csvColumns.Where(col => !selectedColumnNames.Contains(col)).ToList().ForEach(col => ctrlColumns.Items.Add(col));
      }
      else
      {
        // Without a saved setting every column is selected, each with its own name as header.
        m_csvColumns.ForEach(col => m_selectedCsvColumns.Add(new Eto.Forms.GridItem(col, col)));
      }
      ctrlColumnsSelected.DataStore = m_selectedCsvColumns;
      ctrlColumnsSelected.SelectedRow = 0;
    }

    /// <summary>
    /// The registered and unregistered groups are set from the key file alone, before the Sonos ID
    /// check, so they do not change when that check fails.
    /// </summary>
    private bool CheckKeyFile(bool suppressMessage = true)
    {
      var data = Base.CSettings.GetValue("KeyFile");
      bool ok = !string.IsNullOrEmpty(data) && m_lic.FromIntHexString(data);

      ctrlGbUnregistered.Visible = !ok;
      ctrlGbRegistered.Visible = ok;
      ctrlLinkBtnName.Text = ok ? m_lic.UserName : string.Empty;
      lblSonosID.Text = ok ? string.Join(", ", m_lic.SonosIDs) : string.Empty;
      // With a known Sonos ID that the key does not list, compared without case, the result is
      // false; only when suppressMessage is false is the user asked whether to unregister.
      if (ok && !string.IsNullOrEmpty(m_sonosID) && !m_lic.SonosIDs.Contains(m_sonosID, StringComparer.InvariantCultureIgnoreCase))
      {
        ok = false;
        if (!suppressMessage)
        {
          if (Base.iMessageBox.ShowRequest(String.Format(GetMessageText("msgInvalidSonosID"), m_sonosID, m_lic.SonosID) + Environment.NewLine +
            GetMessageText("msgUnregister")) == Eto.Forms.DialogResult.Yes)
          {
            Unregister();
          }
        }
      }

      return ok;
    }

    void ReportProgress(System.ComponentModel.BackgroundWorker worker, string message, int percentage = 0)
    {
      worker.ReportProgress(percentage, message);
    }

    /// <summary>
    /// The change handler is detached while the table is rebuilt so that Clear and AddPlaylistRow
    /// do not raise it.
    /// </summary>
    private void LoadPlaylists()
    {
      m_dataTablePlaylists.PlaylistRowChanged -= Playlist_PlaylistRowChanged;

      // An empty table means nothing has been loaded yet; a saved selection then takes the place
      // of the current tree selection and turns off the select-all default.
      bool firstDataLoad = (m_dataTablePlaylists.Count == 0);
      List<string> selectedPlaylists = GetSelectedPlaylists(ctrlPlaylists).Select(r => r.Id).ToList();
      if (firstDataLoad)
      {
        string selectedPlaylistsSetting = Base.CSettings.GetValue(ID + "_" + ctrlPlaylists.ID);
        if (selectedPlaylistsSetting != null)
        {
          firstDataLoad = false;
          selectedPlaylists = (List<string>)Base.ControlHelper.ConvertToType(selectedPlaylistsSetting, typeof(List<string>));
        }
      }
      m_dataTablePlaylists.Clear();

      var treeGridItems = new Eto.Forms.TreeGridItemCollection();
      DataSetSonos.PlaylistRow lastRow = null;
      var allPlaylistRows = new List<DataSetSonos.PlaylistRow>();
      foreach (var system in Sonos.Discovery.SonosSystems)
      {
        // Each Sonos system gets a heading row, with the system name added only when more than one
        // system is known.
        lastRow = m_dataTablePlaylists.AddPlaylistRow(BuildPlaylistID(PLAYLISTS_ID, system.Location), GetMessageText("msgPlaylists") +
          (Sonos.Discovery.SonosSystems.Count > 1 ? " (" + system.Name + ")" : string.Empty), true);
        var treeGridItemPlaylist = new Eto.Forms.TreeGridItem(lastRow) { Expanded = true };
        treeGridItems.Add(treeGridItemPlaylist);

        foreach (var p in Sonos.QueryDevice.Playlists.Where(c => c.SonosSystem == system))
        {
          var playlistId = BuildPlaylistID(p.Id, p.SonosSystem.Location);
          // On a first load with no saved selection every playlist starts selected; otherwise only
          // those whose ID is in the list.
          lastRow = m_dataTablePlaylists.AddPlaylistRow(playlistId, p.Name, firstDataLoad || selectedPlaylists.Contains(playlistId));
          treeGridItemPlaylist.Children.Add(new Eto.Forms.TreeGridItem(lastRow));
        }
        // Keeps the last row added for each system, which is its heading row when the system has
        // no playlists.
        allPlaylistRows.Add(lastRow);
      }

      ctrlPlaylists.DataStore = treeGridItems;
      m_dataTablePlaylists.PlaylistRowChanged += Playlist_PlaylistRowChanged;
      // After the handler is attached again it is raised once per system with that row, so its
      // logic runs on the rebuilt tree.
      if (!firstDataLoad)
        foreach (var row in allPlaylistRows)
          Playlist_PlaylistRowChanged(ctrlPlaylists, new DataSetSonos.PlaylistRowChangeEvent(row, DataRowAction.Add));
    }

    private void SetSelectedPlaylistsFromSettings()
    {
      List<string> selectedPlaylists = new List<string>();
      var selectedPlaylistsSetting = Base.CSettings.GetValue(ID + "_" + ctrlPlaylists.ID);
      if (selectedPlaylistsSetting != null)
      {
        selectedPlaylists = (List<string>)Base.ControlHelper.ConvertToType(selectedPlaylistsSetting, typeof(List<string>));
      }
      SetSelectedPlaylists(selectedPlaylists);
    }

    /// <summary>
    /// Heading rows are skipped, so their Selected value is left as loaded; other rows are set from
    /// the list and the tree is redrawn.
    /// </summary>
    private void SetSelectedPlaylists(List<string> selectedIDs)
    {
      if (m_dataTablePlaylists.Count > 0)
      {
        m_dataTablePlaylists
          .Where(r => r.Id != PLAYLISTS_ID && !r.Id.StartsWith($"{PLAYLISTS_ID}{ID_LOCATION_SEPARATOR}"))
          .ToList()
          .ForEach(r => r.Selected = selectedIDs.Contains(r.Id));
        ctrlPlaylists.ReloadData();
      }
    }

    /// <summary>
    /// Walks all items, collapsed ones included, and keeps only selected playlist rows, leaving out
    /// backup rows, heading rows and rows whose Selected is null.
    /// </summary>
    private List<DataSetSonos.PlaylistRow> GetSelectedPlaylists(Eto.Forms.TreeGridView treeGridView)
    {
      var selectedPlaylists = new List<DataSetSonos.PlaylistRow>();
      if (treeGridView.DataStore is Eto.Forms.TreeGridItemCollection items)
      {
        foreach (Eto.Forms.TreeGridItem item in GetTreeGridItemsRecursive(items))
        {
          var row = (DataSetSonos.PlaylistRow)item.Values[0];
          if (row.Table != m_dataTableBackups && row.Id != PLAYLISTS_ID && !row.Id.StartsWith($"{PLAYLISTS_ID}{ID_LOCATION_SEPARATOR}") && !row.IsSelectedNull() && row.Selected)
            selectedPlaylists.Add(row);
        }
      }

      return selectedPlaylists;
    }

    /// <summary>
    /// Returns items depth first, each parent before its children; with items A (collapsed, child
    /// B) and C it gives A, B, C, and with onlyVisibleItems it gives A, C.
    /// </summary>
    private List<Eto.Forms.TreeGridItem> GetTreeGridItemsRecursive(Eto.Forms.TreeGridItemCollection items, bool onlyVisibleItems=false)
    {
      List<Eto.Forms.TreeGridItem> itemList = new List<Eto.Forms.TreeGridItem>();

      foreach (Eto.Forms.TreeGridItem item in items)
      {
        itemList.Add(item);

        if (item.Count > 0)
        {
          if (item.Expanded || !onlyVisibleItems)
            itemList.AddRange(GetTreeGridItemsRecursive(item.Children, onlyVisibleItems));
        }
      }

      return itemList;
    }

    /// <summary>
    /// A null location is treated as empty, and since every ID ends with an empty string that
    /// returns every row except the heading row built for it.
    /// </summary>
    private List<DataSetSonos.PlaylistRow> GetPlaylists(string location)
    {
      if (location == null)
      {
        location = String.Empty;
      }
      var parentPlaylistId = BuildPlaylistID(PLAYLISTS_ID, location);
      return m_dataTablePlaylists.Where(row => row.Id != parentPlaylistId && row.Id.EndsWith(location)).ToList();
    }

    /// <summary>
    /// Returns the number of PlaylistTrack rows added, which the export uses to detect empty
    /// playlists.
    /// </summary>
    private int LoadTracksOfPlaylist(DataSetSonos.PlaylistRow playlistRow, System.ComponentModel.BackgroundWorker worker)
    {
      var doc = new XmlDocument();
      // With no resolver, the document loads without fetching any external resource.
      doc.XmlResolver = null;
      var nsmgr = new XmlNamespaceManager(doc.NameTable);
      nsmgr.AddNamespace("didl", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/");
      nsmgr.AddNamespace("upnp", "urn:schemas-upnp-org:metadata-1-0/upnp/");
      nsmgr.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
      nsmgr.AddNamespace("r", "urn:schemas-rinconnetworks-com:metadata-1-0/");

      // The ID is split into object ID and location; the location is passed only when the split
      // gives exactly two parts.
      var idParts = playlistRow.Id.Split(ID_LOCATION_SEPARATOR);
      var objectId = idParts[0];
      var xml = Sonos.QueryDevice.GetByIdString((idParts.Length == 2) ? idParts[1] : null,objectId);

      doc.LoadXml(Sonos.QueryDevice.SanitizeXmlString(xml));
      var elements = doc.SelectNodes("//didl:item", nsmgr);

      int itemNo = 0;
      foreach (XmlNode element in elements)
      {
        // From the 21st item on, without a matching Sonos ID the rest are skipped: with 25 items,
        // 5 are reported as skipped and 20 are returned.
        if (itemNo >= 20)
          if (string.IsNullOrEmpty(m_lic.SonosID) || !m_lic.SonosIDs.Contains(m_sonosID, StringComparer.InvariantCultureIgnoreCase))
          {
            string message = string.Format(GetMessageText("msgUnregisteredVersionSkippingTracks"), (elements.Count - itemNo));
            worker.ReportProgress(-1, message);
            break;
          }

        // The id attribute, dc:title and didl:res must exist; without them an exception ends the
        // load for this playlist.
        var id = element.Attributes["id"].Value;
        var title = element.SelectSingleNode("dc:title", nsmgr).InnerText;

        string author = string.Empty;
        var creator = element.SelectSingleNode("dc:creator", nsmgr);
        if (creator != null)
          author = creator.InnerText;

        string album = string.Empty;
        var albumNode = element.SelectSingleNode("upnp:album", nsmgr);
        if (albumNode != null)
          album = albumNode.InnerText;

        var res = element.SelectSingleNode("didl:res", nsmgr);
        var trackLocation = res.InnerText;
        var protocolInfo = res.Attributes["protocolInfo"] != null ? res.Attributes["protocolInfo"].Value : string.Empty;
        var duration = res.Attributes["duration"] != null ? res.Attributes["duration"].Value : string.Empty;

        int originalTrackNumber = 0;
        if (element.SelectSingleNode("upnp:originalTrackNumber", nsmgr) != null)
          int.TryParse(element.SelectSingleNode("upnp:originalTrackNumber", nsmgr).InnerText, out originalTrackNumber);
        int episodeNumber = 0;
        if (element.SelectSingleNode("r:episodeNumber", nsmgr) != null)
          int.TryParse(element.SelectSingleNode("r:episodeNumber", nsmgr).InnerText, out episodeNumber);

        string narrator = string.Empty;
        var narratorNode = element.SelectSingleNode("r:narrator", nsmgr);
        if (narratorNode != null)
          narrator = narratorNode.InnerText;

        // The item's XML is wrapped in a DIDL-Lite root declaring all prefixes used, so MD stands
        // as a complete document.
        var md = "<DIDL-Lite xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\" xmlns:r=\"urn:schemas-rinconnetworks-com:metadata-1-0/\" xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\">" + "\n" + element.OuterXml + "\n" + "</DIDL-Lite>";

        // A track that appears more than once shares one Track row, while each occurrence gets its
        // own PlaylistTrack row with its position.
        var trackRow = m_dataSetSonos.Track.FindById(id);
        if (trackRow == null)
        {
          trackRow = m_dataSetSonos.Track.NewTrackRow();
          trackRow.Id = id;
          trackRow.Title = title;
          trackRow.Album = album;
          trackRow.Creator = author;
          trackRow.Narrator = narrator;
          trackRow.Location = trackLocation;
          trackRow.ProtocolInfo = protocolInfo;
          trackRow.Duration = duration;
          if (originalTrackNumber > 0)
            trackRow.OriginalTrackNumber = originalTrackNumber;
          if (episodeNumber > 0)
            trackRow.EpisodeNumber = episodeNumber;
          trackRow.MD = md;
          m_dataSetSonos.Track.AddTrackRow(trackRow);
        }

        m_dataSetSonos.PlaylistTrack.AddPlaylistTrackRow(playlistRow, trackRow, itemNo++);
      }

      return itemNo;
    }

    /// <summary>
    /// Does nothing unless the chosen file exists; otherwise it reads each dataset in the zip and
    /// rebuilds the backup tree.
    /// </summary>
    private void LoadBackupFile()
    {
      var filename = ctrlFilePickerRestore.FilePath;
      if (File.Exists(filename))
      {
        // The temp folder is deleted and recreated so the extraction does not meet files left from
        // an earlier run.
        var tempFolder = Path.Combine(Base.CSettings.FolderPath, "temp");
        if (Directory.Exists(tempFolder))
          Directory.Delete(tempFolder, true);
        Directory.CreateDirectory(tempFolder);

        m_dataSetsSonos.Clear();
        ZipFile.ExtractToDirectory(filename, tempFolder);
        // Files are handled in descending name order; only the first keeps its playlists' Selected
        // values, all later ones are deselected.
        foreach (var fileName in new List<string>(Directory.GetFiles(tempFolder).ToList().OrderByDescending(s => s)))
        {
          var dataSetSonos = new DataSetSonos();
          dataSetSonos.ReadXml(fileName);
          dataSetSonos.DataSetName = Path.GetFileName(fileName);
          if (m_dataSetsSonos.Count > 0)
            dataSetSonos.Playlist.ToList().ForEach(r => r.Selected = false);
          m_dataSetsSonos.Add(dataSetSonos);
        }
        Directory.Delete(tempFolder, true);

        // The handler stays detached while backup rows are cleared and added, and the first backup
        // row is the only one starting selected.
        m_dataTableBackups.PlaylistRowChanged -= Backups_PlaylistRowChanged;
        m_dataTableBackups.Clear();

        Eto.Forms.TreeGridItemCollection treeGridItems = new Eto.Forms.TreeGridItemCollection();
        foreach (var dataSetSonos in m_dataSetsSonos)
        {
          var backupRow = m_dataTableBackups.NewPlaylistRow();
          backupRow.Id = dataSetSonos.DataSetName;
          backupRow.Selected = (m_dataTableBackups.Count == 0);
          m_dataTableBackups.AddPlaylistRow(backupRow);
          var dateRow = dataSetSonos.Info.FindByKey("Date");
          // The name is the backup's Date value in the current culture's short date and time, or
          // the file name when there is none.
          backupRow.Name = (dateRow != null) ? ((DateTime)dateRow.Value).ToString("g") : dataSetSonos.DataSetName;

          var backupItem = new Eto.Forms.TreeGridItem(backupRow);
          treeGridItems.Add(backupItem);
          foreach (var playlistRow in dataSetSonos.Playlist)
          {
            backupItem.Children.Add(new Eto.Forms.TreeGridItem(playlistRow));
          }

          // Each backup's own Playlist table raises RestorePlaylist_PlaylistRowChanged when one of
          // its rows changes.
          dataSetSonos.Playlist.PlaylistRowChanged += RestorePlaylist_PlaylistRowChanged;
        }
        m_dataTableBackups.PlaylistRowChanged += Backups_PlaylistRowChanged;

        ctrlBackupContent.DataStore = treeGridItems;
        // Only the first backup is expanded and redrawn.
        if (treeGridItems.Count > 0)
        {
          treeGridItems[0].Expanded = true;
          ctrlBackupContent.ReloadItem(treeGridItems[0]);
        }
      }
    }
  }
}
