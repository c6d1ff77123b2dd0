namespace CryptoClient
{
    partial class ChooseCertificate
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.certificatesGrid = new SPS.UI.WinForms.CertificateStore.CertificatesGrid();
            this.button_AddFromStore = new System.Windows.Forms.Button();
            this.button_Remove = new System.Windows.Forms.Button();
            this.button_RemoveAll = new System.Windows.Forms.Button();
            this.button_Properties = new System.Windows.Forms.Button();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_AddFromStore = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Remove = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_RemoveAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Properties = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox.Controls.Add(this.button_Properties);
            this.groupBox.Controls.Add(this.button_RemoveAll);
            this.groupBox.Controls.Add(this.button_Remove);
            this.groupBox.Controls.Add(this.button_AddFromStore);
            this.groupBox.Controls.Add(this.certificatesGrid);
            this.groupBox.Location = new System.Drawing.Point(0, 0);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(480, 200);
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = true;
            this.groupBox.Text = "Сертификаты, используемые по умолчанию";
            // 
            // certificatesGrid
            // 
            this.certificatesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.certificatesGrid.DataGridView_BackgroundColor = System.Drawing.SystemColors.Window;
            this.certificatesGrid.DataGridView_DefaultCellStyle_BackColor = System.Drawing.SystemColors.Window;
            this.certificatesGrid.dataGridView.ContextMenuStrip = this.contextMenuStrip;
            this.certificatesGrid.Location = new System.Drawing.Point(5, 20);
            this.certificatesGrid.MultiSelect = true;
            this.certificatesGrid.Name = "certificatesGrid";
            this.certificatesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.certificatesGrid.Size = new System.Drawing.Size(470, 145);
            this.certificatesGrid.TabIndex = 0;
            this.certificatesGrid.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            // 
            // button_AddFromStore
            // 
            this.button_AddFromStore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_AddFromStore.Location = new System.Drawing.Point(5, 170);
            this.button_AddFromStore.Name = "button_AddFromStore";
            this.button_AddFromStore.Size = new System.Drawing.Size(150, 23);
            this.button_AddFromStore.TabIndex = 1;
            this.button_AddFromStore.Text = global::CryptoClient.Properties.Resources.Text_AddFromStore;
            this.button_AddFromStore.UseVisualStyleBackColor = true;
            this.button_AddFromStore.Click += new System.EventHandler(this.button_AddFromStore_Click);
            // 
            // button_Remove
            // 
            this.button_Remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_Remove.Location = new System.Drawing.Point(160, 170);
            this.button_Remove.Name = "button_Remove";
            this.button_Remove.Size = new System.Drawing.Size(100, 23);
            this.button_Remove.TabIndex = 2;
            this.button_Remove.Text = global::CryptoClient.Properties.Resources.Text_Remove;
            this.button_Remove.UseVisualStyleBackColor = true;
            this.button_Remove.Click += new System.EventHandler(this.button_Remove_Click);
            // 
            // button_RemoveAll
            // 
            this.button_RemoveAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_RemoveAll.Location = new System.Drawing.Point(265, 170);
            this.button_RemoveAll.Name = "button_RemoveAll";
            this.button_RemoveAll.Size = new System.Drawing.Size(100, 23);
            this.button_RemoveAll.TabIndex = 3;
            this.button_RemoveAll.Text = global::CryptoClient.Properties.Resources.Text_RemoveAll;
            this.button_RemoveAll.UseVisualStyleBackColor = true;
            this.button_RemoveAll.Click += new System.EventHandler(this.button_RemoveAll_Click);
            // 
            // button_Properties
            // 
            this.button_Properties.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_Properties.Location = new System.Drawing.Point(375, 170);
            this.button_Properties.Name = "button_Properties";
            this.button_Properties.Size = new System.Drawing.Size(100, 23);
            this.button_Properties.TabIndex = 4;
            this.button_Properties.Text = global::CryptoClient.Properties.Resources.Text_Certificate_Properties;
            this.button_Properties.UseVisualStyleBackColor = true;
            this.button_Properties.Click += new System.EventHandler(this.button_Properties_Click);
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
            // ChooseCertificate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox);
            this.Name = "ChooseCertificate";
            this.Size = new System.Drawing.Size(480, 200);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox;
        private SPS.UI.WinForms.CertificateStore.CertificatesGrid certificatesGrid;
        private System.Windows.Forms.Button button_AddFromStore;
        private System.Windows.Forms.Button button_Remove;
        private System.Windows.Forms.Button button_RemoveAll;
        private System.Windows.Forms.Button button_Properties;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_AddFromStore;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Remove;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_RemoveAll;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Properties;
    }
}
