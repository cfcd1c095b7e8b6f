/*
 * Keeps a per-instance table of UI strings keyed by identifier, filled with German or English text
 * according to one process-wide language code. The static Language property returns either an
 * explicitly set code or, when none is set, the lowercased two-letter code of the current UI
 * culture. Init clears the table and refills it from InitDE when that code equals "de", and from
 * InitEN for any other code. GetMessage then reads from the table and returns String.Empty for any
 * key the loaded language does not define. Init must therefore run before the first lookup, and
 * again after Language changes.
 */
using System;
using System.Collections;
using System.Globalization;

namespace SonoSaver.Base {
    /// <summary>
    /// Instances do not share messages, because each holds its own table. The language choice is
    /// static and shared by all of them.
    /// </summary>
    public class Translation
    {
        /// <summary>
        /// Static, so a value assigned through Language applies to every Translation instance. Null
        /// or empty means the language follows the current UI culture.
        /// </summary>
        private static string m_language;
        /// <summary>
        /// Maps message key strings to their translated text. It stays empty until Init runs.
        /// Hashtable.Add throws ArgumentException on a repeated key, which is why Init clears the
        /// table before refilling it.
        /// </summary>
        private Hashtable m_messages = new Hashtable();

        /// <summary>
        /// Leaves the message table empty; nothing is loaded until Init is called.
        /// </summary>
        public Translation()
        {
        }

        /// <summary>
        /// Read by Init to pick a table. With nothing set and a UI culture of de-CH, the getter
        /// returns "de" and Init loads German. With fr-FR it returns "fr", and Init falls back to
        /// English.
        /// </summary>
        public static string Language {
            get {
                // IsNullOrEmpty covers both the unset static and an explicit assignment of null or
                // "". Either one restores culture-based detection.
                if (String.IsNullOrEmpty(Translation.m_language)) {
                    // Evaluated on each read, so a change to CultureInfo.CurrentUICulture on the
                    // calling thread shows up here. A table that is already built keeps its old
                    // language until Init runs again.
                    return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                }
                // An explicitly set code is returned exactly as stored, without lowercasing, so
                // "DE" stays "DE".
                return Translation.m_language;
            }
            set {
                // Takes effect only for later calls to Init; tables already loaded by existing
                // instances are not rebuilt.
                Translation.m_language = value;
            }
        }

        /// <summary>
        /// Builds the message table for the current Language. It can be called again, for example
        /// after Language changes, because the table is cleared first.
        /// </summary>
        public void Init()
        {
            // Without this Clear, a second Init would add keys that are already present, and
            // Hashtable.Add would throw ArgumentException.
            this.m_messages.Clear();
            // String == compares ordinally and case-sensitively, so only the exact lowercase "de"
            // selects German. A set value of "DE" or "de-CH" takes the English branch. A
            // culture-derived value is already lowercased by the getter.
            if (Translation.Language == "de") {
                // The table was just cleared, so only German entries end up in it.
                this.InitDE();
            }
            else {
                // English is the fallback for every code other than "de", including languages that
                // have no table at all.
                this.InitEN();
            }
        }

        /// <summary>
        /// Looks up one message in the table built by Init and returns the stored text with
        /// placeholders such as {0} left unfilled. A missing key, which includes every key before
        /// Init has run, yields String.Empty rather than an exception. A null key is passed to
        /// Hashtable.ContainsKey, which throws ArgumentNullException.
        /// </summary>
        public string GetMessage(string key)
        {
            // Default for absent keys. Under English, for example, "m_menuItem_File" exists only
            // in the German table, so it comes back as String.Empty.
            string message = String.Empty;
            // ContainsKey is checked first because the Hashtable indexer returns null for a
            // missing key, and calling ToString on null would throw NullReferenceException.
            if (this.m_messages.ContainsKey(key)) {
                // Every stored value is a string added by InitEN or InitDE, so ToString returns
                // the text itself.
                message = this.m_messages[key].ToString();
            }
            return message;
        }

        /// <summary>
        /// Fills the table with English text, using a subset of the German keys. It has all the msg
        /// keys, three lbl keys and DialogAddZone_DialogConnect. It lacks lblBrowse and the
        /// m_menuItem_, FormMain_ and other Dialog keys, so those look up as String.Empty when
        /// English is loaded.
        /// </summary>
        private void InitEN()
        {
            // GetMessage returns placeholders such as {0} unfilled. The matching German entry uses
            // the same numbering, so one set of format arguments fits both languages.
            this.m_messages.Add("msgProgramDescription", "{0} lets you backup and restore your precious Sonos playlists. Multiple backups can be stored in a file and when backing-up/restoring, you have full control on what you would like to process.");
            this.m_messages.Add("msgInvalidKey", "Invalid key file.");
            // {0} and {1} hold a name and an ID in that order, and the German text keeps the same
            // order.
            this.m_messages.Add("msgKeyApplied", "Key file for \'{0}\' (Sonos ID: {1}) applied successfully.");
            this.m_messages.Add("msgSureToUnregister", "Are you sure you want to unregister this application?");
            this.m_messages.Add("msgKeyRemoved", "Key file removed successfully.");
            this.m_messages.Add("msgSonosID", "Your Sonos ID: {0}");
            // The figure 20 is literal text. It is repeated in the German msgUnregisteredVersion
            // and FormMain_ctrlGbUnregistered_lblRegisterInfo entries, so all three must be edited
            // together if it changes.
            this.m_messages.Add("msgUnregisteredVersion", "Unregistered version: amount of tracks is limited to 20 per playlist. Please register for unlimited tracks...");
            // {0:N0} formats a number with group separators and no decimal places. For example,
            // 1234 becomes "1,234" under an en-US culture. The German entry uses the identical
            // format item.
            this.m_messages.Add("msgUnregisteredVersionSkippingTracks", "Unregistered version: skipping {0:N0} tracks.");
            // By the wording, {0} is the user's Sonos ID and {1} the one from the licence key;
            // both languages use this order.
            this.m_messages.Add("msgInvalidSonosID", "Your Sonos ID ({0}) does not match with the one from your licence key ({1}).");
            this.m_messages.Add("msgUnregister", "Would you like to unregister the current licence?");
            // Uses \r\n line breaks and \t tabs so that the two version values sit on separate,
            // aligned lines. By the wording, {0} is the installed version and {1} the online one.
            this.m_messages.Add("msgNewVersion", "A new version is available:\r\nYour version:\t{0}\r\nOnline version:\t{1}");
            this.m_messages.Add("msgNewVersionWebsite", "Would you like to visit the website now?");
            // The Yes/No meaning is spelled out in the string itself. The German entry keeps the
            // same assignment: Ja = Setup, Nein = Webseite.
            this.m_messages.Add("msgNewVersionSetup", "Would you like to load and install the latest setup or rather visit the website for manual downloading?\r\nYes = Setup\r\nNo = Website");
            this.m_messages.Add("msgUsingLatestVersion", "This version is the latest version.");
            this.m_messages.Add("msgDiscoverSonos", "Looking for Sonos system...");
            this.m_messages.Add("msgSonosNotFound", "No Sonos zones could be found in your network.");
            this.m_messages.Add("msgGetZoneAttributes", "Getting zone attributes...");
            this.m_messages.Add("msgGetZoneMasters", "Getting zone masters...");
            this.m_messages.Add("msgGetZoneDetails", "Getting zone details...");
            this.m_messages.Add("msgGetSonosID", "Getting Sonos ID...");
            this.m_messages.Add("msgLoadPlaylists", "Loading playlists...");
            this.m_messages.Add("msgReloadPlaylists", "Reloading playlists...");
            // Generic wrapper whose single {0} receives the error text.
            this.m_messages.Add("msgError", "Error: {0}");
            this.m_messages.Add("msgChooseAction", "Choose an action.");
            this.m_messages.Add("msgRestoreLocation", "Select your backup file.");
            this.m_messages.Add("msgBackupSelectLocation", "Select the desired location of the backup file.");
            this.m_messages.Add("msgBackupSelection", "Select the playlists to backup.");
            this.m_messages.Add("msgRestoreSelection", "Select the playlists to restore.");
            this.m_messages.Add("msgExportSelection", "Select the playlists to export into files.");
            this.m_messages.Add("msgBackupReady", "Ready to backup.");
            this.m_messages.Add("msgRestoreReady", "Ready to restore.");
            this.m_messages.Add("msgExportReady", "Ready to export files.");
            this.m_messages.Add("msgBackupStarted", "Backup started.");
            this.m_messages.Add("msgRestoreStarted", "Restore started.");
            this.m_messages.Add("msgExportStarted", "Export started.");
            this.m_messages.Add("msgBackupFinished", "Backup finished.");
            this.m_messages.Add("msgRestoreFinished", "Restore finished.");
            this.m_messages.Add("msgExportFinished", "Export finished.");
            this.m_messages.Add("msgSuccess", "Successfully finished.");
            this.m_messages.Add("msgLoadingTracks", "Loading tracks for playlist \'{0}\'...");
            this.m_messages.Add("msgEmptyPlaylistBackup", "Playlist \'{0}\' doesn\'t contain any tracks and is therefore excluded from the backup...");
            this.m_messages.Add("msgEmptyPlaylistExport", "Playlist \'{0}\' doesn\'t contain any tracks and is therefore excluded from the export...");
            this.m_messages.Add("msgNoPlaylistsLeftToBackup", "There are no playlists left to backup.");
            this.m_messages.Add("msgNoPlaylistsLeftToExport", "There are no playlists left to export.");
            this.m_messages.Add("msgWritingBackupFile", "Writing backup file: {0}");
            this.m_messages.Add("msgWritingExportFile", "Writing export file: {0}");
            this.m_messages.Add("msgOverwritingExportFile", "Overwriting export file: {0}");
            this.m_messages.Add("msgCreatePlaylist", "Creating playlist \'{0}\':");
            this.m_messages.Add("msgClearQueue", "Clearing queue for room {0}...");
            this.m_messages.Add("msgAddTrack", "Adding track \'{0}\' to queue...");
            this.m_messages.Add("msgAddTrackFail", "Error adding Track \'{0}\':");
            this.m_messages.Add("msgSaveQueueAs", "Saving queue as playlist \'{0}\'...");
            this.m_messages.Add("msgSaveQueueAsFailed", "Error saving queue!");
            // Two placeholders: {0} is the existing name and {1} the new one.
            this.m_messages.Add("msgRenamePlaylist", "Renaming existing playlist \'{0}\' to \'{1}\'...");
            this.m_messages.Add("msgRenamePlaylistFailed", "Error renaming playlist \'{0}\'!");
            this.m_messages.Add("msgUnregistered", "unregistered");
            // Lowercase single words, like msgUnregistered and msgOld, rather than full sentences.
            this.m_messages.Add("msgYes", "yes");
            this.m_messages.Add("msgNo", "no");
            this.m_messages.Add("msgBackupSummary", "Backup summary:");
            this.m_messages.Add("msgRestoreSummary", "Restore summary:");
            this.m_messages.Add("msgExportSummary", "Export summary:");
            this.m_messages.Add("msgSelectedPlaylists", "Selected playlists:");
            // Singular and plural wordings are separate keys, as are the two rename entries below.
            // The table has no pluralization logic, so choosing between them is left to whoever
            // calls GetMessage.
            this.m_messages.Add("msgRestoreSelectedPlaylist", "Selected playlist will be restored as:");
            this.m_messages.Add("msgRestoreSelectedPlaylists", "Selected playlists will be restored as:");
            this.m_messages.Add("msgRestorePlaylistToRename", "The following existing playlist will be renamed to:");
            this.m_messages.Add("msgRestorePlaylistsToRename", "The following existing playlists will be renamed to:");
            this.m_messages.Add("msgRestoreFromFile", "From file:");
            this.m_messages.Add("msgBackupLocation", "Backup location:");
            this.m_messages.Add("msgBackupZone", "Backup from zone:");
            // \' inside a C# string literal is just an apostrophe, so {0} appears between single
            // quotes in the final text.
            this.m_messages.Add("msgBackupLocationWarning", "Warning: all backups in the file \'{0}\' will be overwritten!");
            this.m_messages.Add("msgOld", "old");
            this.m_messages.Add("msgExportOptions", "Configure export options.");
            this.m_messages.Add("msgExportOptionsCSV", "Configure CSV export options.");
            this.m_messages.Add("msgLogSaved", "Log saved successfully to: {0}");
            this.m_messages.Add("msgInvalidIpAddress", "{0} is not a valid IPv4 address.");
            this.m_messages.Add("msgNotMasterZone", "Speaker with IP address {0} is not master of its zone. Please add a master zone speaker.");
            this.m_messages.Add("msgNoAnswer", "Speaker with IP address {0} didn\'t answer, please check the address.");
            // {0} is followed directly by "s", so it is meant to be a number of seconds.
            this.m_messages.Add("msgLoadingTimeout", "Loading the playlist took longer than {0}s --> cancelling.");
            // {0} fills a quoted zone name and {1} a value in parentheses.
            this.m_messages.Add("msgSwitchingZone", "Switching to zone \'{0}\' ({1}), please try again.");
            this.m_messages.Add("msgPlaylists", "Playlists");
            this.m_messages.Add("msgNoConnection", "no connection");
            // The lbl keys hold short labels rather than status messages.
            this.m_messages.Add("lblRenameExisting", "rename existing playlist");
            this.m_messages.Add("lblPostfixOnNew", "add backup date to new playlist");
            this.m_messages.Add("lblSonoSaverBackupFiles", "SonoSaver backup files");
            // The only dialog key present in English; every other Dialog-prefixed key exists only
            // in the German table.
            this.m_messages.Add("DialogAddZone_DialogConnect", "Set connection");
        }

        /// <summary>
        /// Fills the table with German text. The first 81 entries repeat the English msg keys in
        /// the same order. They are followed by the lbl keys, then menu, form and dialog keys.
        /// Every English key appears here, along with 80 German-only ones.
        /// </summary>
        private void InitDE()
        {
            this.m_messages.Add("msgProgramDescription", "{0} ermöglicht die Sicherung und Wiederherstellung Ihrer mühsam erstellen Sonos Playlisten. Es können mehrere Sicherungen in einer Datei gespeichert werden und beim Sichern/Wiederherstellen haben Sie volle Kontrolle über jeden Schritt des Vorgangs.");
            this.m_messages.Add("msgInvalidKey", "Ungültiges Keyfile.");
            this.m_messages.Add("msgKeyApplied", "Keyfile für \'{0}\' (Sonos-ID: {1}) erfolgreich angewendet.");
            this.m_messages.Add("msgSureToUnregister", "Sind Sie sicher, dass Sie die Registrierung der Applikation entfernen möchten?");
            this.m_messages.Add("msgKeyRemoved", "Keyfile erfolgreich entfernt.");
            this.m_messages.Add("msgSonosID", "Ihre Sonos-ID: {0}");
            this.m_messages.Add("msgUnregisteredVersion", "Unregistrierte Version: Anzahl Titel ist limitiert auf 20 pro Playliste. Bitte registrieren für unbegrenzte Anzahl Titel...");
            // Same {0:N0} format as the English entry. The group separator comes from the culture
            // used when the text is formatted, not from this string.
            this.m_messages.Add("msgUnregisteredVersionSkippingTracks", "Unregistrierte Version: überspringe {0:N0} Titel.");
            this.m_messages.Add("msgInvalidSonosID", "Ihre Sonos-ID ({0}) stimmt nicht mit derjenigen des Lizenz-Keys ({1}) überein.");
            this.m_messages.Add("msgUnregister", "Möchten Sie die aktuelle Lizenz deregistrieren?");
            // Tab characters align the two version lines, as in the English text.
            this.m_messages.Add("msgNewVersion", "Eine neue Version steht zur Verfügung:\r\nIhre Version:\t{0}\r\nOnline Version:\t{1}");
            this.m_messages.Add("msgNewVersionWebsite", "Möchten Sie jetzt die Webseite besuchen?");
            this.m_messages.Add("msgNewVersionSetup", "Möchten Sie jetzt den neuen Setup laden und ausführen oder lieber die Webseite für ein manuelles Herunterladen besuchen?\r\nJa = Setup\r\nNein = Webseite");
            this.m_messages.Add("msgUsingLatestVersion", "Ihre Version ist auf dem aktuellsten Stand.");
            this.m_messages.Add("msgDiscoverSonos", "Suche Sonos-System...");
            this.m_messages.Add("msgSonosNotFound", "Es konnten keine Sonos-Zonen im Netzwerk gefunden werden.");
            this.m_messages.Add("msgGetZoneAttributes", "Ermittle Zonen-Attribute...");
            this.m_messages.Add("msgGetZoneMasters", "Ermittle Haupt-Zonen...");
            this.m_messages.Add("msgGetZoneDetails", "Ermittle Zonen-Details...");
            this.m_messages.Add("msgGetSonosID", "Ermittle Sonos-ID...");
            this.m_messages.Add("msgLoadPlaylists", "Lade Playlisten...");
            this.m_messages.Add("msgReloadPlaylists", "Nachladen der Playlisten...");
            this.m_messages.Add("msgError", "Fehler: {0}");
            this.m_messages.Add("msgChooseAction", "Wählen Sie eine Aktion.");
            this.m_messages.Add("msgRestoreLocation", "Wählen Sie Ihre Sicherungsdatei.");
            this.m_messages.Add("msgBackupSelectLocation", "Wählen Sie einen Pfad für Ihre Sicherungsdatei.");
            this.m_messages.Add("msgBackupSelection", "Wählen Sie die Playlisten für die Sicherung.");
            this.m_messages.Add("msgRestoreSelection", "Wählen Sie die Playlisten für die Wiederherstellung.");
            this.m_messages.Add("msgExportSelection", "Wählen Sie die Playlisten für den Datei-Export.");
            this.m_messages.Add("msgBackupReady", "Bereit zur Sicherung.");
            this.m_messages.Add("msgRestoreReady", "Bereit zur Wiederherstellung.");
            this.m_messages.Add("msgExportReady", "Bereit für den Datei-Export.");
            this.m_messages.Add("msgBackupStarted", "Sicherung gestartet.");
            this.m_messages.Add("msgRestoreStarted", "Wiederherstellung gestartet.");
            this.m_messages.Add("msgExportStarted", "Export gestartet.");
            this.m_messages.Add("msgBackupFinished", "Sicherung beendet.");
            this.m_messages.Add("msgRestoreFinished", "Wiederherstellung beendet.");
            this.m_messages.Add("msgExportFinished", "Export beendet.");
            this.m_messages.Add("msgSuccess", "Erfolgreich beendet.");
            this.m_messages.Add("msgLoadingTracks", "Lade Titel der Playliste \'{0}\'...");
            this.m_messages.Add("msgEmptyPlaylistBackup", "Die Playliste \'{0}\' beinhaltet keine Titel und wird deshalb von der Sicherung ausgeschlossen...");
            this.m_messages.Add("msgEmptyPlaylistExport", "Die Playliste \'{0}\' beinhaltet keine Titel und wird deshalb vom Export ausgeschlossen...");
            this.m_messages.Add("msgNoPlaylistsLeftToBackup", "Es sind keine Playlisten mehr übrig für eine Sicherung.");
            this.m_messages.Add("msgNoPlaylistsLeftToExport", "Es sind keine Playlisten mehr übrig für einen Export.");
            this.m_messages.Add("msgWritingBackupFile", "Schreibe Sicherungsdatei: {0}");
            this.m_messages.Add("msgWritingExportFile", "Schreibe Exportdatei: {0}");
            this.m_messages.Add("msgOverwritingExportFile", "Überschreibe Exportdatei: {0}");
            this.m_messages.Add("msgCreatePlaylist", "Erstelle Playliste \'{0}\':");
            this.m_messages.Add("msgClearQueue", "Leere Abspielliste für Raum {0}...");
            this.m_messages.Add("msgAddTrack", "Füge Titel \'{0}\' zur Abspielliste hinzu...");
            this.m_messages.Add("msgAddTrackFail", "Fehler beim Hinzufügen des Titels \'{0}\':");
            this.m_messages.Add("msgSaveQueueAs", "Speichere Abspielliste als Playliste \'{0}\'...");
            this.m_messages.Add("msgSaveQueueAsFailed", "Fehler beim Speichern der Abspielliste!");
            // Keeps {0} as the old name and {1} as the new name, matching the English order even
            // though the German sentence is built differently.
            this.m_messages.Add("msgRenamePlaylist", "Benenne existierende Playliste \'{0}\' um zu \'{1}\'...");
            this.m_messages.Add("msgRenamePlaylistFailed", "Fehler beim Umbenenenn der Playliste \'{0}\'!");
            this.m_messages.Add("msgUnregistered", "unregistriert");
            this.m_messages.Add("msgYes", "ja");
            this.m_messages.Add("msgNo", "nein");
            this.m_messages.Add("msgBackupSummary", "Sicherungs-Zusammenfassung:");
            this.m_messages.Add("msgRestoreSummary", "Wiederherstellungs-Zusammenfassung:");
            this.m_messages.Add("msgExportSummary", "Export-Zusammenfassung:");
            this.m_messages.Add("msgSelectedPlaylists", "Gewählte Playlisten:");
            this.m_messages.Add("msgRestoreSelectedPlaylist", "Gewählte Playliste wird wiederhergestellt als:");
            this.m_messages.Add("msgRestoreSelectedPlaylists", "Gewählte Playlisten werden wiederhergestellt als:");
            this.m_messages.Add("msgRestorePlaylistToRename", "Die folgende Playliste wird umbenannt zu:");
            this.m_messages.Add("msgRestorePlaylistsToRename", "Die folgenden Playlisten werden umbenannt zu:");
            this.m_messages.Add("msgRestoreFromFile", "Aus Datei:");
            this.m_messages.Add("msgBackupLocation", "Sicherungspfad:");
            this.m_messages.Add("msgBackupZone", "Wiederherstellung ab Zone:");
            this.m_messages.Add("msgBackupLocationWarning", "Warnung: Alle Sicherungen in der Datei \'{0}\' werden überschrieben!");
            this.m_messages.Add("msgOld", "alt");
            this.m_messages.Add("msgExportOptions", "Konfigurieren Sie die Export-Optionen.");
            this.m_messages.Add("msgExportOptionsCSV", "Konfigurieren Sie die CSV-Export-Optionen.");
            this.m_messages.Add("msgLogSaved", "Log erfolgreich gespeichert nach: {0}");
            this.m_messages.Add("msgInvalidIpAddress", "{0} ist keine gültige IPv4-Adresse.");
            this.m_messages.Add("msgNotMasterZone", "Lautsprecher mit IP-Adresse {0} ist nicht Master seiner Zone. Bitte fügen Sie den Lautsprecher einer Master-Zone hinzu.");
            this.m_messages.Add("msgNoAnswer", "Lautsprecher mit IP-Adresse {0} antwortet nicht, bitte überprüfen Sie die Adresse.");
            this.m_messages.Add("msgLoadingTimeout", "Das Laden der Playliste ging länger als {0}s --> abbrechen.");
            this.m_messages.Add("msgSwitchingZone", "Wechsel zur Zone \'{0}\' ({1}), bitte versuchen Sie es nochmals.");
            this.m_messages.Add("msgPlaylists", "Playlisten");
            this.m_messages.Add("msgNoConnection", "keine Verbindung");
            this.m_messages.Add("lblRenameExisting", "benenne die existierende Playliste um");
            this.m_messages.Add("lblPostfixOnNew", "ergänze die neue Playliste um das Sicherungsdatum");
            // lblBrowse has no English counterpart, so GetMessage returns String.Empty for it when
            // English is loaded.
            this.m_messages.Add("lblBrowse", "Wählen...");
            this.m_messages.Add("lblSonoSaverBackupFiles", "SonoSaver-Sicherungsdateien");
            // The & is part of the stored text. A control that treats & as an access-key marker
            // shows the following letter underlined instead of the ampersand.
            this.m_messages.Add("m_menuItem_File", "&Datei");
            this.m_messages.Add("m_menuItem_Help", "&Hilfe");
            this.m_messages.Add("m_menuItem_AutoCheckUpdate", "Beim Programmstart auf Update prüfen");
            this.m_messages.Add("m_menuItem_CheckUpdate", "Jetzt auf Update prüfen");
            this.m_messages.Add("m_menuItem_Website", "Besuche Webseite");
            this.m_messages.Add("m_menuItem_About", "Über SonoSaver...");
            this.m_messages.Add("m_menuItem_Quit", "Beenden");
            // From here on, keys join a form name and a control-style name with underscores, for
            // example FormMain_ctrlBtnHome. None of these exist in the English table.
            this.m_messages.Add("FormMain_ctrlBtnHome", "Hauptmenü");
            this.m_messages.Add("FormMain_ctrlBtnReloadPlaylists", "Playlisten nachladen");
            this.m_messages.Add("FormMain_ctrlBtnBack", "<- Zurück");
            this.m_messages.Add("FormMain_ctrlBtnNext", "Nächster Schritt ->");
            this.m_messages.Add("FormMain_ctrlBtnScan", "Scanne Netzwerk nach Sonos");
            this.m_messages.Add("FormMain_ctrlLinkBtnConnected", "Verbunden mit:");
            this.m_messages.Add("FormMain_ctrlBtnAddZone", "Lautsprecher manuell hinzufügen");
            this.m_messages.Add("FormMain_ctrlBtnBackup", "Sicherung");
            this.m_messages.Add("FormMain_ctrlBtnRestore", "Wiederherstellung");
            this.m_messages.Add("FormMain_ctrlGbRegistered", "Lizenz");
            this.m_messages.Add("FormMain_ctrlGbRegistered_lblUserNameTo", "Registriert für:");
            this.m_messages.Add("FormMain_ctrlGbRegistered_lblSonosID", "Sonos-IDs:");
            this.m_messages.Add("FormMain_ctrlGbUnregistered", "Unregistrierte Version");
            // \r\n splits the text over two lines, and it repeats the 20-track figure from
            // msgUnregisteredVersion.
            this.m_messages.Add("FormMain_ctrlGbUnregistered_lblRegisterInfo", "Die unregistrierte Version ist limitiert auf 20 Titel pro Playliste.\r\nBitte registrieren, um unlimitierte Anzahl Titel pro Playliste zu sichern und wiederherzustellen.");
            this.m_messages.Add("FormMain_ctrlGbUnregistered_ctrlBtnRegister", "Registrieren");
            this.m_messages.Add("FormMain_ctrlCheckBackupAppend", "Sicherung zu bestehender Datei hinzufügen");
            this.m_messages.Add("FormMain_lblSystems", "Sonos-System für die Wiederherstellung:");
            this.m_messages.Add("FormMain_lblZones", "Raum für Wiederherstellung (Wiedergabe wird gestoppt und die aktuelle Abspielliste geleert):");
            this.m_messages.Add("FormMain_lblRestoreNameModes", "Falls eine Playliste bereits existiert, dann");
            this.m_messages.Add("FormMain_ctrlBtnStartBackup", "Starte Sicherung");
            this.m_messages.Add("FormMain_ctrlBtnStartRestore", "Starte Wiederherstellung");
            this.m_messages.Add("FormMain_ctrlBtnExport", "Datei-Export");
            this.m_messages.Add("FormMain_lblExportFolder", "Export-Ordner");
            this.m_messages.Add("FormMain_lblExportType", "Export-Typ");
            this.m_messages.Add("FormMain_lblEncoding", "Codierung");
            this.m_messages.Add("FormMain_lblNewline", "Zeilenumbruch-Sequenz");
            this.m_messages.Add("FormMain_lblDirectorySeparator", "Verzeichnis-Separator");
            this.m_messages.Add("FormMain_ctrlCheckConvertToLocalPath", "Konvertiere Sonos-Pfade zu lokalen Dateipfaden");
            this.m_messages.Add("FormMain_ctrlCheckConvertToSpotifyURL", "Konvertiere Spotify-Links zu Weblinks:");
            this.m_messages.Add("FormMain_ctrlCheckExportOverwrite", "Überschreibe existierende Dateien");
            this.m_messages.Add("FormMain_ctrlCheckAutoSaveLog", "Speichere Logdatei im Verzeichnis");
            this.m_messages.Add("FormMain_ctrlBtnResetLog", "Log zurücksetzen");
            this.m_messages.Add("FormMain_ctrlBtnSaveLog", "Speichere Log...");
            this.m_messages.Add("FormMain_ctrlGbITunesInfo_lblITunesInfo", "Das iTunes-XML-Format ermöglicht es, die Playlisten mithilfe meiner iTunes2Spotify-App nach Spotify zu exportieren. Weitere Infos finden sich hier:");
            this.m_messages.Add("FormMain_lblCsvRecordSeparator", "Datensatz-Trennzeichen");
            this.m_messages.Add("FormMain_ctrlCheckCsvWriteHeaderRow", "Kopfzeile schreiben");
            this.m_messages.Add("FormMain_lblCsvStringEnclosure", "Text-Umschliess-Zeichen");
            this.m_messages.Add("FormMain_ctrlCheckCsvEncloseStringsOnlyIfNecessary", "Nur Texte umschliessen, die das Datensatz-Trennzeichen enthalten");
            this.m_messages.Add("FormMain_lblCsvEscapeString", "Escape-Zeichen");
            // Uses a lone \n for its line break, where the other multi-line entries use \r\n.
            this.m_messages.Add("FormMain_lblCsvEscapeStringInfo", "Falls ein Text das Umschliess-Zeichen enthält, wird dieses mittels des Escape-Zeichens markiert.\nNormalerweise sind diese beiden Zeichen identisch.");
            this.m_messages.Add("FormMain_gbColumns", "Verfügbare Spalten");
            this.m_messages.Add("FormMain_ctrlGbColumnsSelected", "Gewählte Spalten");
            this.m_messages.Add("FormMain_ctrlGbColumnsSelected_ctrlColumnsSelected_columnOriginal", "Original-Name");
            this.m_messages.Add("FormMain_ctrlGbColumnsSelected_ctrlColumnsSelected_columnAlias", "Export-Name");
            this.m_messages.Add("FormMain_ctrlBtnColumnAdd", "Hinzufügen >>");
            this.m_messages.Add("FormMain_ctrlBtnColumnRemove", "<< Entfernen");
            this.m_messages.Add("FormMain_ctrlBtnColumnUp", "Nach oben");
            this.m_messages.Add("FormMain_ctrlBtnColumnDown", "Nach unten");
            // The key's suffix repeats the dialog name itself, as do
            // DialogRegisterInfo_DialogRegisterInfo and DialogAddZone_DialogAddZone.
            this.m_messages.Add("DialogRegister_DialogRegister", "Registrierung");
            this.m_messages.Add("DialogRegister_ctrlBtnCancel", "Abbrechen");
            this.m_messages.Add("DialogRegister_ctrlGBApplyKey", "Key anwenden");
            this.m_messages.Add("DialogRegister_ctrlGBApplyKey_lblKey", "Bitte den Key hier aus der Zwischenablage einfügen oder das Keyfile mittels \'Keyfile laden\' auswählen.");
            this.m_messages.Add("DialogRegister_ctrlGBApplyKey_ctrlBtnLoadKey", "Keyfile laden");
            this.m_messages.Add("DialogRegister_ctrlGBReceiveKey", "Erhalte ein Keyfile");
            this.m_messages.Add("DialogRegister_ctrlGBReceiveKey_ctrlBtnOnlineForm", "Öffne Online-Formular");
            this.m_messages.Add("DialogRegister_ctrlGBReceiveKey_lblOnlineForm", "Bitte verwenden Sie das Online-Formular für die Registrierung. Das Keyfile erhalten Sie innert 24h.");
            this.m_messages.Add("DialogRegister_ctrlBtnUseKey", "Key anwenden");
            this.m_messages.Add("DialogRegisterInfo_DialogRegisterInfo", "Registrierungs-Info");
            this.m_messages.Add("DialogRegisterInfo_ctrlBtnClose", "Schliessen");
            this.m_messages.Add("DialogRegisterInfo_ctrlBtnUnregister", "Registrierung aufheben");
            this.m_messages.Add("DialogRegisterInfo_ctrlGBLicInfo", "Lizenz-Information");
            this.m_messages.Add("DialogRegisterInfo_ctrlGBLicInfo_lblLicVersion", "Lizenzversion:");
            this.m_messages.Add("DialogRegisterInfo_ctrlGBLicInfo_lbLicDate", "Lizenzdatum:");
            this.m_messages.Add("DialogRegisterInfo_ctrlGBLicInfo_lblEmail", "E-Mail:");
            this.m_messages.Add("DialogRegisterInfo_ctrlGBLicInfo_lblUserName", "Benutzername:");
            this.m_messages.Add("DialogRegisterInfo_ctrlGBLicInfo_lblSonosID", "Sonos-IDs:");
            this.m_messages.Add("DialogRegisterInfo_ctrlGBLicInfo_lblApp", "Applikation:");
            this.m_messages.Add("DialogAddZone_DialogAddZone", "Lautsprecher manuell hinzufügen");
            // Same key as the last English entry, making it the only dialog string that resolves
            // in both languages.
            this.m_messages.Add("DialogAddZone_DialogConnect", "Verbindung konfigurieren");
            this.m_messages.Add("DialogAddZone_lblAddress", "Bitte IP-Adresse eines Master-Lautsprechers eingeben:");
            this.m_messages.Add("DialogAddZone_ctrlBtnAddZone", "Lautsprecher hinzufügen");
            this.m_messages.Add("DialogAddZone_ctrlBtnConnect", "Verbinden");
            this.m_messages.Add("DialogAddZone_ctrlBtnCancel", "Abbrechen");
        }
    }
}
