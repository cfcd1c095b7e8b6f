/*
 * Shows the fields of a licence read-only and offers to unregister it. Ok is returned only after
 * the user confirms unregistering; Close returns Cancel. The label and button controls are created
 * in the constructor before InitializeComponent, because the layout places them and the bold font
 * is built from ctrlAppName's current font.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Sonos;
using System.Linq;
using SonoSaver.Base;

namespace SonoSaver.eto
{
    public class DialogRegisterInfo : Dialog
    {
        private Lic m_lic;
        public DialogRegisterInfo(Lic lic)
        {
            // These must exist before InitializeComponent, which reads and places them.
            ctrlAppName = new Label { ID = "ctrlAppName" };
            ctrlUserName = new Label { ID = "ctrlUserName" };
            ctrlEmail = new Label { ID = "ctrlEmail" };
            ctrlSonosID = new Label { ID = "ctrlSonosID" };
            ctrlLicDate = new Label { ID = "ctrlLicDate" };
            ctrlLicVersion = new Label { ID = "ctrlLicVersion" };
            ctrlBtnUnregister = new Button { ID = "ctrlBtnUnregister", Text = "Unregister" };
            ctrlBtnClose = new Button { ID = "ctrlBtnClose", Text = "Close" };

            InitializeComponent();

            ControlHelper.Translate(this);

            //set actions
            ctrlBtnUnregister.Click += ctrlBtnUnregister_Click;
            ctrlBtnClose.Click += (sender, e) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };

            m_lic = lic;
            // AppName "SonoSaver" with versions 2 and 1 shows as "SonoSaver 2.1".
            ctrlAppName.Text = String.Format("{0} {1}.{2}", lic.AppName, lic.AppMainVersion, lic.AppSubVersion);
            ctrlUserName.Text = lic.UserName;
            ctrlEmail.Text = lic.UserEmail;
            // Several IDs are shown on one line, separated by ", ".
            ctrlSonosID.Text = String.Join(", ", lic.SonosIDs);
            ctrlLicDate.Text = lic.LicDate.ToShortDateString();
            ctrlLicVersion.Text = lic.LicVersion.ToString();
        }


        #region ** properties **
        public DialogResult DialogResult { get; set; }

        private Label ctrlAppName;
        private Label ctrlUserName;
        private Label ctrlEmail;
        private Label ctrlSonosID;
        private Label ctrlLicDate;
        private Label ctrlLicVersion;
        private Button ctrlBtnUnregister;
        private Button ctrlBtnClose;
        #endregion

        void ctrlBtnUnregister_Click(object sender, EventArgs e)
        {
            // Declining leaves the dialog open with DialogResult unchanged.
            if (iMessageBox.ShowRequest(ControlHelper.GetMessageText("msgSureToUnregister")) == DialogResult.Yes)
            {
                DialogResult = DialogResult.Ok;
                Close();
            }
        }

        public DialogResult ShowDialog(Control owner) {
            DialogResult = DialogResult.None;
            ShowModal(owner);
            return DialogResult;
        }


        /// <summary>
        /// All six value labels get one bold font with the family and size of ctrlAppName's
        /// original font.
        /// </summary>
        void InitializeComponent()
        {
            this.ID = "DialogRegisterInfo";
            this.Title = "Register info";
            int iMargin = 8;
            Padding = iMargin;

            DefaultButton = ctrlBtnClose;
            AbortButton = ctrlBtnClose;

            ctrlAppName.Font = ctrlUserName.Font = ctrlEmail.Font = ctrlSonosID.Font = ctrlLicDate.Font = ctrlLicVersion.Font = new Eto.Drawing.Font(ctrlAppName.Font.Family, ctrlAppName.Font.Size, Eto.Drawing.FontStyle.Bold);

            Content = new StackLayout
            {
                Padding = iMargin,
                Spacing = iMargin,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Items =
				{
                    new StackLayoutItem{ Control = new GroupBox { ID="ctrlGBLicInfo", Padding=new Padding(iMargin, iMargin/2), Text="Licence information", 
                                 Content =
                                    new TableLayout {  Spacing = new Eto.Drawing.Size(iMargin, iMargin), Rows = 
	                                {
                                        new TableRow(new Label { ID = "lblApp", Text = "Application:" }, ctrlAppName),
                                        new TableRow(new Label { ID = "lblUserName", Text = "User name:" }, ctrlUserName),
                                        new TableRow(new Label { ID = "lblEmail", Text = "E-Mail:" }, ctrlEmail),
                                        new TableRow(new Label { ID = "lblSonosID", Text = "Sonos IDs:" }, ctrlSonosID),
                                        new TableRow(new Label { ID = "lblLicDat", Text = "Licence date:" }, ctrlLicDate),
                                        new TableRow(new Label { ID = "lblLicVersion", Text = "Licence version:" }, ctrlLicVersion),
		                            } }}},
                    null,
                    new StackLayout { Spacing = iMargin, Orientation = Orientation.Horizontal, Items = { ctrlBtnUnregister, null, ctrlBtnClose}},
				}
            };
        }

    }
}
