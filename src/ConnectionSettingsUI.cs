/*
 * A Windows Forms dialog that edits a ConnectionSettings object: the timestamp request flags, the
 * timestamp service login, and an optional proxy with its own login. The three-argument
 * constructor fills the controls from the given settings through the ConnectionSettings setter.
 * Clicking OK copies the controls back into m_ConnectionSettings, and FormClosing then refuses to
 * close while a login type lacks a user name or password. Both auth-type combo boxes go through
 * SetComboBoxAuthType and two change handlers that enable or disable the login boxes for the
 * selected type.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Resources = CryptoClient.Properties.Resources;

namespace CryptoClient
{
	/// <summary>
	/// Окно ввода настроек подключения к службе ЭШВ
	/// </summary>
	public class ConnectionSettingsUI : Form
	{
		#region Инициализация

		/// <summary>
		/// Both check boxes start ticked. The combo boxes get their item lists here but no
		/// selection, so their Text stays empty until something selects an item.
		/// </summary>
		public ConnectionSettingsUI()
		{
			InitializeComponent();

			checkBox_CertReq.Checked = true;
			checkBox_UseNonce.Checked = true;
			// The items are description strings. SetComboBoxAuthType and every handler match on
			// these strings, so any other item type would break their lookups.
			comboBox_Tsp_AuthType.Items.AddRange((object[])EnumRoutines.GetVariantsDescription<ConnectionSettings.AuthTypes>(true));
			comboBox_Proxy_AuthType.Items.AddRange((object[])EnumRoutines.GetVariantsDescription<ConnectionSettings.AuthTypes>(true));
		}

		/// <summary>
		/// ReadOnly and ShowTimestampSettings are applied before the settings are loaded. Loading
		/// the settings re-runs the auth-type handlers, which set Enabled on the login boxes
		/// without touching their ReadOnly flag.
		/// </summary>
		public ConnectionSettingsUI(bool ReadOnly, bool ShowTimestampSettings, ConnectionSettings ConnectionSettings) : this()
		{
			if (ConnectionSettings == null)
			{
				throw new ArgumentNullException("ConnectionSettingsUI(): ConnectionSettings == null");
			}

			this.ReadOnly = ReadOnly;
			this.ShowTimestampSettings = ShowTimestampSettings;
			this.ConnectionSettings = ConnectionSettings;
		}

		#endregion

		#region Публикация свойств

		/// <summary>
		/// Backing field for ReadOnly; the setter also pushes the value onto the controls.
		/// </summary>
		bool m_ReadOnly;
		[DefaultValue(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(true)]
		public bool ReadOnly
		{
			get
			{
				return m_ReadOnly;
			}
			set
			{
				m_ReadOnly = value;

				// Check boxes and combo boxes have no ReadOnly property, so they are disabled
				// instead. The text boxes use ReadOnly rather than Enabled, so this does not
				// collide with the auth-type handlers, which set Enabled on the login boxes.
				checkBox_CertReq.Enabled = !value;
				checkBox_UseNonce.Enabled = !value;
				comboBox_Tsp_AuthType.Enabled = !value;
				textBox_Tsp_Username.ReadOnly = value;
				textBox_Tsp_Password.ReadOnly = value;
				textBox_Proxy_ProxyUri.ReadOnly = value;
				comboBox_Proxy_AuthType.Enabled = !value;
				textBox_Proxy_Username.ReadOnly = value;
				textBox_Proxy_Password.ReadOnly = value;
			}
		} // public bool ReadOnly

		bool m_ShowTimestampSettings = true;
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DefaultValue(true)]
		public bool ShowTimestampSettings
		{
			get
			{
				return m_ShowTimestampSettings;
			}
			set
			{
				// The chained assignment stores the value, shows or hides groupBox_Stamp, and
				// branches on it. When the value is true, only the stamp group stays visible. At
				// designer sizes, hDiff = 340 - 75 + 5 = 270, so the minimum height goes from 420
				// to 150.
				if (groupBox_Stamp.Visible = m_ShowTimestampSettings = value)
				{
					groupBox_Tsp.Visible = false;
					groupBox_Proxy.Visible = false;
					var hDiff = groupBox_Proxy.Bottom - groupBox_Tsp.Top + 5;
					MinimumSize = new System.Drawing.Size(Width, MinimumSize.Height - hDiff);
					Height -= hDiff;
					button_OK.Top = button_Cancel.Top = groupBox_Stamp.Bottom + 15;
				}
				else
				{
					// When the value is false, the stamp group is hidden and the other two groups
					// move up. At designer sizes the TSP group goes to top 5, the proxy group to 5
					// + 115 + 5 = 125, the buttons to 125 + 145 + 15 = 285, and the form shrinks
					// by 65 + 5 = 70.
					groupBox_Tsp.Top = groupBox_Stamp.Top;
					groupBox_Proxy.Top = groupBox_Tsp.Bottom + 5;
					var hDiff = groupBox_Stamp.Height + 5;
					MinimumSize = new System.Drawing.Size(Width, MinimumSize.Height - hDiff);
					Height -= hDiff;
					button_OK.Top = button_Cancel.Top = groupBox_Proxy.Bottom + 15;
				}
			}
		} // public bool ShowTimestampSettings

		/// <summary>
		/// button_OK_Click writes into this instance, and the getter returns it to the caller.
		/// </summary>
		ConnectionSettings m_ConnectionSettings = new ConnectionSettings();
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public ConnectionSettings ConnectionSettings
		{
			get
			{
				return m_ConnectionSettings;
			}
			set
			{
				// A null value only resets the controls: both flags are ticked, both types are set
				// to None and the text boxes are emptied. m_ConnectionSettings keeps whatever it
				// held before.
				if (value == null)
				{
					checkBox_CertReq.Checked = true;
					checkBox_UseNonce.Checked = true;
					SetComboBoxAuthType
					(
						comboBox_Tsp_AuthType,
						ConnectionSettings.AuthTypes.None
					);
					textBox_Tsp_Username.Text = "";
					textBox_Tsp_Password.Text = "";
					textBox_Proxy_ProxyUri.Text = "";
					SetComboBoxAuthType
					(
						comboBox_Proxy_AuthType,
						ConnectionSettings.AuthTypes.None
					);
					textBox_Proxy_Username.Text = "";
					textBox_Proxy_Password.Text = "";
				}
				else
				{
					// The getter later returns this new instance, not the object passed in, so
					// edits reach the caller only through the getter.
					m_ConnectionSettings = new ConnectionSettings(value);
					checkBox_CertReq.Checked = m_ConnectionSettings.CertReq;
					checkBox_UseNonce.Checked = m_ConnectionSettings.UseNonce;
					SetComboBoxAuthType
					(
						comboBox_Tsp_AuthType,
						m_ConnectionSettings.AuthType
					);
					textBox_Tsp_Username.Text = m_ConnectionSettings.Username;
					textBox_Tsp_Password.Text = m_ConnectionSettings.Password;
					// The proxy controls are filled only when a proxy URI is set. Otherwise they
					// keep their current contents, which on a new form means an empty URI and no
					// selected proxy type.
					if (!string.IsNullOrEmpty(m_ConnectionSettings.ProxyUri))
					{
						textBox_Proxy_ProxyUri.Text = m_ConnectionSettings.ProxyUri;
						SetComboBoxAuthType
						(
							comboBox_Proxy_AuthType,
							m_ConnectionSettings.ProxyAuthType
						);
						textBox_Proxy_Username.Text = m_ConnectionSettings.ProxyUsername;
						textBox_Proxy_Password.Text = m_ConnectionSettings.ProxyPassword;
					}
				}
			}
		} // public ConnectionSettings ConnectionSettings

		#endregion

		/// <summary>
		/// On success the box is given the Url that IsUriValid returns in place of what was typed.
		/// On failure, e.Cancel keeps the focus in the box.
		/// </summary>
		void textBox_Proxy_ProxyUri_Validating(object sender, CancelEventArgs e)
		{
			string Url;
			if (NetRoutines.IsUriValid(textBox_Proxy_ProxyUri.Text, out Url, true))
			{
				textBox_Proxy_ProxyUri.Text = Url;
			}
			else
			{
				e.Cancel = true;
			}
		}

		void SetComboBoxAuthType(ComboBox ComboBox, ConnectionSettings.AuthTypes AuthType)
		{
			// The selection is cleared first, so a type whose description matches no item leaves
			// the combo box with no selection and empty Text.
			ComboBox.SelectedIndex = -1;
			for (int i = 0; i < ComboBox.Items.Count; i++)
			{
				if ((string)ComboBox.Items[i] == EnumRoutines.GetVariantDescription(AuthType))
				{
					ComboBox.SelectedIndex = i;
					break;
				}
			}
			// Both handlers are called directly, whichever combo was passed, so the login boxes are
			// in step even when the selected index does not change.
			comboBox_Tsp_AuthType_SelectedIndexChanged(null, null);
			comboBox_Proxy_AuthType_SelectedIndexChanged(null, null);
		} // SetComboBoxAuthType()

		#region События формы

		/// <summary>
		/// The handler reads the combo box Text rather than sender or e, which is why
		/// SetComboBoxAuthType can call it with nulls.
		/// </summary>
		void comboBox_Tsp_AuthType_SelectedIndexChanged(object sender, EventArgs e)
		{
			var AuthType = EnumRoutines.GetVariantFromDescription<ConnectionSettings.AuthTypes>
			(
				comboBox_Tsp_AuthType.Text,
				false
			);
			// The login boxes are enabled only for Basic, Digest and NTLM, the same types that
			// ConnectionSettingsUI_FormClosing requires a login for.
			switch (AuthType)
			{
				case ConnectionSettings.AuthTypes.None:
				case ConnectionSettings.AuthTypes.CADES_AUTH_ANONYMOUS:
					textBox_Tsp_Username.Enabled = false;
					textBox_Tsp_Password.Enabled = false;
					break;
				case ConnectionSettings.AuthTypes.CADES_AUTH_BASIC:
				case ConnectionSettings.AuthTypes.CADES_AUTH_DIGEST:
				case ConnectionSettings.AuthTypes.CADES_AUTH_NTLM:
					textBox_Tsp_Username.Enabled = true;
					textBox_Tsp_Password.Enabled = true;
					break;
				case ConnectionSettings.AuthTypes.CADES_AUTH_NEGOTIATE:
					textBox_Tsp_Username.Enabled = false;
					textBox_Tsp_Password.Enabled = false;
					break;
				// Any AuthTypes value not listed in the cases above throws.
				default:
					throw new NotSupportedException
					(
						"comboBox_Tsp_AuthType_SelectedIndexChanged(): not supported AuthType"
					);
			}
		} // comboBox_Tsp_AuthType_SelectedIndexChanged()

		/// <summary>
		/// Mirrors the TSP handler for the proxy login boxes. The handler is also called directly,
		/// with nulls, from SetComboBoxAuthType.
		/// </summary>
		void comboBox_Proxy_AuthType_SelectedIndexChanged(object sender, EventArgs e)
		{
			var AuthType = EnumRoutines.GetVariantFromDescription<ConnectionSettings.AuthTypes>
			(
				comboBox_Proxy_AuthType.Text,
				false
			);
			switch (AuthType)
			{
				case ConnectionSettings.AuthTypes.None:
				case ConnectionSettings.AuthTypes.CADES_AUTH_ANONYMOUS:
					textBox_Proxy_Username.Enabled = false;
					textBox_Proxy_Password.Enabled = false;
					break;
				case ConnectionSettings.AuthTypes.CADES_AUTH_BASIC:
				case ConnectionSettings.AuthTypes.CADES_AUTH_DIGEST:
				case ConnectionSettings.AuthTypes.CADES_AUTH_NTLM:
					textBox_Proxy_Username.Enabled = true;
					textBox_Proxy_Password.Enabled = true;
					break;
				case ConnectionSettings.AuthTypes.CADES_AUTH_NEGOTIATE:
					textBox_Proxy_Username.Enabled = false;
					textBox_Proxy_Password.Enabled = false;
					break;
				default:
					throw new NotSupportedException
					(
						"comboBox_Tsp_AuthType_SelectedIndexChanged(): not supported AuthType"
					);
			}
		} // private void comboBox_Proxy_AuthType_SelectedIndexChanged()

		void ConnectionSettingsUI_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Validates only when the dialog was closed through its DialogResult, which gives
			// CloseReason.None. Cancel and the title bar close do not get here. Under ShowDialog
			// this runs after button_OK_Click has already copied the fields into
			// m_ConnectionSettings, which takes the login only from enabled boxes.
			if (DialogResult == DialogResult.OK && e.CloseReason == CloseReason.None)
			{
				// Проверка Tsp - настроек
				var TspAuthType = EnumRoutines.GetVariantFromDescription<ConnectionSettings.AuthTypes>
				(
					comboBox_Tsp_AuthType.Text,
					false
				);
				// Only Basic, Digest and NTLM need a login, and both the user name and the password must
				// be non-empty. For the other types the boxes are emptied. A new AuthTypes member
				// must be added here and in the other three switches, or the default case throws.
				switch (TspAuthType)
				{
					case ConnectionSettings.AuthTypes.None:
					case ConnectionSettings.AuthTypes.CADES_AUTH_ANONYMOUS:
						// Clearing the boxes here changes only the controls. button_OK_Click
						// already stored empty strings for this type because its login boxes are
						// disabled.
						textBox_Tsp_Username.Text = "";
						textBox_Tsp_Password.Text = "";
						break;
					case ConnectionSettings.AuthTypes.CADES_AUTH_BASIC:
					case ConnectionSettings.AuthTypes.CADES_AUTH_DIGEST:
					case ConnectionSettings.AuthTypes.CADES_AUTH_NTLM:
						if
						(
							string.IsNullOrEmpty(textBox_Tsp_Username.Text)
							|| string.IsNullOrEmpty(textBox_Tsp_Password.Text)
						)
						{
							MessageBox.Show
							(
								string.Format
								(
									Resources.Text_AuthTypeNeedsLoginAndPassword,
									comboBox_Tsp_AuthType.Text
								),
								Resources.Text_Error,
								MessageBoxButtons.OK,
								MessageBoxIcon.Error
							);
							// Cancelling keeps the dialog open. m_ConnectionSettings still holds
							// what button_OK_Click copied, and the next OK click copies the fields
							// again.
							e.Cancel = true;
							return;
						}
						break;
					case ConnectionSettings.AuthTypes.CADES_AUTH_NEGOTIATE:
						textBox_Tsp_Username.Text = "";
						textBox_Tsp_Password.Text = "";
						break;
					default:
						throw new NotSupportedException
						(
							"ConnectionSettingsUI_FormClosing(): not supported AuthType"
						);
				}

				// Проверка Proxy - настроек
				var ProxyAuthType = EnumRoutines.GetVariantFromDescription<ConnectionSettings.AuthTypes>
				(
					comboBox_Proxy_AuthType.Text,
					false
				);
				// The proxy check depends only on the combo box Text, not on the URI. For example,
				// Basic with an empty login blocks closing even when the proxy URI is empty.
				switch (ProxyAuthType)
				{
					case ConnectionSettings.AuthTypes.None:
					case ConnectionSettings.AuthTypes.CADES_AUTH_ANONYMOUS:
						textBox_Proxy_Username.Text = "";
						textBox_Proxy_Password.Text = "";
						break;
					case ConnectionSettings.AuthTypes.CADES_AUTH_BASIC:
					case ConnectionSettings.AuthTypes.CADES_AUTH_DIGEST:
					case ConnectionSettings.AuthTypes.CADES_AUTH_NTLM:
						if
						(
							string.IsNullOrEmpty(textBox_Proxy_Username.Text)
							|| string.IsNullOrEmpty(textBox_Proxy_Password.Text)
						)
						{
							MessageBox.Show
							(
								string.Format
								(
									Resources.Text_AuthTypeNeedsLoginAndPassword,
									comboBox_Proxy_AuthType.Text
								),
								Resources.Text_Error,
								MessageBoxButtons.OK,
								MessageBoxIcon.Error
							);
							e.Cancel = true;
							return;
						}
						break;
					case ConnectionSettings.AuthTypes.CADES_AUTH_NEGOTIATE:
						textBox_Proxy_Username.Text = "";
						textBox_Proxy_Password.Text = "";
						break;
					default:
						throw new NotSupportedException
						(
							"ConnectionSettingsUI_FormClosing(): not supported AuthType"
						);
				}
			} // if
		} // ConnectionSettingsUI_FormClosing()

		/// <summary>
		/// Re-applies the current proxy selection through SetComboBoxAuthType, which re-runs both
		/// enable handlers and so brings the login boxes back into step.
		/// </summary>
		void collapsableGroupBox_CheckBox_Proxy_CheckedChanged(object sender, EventArgs e)
		{
			SetComboBoxAuthType
			(
				comboBox_Proxy_AuthType,
				EnumRoutines.GetVariantFromDescription<ConnectionSettings.AuthTypes>
				(
					comboBox_Proxy_AuthType.Text,
					false
				)
			);
		} // collapsableGroupBox_CheckBox_Proxy_CheckedChanged()

		/// <summary>
		/// The login is taken only from enabled boxes, and a disabled box yields "". For example,
		/// with Negotiate selected, Username and Password become "" whatever the boxes show.
		/// </summary>
		void button_OK_Click(object sender, EventArgs e)
		{
			m_ConnectionSettings.CertReq = checkBox_CertReq.Checked;
			m_ConnectionSettings.UseNonce = checkBox_UseNonce.Checked;
			m_ConnectionSettings.AuthType = EnumRoutines.GetVariantFromDescription<ConnectionSettings.AuthTypes>
			(
				comboBox_Tsp_AuthType.Text,
				false
			);
			m_ConnectionSettings.Username = textBox_Tsp_Username.Enabled ? textBox_Tsp_Username.Text : "";
			m_ConnectionSettings.Password = textBox_Tsp_Password.Enabled ? textBox_Tsp_Password.Text : "";
			// An empty proxy URI resets all the proxy fields to None and empty strings and ignores
			// the proxy combo box and its login boxes.
			if (!string.IsNullOrEmpty(textBox_Proxy_ProxyUri.Text))
			{
				m_ConnectionSettings.ProxyUri = textBox_Proxy_ProxyUri.Text;
				m_ConnectionSettings.ProxyAuthType = EnumRoutines.GetVariantFromDescription<ConnectionSettings.AuthTypes>
				(
					comboBox_Proxy_AuthType.Text,
					false
				);
				m_ConnectionSettings.ProxyUsername = textBox_Proxy_Username.Enabled ? textBox_Proxy_Username.Text : "";
				m_ConnectionSettings.ProxyPassword = textBox_Proxy_Password.Enabled ? textBox_Proxy_Password.Text : "";
			}
			else
			{
				m_ConnectionSettings.ProxyUri = "";
				m_ConnectionSettings.ProxyAuthType = ConnectionSettings.AuthTypes.None;
				m_ConnectionSettings.ProxyUsername = "";
				m_ConnectionSettings.ProxyPassword = "";
			}
		} // button_OK_Click()

		#endregion

		#region Windows Forms Designer generated code
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the components container is disposed here. The child controls are disposed by
			// the base Form through its Controls collection.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		private GroupBox groupBox_Tsp;
		private ComboBox comboBox_Tsp_AuthType;
		private Label label_Tsp_Password;
		private Label label_Tsp_Username;
		private Label label_Tsp_AuthType;
		private TextBox textBox_Tsp_Password;
		private TextBox textBox_Tsp_Username;
		/// <summary>
		/// InitializeComponent gives this button DialogResult.OK. A click therefore runs
		/// button_OK_Click first and then closes the dialog, and the FormClosing checks run on that
		/// close.
		/// </summary>
		private Button button_OK;
		private Button button_Cancel;
		/// <summary>
		/// Holds the CertReq and UseNonce check boxes, and is the only group shown when
		/// ShowTimestampSettings is true.
		/// </summary>
		private GroupBox groupBox_Stamp;
		private CheckBox checkBox_CertReq;
		private CheckBox checkBox_UseNonce;
		/// <summary>
		/// Holds the proxy URI, auth type and login controls. ShowTimestampSettings hides this
		/// group or moves it up.
		/// </summary>
		private GroupBox groupBox_Proxy;
		private TextBox textBox_Proxy_ProxyUri;
		private Label label_Proxy_ProxyUri;
		private TextBox textBox_Proxy_Password;
		private TextBox textBox_Proxy_Username;
		private ComboBox comboBox_Proxy_AuthType;
		private Label label_Proxy_Password;
		private Label label_Proxy_Username;
		private Label label_Proxy_AuthType;
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor.
		/// The Forms designer might not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox_Tsp = new System.Windows.Forms.GroupBox();
			this.textBox_Tsp_Password = new System.Windows.Forms.TextBox();
			this.textBox_Tsp_Username = new System.Windows.Forms.TextBox();
			this.comboBox_Tsp_AuthType = new System.Windows.Forms.ComboBox();
			this.label_Tsp_Password = new System.Windows.Forms.Label();
			this.label_Tsp_Username = new System.Windows.Forms.Label();
			this.label_Tsp_AuthType = new System.Windows.Forms.Label();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.groupBox_Stamp = new System.Windows.Forms.GroupBox();
			this.checkBox_UseNonce = new System.Windows.Forms.CheckBox();
			this.checkBox_CertReq = new System.Windows.Forms.CheckBox();
			this.groupBox_Proxy = new System.Windows.Forms.GroupBox();
			this.textBox_Proxy_ProxyUri = new System.Windows.Forms.TextBox();
			this.label_Proxy_ProxyUri = new System.Windows.Forms.Label();
			this.textBox_Proxy_Password = new System.Windows.Forms.TextBox();
			this.textBox_Proxy_Username = new System.Windows.Forms.TextBox();
			this.comboBox_Proxy_AuthType = new System.Windows.Forms.ComboBox();
			this.label_Proxy_Password = new System.Windows.Forms.Label();
			this.label_Proxy_Username = new System.Windows.Forms.Label();
			this.label_Proxy_AuthType = new System.Windows.Forms.Label();
			this.groupBox_Tsp.SuspendLayout();
			this.groupBox_Stamp.SuspendLayout();
			this.groupBox_Proxy.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox_Tsp
			// 
			this.groupBox_Tsp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox_Tsp.Controls.Add(this.textBox_Tsp_Password);
			this.groupBox_Tsp.Controls.Add(this.textBox_Tsp_Username);
			this.groupBox_Tsp.Controls.Add(this.comboBox_Tsp_AuthType);
			this.groupBox_Tsp.Controls.Add(this.label_Tsp_Password);
			this.groupBox_Tsp.Controls.Add(this.label_Tsp_Username);
			this.groupBox_Tsp.Controls.Add(this.label_Tsp_AuthType);
			this.groupBox_Tsp.Location = new System.Drawing.Point(5, 75);
			this.groupBox_Tsp.Name = "groupBox_Tsp";
			this.groupBox_Tsp.Size = new System.Drawing.Size(640, 115);
			this.groupBox_Tsp.TabIndex = 1;
			this.groupBox_Tsp.TabStop = false;
			this.groupBox_Tsp.Text = Resources.TspParameters;
			// 
			// textBox_Tsp_Password
			// 
			this.textBox_Tsp_Password.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Tsp_Password.Location = new System.Drawing.Point(160, 80);
			this.textBox_Tsp_Password.Name = "textBox_Tsp_Password";
			this.textBox_Tsp_Password.PasswordChar = '*';
			this.textBox_Tsp_Password.Size = new System.Drawing.Size(475, 20);
			this.textBox_Tsp_Password.TabIndex = 5;
			// 
			// textBox_Tsp_Username
			// 
			this.textBox_Tsp_Username.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Tsp_Username.Location = new System.Drawing.Point(160, 50);
			this.textBox_Tsp_Username.Name = "textBox_Tsp_Username";
			this.textBox_Tsp_Username.Size = new System.Drawing.Size(475, 20);
			this.textBox_Tsp_Username.TabIndex = 3;
			// 
			// comboBox_Tsp_AuthType
			// 
			this.comboBox_Tsp_AuthType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.comboBox_Tsp_AuthType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_Tsp_AuthType.FormattingEnabled = true;
			this.comboBox_Tsp_AuthType.Location = new System.Drawing.Point(160, 20);
			this.comboBox_Tsp_AuthType.Name = "comboBox_Tsp_AuthType";
			this.comboBox_Tsp_AuthType.Size = new System.Drawing.Size(475, 21);
			this.comboBox_Tsp_AuthType.TabIndex = 1;
			this.comboBox_Tsp_AuthType.SelectedIndexChanged += new System.EventHandler(this.comboBox_Tsp_AuthType_SelectedIndexChanged);
			// 
			// label_Tsp_Password
			// 
			this.label_Tsp_Password.Location = new System.Drawing.Point(5, 80);
			this.label_Tsp_Password.Name = "label_Tsp_Password";
			this.label_Tsp_Password.Size = new System.Drawing.Size(150, 20);
			this.label_Tsp_Password.TabIndex = 4;
			this.label_Tsp_Password.Text = Resources.Text_Password;
			this.label_Tsp_Password.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label_Tsp_Username
			// 
			this.label_Tsp_Username.Location = new System.Drawing.Point(5, 50);
			this.label_Tsp_Username.Name = "label_Tsp_Username";
			this.label_Tsp_Username.Size = new System.Drawing.Size(150, 20);
			this.label_Tsp_Username.TabIndex = 2;
			this.label_Tsp_Username.Text = Resources.Text_UserName;
			this.label_Tsp_Username.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label_Tsp_AuthType
			// 
			this.label_Tsp_AuthType.Location = new System.Drawing.Point(5, 20);
			this.label_Tsp_AuthType.Name = "label_Tsp_AuthType";
			this.label_Tsp_AuthType.Size = new System.Drawing.Size(150, 20);
			this.label_Tsp_AuthType.TabIndex = 0;
			this.label_Tsp_AuthType.Text = Resources.Text_AuthType;
			this.label_Tsp_AuthType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// button_OK
			// 
			this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(490, 355);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 3;
			this.button_OK.Text = Resources.Text_OK;
			this.button_OK.UseVisualStyleBackColor = true;
			this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(570, 355);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 4;
			this.button_Cancel.Text = Resources.Text_Abort;
			this.button_Cancel.UseVisualStyleBackColor = true;
			// 
			// groupBox_Stamp
			// 
			this.groupBox_Stamp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox_Stamp.Controls.Add(this.checkBox_UseNonce);
			this.groupBox_Stamp.Controls.Add(this.checkBox_CertReq);
			this.groupBox_Stamp.Location = new System.Drawing.Point(5, 5);
			this.groupBox_Stamp.Name = "groupBox_Stamp";
			this.groupBox_Stamp.Size = new System.Drawing.Size(640, 65);
			this.groupBox_Stamp.TabIndex = 0;
			this.groupBox_Stamp.TabStop = false;
			this.groupBox_Stamp.Text = Resources.Text_TimeStampProperties;
			// 
			// checkBox_UseNonce
			// 
			this.checkBox_UseNonce.AutoSize = true;
			this.checkBox_UseNonce.Location = new System.Drawing.Point(5, 40);
			this.checkBox_UseNonce.Name = "checkBox_UseNonce";
			this.checkBox_UseNonce.Size = new System.Drawing.Size(195, 17);
			this.checkBox_UseNonce.TabIndex = 1;
			this.checkBox_UseNonce.Text = Resources.Text_UseNonce;
			this.checkBox_UseNonce.UseVisualStyleBackColor = true;
			// 
			// checkBox_CertReq
			// 
			this.checkBox_CertReq.AutoSize = true;
			this.checkBox_CertReq.Location = new System.Drawing.Point(5, 15);
			this.checkBox_CertReq.Name = "checkBox_CertReq";
			this.checkBox_CertReq.Size = new System.Drawing.Size(273, 17);
			this.checkBox_CertReq.TabIndex = 0;
			this.checkBox_CertReq.Text = Resources.Text_CertReq;
			this.checkBox_CertReq.UseVisualStyleBackColor = true;
			// 
			// groupBox_Proxy
			// 
			this.groupBox_Proxy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox_Proxy.Controls.Add(this.textBox_Proxy_ProxyUri);
			this.groupBox_Proxy.Controls.Add(this.label_Proxy_ProxyUri);
			this.groupBox_Proxy.Controls.Add(this.textBox_Proxy_Password);
			this.groupBox_Proxy.Controls.Add(this.textBox_Proxy_Username);
			this.groupBox_Proxy.Controls.Add(this.comboBox_Proxy_AuthType);
			this.groupBox_Proxy.Controls.Add(this.label_Proxy_Password);
			this.groupBox_Proxy.Controls.Add(this.label_Proxy_Username);
			this.groupBox_Proxy.Controls.Add(this.label_Proxy_AuthType);
			this.groupBox_Proxy.Location = new System.Drawing.Point(5, 195);
			this.groupBox_Proxy.Name = "groupBox_Proxy";
			this.groupBox_Proxy.Size = new System.Drawing.Size(640, 145);
			this.groupBox_Proxy.TabIndex = 2;
			this.groupBox_Proxy.TabStop = false;
			this.groupBox_Proxy.Text = Resources.Text_ProxyParameters;
			// 
			// textBox_Proxy_ProxyUri
			// 
			this.textBox_Proxy_ProxyUri.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Proxy_ProxyUri.Location = new System.Drawing.Point(160, 20);
			this.textBox_Proxy_ProxyUri.Name = "textBox_Proxy_ProxyUri";
			this.textBox_Proxy_ProxyUri.Size = new System.Drawing.Size(475, 20);
			this.textBox_Proxy_ProxyUri.TabIndex = 1;
			this.textBox_Proxy_ProxyUri.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Proxy_ProxyUri_Validating);
			// 
			// label_Proxy_ProxyUri
			// 
			this.label_Proxy_ProxyUri.Location = new System.Drawing.Point(5, 20);
			this.label_Proxy_ProxyUri.Name = "label_Proxy_ProxyUri";
			this.label_Proxy_ProxyUri.Size = new System.Drawing.Size(150, 20);
			this.label_Proxy_ProxyUri.TabIndex = 0;
			this.label_Proxy_ProxyUri.Text = Resources.Text_ProxyUri;
			this.label_Proxy_ProxyUri.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBox_Proxy_Password
			// 
			this.textBox_Proxy_Password.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Proxy_Password.Location = new System.Drawing.Point(160, 110);
			this.textBox_Proxy_Password.Name = "textBox_Proxy_Password";
			this.textBox_Proxy_Password.PasswordChar = '*';
			this.textBox_Proxy_Password.Size = new System.Drawing.Size(475, 20);
			this.textBox_Proxy_Password.TabIndex = 7;
			// 
			// textBox_Proxy_Username
			// 
			this.textBox_Proxy_Username.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Proxy_Username.Location = new System.Drawing.Point(160, 80);
			this.textBox_Proxy_Username.Name = "textBox_Proxy_Username";
			this.textBox_Proxy_Username.Size = new System.Drawing.Size(475, 20);
			this.textBox_Proxy_Username.TabIndex = 5;
			// 
			// comboBox_Proxy_AuthType
			// 
			this.comboBox_Proxy_AuthType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.comboBox_Proxy_AuthType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_Proxy_AuthType.FormattingEnabled = true;
			this.comboBox_Proxy_AuthType.Location = new System.Drawing.Point(160, 50);
			this.comboBox_Proxy_AuthType.Name = "comboBox_Proxy_AuthType";
			this.comboBox_Proxy_AuthType.Size = new System.Drawing.Size(475, 21);
			this.comboBox_Proxy_AuthType.TabIndex = 3;
			this.comboBox_Proxy_AuthType.SelectedIndexChanged += new System.EventHandler(this.comboBox_Proxy_AuthType_SelectedIndexChanged);
			// 
			// label_Proxy_Password
			// 
			this.label_Proxy_Password.Location = new System.Drawing.Point(5, 110);
			this.label_Proxy_Password.Name = "label_Proxy_Password";
			this.label_Proxy_Password.Size = new System.Drawing.Size(150, 20);
			this.label_Proxy_Password.TabIndex = 6;
			this.label_Proxy_Password.Text = Resources.Text_Password;
			this.label_Proxy_Password.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label_Proxy_Username
			// 
			this.label_Proxy_Username.Location = new System.Drawing.Point(5, 80);
			this.label_Proxy_Username.Name = "label_Proxy_Username";
			this.label_Proxy_Username.Size = new System.Drawing.Size(150, 20);
			this.label_Proxy_Username.TabIndex = 4;
			this.label_Proxy_Username.Text = Resources.Text_UserName;
			this.label_Proxy_Username.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label_Proxy_AuthType
			// 
			this.label_Proxy_AuthType.Location = new System.Drawing.Point(5, 50);
			this.label_Proxy_AuthType.Name = "label_Proxy_AuthType";
			this.label_Proxy_AuthType.Size = new System.Drawing.Size(150, 20);
			this.label_Proxy_AuthType.TabIndex = 2;
			this.label_Proxy_AuthType.Text = Resources.Text_AuthType;
			this.label_Proxy_AuthType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ConnectionSettingsUI
			// 
			this.AcceptButton = this.button_OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(650, 386);
			this.Controls.Add(this.groupBox_Proxy);
			this.Controls.Add(this.groupBox_Stamp);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.groupBox_Tsp);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(650, 420);
			this.Name = "ConnectionSettingsUI";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = Resources.Text_TspConnectionSettings;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConnectionSettingsUI_FormClosing);
			this.groupBox_Tsp.ResumeLayout(false);
			this.groupBox_Tsp.PerformLayout();
			this.groupBox_Stamp.ResumeLayout(false);
			this.groupBox_Stamp.PerformLayout();
			this.groupBox_Proxy.ResumeLayout(false);
			this.groupBox_Proxy.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	} // public class ConnectionSettingsUI : Form
}
