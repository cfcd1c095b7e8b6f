/*
 * Provides the reflection, naming and translation helpers that the settings code and the windows
 * depend on. BuildControlUniqueName turns a control's position in its window into an ID path
 * joined by underscores. That path serves as the settings key and, with TabPage ancestors skipped,
 * as the translation key. Property values move between controls and stored text through
 * GetPropertyValue with ConvertToString and through ConvertToType with SetPropertyValue, and the
 * two directions must use matching formats. Translate looks up each control's key in the shared
 * Translation instance and writes any non-empty text back to controls, grid headers and menu
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eto;
using Eto.Forms;
using Eto.Drawing;

namespace SonoSaver.Base {
    public class ControlHelper {
        /// <summary>
        /// Shared by every translation lookup; InitTranslation initializes it.
        /// </summary>
        private static Translation m_translation = new Translation();

        public static void InitTranslation() {
            ControlHelper.m_translation.Init();
        }

        public static List<Control> GetAllControls(Window window, List<Type> typesToFetch = null) {
            return ControlHelper.GetAllChildControls(window, typesToFetch);
        }
        /// <summary>
        /// Keeps only controls with a non-empty ID and, when typesToFetch is given, whose exact
        /// runtime type is listed. A subclass of a listed type is not matched, because
        /// List.Contains compares Type objects for equality.
        /// </summary>
        public static List<Control> GetAllChildControls(Container control, List<Type> typesToFetch = null) {
            List<Control> result = new List<Control>();
            foreach (Control ctrl in control.Children) {
                if (!string.IsNullOrEmpty(ctrl.ID) && (typesToFetch == null || typesToFetch.Contains(ctrl.GetType()))) {
                    result.Add(ctrl);
                }
            }
            return result;
        }
        /// <summary>
        /// Walks depth-first, adding each item before the items of its submenu. Submenus are
        /// searched even when their parent item has no ID and is itself left out.
        /// </summary>
        public static List<MenuItem> GetAllMenuItems(MenuItemCollection menuItems, bool onlyWithID = true) {
            List<MenuItem> result = new List<MenuItem>();
            if (menuItems != null) {
                for (int i = 0; i < menuItems.Count; i++) {
                    MenuItem menuItem = menuItems[i];
                    if (!onlyWithID || !string.IsNullOrEmpty(menuItem.ID)) {
                        result.Add(menuItem);
                    }
                    ISubmenu submenu = menuItem as ISubmenu;
                    if (submenu != null) {
                        result.AddRange(ControlHelper.GetAllMenuItems(submenu.Items, onlyWithID));
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// With forTranslate set, TabPage ancestors are left out of the name, so moving a control
        /// to another tab does not change its translation key.
        /// </summary>
        public static string BuildControlUniqueName(Control ctrl, Window parentWindow = null, bool forTranslate = false) {
            List<Type> typesToSkip = new List<Type>();
            if (forTranslate) {
                typesToSkip.Add(typeof(TabPage));
            }
            string name = ctrl.ID;
            Control control = ctrl.Parent;
            Window window = (parentWindow != null) ? parentWindow : ctrl.ParentWindow;
            // Climbs from the parent up to, but not including, the window, putting each ancestor
            // that has an ID in front. For example, chkAuto inside grpOptions in window frmMain
            // gives frmMain_grpOptions_chkAuto, and an unnamed panel between them adds nothing.
            while (control != null && control != window) {
                if (!typesToSkip.Contains(control.GetType()) && !string.IsNullOrEmpty(control.ID)) {
                    name = control.ID + "_" + name;
                }
                control = control.Parent;
            }
            if (window != null) {
                name = window.ID + "_" + name;
            }
            return name;
        }

        /// <summary>
        /// Finds the public property by name on the runtime type and converts the stored text with
        /// ConvertToType. Returns true only when the assignment succeeds; a missing property or an
        /// exception is shown to the user and returns false.
        /// </summary>
        public static bool SetPropertyValue(Control control, string propertyName, string propertyValue) {
            bool result = false;
            try {
                PropertyInfo property = control.GetType().GetProperty(propertyName);
                if (property == null) {
                    iMessageBox.ShowError(string.Format("The class '{0}' doesn't implement the property '{1}'.", control.GetType().ToString(), propertyName), "SetPropertyValue()");
                    result = false;
                }
                else {
                    object convertedObject = ControlHelper.ConvertToType(propertyValue, property.PropertyType);
                    property.SetValue(control, convertedObject, null);
                    result = true;
                }
            }
            catch (Exception ex) {
                iMessageBox.ShowError(ex, string.Format("SetPropertyValue({0}, {1}, {2})", control.ID, propertyName, propertyValue));
            }
            return result;
        }

        public static string ConvertToString(object value) {
            string result = null;
            if (value != null) {
                result = value.ToString();

                // Point and Size become two integers joined by a semicolon, so Point(100, 50)
                // becomes 100;50, which is the form ConvertToType parses back.
                if (value.GetType() == typeof(Point)) {
                    Point point = (Point)value;
                    result = point.X.ToString() + ";" + point.Y.ToString();
                }
                else if (value.GetType() == typeof(Size)) {
                    Size size = (Size)value;
                    result = size.Width.ToString() + ";" + size.Height.ToString();
                }
                else if (value.GetType() == typeof(List<string>)) {
                    // Lists are joined with this control character as the delimiter, the same one
                    // ConvertToType splits on.
                    const char tmpDelimeter = (char)30;
                    List<string> list = (List<string>)value;
                    result = string.Join<string>(tmpDelimeter.ToString(), list);
                }

            }
            return result;
        }
        public static object ConvertToType(string value, Type type) {
            object result = value;
            try {
                // Enum names are parsed ignoring case. A nullable enum type does not take this
                // branch.
                if (type.BaseType == typeof(Enum)) {
                    result = Enum.Parse(type, value, true);
                }
                else if (type == typeof(Point)) {
                    int x = int.Parse(value.Split(new char[] { ';' })[0]);
                    int y = int.Parse(value.Split(new char[] { ';' })[1]);
                    result = new Point(x, y);
                }
                else if (type == typeof(Size)) {
                    int width = int.Parse(value.Split(new char[] { ';' })[0]);
                    int height = int.Parse(value.Split(new char[] { ';' })[1]);
                    result = new Size(width, height);
                }
                else if (type == typeof(List<string>)) {
                    result = new List<string>();
                    const char tmpDelimeter = (char)30;
                    // Null or whitespace text gives an empty list rather than a list holding one
                    // empty string.
                    if (string.IsNullOrWhiteSpace(value) == false) {
                        result = new List<string>(value.Split(new char[] { tmpDelimeter }));
                    }
                }
                else if (type == typeof(bool?)) {
                    // Null text gives a null bool? instead of being converted.
                    result = (value != null) ? (bool?)Convert.ChangeType(value, typeof(bool)) : (bool?)null;
                }
                else if (type != typeof(string)) {
                    // Strings pass through unchanged; every other type goes through
                    // Convert.ChangeType.
                    result = Convert.ChangeType(value, type);
                }
            }
            catch (Exception ex) {
                // On failure the error is shown and the value assigned before the failure is
                // returned, which for most types is the original string.
                iMessageBox.ShowError(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns null after showing an error when the property does not exist. Otherwise it
        /// returns the value in ConvertToString format.
        /// </summary>
        public static string GetPropertyValue(Control control, string propertyName) {
            PropertyInfo property = control.GetType().GetProperty(propertyName);
            if (property == null) {
                iMessageBox.ShowError(string.Format("The class '{0}' doesn't implement the property '{1}'.", control.GetType().ToString(), propertyName), "GetPropertyValue()");
                return null;
            }
            else {
                object val = property.GetValue(control, null);
                return ControlHelper.ConvertToString(val);
            }
        }

        public static string GetMessageText(string name) {
            return ControlHelper.m_translation.GetMessage(name);
        }

        /// <summary>
        /// Only these exact types are translated, plus the window itself for its title. Each gets a
        /// key from BuildControlUniqueName with TabPage ancestors skipped.
        /// </summary>
        public static void Translate(Window window) {
            List<Type> typesToTranslate = new List<Type>
            {
                typeof(Label),
                typeof(LinkButton),
                typeof(CheckBox),
                typeof(GroupBox),
                typeof(Button),
                typeof(GridView),
                typeof(TabPage),
                typeof(FilePicker)
            };
            List<Control> allControls = ControlHelper.GetAllControls(window, typesToTranslate);
            allControls.Add(window);
            foreach (Control ctrl in allControls) {
                // The null here is taken as a Window argument, so this call reaches the overload
                // that builds the key rather than the one that takes a key string.
                ControlHelper.TranslateControl(ctrl, null);
            }
            if (window.Menu != null) {
                // Menu items are translated by their bare ID, not by a path. Items without a
                // translation keep their text.
                List<MenuItem> allMenuItems = ControlHelper.GetAllMenuItems(window.Menu.Items, true);
                foreach (MenuItem menuItem in allMenuItems) {
                    string messageText = ControlHelper.GetMessageText(menuItem.ID);
                    if (!string.IsNullOrEmpty(messageText)) {
                        menuItem.Text = messageText;
                    }
                }
            }
        }
        public static void TranslateControl(Control ctrl, Window parentWindow = null) {
            ControlHelper.TranslateControl(ctrl, ControlHelper.BuildControlUniqueName(ctrl, parentWindow, true));
        }
        public static void TranslateControl(object ctrl, string key) {
            // GridView Columns
            GridView grid = ctrl as GridView;
            // Each header is looked up under the grid key plus an underscore and the column ID.
            if (grid != null && grid.ShowHeader) {
                foreach (GridColumn column in grid.Columns) {
                    string text = ControlHelper.GetMessageText(key + "_" + column.ID);
                    if (!string.IsNullOrEmpty(text)) {
                        column.HeaderText = text;
                    }
                }
            }

            FilePicker filePicker = ctrl as FilePicker;
            if (filePicker != null) {
                string text = ControlHelper.GetMessageText("lblBrowse");
                if (!string.IsNullOrEmpty(text)) {
                    try {
                        // The browse button is reached through the picker's internal layout, as
                        // the second child of its first StackLayout. If the layout has a different
                        // shape, the exception is ignored and the text stays as it was.
                        StackLayout stackLayout = ((StackLayout[])filePicker.VisualControls)[0];
                        Button button = (Button)stackLayout.Children.ToArray<Control>()[1];
                        button.Text = text;
                    }
                    catch {
                        // do nothing
                    }
                }
                // A FilePicker's own text is never set from its key.
                return;
            }

            // A missing or empty translation leaves the current text in place.
            string messageText = ControlHelper.GetMessageText(key);
            if (!string.IsNullOrEmpty(messageText)) {
                ControlHelper.SetText(ctrl, messageText);
            }
        }
        /// <summary>
        /// Text goes to a TextControl's Text, a GroupBox's Text or a Window's Title; any other
        /// object is ignored.
        /// </summary>
        public static void SetText(object ctrl, string text) {
            TextControl textControl = ctrl as TextControl;
            if (textControl != null) {
                textControl.Text = text;
                return;
            }
            GroupBox groupBox = ctrl as GroupBox;
            if (groupBox != null) {
                groupBox.Text = text;
                return;
            }
            Window window = ctrl as Window;
            if (window != null) {
                window.Title = text;
            }
        }
        /// <summary>
        /// Mirrors SetText and returns an empty string for any other object.
        /// </summary>
        public static string GetText(object ctrl) {
            TextControl textControl = ctrl as TextControl;
            if (textControl != null) {
                return textControl.Text;
            }
            GroupBox groupBox = ctrl as GroupBox;
            if (groupBox != null) {
                return groupBox.Text;
            }
            Window window = ctrl as Window;
            if (window != null) {
                return window.Title;
            }
            return string.Empty;
        }

        /// <summary>
        /// Emits one line of C# source for each control that has text, window first. Each line adds
        /// the translation key and the current text to m_messages. Texts containing a newline get a
        /// verbatim-string prefix, and double quotes are escaped with a backslash. The result
        /// overwrites a fixed file.
        /// </summary>
        public static void GeneriereTranslateTexte(Window window) {
            List<Type> typesToTranslate = new List<Type>
            {
                    typeof(Label), typeof(LinkButton), typeof(CheckBox), typeof(GroupBox), typeof(Button), typeof(TabPage)
            };
            List<Control> allControls = ControlHelper.GetAllControls(window, typesToTranslate);
            allControls.Insert(0, window);
            string messages = string.Empty;
            foreach (Control ctrl in allControls) {
                string controlText = ControlHelper.GetText(ctrl);
                if (controlText.Length > 0) {
                    string key = ControlHelper.BuildControlUniqueName(ctrl, window, true);
                    string verbatimPrefix = controlText.Contains("\n") ? "@" : string.Empty;
                    messages += "this.m_messages.Add(\"" + key + "\", " + verbatimPrefix + "\"" + controlText.Replace("\"", "\\\"") + "\");" + Environment.NewLine;
                }
            }
            System.IO.File.WriteAllText("E:\\Prj\\SonoSaver\\Dev\\Messages.txt", messages);
        }
    }
}
