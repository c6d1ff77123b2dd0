/*
 * Runs a co-signing wizard page where the user builds a list of certificates from the identity
 * store and picks how much of each certificate chain to include. Activate loads the list and
 * option from FileData_CoSign, hooks grid selection changes and sorts by subject. Navigating
 * forward or back writes both values back to FileData_CoSign, and forward is refused while the
 * list is empty. EnableButtons runs after every list or selection change, so each button and its
 * matching context-menu item stay enabled together.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using SPS.Crypto;
using SPS.UI.WinForms.CertificateStore;
using CryptoClient.Properties;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

namespace CryptoClient.Wizard
{
	public class CoSign_Certificates : CryptoClient.Wizard.CoSignDesignerHelper
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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
		private CertificatesGrid certificatesGrid;
		protected System.Windows.Forms.Button button_AddFromStore;

		/// <summary>
		/// Getter falls back to EndCertOnly when neither WholeChain nor None is checked. Setter
		/// shows ExcludeRoot as EndCertOnly, so a stored ExcludeRoot reads back as EndCertOnly. Any
		/// other value leaves the radio buttons as they were.
		/// </summary>
		private X509IncludeOption X509IncludeOption
		{
			get
			{
				if(radioButton_Include_WholeChain.Checked)
					return X509IncludeOption.WholeChain;
				else if(radioButton_Include_None.Checked)
					return X509IncludeOption.None;
				else
					return X509IncludeOption.EndCertOnly;
			}

			set
			{
				switch(value)
				{
					case X509IncludeOption.WholeChain:
					{
						radioButton_Include_WholeChain.Checked = true;
						break;
					}

					case X509IncludeOption.None:
					{
						radioButton_Include_None.Checked = true;
						break;
					}

					case X509IncludeOption.ExcludeRoot:
					case X509IncludeOption.EndCertOnly:
					{
						radioButton_Include_EndCertOnly.Checked = true;
						break;
					}

					default:
					{
						break;
					}
				}
			}
		}

		public CoSign_Certificates()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		public override void Activate()
		{
			Context.Wizard.PrevButton.Enabled = true;
			Context.Wizard.NextButton.Enabled = true;
			// Loading runs before the sort so that the sort orders the restored certificates.
			LoadTasks();
			certificatesGrid.dataGridView.SelectionChanged += new EventHandler(dataGridView_SelectionChanged);
			certificatesGrid.Sort("Column_Subject", System.ComponentModel.ListSortDirection.Ascending);
			EnableButtons();
		}

		/// <returns>true if the user can go to the next page otherwise false</returns>
		public override bool CanGoNextPage()
		{
			// When the list is empty, nothing is written to FileData_CoSign and the wizard stays
			// on this page.
			if (certificatesGrid.Certificates.Count < 1)
			{
				MessageBox.Show(string.Format(Resources.Sign_Certificates_NoCertificates), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			FileData_CoSign.CoSignCertificates = certificatesGrid.Certificates;
			FileData_CoSign.X509IncludeOption	= X509IncludeOption;
			return true;
		}

		public override bool CanGoPreviousPage()
		{
			// Going back saves without checking the count, so an empty list is kept as the user
			// left it.
			FileData_CoSign.CoSignCertificates = certificatesGrid.Certificates;
			FileData_CoSign.X509IncludeOption	= X509IncludeOption;
			return true;
		}

		private void LoadTasks()
		{
			certificatesGrid.Certificates = FileData_CoSign.CoSignCertificates;
			X509IncludeOption = FileData_CoSign.X509IncludeOption;

			EnableButtons();
		}

		private void button_AddFromStore_Click(object sender, EventArgs e)
		{
			// The grid's current certificates are passed to the store dialog together with the
			// identity store type.
			CertificateStore certificateStore = new CertificateStore(CertificateStore.StoreType.IdentityStore, true, true, null, certificatesGrid.Certificates);
			if (certificateStore.ShowDialog() == DialogResult.OK)
			{
				// Clearing first means that after the loop only the newly added rows are selected.
				certificatesGrid.dataGridView.ClearSelection();
				foreach (X509Certificate2 certificate in certificateStore.SelectedCertificates)
				{
					// AddCertificate's return value is used as a row index to select the new row.
					// A certificate already in the grid is not added again, and an error naming
					// its subject CN is shown for it.
					if (certificatesGrid.GetRowByCertificate(certificate) == null)
						certificatesGrid.dataGridView.Rows[certificatesGrid.AddCertificate(certificate)].Selected = true;
					else
						MessageBox.Show(string.Format(Resources.CertificateStore_CertificateExists, Helper.GetNameComponent(certificate.Subject, "CN")), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				// Re-sorts after additions, since new rows are added outside the sort order.
				certificatesGrid.Sort();
				EnableButtons();
			}
		}

		private void button_Remove_Click(object sender, EventArgs e)
		{
			certificatesGrid.RemoveSelectedRows();
			EnableButtons();
		}

		private void button_RemoveAll_Click(object sender, EventArgs e)
		{
			certificatesGrid.RemoveAllRows();
			EnableButtons();
		}

		private void button_Properties_Click(object sender, EventArgs e)
		{
			// With nothing selected the handler does nothing, which also covers a click through
			// the context menu.
			if (certificatesGrid.SelectedRows.Count < 1)
				return;

			// With several rows selected, only the certificate in the last entry of SelectedRows
			// is displayed.
			X509Certificate2 cert = certificatesGrid.GetCertificate(certificatesGrid.SelectedRows[certificatesGrid.SelectedRows.Count - 1]);
			X509Certificate2UI.DisplayCertificate(cert, Handle);
		}

		private void dataGridView_SelectionChanged(object sender, EventArgs e)
		{
			EnableButtons();
		}

		/// <summary>
		/// Disables everything first, then enables by state. For example, three rows with none
		/// selected enables only Remove All, while selecting one row also enables Remove and
		/// Properties.
		/// </summary>
		private void EnableButtons()
		{
			button_Remove.Enabled								= false;
			toolStripMenuItem_Remove.Enabled					= false;
			button_RemoveAll.Enabled							= false;
			toolStripMenuItem_RemoveAll.Enabled					= false;
			button_Properties.Enabled							= false;
			toolStripMenuItem_Properties.Enabled				= false;
			
			if (certificatesGrid.dataGridView.Rows.Count > 0)
			{
				button_RemoveAll.Enabled						= true;
				toolStripMenuItem_RemoveAll.Enabled				= true;
			}

			if (certificatesGrid.SelectedRows.Count > 0)
			{
				button_Remove.Enabled							= true;
				toolStripMenuItem_Remove.Enabled				= true;
				button_Properties.Enabled						= true;
				toolStripMenuItem_Properties.Enabled			= true;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a managed dispose releases the designer container, which holds the context
			// menu.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Designer

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.certificatesGrid = new SPS.UI.WinForms.CertificateStore.CertificatesGrid();
			this.button_AddFromStore = new System.Windows.Forms.Button();
			this.groupBox_X509IncludeOption = new System.Windows.Forms.GroupBox();
			this.radioButton_Include_None = new System.Windows.Forms.RadioButton();
			this.radioButton_Include_WholeChain = new System.Windows.Forms.RadioButton();
			this.radioButton_Include_EndCertOnly = new System.Windows.Forms.RadioButton();
			this.button_Properties = new System.Windows.Forms.Button();
			this.button_RemoveAll = new System.Windows.Forms.Button();
			this.button_Remove = new System.Windows.Forms.Button();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem_AddFromStore = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Remove = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_RemoveAll = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Properties = new System.Windows.Forms.ToolStripMenuItem();
			this.groupBox_X509IncludeOption.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_AddFromStore,
            this.toolStripMenuItem_Remove,
            this.toolStripMenuItem_RemoveAll,
            this.toolStripMenuItem_Properties});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(153, 70);
			// 
			// toolStripMenuItem_AddFromStore
			// 
			this.toolStripMenuItem_AddFromStore.Name = "toolStripMenuItem_AddFromStore";
			this.toolStripMenuItem_AddFromStore.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem_AddFromStore.Text = global::CryptoClient.Properties.Resources.Text_AddFromStore;
			this.toolStripMenuItem_AddFromStore.Click += new System.EventHandler(this.button_AddFromStore_Click);
			// 
			// toolStripMenuItem_Remove
			// 
			this.toolStripMenuItem_Remove.Name = "toolStripMenuItem_Remove";
			this.toolStripMenuItem_Remove.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem_Remove.Text = global::CryptoClient.Properties.Resources.Text_Remove;
			this.toolStripMenuItem_Remove.Click += new System.EventHandler(this.button_Remove_Click);
			// 
			// toolStripMenuItem_RemoveAll
			// 
			this.toolStripMenuItem_RemoveAll.Name = "toolStripMenuItem_RemoveAll";
			this.toolStripMenuItem_RemoveAll.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem_RemoveAll.Text = global::CryptoClient.Properties.Resources.Text_RemoveAll;
			this.toolStripMenuItem_RemoveAll.Click += new System.EventHandler(this.button_RemoveAll_Click);
			// 
			// toolStripMenuItem_Properties
			// 
			this.toolStripMenuItem_Properties.Name = "toolStripMenuItem_Properties";
			this.toolStripMenuItem_Properties.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem_Properties.Text = global::CryptoClient.Properties.Resources.Text_Certificate_Properties;
			this.toolStripMenuItem_Properties.Click += new System.EventHandler(this.button_Properties_Click);
			//
			// certificatesGrid
			//
			this.certificatesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.certificatesGrid.DataGridView_BackgroundColor = System.Drawing.SystemColors.Window;
			this.certificatesGrid.DataGridView_DefaultCellStyle_BackColor = System.Drawing.SystemColors.Window;
			this.certificatesGrid.dataGridView.ContextMenuStrip = this.contextMenuStrip;
			this.certificatesGrid.Location = new System.Drawing.Point(5, 5);
			this.certificatesGrid.MultiSelect = true;
			this.certificatesGrid.Name = "certificatesGrid";
			this.certificatesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.certificatesGrid.Size = new System.Drawing.Size(690, 250);
			this.certificatesGrid.TabIndex = 0;
			// 
			// button_AddFromStore
			// 
			this.button_AddFromStore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_AddFromStore.Location = new System.Drawing.Point(5, 260);
			this.button_AddFromStore.Name = "button_AddFromStore";
			this.button_AddFromStore.Size = new System.Drawing.Size(150, 23);
			this.button_AddFromStore.TabIndex = 1;
			this.button_AddFromStore.Text = global::CryptoClient.Properties.Resources.Text_AddFromStore;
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
			this.radioButton_Include_None.Text = global::CryptoClient.Properties.Resources.radioButton_Include_None_Text;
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
			this.radioButton_Include_WholeChain.Text = global::CryptoClient.Properties.Resources.radioButton_Include_WholeChain_Text;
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
			this.radioButton_Include_EndCertOnly.Text = global::CryptoClient.Properties.Resources.radioButton_Include_EndCertOnly_Text;
			this.radioButton_Include_EndCertOnly.UseVisualStyleBackColor = true;
			// 
			// button_Properties
			// 
			this.button_Properties.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_Properties.Location = new System.Drawing.Point(370, 260);
			this.button_Properties.Name = "button_Properties";
			this.button_Properties.Size = new System.Drawing.Size(100, 23);
			this.button_Properties.TabIndex = 4;
			this.button_Properties.Text = global::CryptoClient.Properties.Resources.Text_Certificate_Properties;
			this.button_Properties.UseVisualStyleBackColor = true;
			this.button_Properties.Click += new System.EventHandler(this.button_Properties_Click);
			// 
			// button_RemoveAll
			// 
			this.button_RemoveAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_RemoveAll.Location = new System.Drawing.Point(265, 260);
			this.button_RemoveAll.Name = "button_RemoveAll";
			this.button_RemoveAll.Size = new System.Drawing.Size(100, 23);
			this.button_RemoveAll.TabIndex = 3;
			this.button_RemoveAll.Text = global::CryptoClient.Properties.Resources.Text_RemoveAll;
			this.button_RemoveAll.UseVisualStyleBackColor = true;
			this.button_RemoveAll.Click += new System.EventHandler(this.button_RemoveAll_Click);
			// 
			// button_Remove
			// 
			this.button_Remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_Remove.Location = new System.Drawing.Point(160, 260);
			this.button_Remove.Name = "button_Remove";
			this.button_Remove.Size = new System.Drawing.Size(100, 23);
			this.button_Remove.TabIndex = 2;
			this.button_Remove.Text = global::CryptoClient.Properties.Resources.Text_Remove;
			this.button_Remove.UseVisualStyleBackColor = true;
			this.button_Remove.Click += new System.EventHandler(this.button_Remove_Click);
			// 
			// Sign_Certificates
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.button_RemoveAll);
			this.Controls.Add(this.button_Remove);
			this.Controls.Add(this.button_Properties);
			this.Controls.Add(this.groupBox_X509IncludeOption);
			this.Controls.Add(this.button_AddFromStore);
			this.Controls.Add(this.certificatesGrid);
			this.Name = "Sign_Certificates";
			this.Padding = new System.Windows.Forms.Padding(5);
			this.Size = new System.Drawing.Size(700, 400);
			this.groupBox_X509IncludeOption.ResumeLayout(false);
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
