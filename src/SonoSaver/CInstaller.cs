/*
 * Installer class marked with RunInstaller that, once an install is committed, starts the
 * installed executable from its own folder. Install, Commit and Rollback only pass through to the
 * base class, and the launch itself happens in the Committed handler that the constructor
 * subscribes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;

namespace SonoSaver
{
    [RunInstaller(true)]
    public class CInstaller : Installer
    {
        public CInstaller()
        {
            this.Committed +=
                new InstallEventHandler(Installer_Committed);
        }

        void Installer_Committed(object sender, InstallEventArgs e)
        {
            try
            {
                String assemblyPath = Context.Parameters["assemblypath"];
                // The working directory is switched to the executable's folder before starting it.
                // Any failure is only logged and not rethrown, so it does not fail the committed
                // install.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(assemblyPath));
                Process.Start(assemblyPath);
            }
            catch (Exception exc)
            {
                Context.LogMessage(exc.Message);
            }
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }
    }
}
