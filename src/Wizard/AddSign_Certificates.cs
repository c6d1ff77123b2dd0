/*
 * Wizard page where the user builds a list of signing certificates and chooses how much of each
 * certificate's chain to include. Activate loads the list and the include option from
 * FileData_AddSign into the grid and radio buttons, hooks selection changes and sorts by subject.
 * CanGoNextPage and CanGoPreviousPage write both values back. The add and remove handlers edit the
 * grid and then call EnableButtons, which keeps each button and its context-menu item in the same
 * enabled state. Moving forward needs at least one certificate; moving back does not.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SPS.UI.WinForms.CertificateStore;
using System.Security.Cryptography.X509Certificates;

using CryptoClient.Properties;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

#endregion

namespace CryptoClient.Wizard
{
    /// <summary>
    /// The designer page for selection of certificates
    /// </summary>
    public class AddSign_Certificates : AddSignDesignerHelper
    {
        #region Constructor and helper functions
        /// <summary>
        /// Designer page constructor
        /// </summary>
        public AddSign_Certificates()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Activates this designer page
        /// </summary>
        public override void Activate()
        {
            // next/prev
            Context.Wizard.PrevButton.Enabled = true;
            Context.Wizard.NextButton.Enabled = true;

            // Fills the grid before the selection handler is attached and before sorting, so the
            // sort applies to the restored list.
            LoadTasks();

            // refresh controls after changes in selection
            certificatesGrid.dataGridView.SelectionChanged += new EventHandler(dataGridView_SelectionChanged);
            // sort the certificates by subject name
            certificatesGrid.Sort("Column_Subject", ListSortDirection.Ascending);

            // Refreshes button state again once the grid has been filled and sorted.
            EnableButtons();
        }

        /// <summary>
        /// Check if we can go to the next page
        /// </summary>
        /// <returns>true, if this designer page can go to the next designer page</returns>
        public override bool CanGoNextPage()
        {
            // With an empty grid, an error is shown and navigation is blocked, and
            // FileData_AddSign keeps whatever it held before.
            if (certificatesGrid.Certificates.Count < 1)
            {
                MessageBox.Show(String.Format(Resources.Sign_Certificates_NoCertificates), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            // Task data is overwritten only after the check passes, so a blocked attempt changes
            // nothing.
            FileData_AddSign.Certificates = certificatesGrid.Certificates;
            FileData_AddSign.X509IncludeOption = X509IncludeOption;

            return true;
        }

        /// <summary>
        /// Going back is never blocked, and the current list and option are saved even when the
        /// list is empty, so LoadTasks restores them when the page is shown again.
        /// </summary>
        public override bool CanGoPreviousPage()
        {
            FileData_AddSign.Certificates = certificatesGrid.Certificates;
            FileData_AddSign.X509IncludeOption = X509IncludeOption;

            return true;
        }


        /// <summary>
        /// Load the task from context into the designer page
        /// </summary>
        void LoadTasks()
        {
            certificatesGrid.Certificates = FileData_AddSign.Certificates;
            X509IncludeOption = FileData_AddSign.X509IncludeOption;

            EnableButtons();
        }
        #endregion

        /// <summary>
        /// Maps between the three radio buttons and X509IncludeOption. The getter checks
        /// WholeChain, then None, and otherwise returns EndCertOnly, so a state with no button
        /// checked also reads as EndCertOnly.
        /// </summary>
        private X509IncludeOption X509IncludeOption
        {
            get
            {
                if (radioButton_Include_WholeChain.Checked) return X509IncludeOption.WholeChain;
                if (radioButton_Include_None.Checked) return X509IncludeOption.None;

                return X509IncludeOption.EndCertOnly;
            }
            set
            {
                switch (value)
                {
                    case X509IncludeOption.WholeChain:
                        radioButton_Include_WholeChain.Checked = true;
                        break;

                    case X509IncludeOption.None:
                        radioButton_Include_None.Checked = true;
                        break;

                    // ExcludeRoot has no button of its own. A stored ExcludeRoot checks
                    // EndCertOnly here, and the next CanGoNextPage or CanGoPreviousPage stores
                    // EndCertOnly instead.
                    case X509IncludeOption.ExcludeRoot:
                    case X509IncludeOption.EndCertOnly:
                        radioButton_Include_EndCertOnly.Checked = true;
                        break;

                    // Any other value leaves the radio buttons as they were.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The grid's current certificates are passed to the store dialog.
        /// </summary>
        private void button_AddFromStore_Click(object sender, EventArgs e)
        {
            // open the certificatestore dialog
            CertificateStore certificateStore = new CertificateStore(CertificateStore.StoreType.CurrentUser, true, true, null, certificatesGrid.Certificates);

            if (certificateStore.ShowDialog() == DialogResult.OK)
            {
                // Clears the selection so that only rows added in this pass end up selected.
                certificatesGrid.dataGridView.ClearSelection();

                // add the selected certificates to the grid
                foreach (X509Certificate2 certificate in certificateStore.SelectedCertificates)
                {
                    // make sure we dont add the certificate twice
                    if (certificatesGrid.GetRowByCertificate(certificate) == null)
                    {
                        // mark the new row as selected
                        certificatesGrid.dataGridView.Rows[certificatesGrid.AddCertificate(certificate)].Selected = true;
                    }
                    else MessageBox.Show(string.Format(Resources.CertificateStore_CertificateExists, SPS.Crypto.Helper.GetNameComponent(certificate.Subject, "CN")), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Sorts again so the rows added in this pass are ordered along with the rest.
                certificatesGrid.Sort();

                EnableButtons();
            }
            // Runs whether the dialog was accepted or cancelled.
            certificateStore.Dispose();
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
            // Guards the indexing below when nothing is selected.
            if (certificatesGrid.SelectedRows.Count < 1) return;

            // With several rows selected, only the last entry in SelectedRows is shown.
            X509Certificate2 certificate = certificatesGrid.GetCertificate(certificatesGrid.SelectedRows[certificatesGrid.SelectedRows.Count - 1]);

            // This page's window handle is passed as the viewer's owner.
            X509Certificate2UI.DisplayCertificate(certificate, this.Handle);
        }


        /// <summary>
        /// Keeps Remove and Properties in step with the selection, which changes on clicks and
        /// after the additions in button_AddFromStore_Click.
        /// </summary>
        void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            // enable the remove and properties - button
            EnableButtons();
        }

        /// <summary>
        /// refresh control states in order to reflect the current context state
        /// </summary>
        private void EnableButtons()
        {
            // Everything is disabled first and then enabled by rule: Remove All needs at least one
            // row, while Remove and Properties need at least one selected row.
            button_Remove.Enabled = false;
            toolStripMenuItem_Remove.Enabled = false;

            button_RemoveAll.Enabled = false;
            toolStripMenuItem_RemoveAll.Enabled = false;

            button_Properties.Enabled = false;
            toolStripMenuItem_Properties.Enabled = false;

            if (certificatesGrid.dataGridView.Rows.Count > 0)
            {
                button_RemoveAll.Enabled = true;
                toolStripMenuItem_RemoveAll.Enabled = true;
            }

            if (certificatesGrid.SelectedRows.Count > 0)
            {
                button_Remove.Enabled = true;
                toolStripMenuItem_Remove.Enabled = true;

                button_Properties.Enabled = true;
                toolStripMenuItem_Properties.Enabled = true;
            }
        }

        /// <summary>
        /// Disposes the components container, which owns the context menu strip.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        
        private System.ComponentModel.IContainer components;
        private SPS.UI.WinForms.CertificateStore.CertificatesGrid certificatesGrid;
        protected Button button_AddFromStore;
        private GroupBox groupBox_X509IncludeOption;
        private RadioButton radioButton_Include_None;
        private RadioButton radioButton_Include_WholeChain;
        private RadioButton radioButton_Include_EndCertOnly;
        private Button button_Properties;
        protected Button button_RemoveAll;
        protected Button button_Remove;

        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem toolStripMenuItem_AddFromStore;
        private ToolStripMenuItem toolStripMenuItem_Remove;
        private ToolStripMenuItem toolStripMenuItem_RemoveAll;
        private ToolStripMenuItem toolStripMenuItem_Properties;

        /// <summary>
        /// The context-menu items are wired to the same click handlers as the buttons, so both
        /// behave alike. EndCertOnly starts checked, matching the getter's fallback.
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
            this.toolStripMenuItem_AddFromStore.Text = Resources.Text_AddFromStore;
            this.toolStripMenuItem_AddFromStore.Click += new System.EventHandler(this.button_AddFromStore_Click);
            // 
            // toolStripMenuItem_Remove
            // 
            this.toolStripMenuItem_Remove.Name = "toolStripMenuItem_Remove";
            this.toolStripMenuItem_Remove.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem_Remove.Text = Resources.Text_Remove;
            this.toolStripMenuItem_Remove.Click += new System.EventHandler(this.button_Remove_Click);
            // 
            // toolStripMenuItem_RemoveAll
            // 
            this.toolStripMenuItem_RemoveAll.Name = "toolStripMenuItem_RemoveAll";
            this.toolStripMenuItem_RemoveAll.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem_RemoveAll.Text = Resources.Text_RemoveAll;
            this.toolStripMenuItem_RemoveAll.Click += new System.EventHandler(this.button_RemoveAll_Click);
            // 
            // toolStripMenuItem_Properties
            // 
            this.toolStripMenuItem_Properties.Name = "toolStripMenuItem_Properties";
            this.toolStripMenuItem_Properties.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem_Properties.Text = Resources.Text_Certificate_Properties;
            this.toolStripMenuItem_Properties.Click += new System.EventHandler(this.button_Properties_Click);
            // 
            // certificatesGrid
            // 
            this.certificatesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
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
            this.button_AddFromStore.Text = Resources.Text_AddFromStore;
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
            this.radioButton_Include_None.Text = Resources.radioButton_Include_None_Text;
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
            this.radioButton_Include_WholeChain.Text = Resources.radioButton_Include_WholeChain_Text;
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
            this.radioButton_Include_EndCertOnly.Text = Resources.radioButton_Include_EndCertOnly_Text;
            this.radioButton_Include_EndCertOnly.UseVisualStyleBackColor = true;
            // 
            // button_Properties
            // 
            this.button_Properties.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_Properties.Location = new System.Drawing.Point(370, 260);
            this.button_Properties.Name = "button_Properties";
            this.button_Properties.Size = new System.Drawing.Size(100, 23);
            this.button_Properties.TabIndex = 4;
            this.button_Properties.Text = Resources.Text_Certificate_Properties;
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
            this.button_RemoveAll.Text = Resources.Text_RemoveAll;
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
            this.button_Remove.Text = Resources.Text_Remove;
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
    }
}
