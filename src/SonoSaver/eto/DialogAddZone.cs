/*
 * Runs a modal dialog where the user enters a speaker's IPv4 address, which is then probed and, if
 * it answers as a master, saved with the known zones to settings. If a system is already known,
 * the dialog switches to connect mode and prefills that system's host. ShowDialog resets
 * DialogResult to None, blocks in ShowModal, and returns whatever the click handlers set before
 * closing.
 */
using System;
using System.Linq;
using Eto.Forms;
using Sonos;


namespace SonoSaver.eto
{
    public class DialogAddZone : Dialog
    {
        public DialogAddZone()
        {
            InitializeComponent();

            // add is true only when no system URI is known yet; otherwise the dialog becomes a
            // connect dialog.
            bool add = QueryDevice.GetFirstSystemUri() == null;

            if (!add)
            {
                ctrlBtnAddZone.ID = "ctrlBtnConnect";
                ctrlBtnAddZone.Text = "Connect";
                ctrlAddress.Text = QueryDevice.GetFirstSystemUri().Host;
            }

            // Runs after the button's ID and text are switched, so it sees the connect-mode
            // values.
            Base.ControlHelper.Translate(this);

            // Set after Translate so the translated default title does not replace the connect
            // title.
            if (!add)
                Title = Base.ControlHelper.GetMessageText("DialogAddZone_DialogConnect");


            //set actions
            ctrlBtnCancel.Click += (sender, e) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            ctrlBtnAddZone.Click += ctrlBtnAddZone_Click;
        }


        #region ** properties **
        public DialogResult DialogResult { get; set; }

        private TextBox ctrlAddress = new TextBox();
        #endregion

        void ctrlBtnAddZone_Click(object sender, EventArgs e)
        {
            String sIP = ctrlAddress.Text.Trim();
            if (!System.Text.RegularExpressions.Regex.Match(sIP, "^(?:[0-9]{1,3}\\.){3}[0-9]{1,3}$").Success)
            {
                Base.iMessageBox.Show(String.Format(Base.ControlHelper.GetMessageText("msgInvalidIpAddress"), sIP));
                return;
            }

            // Keeps the dialog disabled while the query below runs, which can take up to 10000.
            Enabled = false;

            var location = "http://" + sIP + ":1400/xml/device_description.xml";

            int ixZoneOld = Discovery.Zones.Count;
            Discovery.Zones.Add(new Zone(location, String.Empty));
            QueryDevice.QueryZoneAttributes(true, 10000);

            // Success means the list is still longer than before the Add once QueryZoneAttributes
            // has returned.
            if (Discovery.Zones.Count > ixZoneOld)
            {
                QueryDevice.FindMasters(true);
                // Reads the last zone as the one just added.
                if (!Discovery.Zones[Discovery.Zones.Count - 1].IsMaster.Value)
                {
                    Base.iMessageBox.Show(String.Format(Base.ControlHelper.GetMessageText("msgNotMasterZone"), sIP));
                }
                else
                {
                    // Saves the locations of every zone in the list, not just the new one.
                    Base.CSettings.SetValue("Zones", Base.ControlHelper.ConvertToString(Discovery.Zones.Select(z => z.Location).ToList()));
                    DialogResult = DialogResult.Ok;
                    Close();
                }
            }
            else
            {
                Base.iMessageBox.Show(String.Format(Base.ControlHelper.GetMessageText("msgNoAnswer"), sIP));
            }
            Enabled = true;
        }

        /// <summary>
        /// DialogResult stays None if the dialog is closed without either button.
        /// </summary>
        public DialogResult ShowDialog(Control owner) {
            DialogResult = DialogResult.None;
            ShowModal(owner);
            return DialogResult;
        }


        void InitializeComponent()
        {
            this.ID = "DialogAddZone";
            this.Title = "Add speaker manually";
            int iMargin = 8;
            Padding = iMargin;

            #region controls DialogAddZone - Button
            ctrlBtnAddZone = new Button { ID = "ctrlBtnAddZone", Text = "Add speaker" };
            ctrlBtnCancel = new Button { ID = "ctrlBtnCancel", Text = "Cancel" };
            #endregion
            #region controls DialogAddZone - TextBox
            #endregion

            Content = new StackLayout
            {
                Padding = iMargin,
                Spacing = iMargin,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Items =
				{
                    new Label { ID="lblAddress", Text = "Please enter an IP address of a master speaker:" },
                    ctrlAddress,
                    null,
                    new StackLayout { Spacing = iMargin, Orientation = Orientation.Horizontal, Items = { ctrlBtnAddZone, null, ctrlBtnCancel } },
				}
            };

            DefaultButton = ctrlBtnAddZone;
            AbortButton = ctrlBtnCancel;

            ctrlAddress.Text = "192.168.1.1";
        }


        Button ctrlBtnAddZone;
        Button ctrlBtnCancel;
    }
}
