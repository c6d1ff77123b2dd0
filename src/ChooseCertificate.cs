/*
 * A user control for keeping a list of default certificates. Certificates can be added from a
 * certificate store dialog, removed one by one or all at once, and inspected in a properties
 * viewer. The buttons and the grid's context-menu items share the same handlers. EnableButtons
 * runs after every change and on selection changes, so both sets of controls stay enabled or
 * disabled together. OnResize lays out the grid and the button row by hand.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using SPS.UI.WinForms.CertificateStore;
using SPS.Crypto;
using System.Security.Cryptography.Xml;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

namespace CryptoClient
{
    public partial class ChooseCertificate : UserControl
    {
        public ChooseCertificate()
        {
            // EnableButtons runs straight after InitializeComponent, so the actions that need rows
            // or a selection start disabled on the empty grid.
            InitializeComponent();
            EnableButtons();
        }
        public X509Certificate2Collection Certificates
        {
            get
            {
                return certificatesGrid.Certificates;
            }
            set
            {
                // The grid gets a new collection built from value rather than the caller's
                // collection object. A null value makes the X509Certificate2Collection constructor
                // throw ArgumentNullException.
                certificatesGrid.Certificates = new X509Certificate2Collection(value);
            }
        }

        private void button_AddFromStore_Click(object sender, EventArgs e)
        {
            CertificateStore Store = new CertificateStore(CertificateStore.StoreType.MyFilter, true, true, null, certificatesGrid.Certificates);

            if (Store.ShowDialog() == DialogResult.OK)
            {
                // The selection is cleared first, so after the loop only the newly added
                // certificates are selected.
                certificatesGrid.dataGridView.ClearSelection();

                foreach (X509Certificate2 Certificate in Store.SelectedCertificates)
                {
                    // A certificate already in the grid is skipped. Each such duplicate raises its
                    // own error box, named by its CN component.
                    if (certificatesGrid.GetRowByCertificate(Certificate) == null)
                    {
                        certificatesGrid.dataGridView.Rows[certificatesGrid.AddCertificate(Certificate)].Selected = true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Properties.Resources.CertificateStore_CertificateExists, Helper.GetNameComponent(Certificate.Subject, "CN")),
                            Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // The grid is sorted once, after all additions. The button states are then
                // refreshed because the row count changed.
                certificatesGrid.Sort();

                EnableButtons();
            }
            Store.Dispose();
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
            // With no selection the handler returns quietly. This also covers the context-menu
            // path.
            if (certificatesGrid.SelectedRows.Count < 1) return;

            // When several rows are selected, the entry at SelectedRows.Count - 1 is shown. For
            // example, with three rows selected, index 2 is used.
            X509Certificate2 Certificate = certificatesGrid.GetCertificate(certificatesGrid.SelectedRows[certificatesGrid.SelectedRows.Count - 1]);
            X509Certificate2UI.DisplayCertificate(Certificate, this.Handle);
        }

        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        /// <summary>
        /// All six controls are reset to disabled first. Remove all is then enabled whenever any
        /// row exists, and Remove and Properties whenever a row is selected. For example, with rows
        /// but no selection, only Remove all is active.
        /// </summary>
        private void EnableButtons()
        {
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

        protected override void OnResize(EventArgs EventArgs)
        {
            base.OnResize(EventArgs);

            // The grid's left offset is used as the margin on every side. With the designer values
            // of a 480x200 control, left 5, top 20 and 23-pixel buttons, the grid becomes 470 wide
            // and 200-20-10-23 = 147 high. The buttons' top is then 20+147+5 = 172.
            int BorderDistance = certificatesGrid.Left;

            groupBox.Size = this.Size;
            certificatesGrid.Size = new Size(groupBox.Size.Width - BorderDistance * 2, groupBox.Size.Height - certificatesGrid.Top - BorderDistance * 2 - button_AddFromStore.Height);

            button_AddFromStore.Top = button_Remove.Top = button_RemoveAll.Top = button_Properties.Top = certificatesGrid.Bottom + BorderDistance;
        }
    }
}
