/*
 * Runs a registration dialog that parses a licence key into the Lic passed in. The user can open
 * an online form carrying the Sonos ID and platform, load key text from a file, or paste it. Use
 * key accepts the key only when parsing succeeds and the parsed application name matches, so after
 * an Ok result the caller's Lic holds the parsed data.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Sonos;
using SonoSaver.Base;

namespace SonoSaver.eto
{
    public class DialogRegister : Dialog
    {
        private Lic m_lic;
        public DialogRegister(Lic lic, String sonosID)
        {
            InitializeComponent();
            ControlHelper.Translate(this);

            m_lic = lic;

            // Use key starts disabled and is enabled only while the key has non-blank text.
            ctrlKey.TextChanged += (sender, e) => { ctrlBtnUseKey.Enabled = ctrlKey.Text.Trim().Length > 0; };


            //set actions
            ctrlBtnOnlineForm.Click += (sender, e) =>
            {
                // The os query value is "Mac" on a Mac and "Win" everywhere else.
                System.Diagnostics.Process.Start("https://registration.example/?sonosid=" + sonosID + "&os=" + (Platform.IsMac ? "Mac" : "Win"));
            };
            ctrlBtnLoadKey.Click += (sender, e) =>
            {
                using (var ofd = new OpenFileDialog())
                {
                    if (ofd.ShowDialog(this) == DialogResult.Ok)
                    {
                        // Replaces the whole key text; the TextChanged handler then enables Use
                        // key.
                        ctrlKey.Text = System.IO.File.ReadAllText(ofd.FileName);
                    }
                }
            };
            ctrlBtnCancel.Click += (sender, e) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            ctrlBtnUseKey.Click += ctrlBtnUseKey_Click;
        }


        #region ** properties **
        public DialogResult DialogResult { get; set; }

        private TextArea ctrlKey = new TextArea();
        #endregion

        void ctrlBtnUseKey_Click(object sender, EventArgs e)
        {
            if (ctrlKey.Text.Length > 0)
            {
                try
                {
                    // FromIntHexString fills m_lic before AppName is read, so the name check sees
                    // the parsed key; m_lic keeps that data even when the name does not match.
                    if (m_lic.FromIntHexString(ctrlKey.Text) == true && m_lic.AppName == "SonoSaver")
                    {
                        DialogResult = DialogResult.Ok;
                        Close();
                    }
                    else
                    {
                        iMessageBox.Show(ControlHelper.GetMessageText("msgInvalidKey"));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from parsing is shown and the dialog stays open for another
                    // try.
                    iMessageBox.ShowError(ex);
                }
            }
        }

        public DialogResult ShowDialog(Control owner) {
            DialogResult = DialogResult.None;
            ShowModal(owner);
            return DialogResult;
        }

        void InitializeComponent()
        {
            this.ID = "DialogRegister";
            this.Title = "Register";
            int iMargin = 8;
            Padding = iMargin;
            int iButtonWidth = 140;

            #region controls DialogRegister - Button
            ctrlBtnOnlineForm = new Button { ID = "ctrlBtnOnlineForm", Text = "Open online form", Width = iButtonWidth };
            ctrlBtnLoadKey = new Button { ID = "ctrlBtnLoadKey", Text = "Load key file", Width = iButtonWidth };
            ctrlBtnUseKey = new Button { ID = "ctrlBtnUseKey", Text = "Use key", Width = iButtonWidth, Enabled = false };
            ctrlBtnCancel = new Button { ID = "ctrlBtnCancel", Text = "Cancel", Width = iButtonWidth };
            #endregion
            #region controls DialogRegister - TextBox
            ctrlKey.Height = 86;
            #endregion

            DefaultButton = ctrlBtnUseKey;
            AbortButton = ctrlBtnCancel;

            Content = new StackLayout
            {
                Padding = iMargin,
                Spacing = iMargin,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Items =
				{
					new StackLayoutItem{ 
                        Control = new GroupBox { ID="ctrlGBReceiveKey", Text="Receive a key file", Padding=new Padding(iMargin, iMargin/2), 
                                Content = new StackLayout { Spacing = iMargin, Orientation = Orientation.Horizontal, Items = { new StackLayoutItem{Expand=true, VerticalAlignment = VerticalAlignment.Top, Control = new Label{ ID = "lblOnlineForm", Text="Please use the online form to register. You'll receive your key within 24h."}}, ctrlBtnOnlineForm } }}
                    },
                    new StackLayoutItem{ 
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Control = new GroupBox { ID="ctrlGBApplyKey", Text="Apply a key", Padding=new Padding(iMargin, iMargin/2), 
                                Content = new StackLayout { Spacing = iMargin, Items = {  new StackLayoutItem{HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Control = new StackLayout { Spacing = iMargin, Orientation = Orientation.Horizontal, HorizontalContentAlignment = HorizontalAlignment.Stretch,
                                        Items = { new StackLayoutItem{Expand=true, VerticalAlignment = VerticalAlignment.Top, Control = new Label{ ID = "lblKey", Text= "Please copy and paste key here or select a key file using the 'Load key file' button."}}, ctrlBtnLoadKey }
                                    }}, 
                                    new StackLayoutItem{HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Control = ctrlKey }
                    }}}},

                    null,
                    new StackLayout { Spacing = iMargin, Padding = iMargin, Orientation = Orientation.Horizontal, Items = { null, ctrlBtnUseKey, ctrlBtnCancel} },
				}
            };
        }

        Button ctrlBtnOnlineForm;
        Button ctrlBtnLoadKey;
        Button ctrlBtnUseKey;
        Button ctrlBtnCancel;
    }
}
