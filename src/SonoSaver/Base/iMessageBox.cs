/*
 * Wraps Eto message boxes so every dialog title holds the application name, followed by a colon
 * and the caption when one is given. When the public m_ThrowExceptionInsteadMessageBox flag is
 * set, each method throws instead of showing anything. It throws with the message text, or for
 * ShowError(Exception) with the original exception. The question dialogs return the button the
 * user chose.
 */
using System;
using Eto.Forms;

namespace SonoSaver.Base {
    public class iMessageBox {
        /// <summary>
        /// A global switch read on each call, so setting it changes the behaviour for every caller
        /// at once.
        /// </summary>
        public static bool m_ThrowExceptionInsteadMessageBox = false;

        public static void Show(string text) {
            iMessageBox.Show(text, string.Empty);
        }
        public static void Show(string text, string caption) {
            if (m_ThrowExceptionInsteadMessageBox) {
                throw new Exception(text);
            }
            else {
                Eto.Forms.MessageBox.Show(text, Func.GetApplicationName() + ((string.IsNullOrEmpty(caption)) ? string.Empty : ": " + caption), MessageBoxButtons.OK, MessageBoxType.Warning, MessageBoxDefaultButton.Default);
            }
        }

        /// <summary>
        /// Warning dialog with OK and Cancel that returns the chosen DialogResult.
        /// </summary>
        public static DialogResult ShowOKCancel(string text) {
            return iMessageBox.ShowOKCancel(text, string.Empty);
        }
        public static DialogResult ShowOKCancel(string text, string caption) {
            if (m_ThrowExceptionInsteadMessageBox) {
                throw new Exception(text);
            }
            else {
                return Eto.Forms.MessageBox.Show(text, Func.GetApplicationName() + ((string.IsNullOrEmpty(caption)) ? string.Empty : ": " + caption), MessageBoxButtons.OKCancel, MessageBoxType.Warning, MessageBoxDefaultButton.Default);
            }
        }

        public static DialogResult ShowRequest(string text) {
            return iMessageBox.ShowRequest(text, string.Empty);
        }
        /// <summary>
        /// Yes/No question; the caller checks for DialogResult.Yes.
        /// </summary>
        public static DialogResult ShowRequest(string text, string caption) {
            if (m_ThrowExceptionInsteadMessageBox) {
                throw new Exception(text);
            }
            else {
                return Eto.Forms.MessageBox.Show(text, Func.GetApplicationName() + ((string.IsNullOrEmpty(caption)) ? string.Empty : ": " + caption), MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default);
            }
        }

        public static DialogResult ShowCancelableRequest(string text) {
            return iMessageBox.ShowCancelableRequest(text, string.Empty);
        }
        /// <summary>
        /// Yes/No/Cancel question, so a caller can tell a refusal from a cancellation.
        /// </summary>
        public static DialogResult ShowCancelableRequest(string text, string caption) {
            if (m_ThrowExceptionInsteadMessageBox) {
                throw new Exception(text);
            }
            else {
                return Eto.Forms.MessageBox.Show(text, Func.GetApplicationName() + ((string.IsNullOrEmpty(caption)) ? string.Empty : ": " + caption), MessageBoxButtons.YesNoCancel, MessageBoxType.Question, MessageBoxDefaultButton.Default);
            }
        }


        public static void ShowError(string text) {
            iMessageBox.ShowError(text, string.Empty);
        }
        public static void ShowError(Exception ex) {
            iMessageBox.ShowError(ex, "");
        }
        /// <summary>
        /// The messages of all nested inner exceptions are appended on new lines before the text is
        /// shown as an error dialog.
        /// </summary>
        public static void ShowError(Exception ex, string kontext) {
            if (m_ThrowExceptionInsteadMessageBox) {
                throw ex;
            }
            else {
                string message = ex.Message;
                Exception exInner = ex.InnerException;
                while (exInner != null) {
                    message += System.Environment.NewLine + "InnerException: " + exInner.Message;
                    exInner = exInner.InnerException;
                }
                iMessageBox.ShowError(message, kontext);
            }
        }
        /// <summary>
        /// The application quits after the user closes the error dialog. In throw mode ShowError
        /// throws first, so Quit is not reached.
        /// </summary>
        public static void ShowErrorAndExitApplication(Exception ex, string kontext) {
            ShowError(ex, kontext);
            Application.Instance.Quit();
        }
        public static void ShowErrorAndExitApplication(Exception ex) {
            iMessageBox.ShowErrorAndExitApplication(ex, "");
        }
        public static void ShowError(string text, string caption) {
            if (m_ThrowExceptionInsteadMessageBox) {
                throw new Exception(text);
            }
            else {
                Eto.Forms.MessageBox.Show(text, Func.GetApplicationName() + ((string.IsNullOrEmpty(caption)) ? string.Empty : ": " + caption), MessageBoxButtons.OK, MessageBoxType.Error, MessageBoxDefaultButton.Default);
            }
        }

        public static void ShowInfo(string text) {
            iMessageBox.ShowInfo(text, string.Empty);
        }
        /// <summary>
        /// Information icon with a single OK button.
        /// </summary>
        public static void ShowInfo(string text, string caption) {
            if (m_ThrowExceptionInsteadMessageBox) {
                throw new Exception(text);
            }
            else {
                Eto.Forms.MessageBox.Show(text, Func.GetApplicationName() + ((string.IsNullOrEmpty(caption)) ? string.Empty : ": " + caption), MessageBoxButtons.OK, MessageBoxType.Information, MessageBoxDefaultButton.Default);
            }
        }
    }
}
