/*
 * Lets the user build the list of signing certificates for the sign wizard and choose how much of
 * each certificate chain goes into the signature. Activate copies the certificates and the include
 * option from FileData_Sign into the grid and the radio buttons. CanGoNextPage and
 * CanGoPreviousPage copy them back, but only the forward path rejects an empty list and records
 * the token mode. Certificates come from a store dialog or a token dialog, and IsTokenGostMode,
 * judged from the grid's first certificate, decides which source is allowed. EnableButtons
 * recomputes the buttons, menu items and whole-chain option after each change.
 */
namespace CryptoClient.Wizard
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using SPS.UI.WinForms.CertificateStore;
	
	using System.Security.Cryptography.Xml;

	using System.Resources;

	using System.ComponentModel;
	using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

	public class Sign_Certificates : SignDesignerHelper
	{
		/// <summary>
		/// Owns the context menu, so disposing it in Dispose also releases the menu.
		/// </summary>
		private IContainer components;
		private SPS.UI.WinForms.CertificateStore.CertificatesGrid certificatesGrid;
		protected System.Windows.Forms.Button button_AddFromStore;
		private System.Windows.Forms.GroupBox groupBox_X509IncludeOption;
		private System.Windows.Forms.RadioButton radioButton_Include_None;
		private System.Windows.Forms.RadioButton radioButton_Include_WholeChain;
		private System.Windows.Forms.RadioButton radioButton_Include_EndCertOnly;
		private System.Windows.Forms.Button button_Properties;
		protected System.Windows.Forms.Button button_RemoveAll;
		protected System.Windows.Forms.Button button_Remove;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_AddFromStore;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Remove;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_RemoveAll;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Properties;
		protected System.Windows.Forms.Button button_AddFromTokenGost;

		public Sign_Certificates()
			: base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The designer container is released only on an explicit dispose, not when disposing is
		/// false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.certificatesGrid = new SPS.UI.WinForms.CertificateStore.CertificatesGrid();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem_AddFromStore = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Remove = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_RemoveAll = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Properties = new System.Windows.Forms.ToolStripMenuItem();
			this.button_AddFromStore = new System.Windows.Forms.Button();
			this.groupBox_X509IncludeOption = new System.Windows.Forms.GroupBox();
			this.radioButton_Include_None = new System.Windows.Forms.RadioButton();
			this.radioButton_Include_WholeChain = new System.Windows.Forms.RadioButton();
			this.radioButton_Include_EndCertOnly = new System.Windows.Forms.RadioButton();
			this.button_Properties = new System.Windows.Forms.Button();
			this.button_RemoveAll = new System.Windows.Forms.Button();
			this.button_Remove = new System.Windows.Forms.Button();
			this.button_AddFromTokenGost = new System.Windows.Forms.Button();
			this.contextMenuStrip.SuspendLayout();
			this.groupBox_X509IncludeOption.SuspendLayout();
			this.SuspendLayout();
			// 
			// certificatesGrid
			// 
			this.certificatesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.certificatesGrid.DataGridView_BackgroundColor = System.Drawing.SystemColors.Window;
			this.certificatesGrid.DataGridView_DefaultCellStyle_BackColor = System.Drawing.SystemColors.Window;
			this.certificatesGrid.dataGridView.ContextMenuStrip = this.contextMenuStrip;
			this.certificatesGrid.Filter = null;
			this.certificatesGrid.Location = new System.Drawing.Point(5, 5);
			this.certificatesGrid.MultiSelect = true;
			this.certificatesGrid.Name = "certificatesGrid";
			this.certificatesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.certificatesGrid.ShowSerialNumber = true;
			this.certificatesGrid.ShowThumbprint = false;
			this.certificatesGrid.Size = new System.Drawing.Size(690, 250);
			this.certificatesGrid.TabIndex = 0;
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																							 this.toolStripMenuItem_AddFromStore,
																							 this.toolStripMenuItem_Remove,
																							 this.toolStripMenuItem_RemoveAll,
																							 this.toolStripMenuItem_Properties});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(217, 92);
			// 
			// toolStripMenuItem_AddFromStore
			// 
			this.toolStripMenuItem_AddFromStore.Name = "toolStripMenuItem_AddFromStore";
			this.toolStripMenuItem_AddFromStore.Size = new System.Drawing.Size(216, 22);
			this.toolStripMenuItem_AddFromStore.Text = CryptoClient.Properties.Resources.Text_AddFromStore;
			this.toolStripMenuItem_AddFromStore.Click += new System.EventHandler(this.button_AddFromStore_Click);
			// 
			// toolStripMenuItem_Remove
			// 
			this.toolStripMenuItem_Remove.Name = "toolStripMenuItem_Remove";
			this.toolStripMenuItem_Remove.Size = new System.Drawing.Size(216, 22);
			this.toolStripMenuItem_Remove.Text = CryptoClient.Properties.Resources.Text_Remove;
			this.toolStripMenuItem_Remove.Click += new System.EventHandler(this.button_Remove_Click);
			// 
			// toolStripMenuItem_RemoveAll
			// 
			this.toolStripMenuItem_RemoveAll.Name = "toolStripMenuItem_RemoveAll";
			this.toolStripMenuItem_RemoveAll.Size = new System.Drawing.Size(216, 22);
			this.toolStripMenuItem_RemoveAll.Text = CryptoClient.Properties.Resources.Text_RemoveAll;
			this.toolStripMenuItem_RemoveAll.Click += new System.EventHandler(this.button_RemoveAll_Click);
			// 
			// toolStripMenuItem_Properties
			// 
			this.toolStripMenuItem_Properties.Name = "toolStripMenuItem_Properties";
			this.toolStripMenuItem_Properties.Size = new System.Drawing.Size(216, 22);
			this.toolStripMenuItem_Properties.Text = CryptoClient.Properties.Resources.Text_Certificate_Properties;
			this.toolStripMenuItem_Properties.Click += new System.EventHandler(this.button_Properties_Click);
			// 
			// button_AddFromStore
			// 
			this.button_AddFromStore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_AddFromStore.Location = new System.Drawing.Point(5, 260);
			this.button_AddFromStore.Name = "button_AddFromStore";
			this.button_AddFromStore.Size = new System.Drawing.Size(150, 23);
			this.button_AddFromStore.TabIndex = 1;
			this.button_AddFromStore.Text = CryptoClient.Properties.Resources.Text_AddFromStore;
			this.button_AddFromStore.UseVisualStyleBackColor = true;
			this.button_AddFromStore.Click += new System.EventHandler(this.button_AddFromStore_Click);
			// 
			// groupBox_X509IncludeOption
			// 
			this.groupBox_X509IncludeOption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox_X509IncludeOption.Controls.Add(this.radioButton_Include_None);
			this.groupBox_X509IncludeOption.Controls.Add(this.radioButton_Include_WholeChain);
			this.groupBox_X509IncludeOption.Controls.Add(this.radioButton_Include_EndCertOnly);
			this.groupBox_X509IncludeOption.Location = new System.Drawing.Point(5, 295);
			this.groupBox_X509IncludeOption.Name = "groupBox_X509IncludeOption";
			this.groupBox_X509IncludeOption.Size = new System.Drawing.Size(690, 100);
			this.groupBox_X509IncludeOption.TabIndex = 6;
			this.groupBox_X509IncludeOption.TabStop = false;
			// 
			// radioButton_Include_None
			// 
			this.radioButton_Include_None.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButton_Include_None.Location = new System.Drawing.Point(5, 70);
			this.radioButton_Include_None.Name = "radioButton_Include_None";
			this.radioButton_Include_None.Size = new System.Drawing.Size(680, 25);
			this.radioButton_Include_None.TabIndex = 2;
			this.radioButton_Include_None.Text = CryptoClient.Properties.Resources.radioButton_Include_None_Text;
			this.radioButton_Include_None.UseVisualStyleBackColor = true;
			// 
			// radioButton_Include_WholeChain
			// 
			this.radioButton_Include_WholeChain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButton_Include_WholeChain.Location = new System.Drawing.Point(5, 40);
			this.radioButton_Include_WholeChain.Name = "radioButton_Include_WholeChain";
			this.radioButton_Include_WholeChain.Size = new System.Drawing.Size(680, 25);
			this.radioButton_Include_WholeChain.TabIndex = 1;
			this.radioButton_Include_WholeChain.TabStop = true;
			this.radioButton_Include_WholeChain.Text = CryptoClient.Properties.Resources.radioButton_Include_WholeChain_Text;
			this.radioButton_Include_WholeChain.UseVisualStyleBackColor = true;
			// 
			// radioButton_Include_EndCertOnly
			// 
			this.radioButton_Include_EndCertOnly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButton_Include_EndCertOnly.Checked = true;
			this.radioButton_Include_EndCertOnly.Location = new System.Drawing.Point(5, 10);
			this.radioButton_Include_EndCertOnly.Name = "radioButton_Include_EndCertOnly";
			this.radioButton_Include_EndCertOnly.Size = new System.Drawing.Size(680, 25);
			this.radioButton_Include_EndCertOnly.TabIndex = 0;
			this.radioButton_Include_EndCertOnly.TabStop = true;
			this.radioButton_Include_EndCertOnly.Text = CryptoClient.Properties.Resources.radioButton_Include_EndCertOnly_Text;
			this.radioButton_Include_EndCertOnly.UseVisualStyleBackColor = true;
			// 
			// button_Properties
			// 
			this.button_Properties.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_Properties.Location = new System.Drawing.Point(505, 260);
			this.button_Properties.Name = "button_Properties";
			this.button_Properties.Size = new System.Drawing.Size(80, 23);
			this.button_Properties.TabIndex = 5;
			this.button_Properties.Text = CryptoClient.Properties.Resources.Text_Certificate_Properties;
			this.button_Properties.UseVisualStyleBackColor = true;
			this.button_Properties.Click += new System.EventHandler(this.button_Properties_Click);
			// 
			// button_RemoveAll
			// 
			this.button_RemoveAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_RemoveAll.Location = new System.Drawing.Point(400, 260);
			this.button_RemoveAll.Name = "button_RemoveAll";
			this.button_RemoveAll.Size = new System.Drawing.Size(100, 23);
			this.button_RemoveAll.TabIndex = 4;
			this.button_RemoveAll.Text = CryptoClient.Properties.Resources.Text_RemoveAll;
			this.button_RemoveAll.UseVisualStyleBackColor = true;
			this.button_RemoveAll.Click += new System.EventHandler(this.button_RemoveAll_Click);
			// 
			// button_Remove
			// 
			this.button_Remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_Remove.Location = new System.Drawing.Point(315, 260);
			this.button_Remove.Name = "button_Remove";
			this.button_Remove.Size = new System.Drawing.Size(80, 23);
			this.button_Remove.TabIndex = 3;
			this.button_Remove.Text = CryptoClient.Properties.Resources.Text_Remove;
			this.button_Remove.UseVisualStyleBackColor = true;
			this.button_Remove.Click += new System.EventHandler(this.button_Remove_Click);
			// 
			// button_AddFromTokenGost
			// 
			this.button_AddFromTokenGost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_AddFromTokenGost.Location = new System.Drawing.Point(160, 260);
			this.button_AddFromTokenGost.Name = "button_AddFromTokenGost";
			this.button_AddFromTokenGost.Size = new System.Drawing.Size(150, 23);
			this.button_AddFromTokenGost.TabIndex = 2;
			this.button_AddFromTokenGost.Text = "Добавить с токена Гост...";
			this.button_AddFromTokenGost.UseVisualStyleBackColor = true;
			this.button_AddFromTokenGost.Click += new System.EventHandler(this.button_AddFromTokenGost_Click);
			// 
			// Sign_Certificates
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.button_AddFromTokenGost);
			this.Controls.Add(this.button_RemoveAll);
			this.Controls.Add(this.button_Remove);
			this.Controls.Add(this.button_Properties);
			this.Controls.Add(this.groupBox_X509IncludeOption);
			this.Controls.Add(this.button_AddFromStore);
			this.Controls.Add(this.certificatesGrid);
			this.Name = "Sign_Certificates";
			this.Padding = new System.Windows.Forms.Padding(5);
			this.Size = new System.Drawing.Size(700, 400);
			this.contextMenuStrip.ResumeLayout(false);
			this.groupBox_X509IncludeOption.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Maps the three radio buttons to an include option. The getter checks WholeChain, then
		/// None, and otherwise falls back to EndCertOnly, so it returns EndCertOnly even with no
		/// button checked.
		/// </summary>
		private X509IncludeOption X509IncludeOption
		{
			get
			{
				if (this.radioButton_Include_WholeChain.Checked)
					return X509IncludeOption.WholeChain;
				
				if (this.radioButton_Include_None.Checked)
					return X509IncludeOption.None;
				
				return X509IncludeOption.EndCertOnly;
			}
			
			set
			{
				switch (value)
				{
					case X509IncludeOption.WholeChain:
						this.radioButton_Include_WholeChain.Checked = true;
						break;
					case X509IncludeOption.None:
						this.radioButton_Include_None.Checked = true;
						break;
					// ExcludeRoot has no button of its own and is shown as EndCertOnly, so setting
					// ExcludeRoot and reading it back yields EndCertOnly. A value that matches no
					// case leaves the buttons unchanged.
					case X509IncludeOption.ExcludeRoot:
					case X509IncludeOption.EndCertOnly:
						this.radioButton_Include_EndCertOnly.Checked = true;
						break;
				}
			}
		}

		/// <summary>
		/// Loads the saved state first, so the handler, the sort and the button states apply to the
		/// restored list.
		/// </summary>
		public override void Activate()
		{
			Context.Wizard.PrevButton.Enabled = true;
			Context.Wizard.NextButton.Enabled = true;
			LoadTasks();
			
			// Привязываем обработчик
			this.certificatesGrid.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
			
			// Первичная сортировка
			this.certificatesGrid.Sort("Column_Subject", ListSortDirection.Ascending);
			
			// Активируем кнопки
			this.EnableButtons();
		}

		/// <summary>
		/// A null mode means the grid is empty, so both conditions reject only an empty list.
		/// Otherwise the list, the include option and the token mode are stored in FileData_Sign
		/// for later pages.
		/// </summary>
		public override bool CanGoNextPage()
		{
			bool? isTokenGostModel = this.IsTokenGostMode();
			
			if (this.certificatesGrid.Certificates.Count < 1
				|| !isTokenGostModel.HasValue)
			{
				MessageBox.Show(string.Format(CryptoClient.Properties.Resources.Sign_Certificates_NoCertificates), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

			FileData_Sign.Certificates = this.certificatesGrid.Certificates;
			FileData_Sign.X509IncludeOption = this.X509IncludeOption;
			FileData_Sign.TokenGostMode = isTokenGostModel.Value;
			return true;
		}
		
		/// <summary>
		/// Going back saves the list and the include option without checking them, so an empty list
		/// is accepted here. TokenGostMode is not updated on this path.
		/// </summary>
		public override bool CanGoPreviousPage()
		{
			FileData_Sign.Certificates = this.certificatesGrid.Certificates;
			FileData_Sign.X509IncludeOption = this.X509IncludeOption;
			return true;
		}
		
		
		/// <summary>
		/// Restores what earlier pages or visits left in FileData_Sign. Setting X509IncludeOption
		/// checks the matching radio button.
		/// </summary>
		private void LoadTasks()
		{
			this.certificatesGrid.Certificates = FileData_Sign.Certificates;
			this.X509IncludeOption = FileData_Sign.X509IncludeOption;
			EnableButtons();
		}

		/// <summary>
		/// Shared by the button and the context menu item. It does nothing while the grid's first
		/// certificate is a token certificate. With an empty grid or a store certificate first, it
		/// opens the store dialog.
		/// </summary>
		private void button_AddFromStore_Click(object sender, EventArgs e)
		{
			bool? isTokenGostModel = this.IsTokenGostMode();
			
			if (isTokenGostModel.HasValue && isTokenGostModel.Value)
				return;
			
			CertificateStore certificateStore = new CertificateStore(CertificateStore.StoreType.Personal, true, true, null, certificatesGrid.Certificates);
			
			if (certificateStore.ShowDialog() == DialogResult.OK)
			{
				// Clearing the selection first leaves only the newly added rows selected. A
				// certificate already in the grid is not added again, and the user is shown its CN
				// instead.
				this.certificatesGrid.dataGridView.ClearSelection();
				
				foreach (X509Certificate2 certificate in certificateStore.SelectedCertificates)
				{
					if (this.certificatesGrid.GetRowByCertificate(certificate) == null)
						this.certificatesGrid.dataGridView.Rows[this.certificatesGrid.AddCertificate(certificate)].Selected = true;
					else
						MessageBox.Show(string.Format(CryptoClient.Properties.Resources.CertificateStore_CertificateExists, SPS.Crypto.Helper.GetNameComponent(certificate.Subject, "CN")), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				this.certificatesGrid.Sort();
				EnableButtons();
			}
			// The dialog is disposed whether or not the user confirmed it.
			certificateStore.Dispose();
		}

		private void button_Remove_Click(object sender, EventArgs e)
		{
			this.certificatesGrid.RemoveSelectedRows();
			this.EnableButtons();
		}

		private void button_RemoveAll_Click(object sender, EventArgs e)
		{
			this.certificatesGrid.RemoveAllRows();
			this.EnableButtons();
		}

		/// <summary>
		/// With several rows selected, the last entry in SelectedRows is the one displayed.
		/// </summary>
		private void button_Properties_Click(object sender, EventArgs e)
		{
			if (this.certificatesGrid.SelectedRows.Count < 1)
				return;
			
			X509Certificate2 certificate = this.certificatesGrid.GetCertificate(this.certificatesGrid.SelectedRows[this.certificatesGrid.SelectedRows.Count - 1]);
			X509Certificate2UI.DisplayCertificate(certificate, base.Handle);
		}
		
		private void dataGridView_SelectionChanged(object sender, System.EventArgs e)
		{
			this.EnableButtons();
		}
		
		/// <summary>
		/// Everything is disabled first and then re-enabled by the rules below, so the result
		/// depends only on the grid's current rows, selection and mode.
		/// </summary>
		private void EnableButtons()
		{
			this.button_Remove.Enabled = false;
			this.toolStripMenuItem_Remove.Enabled = false;
			this.button_RemoveAll.Enabled = false;
			this.toolStripMenuItem_RemoveAll.Enabled = false;
			this.button_Properties.Enabled = false;
			this.toolStripMenuItem_Properties.Enabled = false;
			
			if (certificatesGrid.dataGridView.Rows.Count > 0)
			{
				this.button_RemoveAll.Enabled = true;
				this.toolStripMenuItem_RemoveAll.Enabled = true;
			}
			
			if (this.certificatesGrid.SelectedRows.Count > 0)
			{
				this.button_Remove.Enabled = true;
				this.toolStripMenuItem_Remove.Enabled = true;
				this.button_Properties.Enabled = true;
				this.toolStripMenuItem_Properties.Enabled = true;
			}
			
			// A null mode (empty grid) enables both add buttons, true enables only the token
			// button, and false enables only the store button. WholeChain is unavailable in token
			// mode: if the first certificate is a token certificate and WholeChain is checked, the
			// option resets to EndCertOnly.
			bool? isTokenGostModel = this.IsTokenGostMode();
			
			this.button_AddFromStore.Enabled = !isTokenGostModel.HasValue || !isTokenGostModel.Value;
			this.button_AddFromTokenGost.Enabled = !isTokenGostModel.HasValue || isTokenGostModel.Value;
			this.radioButton_Include_WholeChain.Enabled = !isTokenGostModel.HasValue || !isTokenGostModel.Value;
			
			if (isTokenGostModel.HasValue
				&& isTokenGostModel.Value
				&& this.radioButton_Include_WholeChain.Checked)
			{
				this.X509IncludeOption = X509IncludeOption.EndCertOnly;
			}
		}

		/// <summary>
		/// Mirrors the store handler. It is ignored while the grid's first certificate is not a
		/// token certificate; otherwise it opens the token dialog and adds new certificates the
		/// same way.
		/// </summary>
		private void button_AddFromTokenGost_Click(object sender, System.EventArgs e)
		{
			bool? isTokenGostModel = this.IsTokenGostMode();
			
			if (isTokenGostModel.HasValue && !isTokenGostModel.Value)
				return;
			
			CertificateStoreTokenGost certificateStore = new CryptoClient.CertificateStoreTokenGost(true);
			
			if (certificateStore.ShowDialog() == DialogResult.OK)
			{
				this.certificatesGrid.dataGridView.ClearSelection();
				
				foreach (X509Certificate2 certificate in certificateStore.SelectedCertificates)
				{
					if (this.certificatesGrid.GetRowByCertificate(certificate) == null)
						this.certificatesGrid.dataGridView.Rows[this.certificatesGrid.AddCertificate(certificate)].Selected = true;
					else
						MessageBox.Show(string.Format(CryptoClient.Properties.Resources.CertificateStore_CertificateExists, SPS.Crypto.Helper.GetNameComponent(certificate.Subject, "CN")), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				this.certificatesGrid.Sort();
				EnableButtons();
			}
			certificateStore.Dispose();
		}
		
		/// <summary>
		/// Returns null for an empty grid; otherwise returns whether the first certificate is a
		/// TokenGost.Certificate. Later certificates are not examined.
		/// </summary>
		private bool? IsTokenGostMode()
		{
			foreach (X509Certificate2 certificate in this.certificatesGrid.Certificates)
				return certificate is TokenGost.Certificate;
			
			return null;
		}
	}
}
