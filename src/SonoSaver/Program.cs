/*
 * Entry point that picks the UI language from command-line switches, loads settings, then runs the
 * Eto main form on the detected platform. Any exception escaping the UI loop becomes a report
 * listing the calling assembly and every exception in the inner chain with its type, source,
 * message and stack trace. The report is written to a timestamped text file on the desktop and
 * then shown in an error box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SonoSaver.Base;

namespace SonoSaver
{
    internal class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Arguments are lowercased so the switches match regardless of case; if both /de and
            // /en are given, /de wins.
            var arglist = new List<string>();
            foreach (var arg in args)
            {
                arglist.Add(arg.ToLower());
            }
            if (arglist.Contains("/de")) Translation.Language = "de";
            else if (arglist.Contains("/en")) Translation.Language = "en";

            CSettings.LoadSettings();
            try {
                new Eto.Forms.Application(Eto.Platform.Detect).Run(new eto.FormMain());
            } catch (Exception ex) {
                string fullMessage = "Oh no, this should not have happened! A copy of this message has been saved to your desktop. Please let me know about this error by sending the file to:" + Environment.NewLine + 
                    "feedback@mail.example" + Environment.NewLine + Environment.NewLine + "Thanks for your help!" + Environment.NewLine + Environment.NewLine;
                fullMessage += "Assembly: " + Assembly.GetCallingAssembly().ToString() + Environment.NewLine + Environment.NewLine;
                fullMessage += ex.GetType() + ": " + ex.Source + Environment.NewLine + ex.Message;
                fullMessage += Environment.NewLine + "StackTrace: " + ex.StackTrace;
                while (ex.InnerException != null) {
                    ex = ex.InnerException;
                    fullMessage += Environment.NewLine + Environment.NewLine + ex.GetType() + ": " + ex.Source + Environment.NewLine + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace;
                }

                // Writing the file has its own catch, so a failure there is reported separately
                // and the full report is still shown afterwards.
                try {
                    File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), String.Format("SonoSaver_Error_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss"))), fullMessage);
                } catch (Exception ex2) {
                    iMessageBox.ShowError("Error saving the error file to your desktop: " + ex2.Message);
                }

                iMessageBox.ShowError(fullMessage);
            }
        }
    }
}
