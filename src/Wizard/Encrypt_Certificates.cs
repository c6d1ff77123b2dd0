/*
 * Lets the user build the list of recipient certificates for encryption in a grid: add from a
 * certificate store dialog or from a file, remove some or all, and view properties. Activate fills
 * the grid from the static FileData_Encrypt.Certificates, hooks selection changes, sorts by
 * subject and updates the buttons. Going forward requires a non-empty list whose certificates all
 * give the same algorithm OID as the first, then writes the list back to that static field. Going
 * back writes it back without checks. Each context menu item shares its click handler with the
 * matching button, and EnableButtons keeps both in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using SPS.Crypto;
using SPS.UI.WinForms.CertificateStore;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

namespace CryptoClient.Wizard
{
	public class Encrypt_Certificates : EncryptDesignerHelper
	{
		#region Construction/Destruction

		public Encrypt_Certificates()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The components container owns the context menu strip, so disposing it also releases the
		/// menu; this only happens when disposing managed resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( this.components != null ) )
			{
				this.components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Private Variables

		private IContainer components = null;

		#endregion

		#region Initialize Component

		private SPS.UI.WinForms.CertificateStore.CertificatesGrid certificatesGrid;
		protected Button button_AddFromFile;
		protected Button button_RemoveAll;
		protected Button button_Remove;
		protected Button button_AddFromStore;

		private Button button_Properties;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem toolStripMenuItem_AddFromFile;
		private ToolStripMenuItem toolStripMenuItem_AddFromStore;
		private ToolStripMenuItem toolStripMenuItem_Remove;
		private ToolStripMenuItem toolStripMenuItem_RemoveAll;
		private ToolStripMenuItem toolStripMenuItem_Properties;

		/// <summary>
		/// Layout puts the grid at the top and the five buttons in a row at y = 370, anchored to
		/// the bottom. The grid's context menu reuses the button click handlers, so a menu item and
		/// its button always act the same.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			this.certificatesGrid = new SPS.UI.WinForms.CertificateStore.CertificatesGrid();
			this.button_AddFromStore = new System.Windows.Forms.Button();
			this.button_AddFromFile = new System.Windows.Forms.Button();
			this.button_Remove = new System.Windows.Forms.Button();
			this.button_RemoveAll = new System.Windows.Forms.Button();
			this.button_Properties = new System.Windows.Forms.Button();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip( this.components );
			this.toolStripMenuItem_AddFromStore = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_AddFromFile = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Remove = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_RemoveAll = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Properties = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			this.contextMenuStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_AddFromStore,
            this.toolStripMenuItem_AddFromFile,
            this.toolStripMenuItem_Remove,
            this.toolStripMenuItem_RemoveAll,
            this.toolStripMenuItem_Properties} );
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size( 153, 70 );
			this.toolStripMenuItem_AddFromStore.Name = "toolStripMenuItem_AddFromStore";
			this.toolStripMenuItem_AddFromStore.Size = new System.Drawing.Size( 152, 22 );
			this.toolStripMenuItem_AddFromStore.Text = global::CryptoClient.Properties.Resources.Text_AddFromStore;
			this.toolStripMenuItem_AddFromStore.Click += new System.EventHandler( this.button_AddFromStore_Click );
			this.toolStripMenuItem_AddFromFile.Name = "toolStripMenuItem_AddFromFile";
			this.toolStripMenuItem_AddFromFile.Size = new System.Drawing.Size( 152, 22 );
			this.toolStripMenuItem_AddFromFile.Text = global::CryptoClient.Properties.Resources.Text_AddFromFile;
			this.toolStripMenuItem_AddFromFile.Click += new System.EventHandler( this.button_AddFromFile_Click );
			this.toolStripMenuItem_Remove.Name = "toolStripMenuItem_Remove";
			this.toolStripMenuItem_Remove.Size = new System.Drawing.Size( 152, 22 );
			this.toolStripMenuItem_Remove.Text = global::CryptoClient.Properties.Resources.Text_Remove;
			this.toolStripMenuItem_Remove.Click += new System.EventHandler( this.button_Remove_Click );
			this.toolStripMenuItem_RemoveAll.Name = "toolStripMenuItem_RemoveAll";
			this.toolStripMenuItem_RemoveAll.Size = new System.Drawing.Size( 152, 22 );
			this.toolStripMenuItem_RemoveAll.Text = global::CryptoClient.Properties.Resources.Text_RemoveAll;
			this.toolStripMenuItem_RemoveAll.Click += new System.EventHandler( this.button_RemoveAll_Click );
			this.toolStripMenuItem_Properties.Name = "toolStripMenuItem_Properties";
			this.toolStripMenuItem_Properties.Size = new System.Drawing.Size( 152, 22 );
			this.toolStripMenuItem_Properties.Text = global::CryptoClient.Properties.Resources.Text_Certificate_Properties;
			this.toolStripMenuItem_Properties.Click += new System.EventHandler( this.button_Properties_Click );
			this.certificatesGrid.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.certificatesGrid.DataGridView_BackgroundColor = System.Drawing.SystemColors.Window;
			this.certificatesGrid.DataGridView_DefaultCellStyle_BackColor = System.Drawing.SystemColors.Window;
			this.certificatesGrid.dataGridView.ContextMenuStrip = this.contextMenuStrip;
			this.certificatesGrid.Location = new System.Drawing.Point( 5, 5 );
			this.certificatesGrid.MultiSelect = true;
			this.certificatesGrid.Name = "certificatesGrid";
			this.certificatesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.certificatesGrid.Size = new System.Drawing.Size( 689, 360 );
			this.certificatesGrid.TabIndex = 0;
			this.button_AddFromFile.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.button_AddFromFile.Location = new System.Drawing.Point( 160, 370 );
			this.button_AddFromFile.Name = "button_AddFromFile";
			this.button_AddFromFile.Size = new System.Drawing.Size( 150, 23 );
			this.button_AddFromFile.TabIndex = 2;
			this.button_AddFromFile.Text = global::CryptoClient.Properties.Resources.Text_AddFromFile;
			this.button_AddFromFile.UseVisualStyleBackColor = true;
			this.button_AddFromFile.Click += new System.EventHandler( this.button_AddFromFile_Click );
			this.button_RemoveAll.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.button_RemoveAll.Location = new System.Drawing.Point( 410, 370 );
			this.button_RemoveAll.Name = "button_RemoveAll";
			this.button_RemoveAll.Size = new System.Drawing.Size( 90, 23 );
			this.button_RemoveAll.TabIndex = 4;
			this.button_RemoveAll.Text = global::CryptoClient.Properties.Resources.Text_RemoveAll;
			this.button_RemoveAll.UseVisualStyleBackColor = true;
			this.button_RemoveAll.Click += new System.EventHandler( this.button_RemoveAll_Click );
			this.button_Remove.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.button_Remove.Location = new System.Drawing.Point( 315, 370 );
			this.button_Remove.Name = "button_Remove";
			this.button_Remove.Size = new System.Drawing.Size( 90, 23 );
			this.button_Remove.TabIndex = 3;
			this.button_Remove.Text = global::CryptoClient.Properties.Resources.Text_Remove;
			this.button_Remove.UseVisualStyleBackColor = true;
			this.button_Remove.Click += new System.EventHandler( this.button_Remove_Click );
			this.button_AddFromStore.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.button_AddFromStore.Location = new System.Drawing.Point( 5, 370 );
			this.button_AddFromStore.Name = "button_AddFromStore";
			this.button_AddFromStore.Size = new System.Drawing.Size( 150, 23 );
			this.button_AddFromStore.TabIndex = 1;
			this.button_AddFromStore.Text = global::CryptoClient.Properties.Resources.Text_AddFromStore;
			this.button_AddFromStore.UseVisualStyleBackColor = true;
			this.button_AddFromStore.Click += new System.EventHandler( this.button_AddFromStore_Click );
			this.button_Properties.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.button_Properties.Location = new System.Drawing.Point( 505, 370 );
			this.button_Properties.Name = "button_Properties";
			this.button_Properties.Size = new System.Drawing.Size( 90, 23 );
			this.button_Properties.TabIndex = 5;
			this.button_Properties.Text = global::CryptoClient.Properties.Resources.Text_Certificate_Properties;
			this.button_Properties.UseVisualStyleBackColor = true;
			this.button_Properties.Click += new System.EventHandler( this.button_Properties_Click );
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.button_Properties );
			this.Controls.Add( this.button_AddFromFile );
			this.Controls.Add( this.button_RemoveAll );
			this.Controls.Add( this.button_Remove );
			this.Controls.Add( this.button_AddFromStore );
			this.Controls.Add( this.certificatesGrid );
			this.Name = "Encrypt_Certificates";
			this.Padding = new System.Windows.Forms.Padding( 5 );
			this.Size = new System.Drawing.Size( 699, 400 );
			this.contextMenuStrip.ResumeLayout( false );
			this.ResumeLayout( false );
		}

		#endregion

		public override void Activate()
		{
			this.Context.Wizard.PrevButton.Enabled = true;
			this.Context.Wizard.NextButton.Enabled = true;

			// Refills the grid from the shared static list, so certificates chosen earlier, or
			// kept when the user went back, appear again.
			LoadTasks();

			this.certificatesGrid.dataGridView.SelectionChanged += new EventHandler( this.dataGridView_SelectionChanged );
			// The initial order is by the subject column, ascending.
			this.certificatesGrid.Sort( "Column_Subject", ListSortDirection.Ascending );
			this.EnableButtons();
		}

		public override bool CanGoNextPage()
		{
			// An empty list blocks moving forward with an error box and keeps the page open.
			if ( this.certificatesGrid.Certificates.Count < 1 )
			{
				MessageBox.Show(
					string.Format( global::CryptoClient.Properties.Resources.Encrypt_Certificates_NoCertificates ),
					global::CryptoClient.Properties.Resources.Text_Error,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error );
				return false;
			}

			X509Certificate2Collection certificates = this.certificatesGrid.Certificates;
			// The first certificate's OID is the reference. All certificates are later passed
			// together to one CMS.Encrypt call for each file.
			string cryptAlgOID = CMS.GetCryptAlgOID( certificates[ 0 ], 2 );
			if ( string.IsNullOrEmpty( cryptAlgOID ) )
			{
				// An empty reference OID throws instead of showing a message, so the failure
				// leaves this method as an exception.
				throw new Exception( "CanGoNextPage(): String.IsNullOrEmpty( cryptAlgOID )" );
			}

			// Collects the rows whose certificate gives a different OID. For example, with A, B
			// and C where only C differs, the list holds C's row, and A's row is then added as the
			// reference.
			List<DataGridViewRow> selectedRows = new List<DataGridViewRow>();

			foreach ( X509Certificate2 certificate in certificates )
			{
				if ( CMS.GetCryptAlgOID( certificate, 2 ) != cryptAlgOID )
				{
					selectedRows.Add( this.certificatesGrid.GetRowByCertificate( certificate ) );
				}
			}

			if ( selectedRows.Count > 0 )
			{
				selectedRows.Add( this.certificatesGrid.GetRowByCertificate( certificates[ 0 ] ) );
				// Selecting the mismatched rows together with the first certificate's row shows
				// the user which entries conflict.
				this.certificatesGrid.SelectedRows = selectedRows;

				MessageBox.Show(
					string.Format( global::CryptoClient.Properties.Resources.Text_DifferentEncryptAlgorithms ),
					global::CryptoClient.Properties.Resources.Text_Error,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error );

				return false;
			}

			// The shared field is set only after validation passes; the proceed page encrypts with
			// this collection.
			FileData_Encrypt.Certificates = certificates;

			return true;
		}

		public override bool CanGoPreviousPage()
		{
			// The list is stored without validation so that it is restored when this page is
			// activated again.
			FileData_Encrypt.Certificates = this.certificatesGrid.Certificates;
			return true;
		}

		private void LoadTasks()
		{
			this.certificatesGrid.Certificates = FileData_Encrypt.Certificates;

			this.EnableButtons();
		}

		//------------------------------------------------------------------------------

		private void button_AddFromStore_Click( object sender, EventArgs e )
		{
			// Opens the store dialog over all store types and passes the certificates already in
			// the grid as the last argument.
			SPS.UI.WinForms.CertificateStore.CertificateStore certificateStore =
				new SPS.UI.WinForms.CertificateStore.CertificateStore(
					SPS.UI.WinForms.CertificateStore.CertificateStore.StoreType.ALL,
					true,
					true,
					null,
					this.certificatesGrid.Certificates );

			if ( certificateStore.ShowDialog() == DialogResult.OK )
			{
				X509Certificate2Collection certificates = certificateStore.SelectedCertificates;

				// Clearing the selection first means that only rows added by this dialog end up
				// selected.
				this.certificatesGrid.dataGridView.ClearSelection();

				foreach ( X509Certificate2 certificate in certificates )
				{
					// A certificate that already has a row is not added again and is reported by
					// its CN. AddCertificate returns the new row index, which is used to select
					// that row.
					if ( this.certificatesGrid.GetRowByCertificate( certificate ) == null )
					{
						this.certificatesGrid.dataGridView.Rows[
							this.certificatesGrid.AddCertificate( certificate )]
								.Selected = true;
					}
					else
					{
						MessageBox.Show(
							string.Format(
								global::CryptoClient.Properties.Resources.CertificateStore_CertificateExists,
								Helper.GetNameComponent( certificate.Subject, "CN" ) ),
							global::CryptoClient.Properties.Resources.Text_Error,
							MessageBoxButtons.OK,
							MessageBoxIcon.Error );
					}
				}

				// Re-sorts after adding so that new rows take their place in the order.
				this.certificatesGrid.Sort();

				this.EnableButtons();
			}
			certificateStore.Dispose();
		}

		/// <summary>
		/// Does nothing when CryptoRoutines.UseCertificateIfNotActive returns false. Otherwise a
		/// new certificate is added and selected with a success box, while an existing one has its
		/// row selected and an error box that names the file.
		/// </summary>
		private void AddCertificateFromFile( X509Certificate2 Certificate, string FileName )
		{
			if ( !CryptoRoutines.UseCertificateIfNotActive( Certificate ) )
			{
				return;
			}

			DataGridViewRow row = this.certificatesGrid.GetRowByCertificate( Certificate );

			if ( row == null )
			{
				this.certificatesGrid.SelectRow( this.certificatesGrid.AddCertificate( Certificate ) );

				MessageBox.Show(
					string.Format(
						global::CryptoClient.Properties.Resources.CertificateStore_CertificateAdded,
						Helper.GetNameComponent( Certificate.Subject, "CN" ),
						FileName ),
					global::CryptoClient.Properties.Resources.Text_Success,
					MessageBoxButtons.OK,
					MessageBoxIcon.Information );
			}
			else
			{
				this.certificatesGrid.SelectRow( row );

				MessageBox.Show(
					string.Format(
						global::CryptoClient.Properties.Resources.CertificateStore_CertificateFromFileExists,
						Helper.GetNameComponent( Certificate.Subject, "CN" ),
						FileName ),
					global::CryptoClient.Properties.Resources.Text_Error,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error );
			}
		}

		private void button_AddFromFile_Click( object sender, EventArgs e )
		{
			// Picks a single existing file. It is read as a certificate first, and if that fails
			// it is read as a PKCS#7 SignedCms and every certificate it carries is added.
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = global::CryptoClient.Properties.Resources.OpenFileDialog_AddCertificate;
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			ofd.Multiselect = false;
			ofd.Filter = global::CryptoClient.Properties.Resources.CertificateStore_OpenFileDialog_Filter;

			if ( ofd.ShowDialog() == DialogResult.OK )
			{
				X509Certificate2 certificate = null;

				try
				{
					try
					{
						// A CryptographicException here, or one thrown from
						// AddCertificateFromFile, sends control to the SignedCms fallback below.
						certificate = new X509Certificate2( ofd.FileName );

						this.AddCertificateFromFile( certificate, ofd.FileName );
					}
					catch ( System.Security.Cryptography.CryptographicException )
					{
						// The fallback reads the raw bytes again, wraps them in ContentInfo and
						// decodes them as signed CMS to reach the embedded certificates.
						byte[] bytes = System.IO.File.ReadAllBytes( ofd.FileName );

						System.Security.Cryptography.Pkcs.ContentInfo contentInfo =
							new System.Security.Cryptography.Pkcs.ContentInfo( bytes );
						System.Security.Cryptography.Pkcs.SignedCms signedCms =
							new System.Security.Cryptography.Pkcs.SignedCms( contentInfo );
						signedCms.Decode( bytes );

						foreach ( X509Certificate2 cert in signedCms.Certificates )
						{
							this.AddCertificateFromFile( cert, ofd.FileName );
						}
					}
				}
				catch ( System.Security.Cryptography.CryptographicException )
				{
					// This catch is reached when the SignedCms fallback also throws a
					// CryptographicException. Other errors, including file read errors, go to the
					// general handler below with their message.
					MessageBox.Show(
						string.Format(
							global::CryptoClient.Properties.Resources.CertificateStore_CertificateFromFileCryptographicError,
							ofd.FileName ),
						global::CryptoClient.Properties.Resources.Text_Error,
						MessageBoxButtons.OK,
						MessageBoxIcon.Error );
				}
				catch ( Exception ex )
				{
					MessageBox.Show(
						string.Format(
							global::CryptoClient.Properties.Resources.CertificateStore_CertificateFromFileError,
							ofd.FileName,
							ex.Message ),
						global::CryptoClient.Properties.Resources.Text_Error,
						MessageBoxButtons.OK,
						MessageBoxIcon.Error );
				}

				// Runs after success or after an error, so certificates added before a failure are
				// sorted in and the buttons reflect them.
				this.certificatesGrid.Sort();

				this.EnableButtons();
			}
		}

		private void button_Remove_Click( object sender, EventArgs e )
		{
			this.certificatesGrid.RemoveSelectedRows();
			// Row count and selection have both changed, so the button states are recalculated.
			this.EnableButtons();
		}

		private void button_RemoveAll_Click( object sender, EventArgs e )
		{
			this.certificatesGrid.RemoveAllRows();
			this.EnableButtons();
		}

		private void button_Properties_Click( object sender, EventArgs e )
		{
			// With nothing selected there is nothing to show.
			if ( this.certificatesGrid.SelectedRows.Count < 1 )
			{
				return;
			}

			// When several rows are selected, the last entry of SelectedRows is the one displayed.
			X509Certificate2 certificate =
				this.certificatesGrid.GetCertificate(
					this.certificatesGrid.SelectedRows[ this.certificatesGrid.SelectedRows.Count - 1 ] );

			// The certificate dialog is shown with this page's window handle as its owner.
			X509Certificate2UI.DisplayCertificate( certificate, this.Handle );
		}

		private void dataGridView_SelectionChanged( object sender, EventArgs e )
		{
			// Keeps Remove and Properties in step with the grid selection.
			this.EnableButtons();
		}

		/// <summary>
		/// Everything starts disabled. Remove all then needs at least one row, while Remove and
		/// Properties need a selected row; each button and its menu item are always set together.
		/// </summary>
		private void EnableButtons()
		{
			this.button_Remove.Enabled = false;
			this.toolStripMenuItem_Remove.Enabled = false;
			this.button_RemoveAll.Enabled = false;
			this.toolStripMenuItem_RemoveAll.Enabled = false;
			this.button_Properties.Enabled = false;
			this.toolStripMenuItem_Properties.Enabled = false;

			if ( this.certificatesGrid.dataGridView.Rows.Count > 0 )
			{
				this.button_RemoveAll.Enabled = true;
				this.toolStripMenuItem_RemoveAll.Enabled = true;
			}

			if ( this.certificatesGrid.SelectedRows.Count > 0 )
			{
				this.button_Remove.Enabled = true;
				this.toolStripMenuItem_Remove.Enabled = true;
				this.button_Properties.Enabled = true;
				this.toolStripMenuItem_Properties.Enabled = true;
			}
		}
	}
}
