/*
 * A Windows Forms dialog that edits the key card interface settings for the active venue. Some
 * settings are kept in the shared SdlCache.Interfaces record, and the provider-specific device
 * number and track-3 flag are kept in a per-venue registry key. The constructor fills the provider
 * list first, then reads the registry, then picks the Adel or general layout. That layout decides
 * whether the device, user type and user group are typed in or picked from combo boxes, which copy
 * their choice back into the hidden text boxes. Saving checks the fields, writes a freshly loaded
 * interfaces record through SdlDB.DBServer, then writes the registry values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;

using SdlBase;

namespace SuhVingCardInterface
{
	/// <summary>
	/// Form whose list position in cmbKeyCardProviders doubles as the stored provider number.
	/// Saving, registry lookup and layout switching all rely on items 0 to 5 being added in mID
	/// order.
	/// </summary>
	public class KeyCardSetup : FormTemplate
	{
		/// <summary>
		/// Set by loadKeyCardProviders when the cached provider is the Adel entry, and read once by
		/// the constructor to choose the first layout.
		/// </summary>
		private bool mLoadAdel;
		/// <summary>
		/// Container that owns the tooltips created in loadAdel, so they are disposed together with
		/// the form in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelHostName;
		private System.Windows.Forms.TextBox textBoxHostName;
		private System.Windows.Forms.Label labelPortNumber;
		private System.Windows.Forms.TextBox textBoxPortNumber;
		private System.Windows.Forms.Label labelUserGroup;
		private System.Windows.Forms.TextBox textBoxDeviceID;
		private System.Windows.Forms.Label labelVingCardID;
		private System.Windows.Forms.Label labelLicense;
		private System.Windows.Forms.Label labelApplication;
		private System.Windows.Forms.Label labelUserType;
		private System.Windows.Forms.TextBox textBoxLicense;
		private System.Windows.Forms.TextBox textBoxApplication;
		private System.Windows.Forms.TextBox textBoxUserType;
		private System.Windows.Forms.TextBox textBoxUserGroup;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.CheckBox checkBoxTrack3Only;
		private System.Windows.Forms.ComboBox cmbKeyCardProviders;
        private System.Windows.Forms.ComboBox cmbAdelDevices;
        private System.Windows.Forms.ComboBox cmbAdelPublishers;
        private System.Windows.Forms.ComboBox cmbAdelTMPublishers;
        private System.Windows.Forms.Label lblProvider;
        private System.Windows.Forms.CheckBox checkBoxPermitDuplicate;
        private System.Windows.Forms.TextBox textBoxTerminalID;
        private System.Windows.Forms.Label labelTerminalID;
        private CheckBox checkBoxPreventNonZeroCutCard;
        private TextBox TextBoxThirdPartyServer;
        private Label labelThirdPartyServer;

		public KeyCardSetup()
		{
			// The controls must exist before the validators are attached and the cached values are
			// copied into them below.
			InitializeComponent();

			this.Cursor = Cursors.WaitCursor;

            // Each validator gets a maximum length from SdlCache.UIColumnLength for the matching
            // SdlInterfaces column and a list of allowed characters. The device box alone has a
            // fixed limit of three digits.
            SulValidateText.initialise(this.TextBoxThirdPartyServer, SdlCache.UIColumnLength("SdlInterfaces", "ThirdPartyServer"), "a-z,A-Z,0-9,\",/,\\,+,-,±,½,¼,°,=,_,(,),{,},[,],<,>,*,&,%,$,£,€,¥,#,@,!,:,;,’,',`,´,“,”,.," + " ,,,?,|,ß,ê,é,ë,è,ê,É,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", true);
			SulValidateText.initialise(this.textBoxHostName, SdlCache.UIColumnLength("SdlInterfaces", "KeyCardHostName"), "a-z,A-Z,.,0-9", false);
			SulValidateText.initialise(this.textBoxPortNumber, SdlCache.UIColumnLength("SdlInterfaces", "KeyCardPortNumber"), "0-9", false);
			SulValidateText.initialise(this.textBoxLicense, SdlCache.UIColumnLength("SdlInterfaces", "KeyCardLicenseCode"), "0-9", false);
			SulValidateText.initialise(this.textBoxApplication, SdlCache.UIColumnLength("SdlInterfaces", "KeyCardApplicationName"), "a-z,A-Z,0-9,&, ,’,`,´,',.,-,+,(,),/,ß,ê,é,ë,è,ê,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", false);
			SulValidateText.initialise(this.textBoxUserGroup, SdlCache.UIColumnLength("SdlInterfaces", "KeyCardUserGroup"), "a-z,A-Z,0-9,&, ,’,`,´,',.,-,+,(,),/,ß,ê,é,ë,è,ê,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", false);
			SulValidateText.initialise(this.textBoxUserType, SdlCache.UIColumnLength("SdlInterfaces", "KeyCardUserType"), "a-z,A-Z,0-9,&, ,’,`,´,',.,-,+,(,),/,ß,ê,é,ë,è,ê,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", false);
			SulValidateText.initialise(this.textBoxDeviceID, 3, "0-9", false);

            // An empty cached server falls back to a fixed default string, and an empty host name
            // falls back to SdlDB.GetCurrentIP().
            this.TextBoxThirdPartyServer.Text = (string.IsNullOrEmpty(SdlCache.Interfaces.ThirdPartyServer) ? "http://0.0.0:1700" : SdlCache.Interfaces.ThirdPartyServer);
            this.textBoxHostName.Text = (string.IsNullOrEmpty(SdlCache.Interfaces.KeyCardHostName) ? SdlDB.GetCurrentIP() : SdlCache.Interfaces.KeyCardHostName);
			this.textBoxPortNumber.Text = SdlCache.Interfaces.KeyCardPortNumber.ToString();
			this.textBoxLicense.Text = SdlCache.Interfaces.KeyCardLicenseCode.ToString();
			this.textBoxApplication.Text = SdlCache.Interfaces.KeyCardApplicationName.ToString();
			this.textBoxUserGroup.Text = SdlCache.Interfaces.KeyCardUserGroup.ToString();
			this.textBoxUserType.Text = SdlCache.Interfaces.KeyCardUserType.ToString();
            this.checkBoxPermitDuplicate.Checked = SdlCache.Interfaces.AllowDuplicateKeyCards;
            this.checkBoxPreventNonZeroCutCard.Checked = SdlCache.Interfaces.PreventNonZeroCutCard;

            // Order matters: loadRegistry picks the registry value by the provider index selected
            // here, and the Adel combos built afterwards read the device number that loadRegistry
            // writes into textBoxDeviceID.
            loadKeyCardProviders();
			loadRegistry();

			if(mLoadAdel)
				loadAdel();
			else
				loadAll();

			this.Cursor = Cursors.Default;
		}

        /// <summary>
        /// Rebuilds the provider list with six fixed entries and selects the one whose mID equals
        /// the cached provider number. If the cached number is outside 0 to 5, nothing is selected.
        /// </summary>
        private void loadKeyCardProviders()
        {
            // The same local item is reused for every entry, so each Add stores it with its
            // current ID and description.
            SdlCache.ComboStruct item;

            this.cmbKeyCardProviders.BeginUpdate();
            this.cmbKeyCardProviders.Items.Clear();
            this.cmbKeyCardProviders.Text = "";

            item.mID = 0;
            item.mDesc = "<None>";
            this.cmbKeyCardProviders.Items.Add(item);
            if (SdlCache.Interfaces.KeyCardProvider == item.mID)
                this.cmbKeyCardProviders.SelectedItem = item;

            item.mID = 1;
            item.mDesc = "Salto";
            this.cmbKeyCardProviders.Items.Add(item);
            if (SdlCache.Interfaces.KeyCardProvider == item.mID)
                this.cmbKeyCardProviders.SelectedItem = item;

            item.mID = 2;
            item.mDesc = "Ving";
            this.cmbKeyCardProviders.Items.Add(item);
            if (SdlCache.Interfaces.KeyCardProvider == item.mID)
                this.cmbKeyCardProviders.SelectedItem = item;

            item.mID = 3;
            item.mDesc = "Adel";
            this.cmbKeyCardProviders.Items.Add(item);
            // Only the Adel match sets mLoadAdel, so the constructor shows the Adel combos instead
            // of the plain text boxes.
            if (SdlCache.Interfaces.KeyCardProvider == item.mID)
            {
                this.cmbKeyCardProviders.SelectedItem = item;
                mLoadAdel = true;
            }

            item.mID = 4;
            item.mDesc = "Miwa";
            this.cmbKeyCardProviders.Items.Add(item);
            if (SdlCache.Interfaces.KeyCardProvider == item.mID)
                this.cmbKeyCardProviders.SelectedItem = item;

            item.mID = 5;
            item.mDesc = "HotelTronix";
            this.cmbKeyCardProviders.Items.Add(item);
            if (SdlCache.Interfaces.KeyCardProvider == item.mID)
                this.cmbKeyCardProviders.SelectedItem = item;


            this.cmbKeyCardProviders.EndUpdate();
        }

		/// <summary>
		/// Switches to the Adel layout. The three Adel combos sit at the same positions as
		/// textBoxDeviceID, textBoxUserType and textBoxUserGroup, so the text boxes are hidden and
		/// the combos' change handlers fill them instead.
		/// </summary>
		private void loadAdel()
		{
			this.cmbAdelDevices.Visible = true;
			this.cmbAdelPublishers.Visible = true;
			this.cmbAdelTMPublishers.Visible = true;

			// Built before the text boxes are hidden because the combo selections are matched
			// against those boxes' current text.
			loadAdelComboBoxes();

			//display tool tip
			ToolTip toolTip1 = new ToolTip(this.components);
			
			//set up the delays for the ToolTip
			toolTip1.AutoPopDelay = 5000;
			// Zero delays make the port mapping tip appear at once on hover. A new ToolTip is
			// added to components on every call, which happens each time Adel is chosen.
			toolTip1.InitialDelay = 0;
			toolTip1.ReshowDelay = 0;
			
			//Force the ToolTip text to be displayed whether or not the form is active
			toolTip1.ShowAlways = true;
			toolTip1.SetToolTip(this.textBoxPortNumber, "USB-0\nCOM1-1\nCOM2-2\nCOM3-3 etc.");

			this.textBoxDeviceID.Visible = false;
			this.checkBoxTrack3Only.Visible = false;
			this.textBoxUserGroup.Visible = false;
			this.textBoxUserType.Visible = false;
		}

		/// <summary>
		/// Restores the general layout by hiding the Adel combos and showing the plain device,
		/// track-3, user type and user group boxes.
		/// </summary>
		private void loadAll()
		{
			this.cmbAdelDevices.Visible = false;
			this.cmbAdelPublishers.Visible = false;
			this.cmbAdelTMPublishers.Visible = false;

			this.textBoxDeviceID.Visible = true;
			this.checkBoxTrack3Only.Visible = true;
			this.textBoxUserGroup.Visible = true;
			this.textBoxUserType.Visible = true;

            // Index 4 is the Miwa entry. For it the licence, application, terminal, user type and
            // user group boxes are disabled, matching doAllChecks, which ignores those fields for
            // Miwa.
            if (this.cmbKeyCardProviders.SelectedIndex == 4)
            {
                // A chained assignment: the innermost value is assigned to every box in the chain,
                // so one statement sets all five Enabled flags.
                this.textBoxUserGroup.Enabled = (this.textBoxUserType.Enabled = (this.textBoxTerminalID.Enabled = (this.textBoxApplication.Enabled = (this.textBoxLicense.Enabled = false))));
                return;
            }
            this.textBoxUserGroup.Enabled = (this.textBoxUserType.Enabled = (this.textBoxTerminalID.Enabled = (this.textBoxApplication.Enabled = (this.textBoxLicense.Enabled = true))));
		}

		/// <summary>
		/// Fills the three Adel combos and preselects entries from the text already in the hidden
		/// boxes. The device is matched by number, while the publisher and TM publisher are matched
		/// by their description text.
		/// </summary>
		private void loadAdelComboBoxes()
		{
			int deviceID = 0;

			this.cmbAdelDevices.BeginUpdate();
			this.cmbAdelDevices.Items.Clear();
			this.cmbAdelDevices.Text = "";

			// If the text does not parse, deviceID stays 0 and no device is preselected. The
			// default text "00" also parses to 0, so no device is preselected in that case either.
			int.TryParse(this.textBoxDeviceID.Text, out deviceID);

			SdlCache.ComboStruct item;

			item.mID = 1;
			item.mDesc = SuhAdelCardInterface.Software.Lock3200.ToString();
			this.cmbAdelDevices.Items.Add(item);
			// When a device is selected, cmbAdelDevices_SelectedIndexChanged writes its mID back
			// without padding, so lock4200 becomes "3" in textBoxDeviceID.
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 2;
			item.mDesc = SuhAdelCardInterface.Software.lock3200k.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 3;
			item.mDesc = SuhAdelCardInterface.Software.lock4200.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 4;
			item.mDesc = SuhAdelCardInterface.Software.lock4200d.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 5;
			item.mDesc = SuhAdelCardInterface.Software.lock5200.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 6;
			item.mDesc = SuhAdelCardInterface.Software.Lock6200.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 7;
			item.mDesc = SuhAdelCardInterface.Software.lock7200.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 8;
			item.mDesc = SuhAdelCardInterface.Software.lock7200d.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 9;
			item.mDesc = SuhAdelCardInterface.Software.lock9200.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;

			item.mID = 10;
			item.mDesc = SuhAdelCardInterface.Software.lock9200t.ToString();
			this.cmbAdelDevices.Items.Add(item);
			if(deviceID == item.mID)
				this.cmbAdelDevices.SelectedItem = item;


			this.cmbAdelDevices.EndUpdate();


			this.cmbAdelPublishers.BeginUpdate();
			this.cmbAdelPublishers.Items.Clear();
			this.cmbAdelPublishers.Text = "";

			item.mID = 1;
			item.mDesc = SuhAdelCardInterface.Publisher.AutomaticPublishingmachine.ToString();
			this.cmbAdelPublishers.Items.Add(item);
			if(this.textBoxUserType.Text == item.mDesc)
				this.cmbAdelPublishers.SelectedItem = item;

			// Publisher IDs are not in list order: the manual machine has mID 0 but is the second
			// entry. Selection here uses the description, not the ID.
			item.mID = 0;
			item.mDesc = SuhAdelCardInterface.Publisher.manualdistributionMachine.ToString();
			this.cmbAdelPublishers.Items.Add(item);
			if(this.textBoxUserType.Text == item.mDesc)
				this.cmbAdelPublishers.SelectedItem = item;

			item.mID = 2;
			item.mDesc = SuhAdelCardInterface.Publisher.msr206.ToString();
			this.cmbAdelPublishers.Items.Add(item);
			if(this.textBoxUserType.Text == item.mDesc)
				this.cmbAdelPublishers.SelectedItem = item;


			this.cmbAdelPublishers.EndUpdate();


			this.cmbAdelTMPublishers.BeginUpdate();
			this.cmbAdelTMPublishers.Items.Clear();
			this.cmbAdelTMPublishers.Text = "";

			item.mID = 1;
			item.mDesc = SuhAdelCardInterface.TMPublisher.ds9097e.ToString();
			this.cmbAdelTMPublishers.Items.Add(item);
			if(this.textBoxUserGroup.Text == item.mDesc)
				this.cmbAdelTMPublishers.SelectedItem = item;

			// The second TM publisher has mID 5, but selection uses the description, so the ID gap
			// does not affect matching.
			item.mID = 5;
			item.mDesc = SuhAdelCardInterface.TMPublisher.ds9097u.ToString();
			this.cmbAdelTMPublishers.Items.Add(item);
			if(this.textBoxUserGroup.Text == item.mDesc)
				this.cmbAdelTMPublishers.SelectedItem = item;


			this.cmbAdelTMPublishers.EndUpdate();


			// Stale text that matches no Adel entry is cleared. The field is then empty and
			// doAllChecks refuses to save until the user picks an entry.
			if(this.cmbAdelTMPublishers.SelectedItem == null)
				this.textBoxUserGroup.Text = string.Empty;

			if(this.cmbAdelPublishers.SelectedItem == null)
				this.textBoxUserType.Text = string.Empty;
		}

		/// <summary>
		/// Returns false when a required field is empty. For Miwa (index 4), only host, port and
		/// device are required, and the device must be exactly two characters, so "07" passes while
		/// "7" or "007" fails. Every other provider, Adel included, needs all seven text fields
		/// filled.
		/// </summary>
		private bool doAllChecks()
		{
            if (this.cmbKeyCardProviders.SelectedIndex == 4)
            {
                if (string.IsNullOrEmpty(this.textBoxHostName.Text) || 
                    string.IsNullOrEmpty(this.textBoxPortNumber.Text) || 
                    string.IsNullOrEmpty(this.textBoxDeviceID.Text) || 
                    this.textBoxDeviceID.Text.Length != 2)            
                    return false;
            }
            else
                if (string.IsNullOrEmpty(this.textBoxHostName.Text) || 
                    string.IsNullOrEmpty(this.textBoxPortNumber.Text) || 
                    string.IsNullOrEmpty(this.textBoxLicense.Text) || 
                    string.IsNullOrEmpty(this.textBoxApplication.Text) || 
                    string.IsNullOrEmpty(this.textBoxUserGroup.Text) || 
                    string.IsNullOrEmpty(this.textBoxUserType.Text) || 
                    string.IsNullOrEmpty(this.textBoxDeviceID.Text))
                    return false;

			return true;
		}

        /// <summary>
        /// Loads the device number and track-3 flag from HKLM\SOFTWARE\Lordalia\LO plus the venue
        /// ID, opened writable and created if it does not exist. The device value name depends on
        /// the selected provider index.
        /// </summary>
        private void loadRegistry()
        {
            this.textBoxDeviceID.Text = string.Empty;
            // Reset first, so values from a previously selected provider do not remain when the
            // registry holds nothing.
            this.checkBoxTrack3Only.Checked = true;


            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey subkey = localMachine.OpenSubKey(@"SOFTWARE\Lordalia\LO" + SdlCache.ActiveVenueID.ToString(), true);
            if (subkey == null)
                subkey = localMachine.CreateSubKey(@"SOFTWARE\Lordalia\LO" + SdlCache.ActiveVenueID.ToString());

            if (subkey != null)
            {
                object deviceID = null;
                switch (this.cmbKeyCardProviders.SelectedIndex)
                {
                    // With "<None>" selected, no device value is read, so the cached default below
                    // fills the box.
                    case 0:
                        break;
                    case 1:
                        deviceID = subkey.GetValue("SaltoCardID");
                        break;
                    case 2:
                        deviceID = subkey.GetValue("VingCardID");
                        break;
                    case 3:
                        deviceID = subkey.GetValue("AdelCardID");
                        break;
                    case 4:
                        deviceID = subkey.GetValue("MiwaCardID");
                        break;
                    case 5:
                        deviceID = subkey.GetValue("HotelTronixCardID");
                        break;
                    default:
                        break;
                }
                
                // The track-3 flag is read for every provider. If it is absent, the cached
                // KeyCardTrackOnly is used instead.
                object track3Only = subkey.GetValue("VingCardTrack3Only");
                if (deviceID != null)
                    this.textBoxDeviceID.Text = deviceID.ToString();
                if (track3Only != null)
                    this.checkBoxTrack3Only.Checked = Convert.ToBoolean(track3Only);
                else
                    this.checkBoxTrack3Only.Checked = SdlCache.Interfaces.KeyCardTrackOnly;
                subkey.Close();
            }
            else
                this.checkBoxTrack3Only.Checked = SdlCache.Interfaces.KeyCardTrackOnly;



            // Falls back to the cached device ID padded to two digits, for example 7 gives "07".
            // Zero or negative values give "00".
            if (string.IsNullOrEmpty(this.textBoxDeviceID.Text))
                this.textBoxDeviceID.Text = ((SdlCache.Interfaces.KeyCardDeviceID > 0) ? SdlCache.Interfaces.KeyCardDeviceID.ToString("00") : "00");
        }

		/// <summary>
		/// Writes the device number under the value name for the selected provider, using the same
		/// key path as loadRegistry. Nothing is written for "&lt;None&gt;" (index 0) or an
		/// unselected list.
		/// </summary>
		private void saveRegistry()
		{
			RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey subkey = localMachine.OpenSubKey(@"SOFTWARE\Lordalia\LO" + SdlCache.ActiveVenueID.ToString(), true);
            if (subkey == null)
                subkey = localMachine.CreateSubKey(@"SOFTWARE\Lordalia\LO" + SdlCache.ActiveVenueID.ToString());

            if (subkey != null)
            {
                switch (this.cmbKeyCardProviders.SelectedIndex)
                {
                    case 1:
                        subkey.SetValue("SaltoCardID", this.textBoxDeviceID.Text);
                        break;
                    case 2:
                        subkey.SetValue("VingCardID", this.textBoxDeviceID.Text);
                        // Only Ving stores the track-3 flag. SetValue stores a bool as its text
                        // "True" or "False", which Convert.ToBoolean in loadRegistry reads back.
                        subkey.SetValue("VingCardTrack3Only", this.checkBoxTrack3Only.Checked);
                        break;
                    case 3:
                        subkey.SetValue("AdelCardID", this.textBoxDeviceID.Text);
                        break;
                    case 4:
                        subkey.SetValue("MiwaCardID", this.textBoxDeviceID.Text);
                        break;
                    case 5:
                        subkey.SetValue("HotelTronixCardID", this.textBoxDeviceID.Text);
                        break;
                    default:
                        break;
                }
                subkey.Close();
            }
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Saves only after doAllChecks passes. The database record is loaded fresh so any field
		/// this form does not edit keeps its stored value.
		/// </summary>
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			if(!doAllChecks())
			{
				MessageBox.Show("Please enter all the fields !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

            SdlBase.LordaliaWCF.SdlInterfaces interfaces = SdlDB.DBServer.LoadInterfaces();
            interfaces.ThirdPartyServer = this.TextBoxThirdPartyServer.Text;
            interfaces.KeyCardHostName = this.textBoxHostName.Text;
            // The port validator allows only digits, so this conversion sees numeric text. An
            // empty port is already rejected by doAllChecks.
            interfaces.KeyCardPortNumber = Convert.ToInt32(this.textBoxPortNumber.Text);
            interfaces.KeyCardLicenseCode = this.textBoxLicense.Text;
            interfaces.KeyCardApplicationName = this.textBoxApplication.Text;
            interfaces.KeyCardUserGroup = this.textBoxUserGroup.Text;
            interfaces.KeyCardUserType = this.textBoxUserType.Text;
            // The list position is saved as the provider number, which equals the entry's mID only
            // because entries were added in ID order.
            interfaces.KeyCardProvider = this.cmbKeyCardProviders.SelectedIndex;
            interfaces.AllowDuplicateKeyCards = this.checkBoxPermitDuplicate.Checked;
            interfaces.PreventNonZeroCutCard = this.checkBoxPreventNonZeroCutCard.Checked;
            SdlDB.DBServer.SaveInterfaces(ref interfaces, SdlCache.ActiveVenueID, false);
            // Clears the cached record after saving, so later code does not read the values that
            // were cached before this save.
            SdlCache.Interfaces = null;

			// The registry write follows the database save and uses the provider still selected in
			// the list.
			saveRegistry();

			Close();
		}

		private void KeyCardSetup_Load(object sender, System.EventArgs e)
		{
		
		}

        /// <summary>
        /// Switches layout whenever the provider changes: Adel (mID 3) gets the combo layout and
        /// every other provider the text box layout. If the cast fails, the exception is logged and
        /// the layout is left as it was.
        /// </summary>
        private void cmbKeyCardProviders_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                switch (((SdlCache.ComboStruct)this.cmbKeyCardProviders.SelectedItem).mID)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 4:
                    case 5:
                        loadAll();
                        break;

                    case 3:
                        loadAdel();
                        break;
                }
            }
            catch (Exception err)
            {
                SdlDB.WriteLog(err, SdlDB.LogType.Error);
            }

        }

		/// <summary>
		/// Copies the chosen TM publisher description into the hidden user group box, which is the
		/// value that gets saved. If nothing is selected, unboxing the null item throws, and the
		/// exception is only logged.
		/// </summary>
		private void cmbAdelTMPublishers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				SdlCache.ComboStruct item = (SdlCache.ComboStruct)this.cmbAdelTMPublishers.SelectedItem;

				this.textBoxUserGroup.Text = item.mDesc;
			}
			catch (Exception err)
			{
				SdlDB.WriteLog(err, SdlDB.LogType.Error);
			}
		}

		/// <summary>
		/// Copies the chosen publisher description into the hidden user type box, which doAllChecks
		/// and buttonSave_Click read.
		/// </summary>
		private void cmbAdelPublishers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				SdlCache.ComboStruct item = (SdlCache.ComboStruct)this.cmbAdelPublishers.SelectedItem;

				this.textBoxUserType.Text = item.mDesc;
			}
			catch (Exception err)
			{
				SdlDB.WriteLog(err, SdlDB.LogType.Error);
			}
		}

		/// <summary>
		/// Stores the chosen device's numeric mID as the device number, so the registry receives
		/// for example "10" for lock9200t.
		/// </summary>
		private void cmbAdelDevices_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				SdlCache.ComboStruct item = (SdlCache.ComboStruct)this.cmbAdelDevices.SelectedItem;

				this.textBoxDeviceID.Text = item.mID.ToString();
			}
			catch (Exception err)
			{
				SdlDB.WriteLog(err, SdlDB.LogType.Error);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed disposal releases components, which includes any tooltips added by
			// loadAdel.
			if(disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Lays out a fixed 285 by 385 dialog. The Adel combos are placed at the same spots as the
		/// device, user type and user group text boxes, so only one of each pair is visible at a
		/// time.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelHostName = new System.Windows.Forms.Label();
			this.textBoxHostName = new System.Windows.Forms.TextBox();
			this.labelPortNumber = new System.Windows.Forms.Label();
			this.textBoxPortNumber = new System.Windows.Forms.TextBox();
			this.labelUserGroup = new System.Windows.Forms.Label();
			this.textBoxDeviceID = new System.Windows.Forms.TextBox();
			this.labelVingCardID = new System.Windows.Forms.Label();
			this.labelLicense = new System.Windows.Forms.Label();
			this.labelApplication = new System.Windows.Forms.Label();
			this.labelUserType = new System.Windows.Forms.Label();
			this.textBoxLicense = new System.Windows.Forms.TextBox();
			this.textBoxApplication = new System.Windows.Forms.TextBox();
			this.textBoxUserType = new System.Windows.Forms.TextBox();
			this.textBoxUserGroup = new System.Windows.Forms.TextBox();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.checkBoxTrack3Only = new System.Windows.Forms.CheckBox();
            this.cmbKeyCardProviders = new System.Windows.Forms.ComboBox();
			this.cmbAdelDevices = new System.Windows.Forms.ComboBox();
			this.cmbAdelPublishers = new System.Windows.Forms.ComboBox();
			this.cmbAdelTMPublishers = new System.Windows.Forms.ComboBox();
			this.lblProvider = new System.Windows.Forms.Label();
            this.checkBoxPermitDuplicate = new System.Windows.Forms.CheckBox();
            this.textBoxTerminalID = new System.Windows.Forms.TextBox();
            this.labelTerminalID = new System.Windows.Forms.Label();
            this.checkBoxPreventNonZeroCutCard = new System.Windows.Forms.CheckBox();
            this.TextBoxThirdPartyServer = new System.Windows.Forms.TextBox();
            this.labelThirdPartyServer = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelHostName
            // 
            this.labelHostName.AutoSize = true;
            this.labelHostName.Location = new System.Drawing.Point(7, 68);
            this.labelHostName.Name = "labelHostName";
            this.labelHostName.Size = new System.Drawing.Size(66, 13);
            this.labelHostName.TabIndex = 23;
            this.labelHostName.Text = "Host Name :";
            // 
            // textBoxHostName
            // 
            this.textBoxHostName.Location = new System.Drawing.Point(101, 65);
            this.textBoxHostName.Name = "textBoxHostName";
            this.textBoxHostName.Size = new System.Drawing.Size(166, 20);
            this.textBoxHostName.TabIndex = 0;
            // 
            // labelPortNumber
            // 
            this.labelPortNumber.AutoSize = true;
            this.labelPortNumber.Location = new System.Drawing.Point(7, 94);
            this.labelPortNumber.Name = "labelPortNumber";
            this.labelPortNumber.Size = new System.Drawing.Size(72, 13);
            this.labelPortNumber.TabIndex = 25;
            this.labelPortNumber.Text = "Port Number :";
            // 
            // textBoxPortNumber
            // 
            this.textBoxPortNumber.Location = new System.Drawing.Point(101, 91);
            this.textBoxPortNumber.Name = "textBoxPortNumber";
            this.textBoxPortNumber.Size = new System.Drawing.Size(166, 20);
            this.textBoxPortNumber.TabIndex = 1;
            // 
            // labelUserGroup
            // 
            this.labelUserGroup.AutoSize = true;
            this.labelUserGroup.Location = new System.Drawing.Point(7, 252);
            this.labelUserGroup.Name = "labelUserGroup";
            this.labelUserGroup.Size = new System.Drawing.Size(67, 13);
            this.labelUserGroup.TabIndex = 29;
            this.labelUserGroup.Text = "User Group :";
            // 
            // textBoxDeviceID
            // 
            this.textBoxDeviceID.Location = new System.Drawing.Point(101, 117);
            this.textBoxDeviceID.Name = "textBoxDeviceID";
            this.textBoxDeviceID.Size = new System.Drawing.Size(63, 20);
            this.textBoxDeviceID.TabIndex = 2;
            // 
            // labelVingCardID
            // 
            this.labelVingCardID.AutoSize = true;
            this.labelVingCardID.Location = new System.Drawing.Point(7, 120);
            this.labelVingCardID.Name = "labelVingCardID";
            this.labelVingCardID.Size = new System.Drawing.Size(57, 13);
            this.labelVingCardID.TabIndex = 33;
            this.labelVingCardID.Text = "Device # :";
            // 
            // labelLicense
            // 
            this.labelLicense.AutoSize = true;
            this.labelLicense.Location = new System.Drawing.Point(7, 174);
            this.labelLicense.Name = "labelLicense";
            this.labelLicense.Size = new System.Drawing.Size(78, 13);
            this.labelLicense.TabIndex = 38;
            this.labelLicense.Text = "License Code :";
            // 
            // labelApplication
            // 
            this.labelApplication.AutoSize = true;
            this.labelApplication.Location = new System.Drawing.Point(7, 200);
            this.labelApplication.Name = "labelApplication";
            this.labelApplication.Size = new System.Drawing.Size(96, 13);
            this.labelApplication.TabIndex = 39;
            this.labelApplication.Text = "Application Name :";
            // 
            // labelUserType
            // 
            this.labelUserType.AutoSize = true;
            this.labelUserType.Location = new System.Drawing.Point(7, 226);
            this.labelUserType.Name = "labelUserType";
            this.labelUserType.Size = new System.Drawing.Size(62, 13);
            this.labelUserType.TabIndex = 40;
            this.labelUserType.Text = "User Type :";
            // 
            // textBoxLicense
            // 
            this.textBoxLicense.Location = new System.Drawing.Point(101, 171);
            this.textBoxLicense.Name = "textBoxLicense";
            this.textBoxLicense.Size = new System.Drawing.Size(166, 20);
            this.textBoxLicense.TabIndex = 4;
            this.textBoxLicense.Text = "00000000";
            // 
            // textBoxApplication
            // 
            this.textBoxApplication.Location = new System.Drawing.Point(101, 197);
            this.textBoxApplication.Name = "textBoxApplication";
            this.textBoxApplication.Size = new System.Drawing.Size(166, 20);
            this.textBoxApplication.TabIndex = 5;
            this.textBoxApplication.Text = "Lordalia";
            // 
            // textBoxUserType
            // 
            this.textBoxUserType.Location = new System.Drawing.Point(101, 223);
            this.textBoxUserType.Name = "textBoxUserType";
            this.textBoxUserType.Size = new System.Drawing.Size(166, 20);
            this.textBoxUserType.TabIndex = 6;
            // 
            // textBoxUserGroup
            // 
            this.textBoxUserGroup.Location = new System.Drawing.Point(101, 249);
            this.textBoxUserGroup.Name = "textBoxUserGroup";
            this.textBoxUserGroup.Size = new System.Drawing.Size(166, 20);
            this.textBoxUserGroup.TabIndex = 7;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(101, 324);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(93, 25);
            this.buttonSave.TabIndex = 8;
            this.buttonSave.Text = "Save & Close";
            this.buttonSave.UseMnemonic = false;
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(200, 324);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(67, 25);
            this.buttonClose.TabIndex = 9;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // checkBoxTrack3Only
            // 
            this.checkBoxTrack3Only.Location = new System.Drawing.Point(170, 115);
            this.checkBoxTrack3Only.Name = "checkBoxTrack3Only";
            this.checkBoxTrack3Only.Size = new System.Drawing.Size(97, 24);
            this.checkBoxTrack3Only.TabIndex = 3;
            this.checkBoxTrack3Only.Text = "Track 3 Only";
            this.checkBoxTrack3Only.UseVisualStyleBackColor = true;
            // 
            // cmbKeyCardProviders
            // 
            this.cmbKeyCardProviders.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbKeyCardProviders.FormattingEnabled = true;
            this.cmbKeyCardProviders.Location = new System.Drawing.Point(101, 38);
            this.cmbKeyCardProviders.Name = "cmbKeyCardProviders";
            this.cmbKeyCardProviders.Size = new System.Drawing.Size(166, 21);
            this.cmbKeyCardProviders.TabIndex = 41;
            this.cmbKeyCardProviders.SelectedIndexChanged += new System.EventHandler(this.cmbKeyCardProviders_SelectedIndexChanged);
            // 
            // cmbAdelDevices
            // 
            this.cmbAdelDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAdelDevices.FormattingEnabled = true;
            this.cmbAdelDevices.Location = new System.Drawing.Point(101, 117);
            this.cmbAdelDevices.Name = "cmbAdelDevices";
            this.cmbAdelDevices.Size = new System.Drawing.Size(166, 21);
            this.cmbAdelDevices.TabIndex = 41;
            this.cmbAdelDevices.SelectedIndexChanged += new System.EventHandler(this.cmbAdelDevices_SelectedIndexChanged);
            // 
            // cmbAdelPublishers
            // 
            this.cmbAdelPublishers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAdelPublishers.FormattingEnabled = true;
            this.cmbAdelPublishers.Location = new System.Drawing.Point(101, 223);
            this.cmbAdelPublishers.Name = "cmbAdelPublishers";
            this.cmbAdelPublishers.Size = new System.Drawing.Size(166, 21);
            this.cmbAdelPublishers.TabIndex = 41;
            this.cmbAdelPublishers.SelectedIndexChanged += new System.EventHandler(this.cmbAdelPublishers_SelectedIndexChanged);
            // 
            // cmbAdelTMPublishers
            // 
            this.cmbAdelTMPublishers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAdelTMPublishers.FormattingEnabled = true;
            this.cmbAdelTMPublishers.Location = new System.Drawing.Point(101, 249);
            this.cmbAdelTMPublishers.Name = "cmbAdelTMPublishers";
            this.cmbAdelTMPublishers.Size = new System.Drawing.Size(166, 21);
            this.cmbAdelTMPublishers.TabIndex = 41;
            this.cmbAdelTMPublishers.SelectedIndexChanged += new System.EventHandler(this.cmbAdelTMPublishers_SelectedIndexChanged);
            // 
            // lblProvider
            // 
            this.lblProvider.AutoSize = true;
            this.lblProvider.Location = new System.Drawing.Point(7, 41);
            this.lblProvider.Name = "lblProvider";
            this.lblProvider.Size = new System.Drawing.Size(49, 13);
            this.lblProvider.TabIndex = 42;
            this.lblProvider.Text = "Provider:";
            // 
            // checkBoxPermitDuplicate
            // 
            this.checkBoxPermitDuplicate.Checked = true;
            this.checkBoxPermitDuplicate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxPermitDuplicate.Location = new System.Drawing.Point(12, 276);
            this.checkBoxPermitDuplicate.Name = "checkBoxPermitDuplicate";
            this.checkBoxPermitDuplicate.Size = new System.Drawing.Size(166, 24);
            this.checkBoxPermitDuplicate.TabIndex = 43;
            this.checkBoxPermitDuplicate.Text = "Permit duplicate key cards";
            this.checkBoxPermitDuplicate.UseVisualStyleBackColor = true;
            // 
            // textBoxTerminalID
            // 
            this.textBoxTerminalID.Location = new System.Drawing.Point(101, 145);
            this.textBoxTerminalID.Name = "textBoxTerminalID";
            this.textBoxTerminalID.Size = new System.Drawing.Size(166, 20);
            this.textBoxTerminalID.TabIndex = 44;
            // 
            // labelTerminalID
            // 
            this.labelTerminalID.AutoSize = true;
            this.labelTerminalID.Location = new System.Drawing.Point(7, 148);
            this.labelTerminalID.Name = "labelTerminalID";
            this.labelTerminalID.Size = new System.Drawing.Size(64, 13);
            this.labelTerminalID.TabIndex = 45;
            this.labelTerminalID.Text = "TerminalID :";
            // 
            // checkBoxPreventNonZeroCutCard
            // 
            this.checkBoxPreventNonZeroCutCard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxPreventNonZeroCutCard.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxPreventNonZeroCutCard.Location = new System.Drawing.Point(12, 300);
            this.checkBoxPreventNonZeroCutCard.Name = "checkBoxPreventNonZeroCutCard";
            this.checkBoxPreventNonZeroCutCard.Size = new System.Drawing.Size(206, 18);
            this.checkBoxPreventNonZeroCutCard.TabIndex = 218;
            this.checkBoxPreventNonZeroCutCard.Text = "Cut only if Guest Balance is Zero";
            this.checkBoxPreventNonZeroCutCard.UseVisualStyleBackColor = true;
            // 
            // TextBoxThirdPartyServer
            // 
            this.TextBoxThirdPartyServer.Location = new System.Drawing.Point(101, 12);
            this.TextBoxThirdPartyServer.Name = "TextBoxThirdPartyServer";
            this.TextBoxThirdPartyServer.Size = new System.Drawing.Size(166, 20);
            this.TextBoxThirdPartyServer.TabIndex = 219;
            // 
            // labelThirdPartyServer
            // 
            this.labelThirdPartyServer.AutoSize = true;
            this.labelThirdPartyServer.Location = new System.Drawing.Point(7, 15);
            this.labelThirdPartyServer.Name = "labelThirdPartyServer";
            this.labelThirdPartyServer.Size = new System.Drawing.Size(89, 13);
            this.labelThirdPartyServer.TabIndex = 220;
            this.labelThirdPartyServer.Text = "3rd Party Server :";
            // 
            // KeyCardSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(279, 356);
            this.Controls.Add(this.TextBoxThirdPartyServer);
            this.Controls.Add(this.labelThirdPartyServer);
            this.Controls.Add(this.checkBoxPreventNonZeroCutCard);
            this.Controls.Add(this.labelTerminalID);
            this.Controls.Add(this.textBoxTerminalID);
            this.Controls.Add(this.checkBoxPermitDuplicate);
            this.Controls.Add(this.lblProvider);
            this.Controls.Add(this.cmbKeyCardProviders);
            this.Controls.Add(this.cmbAdelDevices);
            this.Controls.Add(this.cmbAdelPublishers);
            this.Controls.Add(this.cmbAdelTMPublishers);
            this.Controls.Add(this.checkBoxTrack3Only);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.textBoxUserGroup);
            this.Controls.Add(this.textBoxUserType);
            this.Controls.Add(this.textBoxApplication);
            this.Controls.Add(this.textBoxLicense);
            this.Controls.Add(this.labelUserType);
            this.Controls.Add(this.labelApplication);
            this.Controls.Add(this.labelLicense);
            this.Controls.Add(this.textBoxDeviceID);
            this.Controls.Add(this.labelVingCardID);
            this.Controls.Add(this.labelUserGroup);
            this.Controls.Add(this.textBoxPortNumber);
            this.Controls.Add(this.labelPortNumber);
            this.Controls.Add(this.textBoxHostName);
            this.Controls.Add(this.labelHostName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(285, 385);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(285, 385);
            this.Name = "KeyCardSetup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Key Card Interface";
            this.Load += new System.EventHandler(this.KeyCardSetup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
