namespace CryptoClient.Wizard
{
    partial class Decrypt_Certificates
	{
		/// <summary>
		/// Verplichte designervariabele.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer splitContainer;
		private System.Windows.Forms.DataGridView dataGridView;
        private DataGridViewsRoutines.DataGridViewTextBoxColumn_FileEllipsis Column_InputFile;
		private DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix Column_CertificateEx;
		private System.Windows.Forms.DataGridViewButtonColumn Column_CertificateButton;

        private CryptoClient.CollapsableGroupBox collapsableGroupBox_IssuerSerials;
        private System.Windows.Forms.DataGridView dataGridView_IssuerSerials;
        private DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix Column_IssuerSerials;



		/// <summary>
		/// Opruimen van alle gebruikte resources.
		/// </summary>
		/// <param name="disposing">True als beheerde resources moeten worden verwijderd; anders False.</param>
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
		/// Vereiste methode voor Designerondersteuning. Wijzig de inhoud van
		/// deze methode niet met de code-editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();

            this.splitContainer = new System.Windows.Forms.SplitContainer();

			this.dataGridView = new System.Windows.Forms.DataGridView();
            this.Column_InputFile = new DataGridViewsRoutines.DataGridViewTextBoxColumn_FileEllipsis();
			this.Column_CertificateEx = new DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix();
			this.Column_CertificateButton = new System.Windows.Forms.DataGridViewButtonColumn();

            this.collapsableGroupBox_IssuerSerials = new CryptoClient.CollapsableGroupBox();
            this.dataGridView_IssuerSerials = new System.Windows.Forms.DataGridView();
            this.Column_IssuerSerials = new DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix();

            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();

            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();

            this.collapsableGroupBox_IssuerSerials.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_IssuerSerials)).BeginInit();

            this.SuspendLayout();
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_InputFile,
            this.Column_CertificateEx,
            this.Column_CertificateButton});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView.DefaultCellStyle = dataGridViewCellStyle2;
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.dataGridView.Location = new System.Drawing.Point(0, 0);
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
            this.dataGridView.RowsDefaultCellStyle = DataGridViewsRoutines.RowsDefaultCellStyle;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.dataGridView.RowHeadersVisible = false;
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.ShowCellErrors = false;
			this.dataGridView.ShowEditingIcon = false;
            this.dataGridView.ShowRowErrors = false;
            this.dataGridView.Size = new System.Drawing.Size(590, 300);
			this.dataGridView.TabIndex = 0;
			this.dataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellContentClick);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
			// 
			// Column_InputFile
			// 
            this.Column_InputFile.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_InputFile.FillWeight = 50F;
            this.Column_InputFile.HeaderText = CryptoClient.Properties.Resources.Encrypt_File;
			this.Column_InputFile.Name = "Column_InputFile";
            this.Column_InputFile.ReadOnly = true;
            this.Column_InputFile.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Column_InputFile.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Column_InputFile.ToolTipText = CryptoClient.Properties.Resources.Encrypt_File;
			// 
			// Column_CertificateEx
			// 
			this.Column_CertificateEx.ActiveLinkColor = System.Drawing.Color.Red;
            this.Column_CertificateEx.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_CertificateEx.FillWeight = 50F;
            this.Column_CertificateEx.HeaderText = CryptoClient.Properties.Resources.Text_Certificate;
			this.Column_CertificateEx.LinkColor = System.Drawing.Color.Blue;
			this.Column_CertificateEx.Name = "Column_Certificate";
            this.Column_CertificateEx.ReadOnly = true;
            this.Column_CertificateEx.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Column_CertificateEx.ToolTipText = CryptoClient.Properties.Resources.Text_Certificate;
			this.Column_CertificateEx.TrackVisitedState = false;
			this.Column_CertificateEx.VisitedLinkColor = System.Drawing.Color.Blue;
			// 
			// Column_CertificateButton
			// 
			this.Column_CertificateButton.HeaderText = "";
			this.Column_CertificateButton.Name = "Column_CertificateButton";
            this.Column_CertificateButton.ReadOnly = true;
            this.Column_CertificateButton.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column_CertificateButton.Text = CryptoClient.Properties.Resources.Text_Ellipsis;
            this.Column_CertificateButton.UseColumnTextForButtonValue = true;
			this.Column_CertificateButton.Width = 25;





            // 
            // splitContainer
            // 
            this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer.Location = new System.Drawing.Point(5, 5);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.dataGridView);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.collapsableGroupBox_IssuerSerials);
            this.splitContainer.Size = new System.Drawing.Size(590, 390);
            this.splitContainer.SplitterDistance = 100;
            this.splitContainer.TabIndex = 2;

            // 
            // collapsableGroupBox_IssuerSerials
            // 
            this.collapsableGroupBox_IssuerSerials.Dock = System.Windows.Forms.DockStyle.Fill;
            this.collapsableGroupBox_IssuerSerials.Controls.Add(this.dataGridView_IssuerSerials);
            this.collapsableGroupBox_IssuerSerials.Location = new System.Drawing.Point(0, 0);
            this.collapsableGroupBox_IssuerSerials.Name = "collapsableGroupBox_IssuerSerials";
            this.collapsableGroupBox_IssuerSerials.Size = new System.Drawing.Size(590, 120);
            this.collapsableGroupBox_IssuerSerials.TabIndex = 1;
            this.collapsableGroupBox_IssuerSerials.TabStop = true;
            this.collapsableGroupBox_IssuerSerials.Text = CryptoClient.Properties.Resources.Text_EncryptMessageIssuerSerials;
            this.collapsableGroupBox_IssuerSerials.CollapsedEvent += new System.EventHandler(this.collapsableGroupBox_IssuerSerials_CollapsedEvent);
            // 
            // dataGridView_IssuerSerials
            // 
            this.dataGridView_IssuerSerials.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView_IssuerSerials.AllowUserToAddRows = false;
            this.dataGridView_IssuerSerials.AllowUserToDeleteRows = false;
            this.dataGridView_IssuerSerials.AllowUserToResizeColumns = true;
            this.dataGridView_IssuerSerials.AllowUserToResizeRows = true;
            this.dataGridView_IssuerSerials.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.None;
            this.dataGridView_IssuerSerials.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.dataGridView_IssuerSerials.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView_IssuerSerials.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView_IssuerSerials.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dataGridView_IssuerSerials.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridView_IssuerSerials.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_IssuerSerials.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_IssuerSerials});
            this.dataGridView_IssuerSerials.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView_IssuerSerials.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView_IssuerSerials.Location = new System.Drawing.Point(5, 15);
            this.dataGridView_IssuerSerials.Name = "dataGridView_IssuerSerials";
            this.dataGridView_IssuerSerials.ReadOnly = true;
            var customRowsDefaultCellStyle = DataGridViewsRoutines.RowsDefaultCellStyle;
            customRowsDefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView_IssuerSerials.RowsDefaultCellStyle = customRowsDefaultCellStyle;
            this.dataGridView_IssuerSerials.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridView_IssuerSerials.RowHeadersVisible = false;
            this.dataGridView_IssuerSerials.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView_IssuerSerials.ShowCellErrors = false;
            this.dataGridView_IssuerSerials.ShowEditingIcon = false;
            this.dataGridView_IssuerSerials.ShowRowErrors = false;
            this.dataGridView_IssuerSerials.Size = new System.Drawing.Size(580, 100);
            this.dataGridView_IssuerSerials.TabIndex = 0;
            this.dataGridView_IssuerSerials.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_IssuerSerials_CellContentClick);

            // 
            // Column_IssuerSerials
            // 
            this.Column_IssuerSerials.ActiveLinkColor = System.Drawing.Color.Blue;
            this.Column_IssuerSerials.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_IssuerSerials.FillWeight = 100F;
            this.Column_IssuerSerials.HeaderText = CryptoClient.Properties.Resources.Text_Certificate;
            this.Column_IssuerSerials.LinkColor = System.Drawing.Color.Blue;
            this.Column_IssuerSerials.Name = "Column_IssuerSerials";
            this.Column_IssuerSerials.ReadOnly = true;
            this.Column_IssuerSerials.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Column_IssuerSerials.ToolTipText = CryptoClient.Properties.Resources.Text_Certificate;
            this.Column_IssuerSerials.TrackVisitedState = false;
            this.Column_IssuerSerials.VisitedLinkColor = System.Drawing.Color.Blue;
            this.Column_IssuerSerials.Width = 100;




			// 
			// Decrypt_Certificates
			// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
			this.Name = "Decrypt_Certificates";
            this.Size = new System.Drawing.Size(600, 400);



            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);

            this.collapsableGroupBox_IssuerSerials.ResumeLayout(false);
            this.collapsableGroupBox_IssuerSerials.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_IssuerSerials)).EndInit();

            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);


		}

		#endregion
    }
}
