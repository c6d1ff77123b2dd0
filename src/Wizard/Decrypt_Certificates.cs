/*
 * Lists every decrypt task in a grid showing its input file and a certificate cell, where the
 * cell's Tag holds the chosen X509Certificate2. Each grid row is tied to its task by the task's
 * Guid ID, stored in the row Tag. Each time the page is shown, the rows are rebuilt from
 * Context.Tasks, and a certificate is detected where possible from the issuer serials read from
 * the file. The ellipsis button opens a chooser limited to those issuer serials. Selecting a row
 * fills the lower grid with the file's issuer serials, resolved to certificates where the stores
 * hold them. Leaving the page copies the cell certificates back into the tasks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Closes the generic wizard page base over the decrypt context and makes the wizard's Next
    /// button the page's initial control.
    /// </summary>
    public class DecryptDesignerHelper : SPS.UI.WinForms.Wizard.WizardPageBase<WizardContext<FileData_Decrypt>>
    {
        public override Control InitialControl
        {
            get { return Context.Wizard.NextButton; }
        }
    }

    public partial class Decrypt_Certificates : DecryptDesignerHelper
    {
        public Decrypt_Certificates()
        {
            InitializeComponent();

            // The designer code gives this column no tooltip, so the header tooltip is set here
            // from resources.
            Column_CertificateButton.ToolTipText = CryptoClient.Properties.Resources.Text_Certificate_Selection;
        }

        /// <summary>
        /// Rows are rebuilt on every activation, so a choice made earlier survives only through
        /// task.Certificate, which CanGoNextPage and CanGoPreviousPage write back.
        /// </summary>
        public override void Activate()
        {
            Context.Wizard.PrevButton.Enabled = true;
            Context.Wizard.NextButton.Enabled = true;

            // Load tasks
            LoadTasks();

            // Sort on FileName
            dataGridView.Sort(Column_InputFile, System.ComponentModel.ListSortDirection.Ascending);
        }

        /// <summary>
        /// Tasks are checked in Context.Tasks order. Every task before the first one without a
        /// certificate has already had its Certificate overwritten when false is returned.
        /// </summary>
        public override bool CanGoNextPage()
        {
            foreach (FileData_Decrypt task in Context.Tasks)
            {
                DataGridViewRow row = GetRow(task.ID);
                // Each task should have a row from LoadTasks, so a missing row is treated as an
                // error rather than a missing certificate.
                if (row == null)
                {
                    throw new Exception(CryptoClient.Properties.Resources.RowIsNull);
                }

                // Get certificate from dataGridView
                X509Certificate2 cert = GetCertificate(row, "Column_Certificate");
                // A null Tag means the cell still shows the choose-certificate placeholder.
                if (cert == null)
                {
                    SelectRow(row);
                    MessageBox.Show(
                        string.Format(CryptoClient.Properties.Resources.Text_NoCertificate_ForFile, task.InputFile),
                        CryptoClient.Properties.Resources.Text_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                        );
                    return false;
                }

                task.Certificate = cert;
            }

            return true;
        }

        /// <summary>
        /// Never blocks going back. It stores the current cell certificate, or null, so the choices
        /// reappear when Activate reloads the page.
        /// </summary>
        public override bool CanGoPreviousPage()
        {
            foreach (FileData_Decrypt task in Context.Tasks)
            {
                task.Certificate = GetCertificate(task.ID);
            }

            return true;
        }

        #region UI

        /// <summary>
        /// A certificate already on the task takes priority. Otherwise FindCertificateForFile is
        /// tried, which also sets task.IssuerSerials and may show an error box. So on this path,
        /// the lower grid's data is only filled for tasks that had no certificate.
        /// </summary>
        private void LoadTasks()
        {
            dataGridView.Rows.Clear();
            foreach (FileData_Decrypt task in Context.Tasks)
            {
                DataGridViewRow newRow = new DataGridViewRow { Tag = task.ID };
                newRow.CreateCells(dataGridView);
                int idx = dataGridView.Rows.Add(newRow);
                dataGridView.Rows[idx].Tag = task.ID;
                dataGridView.Rows[idx].Cells["Column_InputFile"].Value = task.InputFile;

                DataGridViewsRoutines.DataGridViewLinkCell_ColorFix cert = dataGridView.Rows[idx].Cells["Column_Certificate"] as DataGridViewsRoutines.DataGridViewLinkCell_ColorFix;
                if (task.Certificate == null)
                {
                    X509Certificate2 foundCert = FindCertificateForFile(task);
                    if (foundCert == null)
                    {
                        // Leaving Tag unset here is what GetCertificate and CanGoNextPage read as
                        // "no certificate".
                        cert.Value = CryptoClient.Properties.Resources.Text_ChooseCertificate;
                        cert.LinkEnabled = false;
                    }
                    else
                    {
                        // The cell shows only the subject CN, while the certificate itself goes
                        // into Tag, which is what every reader of this cell uses.
                        cert.Value = SPS.Crypto.Helper.GetNameComponent(foundCert.Subject, "CN");
                        cert.LinkEnabled = true;
                        cert.Tag = foundCert;
                    }
                }
                else
                {
                    cert.Value = SPS.Crypto.Helper.GetNameComponent(task.Certificate.Subject, "CN");
                    cert.LinkEnabled = true;
                    cert.Tag = task.Certificate;
                }
                dataGridView.Rows[idx].Cells["Column_CertificateButton"].ToolTipText = CryptoClient.Properties.Resources.Text_Certificate_Selection;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the cell's Tag as a certificate. Returns null when the Tag is empty or holds
        /// another type.
        /// </summary>
        public X509Certificate2 GetCertificate(DataGridViewRow Row, string ColumnName)
        {
            if (Row == null)
            {
                throw new ArgumentNullException(CryptoClient.Properties.Resources.RowIsNull);
            }

            return Row.Cells[ColumnName].Tag as X509Certificate2;
        }

        /// <summary>
        /// Returns null, rather than throwing, when no row carries this ID.
        /// </summary>
        public X509Certificate2 GetCertificate(Guid ID)
        {
            DataGridViewRow row = GetRow(ID);
            if (row == null)
            {
                return null;
            }
            return GetCertificate(row, "Column_Certificate");
        }

        /// <summary>
        /// Linear scan over all rows. Every row Tag must be a Guid, or the unboxing cast throws.
        /// </summary>
        public DataGridViewRow GetRow(Guid ID)
        {
            if (dataGridView == null)
            {
                throw new ArgumentNullException(CryptoClient.Properties.Resources.DataGridViewIsNull);
            }

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if ((Guid)row.Tag == ID)
                {
                    return row;
                }
            }

            return null;
        }

        #endregion

        private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index is a header click, so there is no certificate to show or
            // choose.
            if (e.RowIndex < 0)
            {
                return;
            }

            if (e.ColumnIndex == Column_CertificateEx.Index)
            {
                // Show certificate
                Control control = sender as Control;
                X509Certificate2 cert = GetCertificate(dataGridView.Rows[e.RowIndex], "Column_Certificate");
                if (control != null && cert != null)
                {
                    // Releases the grid's mouse capture before the modal certificate viewer opens.
                    control.Capture = false;

                    X509Certificate2UI.DisplayCertificate(cert, Handle);
                }
            }

            // Issuer serials are read from the file again on each click, not taken from
            // task.IssuerSerials. A null result stops the chooser from opening.
            if (e.ColumnIndex == Column_CertificateButton.Index)
            {
                // Get Issuer-Serial list
                List<X509IssuerSerial> issuerSerials = CryptoRoutines.GetIssuerSerials(dataGridView.Rows[e.RowIndex].Cells["Column_InputFile"].Value as string);

                if (issuerSerials == null)
                {
                    // No issuer serials found for file; error occured by reading, parsing or deserializing the EncryptedMessage
                    MessageBox.Show(
                        string.Format(CryptoClient.Properties.Resources.NoIssuerSerialsForFile, dataGridView.Rows[e.RowIndex].Cells["Column_InputFile"].Value as string),
                        CryptoClient.Properties.Resources.Text_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                        );
                    return;
                }

                //-// Show certificate chooser
                // Check whether we already have a certificate
                X509Certificate2 cert = GetCertificate(dataGridView.Rows[e.RowIndex], "Column_Certificate");
                X509Certificate2Collection initialSelection;
                // An existing cell certificate is preselected in the chooser, and an empty
                // collection is passed otherwise.
                if (cert == null)
                {
                    initialSelection = new X509Certificate2Collection();
                }
                else
                {
                    initialSelection = new X509Certificate2Collection(cert);
                }

                SPS.UI.WinForms.CertificateStore.CertificateStore CS = new SPS.UI.WinForms.CertificateStore.CertificateStore(
                    SPS.UI.WinForms.CertificateStore.CertificateStore.StoreType.IssuerSerialList,
                    false, true,
                    issuerSerials, initialSelection
                    );

                // Display the certificate chooser
                if (CS.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only a single selection is applied. With zero or several certificates
                    // selected, or when the dialog is cancelled, the cell stays unchanged.
                    if (CS.SelectedCertificates.Count == 1)
                    {
                        DataGridViewsRoutines.DataGridViewLinkCell_ColorFix cell = dataGridView.Rows[e.RowIndex].Cells["Column_Certificate"] as DataGridViewsRoutines.DataGridViewLinkCell_ColorFix;
                        cell.Value = SPS.Crypto.Helper.GetNameComponent(CS.SelectedCertificates[0].Subject, "CN");
                        cell.LinkEnabled = true;
                        cell.Tag = CS.SelectedCertificates[0];
                    }
                }
                // Runs whatever the dialog result is.
                CS.Dispose();
            }
        }

        /// <summary>
        /// Clearing first leaves exactly one selected row. That raises SelectionChanged, so the
        /// lower grid shows this row's issuer serials.
        /// </summary>
        public void SelectRow(DataGridViewRow Row)
        {
            dataGridView.ClearSelection();
            Row.Selected = true;
        }

        /// <summary>
        /// Has a side effect: it stores the file's issuer serials on the task for the lower grid.
        /// Matches are loaded from the personal (My) store.
        /// </summary>
        private X509Certificate2 FindCertificateForFile(FileData_Decrypt Task)
        {
            Task.IssuerSerials = CryptoRoutines.GetIssuerSerials(Task.InputFile);

            if (Task.IssuerSerials == null)
            {
                // No issuer serials found for file; error occured by reading, parsing or deserializing the EncryptedMessage
                MessageBox.Show(
                    string.Format(CryptoClient.Properties.Resources.NoIssuerSerialsForFile, Task.InputFile),
                    CryptoClient.Properties.Resources.Text_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                    );
                return null;
            }

            // Try to find a certificate
            X509Certificate2Collection certificates = SPS.UI.WinForms.CertificateStore.CertificateStore.LoadFromStore(
                StoreName.My, true, Task.IssuerSerials, null, null);
            // Exactly one match is taken as is.
            if (certificates.Count == 1)
            {
                // We found the right certificate
                return certificates[0];
            }

            // With several matches, the first configured default certificate that is among them
            // wins. For example, with 3 matches and defaults [A, B], where only B matches, B is
            // returned. Zero matches, or several with no default among them, give null.
            if (certificates.Count > 1 && Settings.Load().DefaultCertificatesDecrypt.Count > 0)
            {
                // We found more than one certificate, try if the defaults is present
                foreach (X509Certificate2 cert in Settings.Load().DefaultCertificatesDecrypt)
                {
                    if (certificates.Contains(cert))
                    {
                        // We found one that matches the default
                        return cert;
                    }
                }
            }

            return null;
        }

        #region DataGridView_IssuerSerials

        /// <summary>
        /// Resizes the upper grid to the page height minus 15 minus the box height, then places the
        /// box 5 pixels below it. For example, a 400-pixel page with a 120-pixel box sets the grid
        /// height to 265.
        /// </summary>
        private void collapsableGroupBox_IssuerSerials_CollapsedEvent(object sender, EventArgs e)
        {
            dataGridView.Height = base.Height - 15 - this.collapsableGroupBox_IssuerSerials.Height;
            this.collapsableGroupBox_IssuerSerials.Top = dataGridView.Bottom + 5;
        }

        private void dataGridView_IssuerSerials_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }

            // Unresolved issuer serials have a null Tag, so clicking them shows nothing.
            if (e.ColumnIndex == Column_IssuerSerials.Index)
            {
                // Show certificate
                Control control = sender as Control;
                X509Certificate2 cert = GetCertificate(dataGridView_IssuerSerials.Rows[e.RowIndex], "Column_IssuerSerials");
                if (control != null && cert != null)
                {
                    control.Capture = false;

                    X509Certificate2UI.DisplayCertificate(cert, Handle);
                }
            }
        }

        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            // With FullRowSelect, this skips both empty and multi-row selections, leaving the
            // lower grid as it was.
            if (dataGridView.SelectedRows.Count != 1)
            {
                return;
            }

            FileData_Decrypt task = FindTaskForRow(dataGridView.SelectedRows[0]);

            dataGridView_IssuerSerials.SuspendLayout();
            dataGridView_IssuerSerials.Rows.Clear();

            // A null list, from a file that could not be read or parsed, or from a task that was
            // never searched, leaves the lower grid empty.
            if (task.IssuerSerials == null)
            {
                dataGridView_IssuerSerials.ResumeLayout(true);
                return;
            }

            foreach (X509IssuerSerial issuerSerial in task.IssuerSerials)
            {
                DataGridViewRow row = dataGridView_IssuerSerials.Rows[dataGridView_IssuerSerials.Rows.Add()];
                DataGridViewsRoutines.DataGridViewLinkCell_ColorFix issuerSerialCell = row.Cells["Column_IssuerSerials"] as DataGridViewsRoutines.DataGridViewLinkCell_ColorFix;

                // Each issuer serial is looked up in the AddressBook and My stores.
                X509Certificate2 linkedCert = CryptoRoutines.FindCertificate(issuerSerial, StoreName.AddressBook, StoreName.My);
                if (linkedCert == null)
                {
                    // With no matching certificate, the raw issuer name and serial number are
                    // shown and also used as the tooltip, with the link disabled.
                    issuerSerialCell.Value = issuerSerialCell.ToolTipText =
                        string.Format(CryptoClient.Properties.Resources.Text_IssuerSerials,
                        issuerSerial.IssuerName, issuerSerial.SerialNumber);
                    issuerSerialCell.LinkEnabled = false;
                }
                else
                {
                    issuerSerialCell.Value = issuerSerialCell.ToolTipText = SPS.Crypto.Helper.GetNameComponent(linkedCert.Subject, "CN");
                    issuerSerialCell.LinkEnabled = true;
                }
                // Tag is assigned even when it is null, so the click handler can tell resolved
                // rows from unresolved ones.
                issuerSerialCell.Tag = linkedCert;

                // The row height is the text height plus 10, with a minimum of 22. The column
                // width is the text width plus 20, with a minimum of 100. Text 13 high and 250
                // wide gives 23 and 270. The width is reassigned for each row, so the last row
                // decides the final column width.
                Size sizeMin = new Size(100, 22);
                Size sizeMeasure =
                    TextRenderer.MeasureText(issuerSerialCell.Value == null ? "" : issuerSerialCell.Value as string, dataGridView_IssuerSerials.Font);

                // Adjust for minimum size
                row.Height = sizeMeasure.Height + 10 < sizeMin.Height ? sizeMin.Height : sizeMeasure.Height + 10;

                // Adjust the column
                dataGridView_IssuerSerials.Columns[issuerSerialCell.ColumnIndex].Width =
                    sizeMeasure.Width + 20 < sizeMin.Width ? sizeMin.Width : sizeMeasure.Width + 20;
            }

            dataGridView_IssuerSerials.ResumeLayout(true);
        }

        /// <summary>
        /// Maps a row back to its task through the Guid in the row Tag. It throws when no task
        /// matches, so rows and tasks must come from the same LoadTasks pass.
        /// </summary>
        private FileData_Decrypt FindTaskForRow(DataGridViewRow Row)
        {
            Guid ID = (Guid)Row.Tag;

            foreach (FileData_Decrypt task in Context.Tasks)
            {
                if (task.ID == ID)
                {
                    return task;
                }
            }

            throw new Exception("FindTaskForRow(): can not find task");
        }

        #endregion
    }
}
