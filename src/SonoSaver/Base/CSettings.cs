/*
 * Saves chosen properties of registered Eto controls to an XML settings file in the user's
 * application-data folder, and restores them later. RegisterControl maps each control to a key
 * made from its window and ancestor IDs plus a property name. It keeps that key in a static table
 * and hooks the owning window's Load and Closed events once. On Load the stored rows for that
 * window are pushed into its controls. On Closed the current values are read back into the dataset
 * and the window's keys are dropped. Values only come back if LoadSettings has filled the dataset
 * before a window loads, and SaveSettings writes everything, including free values set through
 * SetValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using Eto.Forms;
using SonoSaver.eto.Data;

namespace SonoSaver.Base {
    public class CSettings {
        /// <summary>
        /// The single in-memory store of setting rows, shared by all windows. Rows are keyed by a
        /// full control key or by any free key passed to SetValue.
        /// </summary>
        private static DataSetSettings m_dataSetSettings = new DataSetSettings();
        private static string m_fileName = "Settings.xml";
        /// <summary>
        /// Maps a key such as frmMain_grpOptions_chkAuto;Checked to the control it came from. The
        /// part after the semicolon is the property that is read and written by reflection.
        /// </summary>
        private static Hashtable m_registeredControls = new Hashtable();
        /// <summary>
        /// Windows whose Load and Closed handlers are already attached, so each window is hooked
        /// only once.
        /// </summary>
        private static List<Window> m_windows = new List<Window>();

        /// <summary>
        /// Settings folder under the roaming application-data directory, named after the
        /// application with a trailing Free removed.
        /// </summary>
        public static string FolderPath {
            get {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Func.GetApplicationNameForFileSystem());
            }
        }

        private static string FilePath { get { return Path.Combine(CSettings.FolderPath, m_fileName); } }

        /// <summary>
        /// Nimmt diese Control in die Einstellungen mit auf.
        /// ID bilden aus ParentWindow + ParentControls + Control.
        /// </summary>
        /// <param name="ctrl">Control</param>
        /// <param name="parentWindow">ParentWindow, falls es im Control nicht verfügbar ist</param>
        public static void RegisterControl(Control ctrl, Window parentWindow = null) {
            // Branches are tested in order, so the first matching type decides which property is
            // saved. A Window saves Location, and only resizable windows also save ClientSize and
            // WindowState. Any other control falls back to Text.
            if (ctrl is Window) {
                RegisterControl(ctrl, "Location", parentWindow);
                if ((ctrl as Window).Resizable) {
                    RegisterControl(ctrl, "ClientSize", parentWindow);
                    RegisterControl(ctrl, "WindowState", parentWindow);
                }
            }
            else if (ctrl is CheckBox) {
                RegisterControl(ctrl, "Checked", parentWindow);
            }
            else if (ctrl is ComboBox) {
                RegisterControl(ctrl, "Text", parentWindow);
            }
            else if (ctrl is DropDown) {
                RegisterControl(ctrl, "SelectedKey", parentWindow);
            }
            else if (ctrl is NumericStepper) {
                RegisterControl(ctrl, "Value", parentWindow);
            }
            else if (ctrl is FilePicker) {
                RegisterControl(ctrl, "FilePath", parentWindow);
            }
            else {
                RegisterControl(ctrl, "Text", parentWindow);
            }
        }
        /// <summary>
        /// On a duplicate key the first registered control is kept. The window comes from
        /// parentWindow when given, because a control not yet placed in a window may have no
        /// ParentWindow. Without either, the key is stored but no Load or Closed handler is
        /// attached.
        /// </summary>
        public static void RegisterControl(Control ctrl, string propertyName, Window parentWindow = null) {
            string key = ControlHelper.BuildControlUniqueName(ctrl, parentWindow) + ";" + propertyName;
            if (!m_registeredControls.ContainsKey(key)) {
                m_registeredControls.Add(key, ctrl);
            }

            Window tmpParentWindow = (parentWindow != null) ? parentWindow : ctrl.ParentWindow;
            if (tmpParentWindow != null && !m_windows.Contains(tmpParentWindow)) {
                m_windows.Add(tmpParentWindow);
                tmpParentWindow.Load += Window_Load;
                tmpParentWindow.Closed += Window_Closed;
            }
        }
        /// <summary>
        /// Runs when a hooked window loads and restores every registered key that starts with its
        /// ID.
        /// </summary>
        private static void Window_Load(object sender, EventArgs e) {
            CSettings.ApplySettingsToControls((Eto.Forms.Window)sender);
        }
        private static void Window_Closed(object sender, EventArgs e) {
            Window w = sender as Window;
            if (m_windows.Contains(w)) {
                m_windows.Remove(w);
                w.Load -= Window_Load;
                w.Closed -= Window_Closed;

                // A minimized window is set back to Normal before its values are read, so the
                // saved WindowState is not Minimized.
                if (w.WindowState == WindowState.Minimized) {
                    w.WindowState = WindowState.Normal;
                }
            }
            // Reads values even when the window was not in the list, then drops all of the
            // window's keys. The window must be registered again before its next Load.
            CSettings.ReadSettingsFromControls(w, true);
        }

        /// <summary>
        /// Returns false when the file does not exist or reading fails. A read error is shown to
        /// the user instead of thrown.
        /// </summary>
        public static bool LoadSettings() {
            bool result = false;
            if (File.Exists(CSettings.FilePath)) {
                try {
                    m_dataSetSettings.ReadXml(CSettings.FilePath);
                    result = true;
                }
                catch (Exception ex) {
                    iMessageBox.ShowError(ex, "CSettings.LoadSettings()");
                }
            }
            return result;
        }
        public static bool SaveSettings() {
            bool result = false;
            try {
                string folderPath = Path.GetDirectoryName(CSettings.FilePath);
                if (Directory.Exists(folderPath) == false) {
                    // If creating the folder fails, the parent folder is opened and the user is
                    // asked to create it by hand. After they click OK, writing is attempted
                    // anyway; if that still fails, the outer catch reports it and returns false.
                    try {
                        Directory.CreateDirectory(folderPath);
                    }
                    catch (Exception exp) {
                        System.Diagnostics.Process.Start(Directory.GetParent(folderPath).FullName);
                        iMessageBox.Show("The directory '" + folderPath + "' could not be created:" + Environment.NewLine + exp.Message + Environment.NewLine + Environment.NewLine + "Please create it manually and click 'OK'.");
                    }
                }
                // The written XML holds the inline schema along with the rows.
                m_dataSetSettings.WriteXml(CSettings.FilePath, XmlWriteMode.WriteSchema);
                result = true;
            }
            catch (Exception ex) {
                iMessageBox.ShowError(ex, "CSettings.SaveSettings()");
            }
            return result;
        }

        public static void ApplySettingsToControls(Window window) {
            // Only this window's keys match, because every key built with a window begins with its
            // ID and an underscore.
            foreach (string key in m_registeredControls.Keys) {
                if (key.StartsWith(window.ID + "_")) {
                    CSettings.ApplySettingsToControl(key);
                }
            }
        }
        public static void ApplySettingsToControl(Control ctrl, Window parentWindow = null) {
            // The trailing semicolon stops the prefix from matching controls whose names only
            // begin with this control's name, such as chkAuto versus chkAutoStart.
            string prefix = ControlHelper.BuildControlUniqueName(ctrl, parentWindow) + ";";
            foreach (string key in m_registeredControls.Keys) {
                if (key.StartsWith(prefix)) {
                    ApplySettingsToControl(key);
                }
            }
        }
        private static void ApplySettingsToControl(string key) {
            if (m_registeredControls.ContainsKey(key)) {
                Control ctrl = (Control)m_registeredControls[key];
                // The text after the semicolon is the property name, as built in RegisterControl.
                string propertyName = key.Split(new char[] { ';' })[1];
                DataSetSettings.SettingRow row = m_dataSetSettings.Setting.FindByKey(key);
                // A key with no stored row leaves the control unchanged. A null stored value is
                // passed on as null.
                if (row != null) {
                    ControlHelper.SetPropertyValue(ctrl, propertyName, (row.IsValueNull()) ? null : row.Value);
                }
            }
        }

        public static void ReadSettingsFromControls(Window window, bool unregisterControls) {
            // Keys are collected first and removed after the loop, because removing from a
            // Hashtable while enumerating its keys throws.
            List<string> keysToRemove = new List<string>();
            foreach (string key in m_registeredControls.Keys) {
                if (key.StartsWith(window.ID + "_")) {
                    CSettings.ReadSettingsFromControl(key);
                    if (unregisterControls) {
                        keysToRemove.Add(key);
                    }
                }
            }
            foreach (string key in keysToRemove) {
                m_registeredControls.Remove(key);
            }
        }
        public static void ReadSettingsFromControl(Control ctrl, Window parentWindow = null) {
            string prefix = ControlHelper.BuildControlUniqueName(ctrl, parentWindow) + ";";
            foreach (string key in m_registeredControls.Keys) {
                if (key.StartsWith(prefix)) {
                    ReadSettingsFromControl(key);
                }
            }
        }
        private static void ReadSettingsFromControl(string key) {
            if (m_registeredControls.ContainsKey(key)) {
                Control ctrl = (Control)m_registeredControls[key];
                string propertyName = key.Split(new char[] { ';' })[1];
                DataSetSettings.SettingRow row = m_dataSetSettings.Setting.FindByKey(key);
                if (row == null) {
                    // The first save of a key creates its row.
                    row = m_dataSetSettings.Setting.NewSettingRow();
                    row.Key = key;
                    m_dataSetSettings.Setting.AddSettingRow(row);
                }
                // The value is stored as text from ControlHelper.ConvertToString; for example, a
                // Point is stored as 100;50.
                row.Value = ControlHelper.GetPropertyValue(ctrl, propertyName);
            }
        }

        /// <summary>
        /// Booleans are stored as True or False through ToString.
        /// </summary>
        public static bool SetValue(string key, bool value) {
            return CSettings.SetValue(key, value.ToString());
        }
        /// <summary>
        /// Returns true only when a new row was created. Overwriting an existing key returns false.
        /// </summary>
        public static bool SetValue(string key, string value) {
            bool result = false;
            DataSetSettings.SettingRow row = m_dataSetSettings.Setting.FindByKey(key);
            if (row == null) {
                row = m_dataSetSettings.Setting.NewSettingRow();
                row.Key = key;
                m_dataSetSettings.Setting.AddSettingRow(row);
                result = true;
            }
            row.Value = value;
            return result;
        }
        /// <summary>
        /// Returns null when the key has never been stored.
        /// </summary>
        public static string GetValue(string key) {
            string result = null;
            DataSetSettings.SettingRow row = m_dataSetSettings.Setting.FindByKey(key);
            if (row != null) {
                result = row.Value;
            }
            return result;
        }
    }
}
