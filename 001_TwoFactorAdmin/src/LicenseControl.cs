namespace TwoFactor.Admin
{
	internal class LicenseControl : AbstractControl
	{
		private System.ComponentModel.IContainer components;
		private Tile tileActivate;
		private System.Windows.Forms.GroupBox groupBoxLicenseStatus;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelLicenseStatus;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelLicense;
		private System.Windows.Forms.PictureBox pictureBoxStatus;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSerialNumber;
		private System.Windows.Forms.PictureBox pictureBoxSerialNumber;
		private System.Windows.Forms.Label labelComputerId;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
		private System.Windows.Forms.PictureBox pictureBoxComputerName;
		private System.Windows.Forms.Label labelComputerName;
		private Tile tileBuyNow;
		private Tile tileRehost;
		private System.Windows.Forms.TextBox textBoxComputerId;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelTiles;
		private Tile tileRefresh;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSupport;
		private System.Windows.Forms.PictureBox pictureBoxSupport;
		private System.Windows.Forms.Label labelSupport;

		internal LicenseControl()
		{
			this.InitializeComponent();
			this.RefreshTextTranslations();
			this.RefreshLicenseStatus();
		}

		private void RefreshTextTranslations()
		{
			this.tileActivate.Title = TwoFactor.Common.Lang.Translate("V6", "m81").Replace('_', ' ');
			this.tileBuyNow.Title = TwoFactor.Common.Lang.Translate("V14", "BuyNow");
			this.tileRehost.Title = TwoFactor.Common.Lang.Translate("V14", "RehostAnExistingLicense");
			this.tileRefresh.Title = TwoFactor.Common.Lang.Translate("V7", "m114").Replace('_', ' ');
			this.groupBoxLicenseStatus.Text = " " + TwoFactor.Common.Lang.Translate("V6", "m71") + " ";
			this.labelComputerId.Text = TwoFactor.Common.Lang.Translate("V14", "ComputerId");
			this.labelComputerName.Text = TwoFactor.Common.Lang.Translate("V5", "m4") + ": " + System.Environment.MachineName;
		}

		private void RefreshLicenseStatus()
		{
			bool isLicValid = OneLicense.UnifiedLicense.Current.GetLicenseIsCurrentlyValid();
			OneLicense.LicenseProduct product;
			bool hasProduct = OneLicense.UnifiedLicense.Current.TryGetProduct("TwoFA", out product);
			bool isTrial = hasProduct && OneLicense.UnifiedLicense.Current.GetIsTrial();

			// show/hide elements

			this.tileActivate.Visible = OneLicense.UnifiedLicense.Current.Status != OneLicense.LicenseStatus.INVALID;
			this.tileBuyNow.Visible = !TwoFactor.Common.Product.IsRebranded && ((!isLicValid || !hasProduct) || isTrial) && OneLicense.UnifiedLicense.Current.Status != OneLicense.LicenseStatus.INVALID;
			this.tileRefresh.Visible = (int)OneLicense.LicenseUtils.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\License", "Offline", 0) != 1;
			this.labelSupport.Visible = this.pictureBoxSupport.Visible = hasProduct && !isTrial && !"RDS-WebAccess".Equals(TwoFactor.Common.Product.Name);

			// update labels

			this.labelStatus.Text = TwoFactor.Admin.Helpers.LicenseTranslations.GetStatusText();
			if (this.labelSupport.Visible)
			{
				this.labelSupport.Text = TwoFactor.Admin.Helpers.LicenseTranslations.GetSupportStatusText();
			}
			if (!string.IsNullOrEmpty(OneLicense.UnifiedLicense.Current.ComputerId))
			{
				this.textBoxComputerId.Text = OneLicense.UnifiedLicense.Current.ComputerId;
			}
			else if ((int)OneLicense.LicenseUtils.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\License", "Offline", 0) == 1)
			{
				this.textBoxComputerId.Text = "OFFLINE";
			}
			else
			{
				this.textBoxComputerId.Text = "UNREGISTERED";
			}

			// update rehost tile

			if (((OneLicense.LicenseStatus.INVALID == OneLicense.UnifiedLicense.Current.Status) && hasProduct))
			{
				this.tileRehost.Title = TwoFactor.Common.Lang.Translate("V14", "RehostInvalidHardware");
				this.tileRehost.Visible = true;
				this.tileRehost.Icon = TwoFactor.Admin.Properties.Resources.rehost_remove;
			}
			else if (isTrial)
			{
				this.tileRehost.Title = TwoFactor.Common.Lang.Translate("V14", "RehostAnExistingLicense");
				this.tileRehost.Visible = true;
				this.tileRehost.Icon = TwoFactor.Admin.Properties.Resources.rehost_add;
			}
			else
			{
				this.tileRehost.Visible = false;
			}
		}

		private void TileActivate_TileClick(object sender, System.EventArgs e)
		{
			var translations = new OneLicense.LicenseActivationTranslations()
			{
				Title = TwoFactor.Common.Lang.Translate("V14", "LicenseActivation"),
				CopyUrl = TwoFactor.Common.Lang.Translate("V14", "CopyActivationUrl"),
				ActivateLicense = TwoFactor.Common.Lang.Translate("V14", "ActivateYourLicense"),
				ActivationSuccess = TwoFactor.Common.Lang.Translate("V14", "LicenseActivationSuccess"),
				HelpOfflineActivation = TwoFactor.Common.Lang.Translate("V14", "HelpOfflineActivation"),
				LocateLicenseFile = TwoFactor.Common.Lang.Translate("V14", "LocateLicenseFile"),
			};
			ActivateLicense(OneLicense.FormAction.Start, translations);
		}

		private void TileBuyNow_TileClick(object sender, System.EventArgs e)
		{
			TwoFactor.Admin.Helpers.Utils.ShellExecute("https://www.shop.example/addons.php", "", "", "open", true, System.Diagnostics.ProcessWindowStyle.Normal, false);
		}

		private void TileRehost_TileClick(object sender, System.EventArgs e)
		{
			var action = OneLicense.FormAction.Rehost;
			if (OneLicense.UnifiedLicense.Current.Status == OneLicense.LicenseStatus.INVALID)
			{
				action = OneLicense.FormAction.Reactivate;
			}
			var translations = new OneLicense.LicenseActivationTranslations()
			{
				Title = TwoFactor.Common.Lang.Translate("V14", "LicenseRehost"),
				CopyUrl = TwoFactor.Common.Lang.Translate("V14", "CopyRehostUrl"),
				ActivateLicense = TwoFactor.Common.Lang.Translate("V14", "RefreshYourLicense"),
				ActivationSuccess = TwoFactor.Common.Lang.Translate("V14", "LicenseRehostSuccess"),
				HelpOfflineActivation = TwoFactor.Common.Lang.Translate("V14", "HelpOfflineRehost"),
				LocateLicenseFile = TwoFactor.Common.Lang.Translate("V14", "LocateLicenseFile"),
			};
			ActivateLicense(action, translations);
		}

		private void TileRefresh_TileClick(object sender, System.EventArgs e)
		{
			RefreshLicense();
		}

		private void ActivateLicense(OneLicense.FormAction action, OneLicense.LicenseActivationTranslations translations)
		{
			string inputLicenseFile = "";
			bool result = false;
			if (OneLicense.LicenseApi.IsLicenseServerOnline())
			{
				OneLicense.LicenseActivationForm form = new OneLicense.LicenseActivationForm(action, translations);
				if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					inputLicenseFile = form.LicenseFilePath;
					result = true;
				}
			}
			else
			{
				OneLicense.LicenseOfflineActivationForm form = new OneLicense.LicenseOfflineActivationForm(action, translations);
				if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					inputLicenseFile = form.LicenseFilePath;
					result = true;
				}
			}

			if (result && !string.IsNullOrEmpty(inputLicenseFile))
			{
				if (action == OneLicense.FormAction.Reactivate)
				{
					// reset inventory before activate license
					log.Debug($"Resetting inventory...");
					OneLicense.LicenseCommand.Reset();
				}

				// Activate
				log.Debug($"Activating license: {inputLicenseFile}");
				var activationResult = OneLicense.UnifiedLicense.ActivateAll("TwoFA", inputLicenseFile);
				if (activationResult == OneLicense.ActivationResult.SUCCESS || activationResult == OneLicense.ActivationResult.EXPIRED)
				{
					OneLicense.UnifiedLicense.Refresh("TwoFA", false);
					RefreshLicenseStatus();
					(this.ParentForm as MainForm).RefreshButtonsStates();
				}
				if (activationResult == OneLicense.ActivationResult.SUCCESS)
				{
					DisplayLicenseSuccess();
				}
				else if (activationResult == OneLicense.ActivationResult.EXPIRED)
				{
					DisplayLicenseExpired();
				}
				else
				{
					System.Windows.Forms.MessageBox.Show(
						TwoFactor.Admin.Helpers.LicenseTranslations.GetActivationFailureText(activationResult),
						TwoFactor.Common.Lang.Translate("twofactor", "license"),
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Error
					);
				}
			}
		}

		private void RefreshLicense()
		{
			// Make sure we're properly registered
			string applicationPath = System.IO.Path.Combine(TwoFactor.Common.Product.UserDesktopFilesPath, "TwoFactor.Admin.exe");
			var registerResult = OneLicense.UnifiedLicense.Register("TwoFA", applicationPath);
			if (!registerResult)
			{
				log.Error($"Failed to register sofware: TwoFA with command path: {applicationPath}");
			}

			if (!OneLicense.LicenseApi.IsLicenseServerOnline())
			{
				System.Windows.Forms.MessageBox.Show(
					TwoFactor.Common.Lang.Translate("V14", "LicenseServerUnreachable"),
					TwoFactor.Common.Lang.Translate("twofactor", "license"),
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Warning
				);
			}
			else
			{
				OneLicense.UnifiedLicense.Refresh("TwoFA", true);
				RefreshLicenseStatus();
				(this.ParentForm as MainForm).RefreshButtonsStates();
				System.Windows.Forms.MessageBox.Show(
					TwoFactor.Common.Lang.Translate("V14", "LicenseRefreshed"),
					TwoFactor.Common.Lang.Translate("twofactor", "license")
				);
			}
		}

		private void DisplayLicenseExpired()
		{
			System.Windows.Forms.MessageBox.Show(
				TwoFactor.Common.Lang.Translate("V14", "SuccessExpired"),
				TwoFactor.Common.Lang.Translate("twofactor", "license"),
				System.Windows.Forms.MessageBoxButtons.OK,
				System.Windows.Forms.MessageBoxIcon.Exclamation
			);
		}

		private void DisplayLicenseSuccess()
		{
			string computerId = TwoFactor.Common.Lang.Translate("V14", "ComputerId") + " " + OneLicense.UnifiedLicense.Current.ComputerId;
			if (OneLicense.UnifiedLicense.Current.GetIsTrial())
			{
				string result = TwoFactor.Common.Lang.Translate("twofactor", "triallicenseactivated") + "\r\n\r\n" + computerId + "\r\n\r\n" + TwoFactor.Common.Lang.Translate("twofactor", "licensetrial").Replace("%DAYS%", OneLicense.UnifiedLicense.Current.GetTrialRemainingDays() + "");
				System.Windows.Forms.MessageBox.Show(result, TwoFactor.Common.Lang.Translate("twofactor", "license"));
			}
			else
			{
				string licensedActivatedMessage = TwoFactor.Common.Lang.Translate("twofactor", "permanentlicenseactivated");
				string closingActivationMessage = TwoFactor.Common.Lang.Translate("V18", "ClosingActivation").Replace("%PRODUCT%", TwoFactor.Common.Product.Name);
				OneLicense.LicenseProduct remoteProduct;
				if (OneLicense.UnifiedLicense.Current.TryGetProduct("Remote", out remoteProduct) && remoteProduct.Expires > System.DateTime.MinValue)
				{
					licensedActivatedMessage = TwoFactor.Common.Lang.Translate("V18", "NonPermanentLicenseActivated");
				}
				System.Windows.Forms.MessageBox.Show(
					licensedActivatedMessage + "\r\n\r\n" + TwoFactor.Admin.Helpers.LicenseTranslations.GetStatusText() + "\r\n\r\n" + closingActivationMessage,
					TwoFactor.Common.Lang.Translate("twofactor", "license")
				);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBoxLicenseStatus = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanelLicenseStatus = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanelLicense = new System.Windows.Forms.FlowLayoutPanel();
			this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
			this.labelStatus = new System.Windows.Forms.Label();
			this.flowLayoutPanelSerialNumber = new System.Windows.Forms.FlowLayoutPanel();
			this.pictureBoxSerialNumber = new System.Windows.Forms.PictureBox();
			this.labelComputerId = new System.Windows.Forms.Label();
			this.textBoxComputerId = new System.Windows.Forms.TextBox();
			this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
			this.pictureBoxComputerName = new System.Windows.Forms.PictureBox();
			this.labelComputerName = new System.Windows.Forms.Label();
			this.flowLayoutPanelSupport = new System.Windows.Forms.FlowLayoutPanel();
			this.pictureBoxSupport = new System.Windows.Forms.PictureBox();
			this.labelSupport = new System.Windows.Forms.Label();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.flowLayoutPanelTiles = new System.Windows.Forms.FlowLayoutPanel();
			this.tileActivate = new TwoFactor.Admin.Tile();
			this.tileBuyNow = new TwoFactor.Admin.Tile();
			this.tileRehost = new TwoFactor.Admin.Tile();
			this.tileRefresh = new TwoFactor.Admin.Tile();
			this.groupBoxLicenseStatus.SuspendLayout();
			this.flowLayoutPanelLicenseStatus.SuspendLayout();
			this.flowLayoutPanelLicense.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
			this.flowLayoutPanelSerialNumber.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSerialNumber)).BeginInit();
			this.flowLayoutPanel4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxComputerName)).BeginInit();
			this.flowLayoutPanelSupport.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSupport)).BeginInit();
			this.flowLayoutPanelTiles.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxLicenseStatus
			// 
			this.groupBoxLicenseStatus.Controls.Add(this.flowLayoutPanelLicenseStatus);
			this.groupBoxLicenseStatus.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBoxLicenseStatus.Location = new System.Drawing.Point(40, 240);
			this.groupBoxLicenseStatus.Name = "groupBoxLicenseStatus";
			this.groupBoxLicenseStatus.Size = new System.Drawing.Size(726, 167);
			this.groupBoxLicenseStatus.TabIndex = 2;
			this.groupBoxLicenseStatus.TabStop = false;
			this.groupBoxLicenseStatus.Text = " License Status ";
			// 
			// flowLayoutPanelLicenseStatus
			// 
			this.flowLayoutPanelLicenseStatus.Controls.Add(this.flowLayoutPanelLicense);
			this.flowLayoutPanelLicenseStatus.Controls.Add(this.flowLayoutPanelSerialNumber);
			this.flowLayoutPanelLicenseStatus.Controls.Add(this.flowLayoutPanel4);
			this.flowLayoutPanelLicenseStatus.Controls.Add(this.flowLayoutPanelSupport);
			this.flowLayoutPanelLicenseStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanelLicenseStatus.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flowLayoutPanelLicenseStatus.Location = new System.Drawing.Point(3, 18);
			this.flowLayoutPanelLicenseStatus.Name = "flowLayoutPanelLicenseStatus";
			this.flowLayoutPanelLicenseStatus.Size = new System.Drawing.Size(720, 146);
			this.flowLayoutPanelLicenseStatus.TabIndex = 0;
			// 
			// flowLayoutPanelLicense
			// 
			this.flowLayoutPanelLicense.Controls.Add(this.pictureBoxStatus);
			this.flowLayoutPanelLicense.Controls.Add(this.labelStatus);
			this.flowLayoutPanelLicense.Location = new System.Drawing.Point(3, 3);
			this.flowLayoutPanelLicense.Name = "flowLayoutPanelLicense";
			this.flowLayoutPanelLicense.Size = new System.Drawing.Size(714, 30);
			this.flowLayoutPanelLicense.TabIndex = 3;
			// 
			// pictureBoxStatus
			// 
			this.pictureBoxStatus.Image = global::TwoFactor.Admin.Properties.Resources.license;
			this.pictureBoxStatus.Location = new System.Drawing.Point(3, 3);
			this.pictureBoxStatus.Name = "pictureBoxStatus";
			this.pictureBoxStatus.Size = new System.Drawing.Size(26, 26);
			this.pictureBoxStatus.TabIndex = 0;
			this.pictureBoxStatus.TabStop = false;
			// 
			// labelStatus
			// 
			this.labelStatus.AutoSize = true;
			this.labelStatus.Location = new System.Drawing.Point(35, 0);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
			this.labelStatus.Size = new System.Drawing.Size(102, 26);
			this.labelStatus.TabIndex = 1;
			this.labelStatus.Text = "License activated.";
			this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// flowLayoutPanelSerialNumber
			// 
			this.flowLayoutPanelSerialNumber.Controls.Add(this.pictureBoxSerialNumber);
			this.flowLayoutPanelSerialNumber.Controls.Add(this.labelComputerId);
			this.flowLayoutPanelSerialNumber.Controls.Add(this.textBoxComputerId);
			this.flowLayoutPanelSerialNumber.Location = new System.Drawing.Point(3, 39);
			this.flowLayoutPanelSerialNumber.Name = "flowLayoutPanelSerialNumber";
			this.flowLayoutPanelSerialNumber.Size = new System.Drawing.Size(714, 30);
			this.flowLayoutPanelSerialNumber.TabIndex = 4;
			// 
			// pictureBoxSerialNumber
			// 
			this.pictureBoxSerialNumber.Image = global::TwoFactor.Admin.Properties.Resources.license_serialnumber;
			this.pictureBoxSerialNumber.Location = new System.Drawing.Point(3, 3);
			this.pictureBoxSerialNumber.Name = "pictureBoxSerialNumber";
			this.pictureBoxSerialNumber.Size = new System.Drawing.Size(26, 26);
			this.pictureBoxSerialNumber.TabIndex = 2;
			this.pictureBoxSerialNumber.TabStop = false;
			// 
			// labelComputerId
			// 
			this.labelComputerId.AutoSize = true;
			this.labelComputerId.Location = new System.Drawing.Point(35, 0);
			this.labelComputerId.Name = "labelComputerId";
			this.labelComputerId.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
			this.labelComputerId.Size = new System.Drawing.Size(81, 26);
			this.labelComputerId.TabIndex = 3;
			this.labelComputerId.Text = "Computer ID:";
			this.labelComputerId.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxComputerId
			// 
			this.textBoxComputerId.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxComputerId.Location = new System.Drawing.Point(122, 3);
			this.textBoxComputerId.MaxLength = 12;
			this.textBoxComputerId.Name = "textBoxComputerId";
			this.textBoxComputerId.ReadOnly = true;
			this.textBoxComputerId.Size = new System.Drawing.Size(120, 22);
			this.textBoxComputerId.TabIndex = 4;
			this.textBoxComputerId.Text = "UNREGISTERED";
			this.textBoxComputerId.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// flowLayoutPanel4
			// 
			this.flowLayoutPanel4.Controls.Add(this.pictureBoxComputerName);
			this.flowLayoutPanel4.Controls.Add(this.labelComputerName);
			this.flowLayoutPanel4.Location = new System.Drawing.Point(3, 75);
			this.flowLayoutPanel4.Name = "flowLayoutPanel4";
			this.flowLayoutPanel4.Size = new System.Drawing.Size(714, 30);
			this.flowLayoutPanel4.TabIndex = 6;
			// 
			// pictureBoxComputerName
			// 
			this.pictureBoxComputerName.Image = global::TwoFactor.Admin.Properties.Resources.computer;
			this.pictureBoxComputerName.Location = new System.Drawing.Point(3, 3);
			this.pictureBoxComputerName.Name = "pictureBoxComputerName";
			this.pictureBoxComputerName.Size = new System.Drawing.Size(26, 26);
			this.pictureBoxComputerName.TabIndex = 2;
			this.pictureBoxComputerName.TabStop = false;
			// 
			// labelComputerName
			// 
			this.labelComputerName.AutoSize = true;
			this.labelComputerName.Location = new System.Drawing.Point(35, 0);
			this.labelComputerName.Name = "labelComputerName";
			this.labelComputerName.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
			this.labelComputerName.Size = new System.Drawing.Size(159, 26);
			this.labelComputerName.TabIndex = 3;
			this.labelComputerName.Text = "Computer name: UNKNOWN";
			this.labelComputerName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// flowLayoutPanelSupport
			// 
			this.flowLayoutPanelSupport.Controls.Add(this.pictureBoxSupport);
			this.flowLayoutPanelSupport.Controls.Add(this.labelSupport);
			this.flowLayoutPanelSupport.Location = new System.Drawing.Point(3, 111);
			this.flowLayoutPanelSupport.Name = "flowLayoutPanelSupport";
			this.flowLayoutPanelSupport.Size = new System.Drawing.Size(714, 30);
			this.flowLayoutPanelSupport.TabIndex = 7;
			// 
			// pictureBoxSupport
			// 
			this.pictureBoxSupport.Image = global::TwoFactor.Admin.Properties.Resources.license_support;
			this.pictureBoxSupport.Location = new System.Drawing.Point(3, 3);
			this.pictureBoxSupport.Name = "pictureBoxSupport";
			this.pictureBoxSupport.Size = new System.Drawing.Size(26, 26);
			this.pictureBoxSupport.TabIndex = 0;
			this.pictureBoxSupport.TabStop = false;
			// 
			// labelSupport
			// 
			this.labelSupport.AutoSize = true;
			this.labelSupport.Location = new System.Drawing.Point(35, 0);
			this.labelSupport.Name = "labelSupport";
			this.labelSupport.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
			this.labelSupport.Size = new System.Drawing.Size(179, 26);
			this.labelSupport.TabIndex = 1;
			this.labelSupport.Text = "End of support date: 0001-01-01";
			this.labelSupport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "lic";
			// 
			// flowLayoutPanelTiles
			// 
			this.flowLayoutPanelTiles.Controls.Add(this.tileActivate);
			this.flowLayoutPanelTiles.Controls.Add(this.tileBuyNow);
			this.flowLayoutPanelTiles.Controls.Add(this.tileRehost);
			this.flowLayoutPanelTiles.Controls.Add(this.tileRefresh);
			this.flowLayoutPanelTiles.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flowLayoutPanelTiles.Location = new System.Drawing.Point(40, 29);
			this.flowLayoutPanelTiles.Name = "flowLayoutPanelTiles";
			this.flowLayoutPanelTiles.Size = new System.Drawing.Size(726, 205);
			this.flowLayoutPanelTiles.TabIndex = 7;
			// 
			// tileActivate
			// 
			this.tileActivate.BackColor = System.Drawing.Color.White;
			this.tileActivate.Cursor = System.Windows.Forms.Cursors.Hand;
			this.tileActivate.HasHoverEffect = true;
			this.tileActivate.Icon = global::TwoFactor.Admin.Properties.Resources.license;
			this.tileActivate.Location = new System.Drawing.Point(0, 0);
			this.tileActivate.Margin = new System.Windows.Forms.Padding(0);
			this.tileActivate.Name = "tileActivate";
			this.tileActivate.Size = new System.Drawing.Size(726, 37);
			this.tileActivate.TabIndex = 0;
			this.tileActivate.Title = "Activate your license";
			this.tileActivate.TileClick += new System.EventHandler(this.TileActivate_TileClick);
			// 
			// tileBuyNow
			// 
			this.tileBuyNow.BackColor = System.Drawing.Color.White;
			this.tileBuyNow.Cursor = System.Windows.Forms.Cursors.Hand;
			this.tileBuyNow.HasHoverEffect = true;
			this.tileBuyNow.Icon = global::TwoFactor.Admin.Properties.Resources.license_cart;
			this.tileBuyNow.Location = new System.Drawing.Point(0, 50);
			this.tileBuyNow.Margin = new System.Windows.Forms.Padding(0, 13, 0, 0);
			this.tileBuyNow.Name = "tileBuyNow";
			this.tileBuyNow.Size = new System.Drawing.Size(726, 37);
			this.tileBuyNow.TabIndex = 3;
			this.tileBuyNow.Title = "Buy Now";
			this.tileBuyNow.TileClick += new System.EventHandler(this.TileBuyNow_TileClick);
			// 
			// tileRehost
			// 
			this.tileRehost.BackColor = System.Drawing.Color.White;
			this.tileRehost.Cursor = System.Windows.Forms.Cursors.Hand;
			this.tileRehost.HasHoverEffect = true;
			this.tileRehost.Icon = global::TwoFactor.Admin.Properties.Resources.rehost_add;
			this.tileRehost.Location = new System.Drawing.Point(0, 100);
			this.tileRehost.Margin = new System.Windows.Forms.Padding(0, 13, 0, 0);
			this.tileRehost.Name = "tileRehost";
			this.tileRehost.Size = new System.Drawing.Size(726, 37);
			this.tileRehost.TabIndex = 4;
			this.tileRehost.Title = "Rehost an existing license";
			this.tileRehost.TileClick += new System.EventHandler(this.TileRehost_TileClick);
			// 
			// tileRefresh
			// 
			this.tileRefresh.BackColor = System.Drawing.Color.White;
			this.tileRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
			this.tileRefresh.HasHoverEffect = true;
			this.tileRefresh.Icon = global::TwoFactor.Admin.Properties.Resources.refresh;
			this.tileRefresh.Location = new System.Drawing.Point(0, 150);
			this.tileRefresh.Margin = new System.Windows.Forms.Padding(0, 13, 0, 0);
			this.tileRefresh.Name = "tileRefresh";
			this.tileRefresh.Size = new System.Drawing.Size(726, 37);
			this.tileRefresh.TabIndex = 5;
			this.tileRefresh.Title = "Refresh";
			this.tileRefresh.TileClick += new System.EventHandler(this.TileRefresh_TileClick);
			// 
			// LicenseControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanelTiles);
			this.Controls.Add(this.groupBoxLicenseStatus);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "LicenseControl";
			this.groupBoxLicenseStatus.ResumeLayout(false);
			this.flowLayoutPanelLicenseStatus.ResumeLayout(false);
			this.flowLayoutPanelLicense.ResumeLayout(false);
			this.flowLayoutPanelLicense.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
			this.flowLayoutPanelSerialNumber.ResumeLayout(false);
			this.flowLayoutPanelSerialNumber.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSerialNumber)).EndInit();
			this.flowLayoutPanel4.ResumeLayout(false);
			this.flowLayoutPanel4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxComputerName)).EndInit();
			this.flowLayoutPanelSupport.ResumeLayout(false);
			this.flowLayoutPanelSupport.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSupport)).EndInit();
			this.flowLayoutPanelTiles.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
		readonly static log4net.ILog log = log4net.LogManager.GetLogger("LicenseControl");
	}
}
