/*
 * Handles the main form's menu commands and runs a playlist restore. The menu handlers open the
 * website or a support mail, show the About dialog, quit, or check for updates, and the setting
 * handlers save each change at once. The restore runs on a BackgroundWorker that works through the
 * selected playlists one by one: it clears the zone's queue, adds the tracks, saves the queue
 * under the restore name, then renames any older playlists with that name. The worker reports
 * progress with messages, and the completion handler reloads the playlists, saves the log and
 * enables the controls again.
 */
using Eto.Drawing;
using Eto.Forms;
using Sonos;
using SonoSaver.Base;
using SonoSaver.eto.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SonoSaver.eto
{
	public partial class FormMain : Form
	{
		enum Step
		{
			Home,
			Backup_Selection,
			Backup_Location,
			Backup_Progress,
			Restore_Location,
			Restore_Selection,
			Restore_Progress,
			Export_Selection,
			Export_Options,
			Export_OptionsCsv,
			Export_Progress
		}

		/// <summary>
		/// Read from ctrlRestoreNameModes.Tag by the restore worker; in this file only
		/// RenameExisting changes what the restore does.
		/// </summary>
		enum RestoreNameMode
		{
			RenameExisting,
			PostfixOnNew,
		}

		private void menuItem_Home_Click(object sender, EventArgs e)
		{
			Process.Start(WEBSITE);
		}

		private void menuItem_OBRINEX_Click(object sender, EventArgs e)
		{
			Process.Start(WEBSITE_OBRINEX);
		}

		private void menuItem_About_Click(object sender, EventArgs e)
		{
			// Shows the form first so the modal dialog opens over a visible owner.
			if (Visible == false)
				Visible = true;

			var appName = Application.Instance.Name;
			var version = Application.Instance.Version;
			// The using block disposes the dialog once its modal call returns.
			using (AboutDialog dlg = new AboutDialog()
			{
				Logo = new Bitmap(Properties.Resources.Logo),
				ProgramName = appName,
				Version = version,
				WebsiteLabel = WEBSITE,
				Website = new Uri(WEBSITE),
				Developers = new string[] { "John Sample" },
				Copyright = $"Copyright © 2020-{DateTime.Today.Year} by John Sample",
				ProgramDescription = string.Format(GetMessageText("msgProgramDescription"), appName)
			})
				dlg.ShowDialog(this);
		}

		private void menuItem_Exit_Click(object sender, EventArgs e)
		{
			Application.Instance.Quit();
		}

		private void menuItem_ContactUs_Click(object sender, EventArgs e)
		{
			var appName = Application.Instance.Name;
			var version = Application.Instance.Version;
			// The subject holds the app name and version, with %20 as an encoded space.
			Process.Start($"mailto:support@mail.example?subject={appName}%20v{version}");
		}

		private void menuItem_CheckForUpdate_Click(object sender, EventArgs e)
		{
			CheckForUpdate(true);
		}

		private void menuItem_AutoCheckUpdate_Click(object sender, EventArgs e)
		{
			CSettings.SetValue("AutoCheckUpdate", m_menuItem_AutoCheckUpdate.Checked);
			CSettings.SaveSettings();
		}

		private void dvCsvExport_SelectedColumnsChanged(object sender, EventArgs e)
		{
			// Joins the columns with one control character and each column's two values with
			// another, so (A,x),(B,y) becomes A x B y with those characters between them.
			var selected = string.Join($"{(char)29}", m_selectedCsvColumns.Select(c => $"{c.Values[0]}{(char)30}{c.Values[1]}").ToArray());
			CSettings.SetValue("m_selectedCsvColumns", selected);
			CSettings.SaveSettings();
		}


		private void ctrlBtnStartRestore_Click(object sender, EventArgs e)
		{
			Log(GetMessageText("msgRestoreStarted"), true);

			// Disables navigation and these buttons so the selection cannot change while the
			// worker runs; the completion handler enables them again.
			ctrlLayoutNavigation.Enabled = ctrlBtnStartRestore.Enabled = ctrlBtnResetLog.Enabled = false;
			ctrlProgressBar.Value = 0;
			// The maximum is the total track count of the selected playlists, for example 10 + 5 =
			// 15 for two playlists.
			ctrlProgressBar.MaxValue = 0;
			foreach (var row in GetSelectedPlaylists(ctrlBackupContent))
				ctrlProgressBar.MaxValue += row.GetPlaylistTrackRows().Length;
			// Keys are read into locals before the worker starts, and the worker uses these
			// locals.
			var zoneLocation = ctrlZones.SelectedKey;
			var systemLocation = ctrlSystems.SelectedKey;

			var worker = new BackgroundWorker
			{
				WorkerReportsProgress = true
			};
			worker.ProgressChanged += Worker_ProgressChanged;

			void restoreWorker(object _, DoWorkEventArgs doWork_e)
			{
				var selectedPlaylists = GetSelectedPlaylists(ctrlBackupContent);
				var progress = 0;
				// zoneName is null when no zone matches the key; it is used only in messages.
				var zoneName = Discovery.Zones.Where(z => z.Location.Equals(zoneLocation)).Select(z => z.Name).FirstOrDefault();
				string message;
				foreach (var p in selectedPlaylists)
				{
					var name = GetPlaylistRestoreName(p);
					var mergeWithPlaylistIds = new List<string>();

					// Existing same-named playlists on this system are collected before the save,
					// so the newly saved playlist is not among them.
					if ((RestoreNameMode)ctrlRestoreNameModes.Tag == RestoreNameMode.RenameExisting)
						mergeWithPlaylistIds = QueryDevice.Playlists.Where(playlist => playlist.Name.Equals(name) && playlist.SonosSystem.Location == systemLocation).Select(playlist => playlist.Id).ToList();

					message = string.Format(GetMessageText("msgCreatePlaylist"), name);
					worker.ReportProgress(-1, message);
					message = string.Format(GetMessageText("msgClearQueue"), zoneName);
					worker.ReportProgress(-1, message);
					// The queue is emptied so that the saved playlist holds only this playlist's
					// tracks.
					QueryDevice.RemoveAllTracksFromQueue(zoneLocation);
					var tracks = p.GetPlaylistTrackRows();
					var trackCount = 0;
					foreach (var t in tracks)
					{
						// From the 21st track on, the loop stops and reports the skipped count
						// unless m_lic.SonosIDs contains m_sonosID.
						if (trackCount >= 20)
						{
							if (string.IsNullOrEmpty(m_lic.SonosID) || !m_lic.SonosIDs.Contains(m_sonosID, StringComparer.InvariantCultureIgnoreCase))
							{
								message = string.Format(GetMessageText("msgUnregisteredVersionSkippingTracks"), tracks.Length - trackCount);
								worker.ReportProgress(-1, message);
								break;
							}
						}

						message = string.Format(GetMessageText("msgAddTrack"), t.TrackRow.Title);
						trackCount++;
						// Progress counts each attempted track, so failed adds still move the bar;
						// -1 is passed for messages that do not add to the count.
						worker.ReportProgress(++progress, message);

						if (!QueryDevice.AddURIToQueue(zoneLocation, t.TrackRow.Location, t.TrackRow["MD"].ToString()))
						{
							message = string.Format(GetMessageText("msgAddTrackFail"), t.TrackRow.Title);

							var ex = QueryDevice.GetLastExceptionMessage(true);
							if (!string.IsNullOrEmpty(ex))
								message += Environment.NewLine + ex;

							worker.ReportProgress(-1, message);

							// The empty message follows each failure report.
							worker.ReportProgress(-1, string.Empty);
						}
					}
					message = string.Format(GetMessageText("msgSaveQueueAs"), name);
					worker.ReportProgress(-1, message);
					// SaveQueue returning null is treated as a failed save.
					if (QueryDevice.SaveQueue(zoneLocation, name) == null)
					{
						worker.ReportProgress(-1, string.Empty);
						message = string.Format(GetMessageText("msgSaveQueueAsFailed"), name);
						worker.ReportProgress(-1, message);
					}
					for (int i = 0; i < mergeWithPlaylistIds.Count; i++)
					{
						// With name "Rock" and postfix "old", one match gives "Rock (old)"; two
						// matches give "Rock (old 1)" and "Rock (old 2)".
						var newName = $"{name} ({m_renamePostfix}{(mergeWithPlaylistIds.Count > 1 ? $" {i + 1}" : string.Empty)})";
						message = string.Format(GetMessageText("msgRenamePlaylist"), name, newName);
						worker.ReportProgress(-1, message);
						if (!QueryDevice.RenamePlaylist(zoneLocation, mergeWithPlaylistIds[i], newName))
						{
							worker.ReportProgress(-1, string.Empty);
							message = string.Format(GetMessageText("msgRenamePlaylistFailed"), name);
							worker.ReportProgress(-1, message);
						}
					}
					worker.ReportProgress(-1, string.Empty);
				}
				// After the last playlist the zone's queue is cleared again, so the tracks added
				// do not stay in it.
				message = string.Format(GetMessageText("msgClearQueue"), zoneName);
				worker.ReportProgress(progress, message);
				QueryDevice.RemoveAllTracksFromQueue(zoneLocation);

				worker.ReportProgress(progress, GetMessageText("msgReloadPlaylists"));
				// Playlists are fetched again before the completion handler calls LoadPlaylists.
				QueryDevice.GetPlaylists();
			}
			void runWorkerCompleted(object runWorkerCompleted_sender, RunWorkerCompletedEventArgs runWorkerCompleted_e)
			{
				LoadPlaylists();

				var message = GetMessageText("msgSuccess");
				ctrlInfo.Text = message;
				LogAddSeperator();
				Log(GetMessageText("msgRestoreFinished"), true);

				// The saved log's path is logged only when SaveLog reports success.
				if (SaveLog())
				{
					var filePath = Path.Combine(ctrlFilePickerLogFolder.FilePath, GetLogFilename());
					Log(string.Format(GetMessageText("msgLogSaved"), filePath), true);
				}

				ctrlProgressBar.Value = 0;
				ctrlLayoutNavigation.Enabled = ctrlBtnStartRestore.Enabled = ctrlBtnResetLog.Enabled = true;
			}

			// Both handlers are attached before RunWorkerAsync starts the work.
			worker.DoWork += restoreWorker;
			worker.RunWorkerCompleted += runWorkerCompleted;
			worker.RunWorkerAsync(null);
		}
	}
}
