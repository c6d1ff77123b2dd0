/*
 * Shows a wizard page with one row per task file and, under each file row, a tree of its
 * signatures, countersignatures and timestamps, and lets the user tick signatures to store in each
 * task's CheckedSignatures. LoadTasks rebuilds the grid on every activation: it appends a file
 * row, then one row per signature through the recursive LoadSignature, depth-first, so every
 * signature row lies below its own file row. FindTaskForSignatureRow depends on that order.
 * Certificate and verification results for each signature are kept in the task's SignaturesStatus
 * dictionary; the Get* methods fill it, and the Set* methods and ShowInfo display it in cells and
 * the info box. CanGoNextPage turns the ticked boxes back into task data and will not advance when
 * nothing is ticked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using CryptoClient.Properties;
using static CryptoClient.DataGridViewsRoutines;
using static CryptoClient.MouseRoutines;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using static SPS.Crypto.CMS.API;
using SPS.UI.WinForms;
using SPS.UI.WinForms.CertificateStore;
using CertificateStore = SPS.UI.WinForms.CertificateStore.CertificateStore;
using Signature = SPS.Crypto.CMS.Signature;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// The grid rows are the only link between the UI and the tasks. A file row's Tag holds its
    /// FileData_DeleteSign, and a signature row's Tag holds its Signature, which may be a
    /// TimeStamp.
    /// </summary>
    public class DeleteSign_Signs : DeleteSignDesignerHelper
    {
        private System.ComponentModel.IContainer components;
        private DataGridView dataGridView;
        private GroupBox groupBox_Info;
        private TextBox textBox_Info;
        private CheckBox checkBox_Check;
        private Button button_CheckAll;
        /// <summary>
        /// The code looks up cells by the column Name strings set in InitializeComponent, as in
        /// Row.Cells["Column_FileSign"], so renaming a column's Name breaks those lookups.
        /// </summary>
        private DataGridViewImageColumn_WithHeaderImage Column_Detached;
        /// <summary>
        /// A tree cell holds the file path or the signer name, with an optional checkbox. That
        /// checkbox is the only record of the user's choice until CanGoNextPage reads it.
        /// </summary>
        private DataGridViewTextBoxColumn_Tree Column_FileSign;
        private DataGridViewLinkColumn_ColorFix Column_CertificateStatus;
        private DataGridViewLinkColumn_ColorFix Column_SignStatus;
        private Button button_Check;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem toolStripMenuItem_Check;
        private ToolStripMenuItem toolStripMenuItem_Uncheck;

        public DeleteSign_Signs()
        {
            InitializeComponent();

            ToolTip t = new ToolTip();
            t.AutoPopDelay = 4000;
            t.InitialDelay = 1000;
            t.ReshowDelay = 500;
            t.ShowAlways = true;
            t.SetToolTip(checkBox_Check, Resources.Text_AlwaysCheckCertificatesToolTip);

            // With button_Check hidden, the checkbox is widened into its space: it starts at x=5,
            // so a width of 395 ends at 400, just before button_CheckAll at x=405.
            button_Check.Visible = false;
            checkBox_Check.Width = 395;
        }

        public override void Activate()
        {
            // Going back from this page is disabled here, and CanGoPreviousPage also refuses.
            Context.Wizard.PrevButton.Enabled = false;
            Context.Wizard.NextButton.Enabled = true;
            Context.Wizard.FinishButton.Enabled = true;

            // LoadTasks can run certificate lookups and signature verification for every row, so
            // the wait cursor covers the whole rebuild.
            using (new WaitCursor())
                LoadTasks();
        }

        /// <summary>
        /// Stores the "always check" choice in the static FileData_DeleteSign.CheckCertificates,
        /// where LoadTasks reads it back on the next activation.
        /// </summary>
        public override bool CanGoNextPage()
        {
            FileData_DeleteSign.CheckCertificates = checkBox_Check.Checked;

            // Every task's list is cleared first, so the result mirrors exactly the boxes ticked
            // now. A signature unticked since the last visit does not stay selected.
            foreach (FileData_DeleteSign task in Context.Tasks)
                task.CheckedSignatures.Clear();

            bool found = false;
            foreach (DataGridViewRow Row in dataGridView.Rows)
            {
                Signature sign = Row.Tag as Signature;
                // Timestamp rows are never collected, because SetColumn_FileSign gives them no
                // checkbox.
                if ((sign != null) && !(sign is TimeStamp))
                {
                    DataGridViewTextBoxCell_Tree cell = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
                    if (cell.Checked)
                    {
                        // The owning task is found by walking up from the row, so each ticked
                        // signature goes to the file it belongs to, not to a task chosen by
                        // position.
                        FileData_DeleteSign task = FindTaskForSignatureRow(Row);

                        task.CheckedSignatures.Add(sign);

                        found = true;
                    }
                }
            }

            if (!found)
            {
                MessageBox.Show(String.Format(Resources.DeleteSign_Signs_NoSigns), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only saves the checkbox state; returning false keeps the wizard on this page.
        /// </summary>
        public override bool CanGoPreviousPage()
        {
            FileData_DeleteSign.CheckCertificates = checkBox_Check.Checked;

            return false;
        }

        /// <summary>
        /// Rebuilds every row from Context.Tasks. Checkbox state survives the rebuild only through
        /// each task's CheckedSignatures, which SetColumn_FileSign reads back by signature ID.
        /// </summary>
        private void LoadTasks()
        {
            checkBox_Check.Checked = FileData_DeleteSign.CheckCertificates;
            // Stays disabled unless at least one task has ProceedState.OK and so has signature
            // rows to check.
            button_CheckAll.Enabled = false;

            dataGridView.SuspendLayout();
            dataGridView.Rows.Clear(); // loaded afresh on every activation (Back from the proceed page)

            foreach (FileData_DeleteSign task in Context.Tasks)
            {
                // The file row is appended before its signature rows. LoadSignature and
                // SetColumn_FileSign find the task by searching upward, so they need this row to
                // exist already.
                int index = dataGridView.Rows.Add();
                DataGridViewRow Row = dataGridView.Rows[index];
                Row.Tag = task;

                Row.Cells["Column_Detached"].Value = task.Detached ? Resources.EmptyIcon : Resources.sc_PapaerClip;
                Row.Cells["Column_Detached"].ToolTipText = task.Detached ? Resources.Verify_Files_Detached_ToolTipText : Resources.Verify_Files_Attached_ToolTipText;

                Row.Cells["Column_CertificateStatus"].Value = "";
                Row.Cells["Column_CertificateStatus"].ToolTipText = "";

                DataGridViewLinkCell_ColorFix SignStatus = Row.Cells["Column_SignStatus"] as DataGridViewLinkCell_ColorFix;

                SignStatus.LinkEnabled = false;
                // A file with no signatures shows the "absent" text; otherwise the status cell
                // stays blank on the file row.
                if (task.Signatures.Count == 0)
                {
                    SignStatus.Value = Resources.Text_Absent;
                    SignStatus.ToolTipText = Resources.Text_NoSignsInFile;
                }
                else
                {
                    SignStatus.Value = "";
                    SignStatus.ToolTipText = "";
                }


                SetColumn_FileSign(Row);

                // Only OK tasks get signature rows. Abort, Error and None leave just the file row,
                // whose info box then shows task.Result.Message. Any other state throws.
                switch (task.Result.State)
                {
                    case ProceedState.OK:
                        {
                            DataGridViewTextBoxCell_Tree FileSign = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
                            foreach (Signature signature in task.Signatures)
                            {
                                int signature_index = dataGridView.Rows.Add();
                                DataGridViewRow SignatureRow = dataGridView.Rows[signature_index];
                                SignatureRow.Tag = signature;

                                LoadSignature(SignatureRow);

                                // Registers the row as a child in the tree cell, which lets
                                // CheckChildren reach it later. The row itself was already
                                // appended at the end of the grid.
                                FileSign.AddChild(SignatureRow);
                            }
                            button_CheckAll.Enabled = true;
                            break;
                        }
                    default:
                        throw new NotSupportedException(Resources.NotSupportedProceedState);
                    case ProceedState.Abort:
                        break;
                    case ProceedState.Error:
                        break;
                    case ProceedState.None:
                        break;
                }
            }

            dataGridView.ResumeLayout();
        }

        /// <summary>
        /// Fills one signature row, then recurses into InnerSignatures. Each child row is appended
        /// only after its parent has been fully loaded, so grid order matches a depth-first walk of
        /// the signature tree.
        /// </summary>
        private void LoadSignature(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;
            if (signature == null)
                throw new Exception("LoadSignature(): signature == null");

            FileData_DeleteSign task = FindTaskForSignatureRow(Row);

            CryptoRoutines.SignatureStatus status;
            if (!task.SignaturesStatus.TryGetValue(signature, out status))
                throw new Exception("LoadSignature(): Can not find SignatureStatus for signature");

            TimeStamp timestamp = signature as TimeStamp;

            // A certificate is looked up only when none is stored yet. A certificate found or
            // chosen earlier, for example before leaving and returning to this page, is kept
            // together with its previous check result.
            if (status.Certificate == null)
            {
                // A signature is matched against the certificates carried in the message, and the
                // AddressBook and My store names are passed for further lookup.
                if (timestamp == null)
                    status.Certificate = CryptoRoutines.FindCertificate(signature.IssuerSerial, task.Certificates, StoreName.AddressBook, StoreName.My);
                else if ((timestamp.TSACertificate == null))
                {
                    // A timestamp without its own TSA certificate is searched in a copy of the
                    // message's certificates plus those embedded in the timestamp. The copy leaves
                    // task.Certificates unchanged.
                    X509Certificate2Collection certificates = new X509Certificate2Collection(task.Certificates);
                    if (timestamp.Certificates != null)
                        certificates.AddRange(timestamp.Certificates);
                    status.Certificate = CryptoRoutines.FindCertificate(signature.IssuerSerial, certificates, StoreName.AddressBook, StoreName.My);
                }
                else
                {
                    // An embedded TSA certificate is used only if it matches the timestamp's
                    // issuer and serial; a mismatch throws instead of showing a wrong signer.
                    if (!CryptoRoutines.CompareIssuerSerials(timestamp.TSACertificate, signature.IssuerSerial))
                        throw new Exception("LoadSignature(): CompareIssuerSerials( timestamp.Certificate, signature.IssuerSerial ) == false");

                    status.Certificate = timestamp.TSACertificate;
                }
                // A newly found certificate has not been validated, so its status starts at None
                // and the error text is cleared.
                status.CertificateStatus = CryptoRoutines.Status.None;
                status.CertificateErrorMessage = "";
            }


            Row.Cells["Column_Detached"].Value = Resources.EmptyIcon;
            Row.Cells["Column_Detached"].ToolTipText = "";

            // Runs after the certificate lookup, because the displayed name and the link depend on
            // whether status.Certificate is set.
            SetColumn_FileSign(Row);

            // Certificate validation runs during loading only when the "always check" box is
            // ticked; otherwise the cell offers a link so the user can start it. Signature
            // verification on the next line always runs.
            if (checkBox_Check.Checked)
                GetCertificateStatus(Row);
            else
                SetCertificateStatus(Row);

            GetSignStatus(Row);

            DataGridViewTextBoxCell_Tree FileSign = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;

            foreach (Signature childSignature in signature.InnerSignatures)
            {
                int signature_index = dataGridView.Rows.Add();
                DataGridViewRow SignatureRow = dataGridView.Rows[signature_index];
                SignatureRow.Tag = childSignature;

                LoadSignature(SignatureRow);

                FileSign.AddChild(SignatureRow);
            }
        }

        /// <summary>
        /// Sets the tree cell for either kind of row. A file row shows the input path with no
        /// checkbox. A signature row's checkbox, image, link, text and tooltip depend on the kind
        /// of signature and on whether a certificate is known.
        /// </summary>
        private void SetColumn_FileSign(DataGridViewRow Row)
        {
            if (Row == null)
                throw new ArgumentNullException("SetColumn_FileSign(): Row == null");

            DataGridViewTextBoxCell_Tree FileSign = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
            if (FileSign == null)
                throw new Exception("SetColumn_FileSign(): cell == null");

            FileData_DeleteSign task = Row.Tag as FileData_DeleteSign;
            if (task == null)
            {
                Signature signature = Row.Tag as Signature;
                if (signature == null)
                    throw new Exception("SetColumn_FileSign(): task == null && signature == null");

                task = FindTaskForSignatureRow(Row);

                CryptoRoutines.SignatureStatus status;
                if (!task.SignaturesStatus.TryGetValue(signature, out status))
                    throw new Exception("SetColumn_FileSign(): Can not find SignatureStatus for signature");

                TimeStamp timestamp = signature as TimeStamp;

                // When all bits of Kind outside the lowest byte are clear, the row is handled as a
                // plain signature. Timestamp and countersignature flags are tested after it, in
                // that order, and any other Kind throws.
                if ((signature.Kind & 0xFFFFFF00u) == 0)
                {
                    if (timestamp != null)
                        throw new Exception("SetColumn_FileSign(): signature.Kind is Signarure but timestamp != null");

                    FileSign.ShowCheckBox = true;
                    // Restores the tick from the tasks' CheckedSignatures, so a choice made before
                    // an earlier rebuild is shown again.
                    FileSign.Checked = IsCheckedSignature(signature);
                    FileSign.Link = status.Certificate != null;

                    FileSign.ShowImage = true;
                    FileSign.Image = Resources.Signature;

                    // Without a certificate the row shows the quoted issuer name and the serial,
                    // for example issuer X with serial 1A gives "X" - 1A. With a certificate it
                    // shows only the CN part of the subject.
                    FileSign.Value = (status.Certificate == null)
                        ? String.Format("\"{0}\" - {1}", signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber)
                        : Helper.GetNameComponent(status.Certificate.Subject, "CN");

                    FileSign.ToolTipText = String.Format(Resources.Text_Sign2, FileSign.Value);
                }
                else if ((signature.Kind & CryptProvider.MessageType.TimeStamp) == CryptProvider.MessageType.TimeStamp)
                {
                    if (timestamp == null)
                        throw new Exception("SetColumn_FileSign(): signature.Kind is TimeStamp but timestamp == null");

                    FileSign.ShowCheckBox = false;

                    // A timestamp is always a link, even without a certificate, because clicking
                    // it opens the timestamp details instead of a certificate.
                    FileSign.Link = true;

                    FileSign.ShowImage = true;

                    FileSign.Value = (status.Certificate == null)
                        ? String.Format("{0} - \"{1}\" - {2}", timestamp.Time.ToString("dd.MM.yyyy HH:mm:ss"), signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber)
                        : String.Format("{0} - \"{1}\"", timestamp.Time.ToString("dd.MM.yyyy HH:mm:ss"), Helper.GetNameComponent(status.Certificate.Subject, "CN"));

                    // The timestamp sub-kinds are tested in order, and the first flag that matches
                    // picks the image and tooltip text.
                    if ((signature.Kind & CryptProvider.MessageType.TimeStampMessage) == CryptProvider.MessageType.TimeStampMessage)
                    {
                        FileSign.Image = Resources.MessageTimeStamp;
                        FileSign.ToolTipText = String.Format(Resources.Text_MessageTimeStamp, FileSign.Value);
                    }
                    else if ((signature.Kind & CryptProvider.MessageType.TimeStampSignature) == CryptProvider.MessageType.TimeStampSignature)
                    {
                        FileSign.Image = Resources.SignatureTimeStamp;
                        FileSign.ToolTipText = String.Format(Resources.Text_SignatureTimeStamp, FileSign.Value);
                    }
                    else if ((signature.Kind & CryptProvider.MessageType.TimeStampCAdESSignature) == CryptProvider.MessageType.TimeStampCAdESSignature)
                    {
                        FileSign.Image = Resources.CAdESTimeStamp;
                        FileSign.ToolTipText = String.Format(Resources.Text_CAdESTimeStamp, FileSign.Value);
                    }
                    else
                        throw new NotSupportedException("SetColumn_FileSign(): Not supported signature.Kind");
                }
                else if ((signature.Kind & CryptProvider.MessageType.CounterSignature) == CryptProvider.MessageType.CounterSignature)
                {
                    if (timestamp != null)
                        throw new Exception("SetColumn_FileSign(): signature.Kind is CounterSignarure but timestamp != null");

                    FileSign.ShowCheckBox = true;
                    FileSign.Checked = IsCheckedSignature(signature);
                    FileSign.Link = status.Certificate != null;

                    FileSign.ShowImage = true;
                    FileSign.Image = Resources.CounterSignature;

                    FileSign.Value = (status.Certificate == null)
                        ? String.Format("\"{0}\" - {1}", signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber)
                        : Helper.GetNameComponent(status.Certificate.Subject, "CN");

                    FileSign.ToolTipText = String.Format(Resources.Text_CounterSignature, FileSign.Value);
                }
                else
                    throw new NotSupportedException("SetColumn_FileSign(): Not supported signature.Kind");
            }
            else
            {
                FileSign.ShowCheckBox = false;
                FileSign.Value = task.InputFile;
                FileSign.ToolTipText = task.InputFile;
            }
        }

        /// <summary>
        /// Compares by ID across the CheckedSignatures of every task, so a signature counts as
        /// ticked if any task lists one with the same ID.
        /// </summary>
        private bool IsCheckedSignature(Signature Signature)
        {
            foreach (FileData_DeleteSign task in Context.Tasks)
                foreach (Signature sign in task.CheckedSignatures)
                    if (sign.ID == Signature.ID)
                        return true;

            return false;
        }

        /// <summary>
        /// Walks upward from the given row, including the row itself, to the nearest row tagged
        /// with a task. This is correct only while each file row comes before all of its signature
        /// rows. It throws if no file row lies above.
        /// </summary>
        private FileData_DeleteSign FindTaskForSignatureRow(DataGridViewRow Row)
        {

            for (int i = Row.Index; i >= 0; i--)
            {
                DataGridViewRow CurrentRow = dataGridView.Rows[i];
                FileData_DeleteSign task = CurrentRow.Tag as FileData_DeleteSign;
                if (task != null) return task;
            }

            throw new Exception("FindTaskForSignatureRow(): can not find task");
        }

        /// <summary>
        /// Displays status.CertificateStatus without computing it. A missing certificate gives a
        /// "choose certificate" link, None gives a "check" link, Error turns red and OK uses the
        /// grid's default colours. The info box is then refreshed from this row.
        /// </summary>
        private void SetCertificateStatus(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;

            FileData_DeleteSign task = FindTaskForSignatureRow(Row);

            CryptoRoutines.SignatureStatus status;
            if (!task.SignaturesStatus.TryGetValue(signature, out status))
                throw new Exception("SetCertificateStatus(): Can not find SignatureStatus for signature");

            DataGridViewLinkCell_ColorFix cell = Row.Cells["Column_CertificateStatus"] as DataGridViewLinkCell_ColorFix;

            if (status.Certificate == null)
            {
                cell.Value = Resources.Text_ChooseCertificate;
                cell.ToolTipText = Resources.Text_ChooseCertificate;
                cell.LinkEnabled = true;
            }
            else
            {
                switch (status.CertificateStatus)
                {
                    case CryptoRoutines.Status.None:
                        cell.Value = Resources.Text_Check;
                        cell.ToolTipText = Resources.Text_Check;
                        cell.LinkEnabled = true;
                        break;

                    case CryptoRoutines.Status.Error:
                        cell.Value = Resources.Text_Error;
                        cell.ToolTipText = Resources.Text_Error;
                        cell.LinkEnabled = false;
                        cell.Style.ForeColor = Color.Red;
                        cell.Style.SelectionForeColor = Color.Red;
                        break;

                    case CryptoRoutines.Status.OK:
                        cell.Value = Resources.Text_Valid;
                        cell.ToolTipText = Resources.Text_Valid;
                        cell.LinkEnabled = false;
                        cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
                        cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
                        break;

                    default:
                        throw new NotSupportedException();

                }
            }

            ShowInfo(Row);
        }

        /// <summary>
        /// Validates the row's certificate and stores the result in the shared status before
        /// displaying it. A file row returns at once, and a row without a certificate is only
        /// redisplayed.
        /// </summary>
        private void GetCertificateStatus(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;

            if (signature == null)
                return;

            FileData_DeleteSign task = FindTaskForSignatureRow(Row);

            CryptoRoutines.SignatureStatus status;
            if (!task.SignaturesStatus.TryGetValue(signature, out status))
                throw new Exception("GetCertificateStatus(): Can not find SignatureStatus for signature");

            if (status.Certificate != null)
            {
                TimeStamp timestamp = signature as TimeStamp;

                if (timestamp == null)
                {
                    string message;

                    if (CryptoRoutines.ValidateCertificate(status.Certificate, task.Certificates, out message))
                        status.CertificateStatus = CryptoRoutines.Status.OK;
                    else
                    {
                        status.CertificateStatus = CryptoRoutines.Status.Error;
                        status.CertificateErrorMessage = message;
                    }
                }
                else
                {
                    // The timestamp check reports failure as a message: null or empty means OK,
                    // and any other text is both the error and the stored explanation.
                    status.CertificateErrorMessage = CryptoRoutines.VerifyTimeStampCertificate(timestamp, status.Certificate);
                    if (String.IsNullOrEmpty(status.CertificateErrorMessage))
                        status.CertificateStatus = CryptoRoutines.Status.OK;
                    else
                        status.CertificateStatus = CryptoRoutines.Status.Error;
                }
            }

            SetCertificateStatus(Row);
        }


        private void SetSignStatus(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;

            FileData_DeleteSign task = FindTaskForSignatureRow(Row);

            CryptoRoutines.SignatureStatus status;
            if (!task.SignaturesStatus.TryGetValue(signature, out status))
                throw new Exception("SetSignStatus(): Can not find SignatureStatus for signature");

            DataGridViewLinkCell_ColorFix cell = Row.Cells["Column_SignStatus"] as DataGridViewLinkCell_ColorFix;

            if (status.Certificate == null)
            {
                cell.Value = Resources.Dash;
                cell.ToolTipText = Resources.Dash;
                cell.LinkEnabled = false;
                cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
                cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
            }
            else
            {
                switch (status.Status)
                {
                    case CryptoRoutines.Status.None:
                        cell.Value = Resources.Text_Check;
                        cell.ToolTipText = Resources.Text_Check;
                        cell.LinkEnabled = true;
                        break;

                    case CryptoRoutines.Status.Error:
                        cell.Value = Resources.Text_Error;
                        cell.ToolTipText = Resources.Text_Error;
                        cell.LinkEnabled = false;
                        cell.Style.ForeColor = Color.Red;
                        cell.Style.SelectionForeColor = Color.Red;
                        break;

                    case CryptoRoutines.Status.OK:
                        cell.Value = Resources.Text_SignOK;
                        cell.ToolTipText = Resources.Text_SignOK;
                        cell.LinkEnabled = false;
                        cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
                        cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
                        break;

                    default:
                        throw new NotSupportedException();

                }
            }

            ShowInfo(Row);
        }

        /// <summary>
        /// Verifies the row's signature whenever a certificate is known, whatever the stored
        /// status, and overwrites the status. Without a certificate the status is left as it is and
        /// the cell shows a dash.
        /// </summary>
        private void GetSignStatus(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;

            FileData_DeleteSign task = FindTaskForSignatureRow(Row);

            CryptoRoutines.SignatureStatus status;
            if (!task.SignaturesStatus.TryGetValue(signature, out status))
                throw new Exception("GetSignStatus(): Can not find SignatureStatus for signature");


            if (status.Certificate != null)
            {
                TimeStamp timestamp = signature as TimeStamp;

                if (timestamp == null)
                {
                    try
                    {
                        // Any exception from verification is stored as an Error status with its
                        // message instead of reaching the UI. Success also clears a previous
                        // message.
                        CMS.VerifySignature(task.HCRYPTMSG, signature, status.Certificate);

                        status.Status = CryptoRoutines.Status.OK;
                        status.ErrorMessage = "";
                    }
                    catch (Exception ex)
                    {
                        status.Status = CryptoRoutines.Status.Error;
                        status.ErrorMessage = ex.Message;
                    }
                }
                else
                {
                    Exception ex = CryptoRoutines.VerifyTimeStamp(timestamp, status.Certificate);

                    if (ex == null)
                    {
                        status.Status = CryptoRoutines.Status.OK;
                        status.ErrorMessage = "";
                    }
                    else
                    {
                        status.Status = CryptoRoutines.Status.Error;
                        status.ErrorMessage = ex.Message;
                    }
                }
            }

            SetSignStatus(Row);
        }

        /// <summary>
        /// Writes to the shared info box the explanation for one row. The file row text comes from
        /// the task result, and the signature row text joins the signature error and the
        /// certificate note, either of which may be empty.
        /// </summary>
        private void ShowInfo(DataGridViewRow Row)
        {
            if (Row == null || Row.Tag == null) // a row just added has no Tag yet
            {
                textBox_Info.Text = "";
                return;
            }

            FileData_DeleteSign task = FindTaskForSignatureRow(Row);

            Signature signature = Row.Tag as Signature;
            if (signature == null)
            {
                switch (task.Result.State)
                {
                    case ProceedState.Abort:
                    case ProceedState.Error:
                    case ProceedState.None:
                        textBox_Info.Text = task.Result.Message;
                        break;
                    case ProceedState.OK:
                        {
                            if (task.Signatures.Count == 0)
                                textBox_Info.Text = Resources.Text_NoSignsInFile;
                            else
                                textBox_Info.Text = "";
                            break;
                        }
                    default:
                        throw new NotSupportedException(Resources.NotSupportedProceedState);
                }

            }
            else
            {
                CryptoRoutines.SignatureStatus status;
                if (!task.SignaturesStatus.TryGetValue(signature, out status))
                    throw new Exception("ShowInfo(): Can not find SignatureStatus for signature");

                string info_SignatureStatus;
                switch (status.Status)
                {
                    case CryptoRoutines.Status.None:
                        info_SignatureStatus = "";
                        break;
                    case CryptoRoutines.Status.Error:
                        TimeStamp timestamp = signature as TimeStamp;
                        if (timestamp == null)
                            info_SignatureStatus = String.Format(Resources.Text_SignatureVerifyError, status.ErrorMessage);
                        else
                            info_SignatureStatus = String.Format(Resources.Text_TimeStampCheckError, status.ErrorMessage);
                        break;
                    case CryptoRoutines.Status.OK:
                        info_SignatureStatus = "";
                        break;
                    default:
                        throw new NotSupportedException();

                }

                string info_CertificateStatus;
                if (status.Certificate == null)
                    info_CertificateStatus = String.Format(Resources.Text_CertificateNotFound);
                else
                    switch (status.CertificateStatus)
                    {
                        case CryptoRoutines.Status.None:
                            info_CertificateStatus = "";
                            break;
                        case CryptoRoutines.Status.Error:
                            info_CertificateStatus = String.Format(Resources.Text_CertificateCheck_Error, status.CertificateErrorMessage);
                            break;
                        case CryptoRoutines.Status.OK:
                            info_CertificateStatus = "";
                            break;
                        default:
                            throw new NotSupportedException();

                    }

                // For example, a failed signature check with a certificate that validated OK shows
                // only the verification error text.
                textBox_Info.Text = String.Format("{0}{1}", info_SignatureStatus, info_CertificateStatus);
            }
        }

        /// <summary>
        /// Handles clicks on three cells: the tree cell opens a viewer or toggles ticks, the
        /// certificate link picks or validates a certificate, and the signature link starts
        /// verification. Clicks on headers, on file rows and on tasks that are not OK are ignored.
        /// </summary>
        private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            // The cursor position is taken right away, because the tree cell's GetCellContentPart
            // uses it to tell whether the checkbox, the image or the text was clicked.
            Point ptCursor = Cursor.Position;

            DataGridViewRow Row = dataGridView.Rows[e.RowIndex];

            FileData_DeleteSign task = FindTaskForSignatureRow(Row);
            if (task.Result.State != ProceedState.OK)
                return;

            Signature signature = Row.Tag as Signature;
            if (signature == null)
                return;

            CryptoRoutines.SignatureStatus status;
            if (!task.SignaturesStatus.TryGetValue(signature, out status))
                throw new Exception("dataGridView_CellContentClick(): Can not find SignatureStatus for signature");


            TimeStamp timestamp = signature as TimeStamp;

            if (e.ColumnIndex == Column_FileSign.Index)
            {
                DataGridViewTextBoxCell_Tree cell = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;

                Control control = sender as Control;

                if (control != null)
                    if ((timestamp != null) || (status.Certificate != null))
                        if ((cell.GetCellContentPart(ptCursor) == DataGridViewTextBoxCell_Tree.CellContentPart.Text) || (cell.GetCellContentPart(ptCursor) == DataGridViewTextBoxCell_Tree.CellContentPart.Image))
                        {
                            // Releases the grid's mouse capture before opening the modal viewer.
                            control.Capture = false;

                            if (timestamp == null)
                                X509Certificate2UI.DisplayCertificate(status.Certificate, Handle);
                            else
                                CryptoRoutines.ShowTimeStampInfo(this, null, timestamp);

                            return;
                        }

                if (timestamp == null)
                    if (cell.GetCellContentPart(ptCursor) == DataGridViewTextBoxCell_Tree.CellContentPart.CheckBox)
                    {
                        // Ticking a signature calls CheckChildren so the ticked state passes down
                        // to its inner signatures.
                        if (cell.Checked)
                            cell.CheckChildren();
                        else
                        {
                            // A row cannot stay unticked while its parent signature is ticked. The
                            // search walks upward to the row whose Signature is signature.Parent,
                            // and if that row is ticked this row and its children are ticked
                            // again.
                            bool isParent = false;
                            for (int i = Row.Index; i >= 0; i--)
                            {
                                DataGridViewRow parentRow = dataGridView.Rows[i];
                                Signature parentSignature = parentRow.Tag as Signature;
                                if ((parentSignature != null) && (parentSignature == signature.Parent))
                                {
                                    DataGridViewTextBoxCell_Tree parentCell = parentRow.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
                                    if (parentCell.Checked)
                                    {
                                        isParent = true;
                                        break;
                                    }
                                }
                            }

                            if (isParent)
                            {
                                cell.Checked = true;
                                cell.CheckChildren();
                            }
                        }
                    }

                return;
            }

            if (e.ColumnIndex == Column_CertificateStatus.Index)
            {
                // When no certificate is known, the user picks one; when a certificate exists but
                // is unchecked, it is validated. The link is disabled in the Error and OK states,
                // so those states do nothing here.
                if (status.CertificateStatus == CryptoRoutines.Status.None)
                    if (status.Certificate == null)
                    {
                        List<X509IssuerSerial> issuerSerialsToSelect = new List<X509IssuerSerial>(1);
                        issuerSerialsToSelect.Add(signature.IssuerSerial);

                        X509Certificate2Collection additionalCertificates = status.Certificate == null ? new X509Certificate2Collection() : new X509Certificate2Collection(status.Certificate);
                        CertificateStore certSelectForm = new CertificateStore(CertificateStore.StoreType.FILE_STOREENUM, false, true, issuerSerialsToSelect, additionalCertificates);
                        // Only exactly one selected certificate is accepted; cancelling or
                        // selecting several leaves the row unchanged.
                        if (certSelectForm.ShowDialog() == DialogResult.OK)
                            if (certSelectForm.SelectedCertificates.Count == 1)
                            {
                                status.Certificate = certSelectForm.SelectedCertificates[0];
                                status.CertificateStatus = CryptoRoutines.Status.None;
                                status.CertificateErrorMessage = "";

                                if (checkBox_Check.Checked)
                                    GetCertificateStatus(Row);
                                else
                                    SetCertificateStatus(Row);

                                // The name cell is rebuilt after the certificate is set so that it
                                // switches to the CN and becomes a link. The old signature result
                                // is then cleared and verification runs again with the new
                                // certificate.
                                SetColumn_FileSign(Row);

                                status.Status = CryptoRoutines.Status.None;
                                status.ErrorMessage = "";
                                GetSignStatus(Row);
                            }
                    }
                    else
                        GetCertificateStatus(Row);

                return;
            }

            if (e.ColumnIndex == Column_SignStatus.Index)
            {
                // Verification starts from the link only while the status is still None; after
                // Error or OK the link is disabled.
                if (status.Certificate != null)
                    if (status.Status == CryptoRoutines.Status.None)
                        GetSignStatus(Row);

                return;
            }
        }

        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row is selected; an empty selection clears the
            // info box.
            if (dataGridView.SelectedRows.Count == 1)
                ShowInfo(dataGridView.SelectedRows[0]);
            else
                ShowInfo(null);
        }

        private void button_Check_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedRows.Count == 1)
            {
                GetCertificateStatus(dataGridView.SelectedRows[0]);
            }
        }

        private void button_CheckAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow Row in dataGridView.Rows)
            {
                if (Row.Tag is Signature)
                    GetCertificateStatus(Row);
            }

            // Every GetCertificateStatus call overwrote the info box with that row's details, so
            // the box is refreshed for the row that is actually selected.
            dataGridView_SelectionChanged(sender, e);
        }

        private void checkBox_Check_Click(object sender, EventArgs e)
        {
            // Stores the choice in the CheckCertificatesDeleteSign property of the object returned
            // by Settings.Load. The static CheckCertificates read by LoadTasks is set only on page
            // navigation.
            Settings.Load().CheckCertificatesDeleteSign = checkBox_Check.Checked;
        }

        /// <summary>
        /// Ticks every non-timestamp signature row. Only the cells change; CanGoNextPage collects
        /// the ticked rows into task data later.
        /// </summary>
        private void toolStripMenuItem_Check_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow Row in dataGridView.Rows)
            {
                Signature sign = Row.Tag as Signature;
                if ((sign != null) && !(sign is TimeStamp))
                {
                    DataGridViewTextBoxCell_Tree cell = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
                    cell.Checked = true;
                }
            }
        }

        private void toolStripMenuItem_Uncheck_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow Row in dataGridView.Rows)
            {
                Signature sign = Row.Tag as Signature;
                if ((sign != null) && !(sign is TimeStamp))
                {
                    DataGridViewTextBoxCell_Tree cell = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
                    cell.Checked = false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls: a read-only grid with single full-row selection and a context menu,
        /// the info box, the "always check" checkbox and the two buttons, and wires their click and
        /// selection events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();
            this.Column_FileSign = new DataGridViewsRoutines.DataGridViewTextBoxColumn_Tree();
            this.Column_CertificateStatus = new DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix();
            this.Column_SignStatus = new DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix();
            this.checkBox_Check = new System.Windows.Forms.CheckBox();
            this.groupBox_Info = new System.Windows.Forms.GroupBox();
            this.textBox_Info = new System.Windows.Forms.TextBox();
            this.button_CheckAll = new System.Windows.Forms.Button();
            this.button_Check = new System.Windows.Forms.Button();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            this.toolStripMenuItem_Check = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Uncheck = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.groupBox_Info.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Check,
            this.toolStripMenuItem_Uncheck});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(153, 70);
            // 
            // toolStripMenuItem_Check
            // 
            this.toolStripMenuItem_Check.Name = "toolStripMenuItem_Check";
            this.toolStripMenuItem_Check.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem_Check.Text = global::CryptoClient.Properties.Resources.Text_CheckAllSigns;
            this.toolStripMenuItem_Check.Click += new System.EventHandler(this.toolStripMenuItem_Check_Click);
            // 
            // toolStripMenuItem_Uncheck
            // 
            this.toolStripMenuItem_Uncheck.Name = "toolStripMenuItem_Uncheck";
            this.toolStripMenuItem_Uncheck.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem_Uncheck.Text = global::CryptoClient.Properties.Resources.Text_UncheckAllSigns;
            this.toolStripMenuItem_Uncheck.Click += new System.EventHandler(this.toolStripMenuItem_Uncheck_Click);
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToOrderColumns = true;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_Detached,
            this.Column_FileSign,
            this.Column_CertificateStatus,
            this.Column_SignStatus});
            this.dataGridView.ContextMenuStrip = this.contextMenuStrip;
            this.dataGridView.Location = new System.Drawing.Point(5, 5);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.LightGray;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridView.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.ShowCellErrors = false;
            this.dataGridView.ShowEditingIcon = false;
            this.dataGridView.ShowRowErrors = false;
            this.dataGridView.Size = new System.Drawing.Size(590, 260);
            this.dataGridView.TabIndex = 0;
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            this.dataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellContentClick);
            // 
            // Column_Detached
            // 
            this.Column_Detached.DefaultHeaderCellType = typeof(DataGridViewsRoutines.DataGridViewColumnHeaderCell_WithImage);
            this.Column_Detached.HeaderImage = global::CryptoClient.Properties.Resources.sc_PapaerClip;
            this.Column_Detached.HeaderText = "Column_Detached";
            this.Column_Detached.Image = global::CryptoClient.Properties.Resources.EmptyIcon;
            this.Column_Detached.MinimumWidth = 25;
            this.Column_Detached.Name = "Column_Detached";
            this.Column_Detached.ReadOnly = true;
            this.Column_Detached.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column_Detached.ToolTipText = global::CryptoClient.Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
            this.Column_Detached.Width = 25;
            // 
            // Column_FileSign
            // 
            this.Column_FileSign.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_FileSign.HeaderText = global::CryptoClient.Properties.Resources.Text_FilesAndSigns;
            this.Column_FileSign.Name = "Column_FileSign";
            this.Column_FileSign.ReadOnly = true;
            this.Column_FileSign.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column_FileSign.ToolTipText = global::CryptoClient.Properties.Resources.Text_FilesAndSigns2;
            // 
            // Column_CertificateStatus
            // 
            this.Column_CertificateStatus.ActiveLinkColor = System.Drawing.Color.Blue;
            this.Column_CertificateStatus.HeaderText = global::CryptoClient.Properties.Resources.Text_Certificate;
            this.Column_CertificateStatus.Name = "Column_CertificateStatus";
            this.Column_CertificateStatus.ReadOnly = true;
            this.Column_CertificateStatus.ToolTipText = global::CryptoClient.Properties.Resources.Text_CertificateStatus;
            this.Column_CertificateStatus.TrackVisitedState = false;
            this.Column_CertificateStatus.VisitedLinkColor = System.Drawing.Color.Blue;
            // 
            // Column_SignStatus
            // 
            this.Column_SignStatus.ActiveLinkColor = System.Drawing.Color.Blue;
            this.Column_SignStatus.HeaderText = global::CryptoClient.Properties.Resources.Text_Sign;
            this.Column_SignStatus.Name = "Column_SignStatus";
            this.Column_SignStatus.ReadOnly = true;
            this.Column_SignStatus.ToolTipText = global::CryptoClient.Properties.Resources.Text_SignStatus;
            this.Column_SignStatus.TrackVisitedState = false;
            this.Column_SignStatus.VisitedLinkColor = System.Drawing.Color.Blue;
            // 
            // checkBox_Check
            // 
            this.checkBox_Check.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBox_Check.Location = new System.Drawing.Point(5, 370);
            this.checkBox_Check.Name = "checkBox_Check";
            this.checkBox_Check.Size = new System.Drawing.Size(200, 25);
            this.checkBox_Check.TabIndex = 2;
            this.checkBox_Check.Text = global::CryptoClient.Properties.Resources.Text_AlwaysCheckCertificates;
            this.checkBox_Check.UseVisualStyleBackColor = true;
            this.checkBox_Check.Click += new System.EventHandler(this.checkBox_Check_Click);
            // 
            // groupBox_Info
            // 
            this.groupBox_Info.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_Info.Controls.Add(this.textBox_Info);
            this.groupBox_Info.Location = new System.Drawing.Point(5, 270);
            this.groupBox_Info.Name = "groupBox_Info";
            this.groupBox_Info.Size = new System.Drawing.Size(590, 90);
            this.groupBox_Info.TabIndex = 1;
            this.groupBox_Info.TabStop = false;
            this.groupBox_Info.Text = global::CryptoClient.Properties.Resources.Text_Information;
            // 
            // textBox_Info
            // 
            this.textBox_Info.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Info.Location = new System.Drawing.Point(5, 20);
            this.textBox_Info.Multiline = true;
            this.textBox_Info.Name = "textBox_Info";
            this.textBox_Info.ReadOnly = true;
            this.textBox_Info.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_Info.Size = new System.Drawing.Size(580, 65);
            this.textBox_Info.TabIndex = 0;
            // 
            // button_CheckAll
            // 
            this.button_CheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_CheckAll.Location = new System.Drawing.Point(405, 370);
            this.button_CheckAll.Name = "button_CheckAll";
            this.button_CheckAll.Size = new System.Drawing.Size(190, 23);
            this.button_CheckAll.TabIndex = 4;
            this.button_CheckAll.Text = global::CryptoClient.Properties.Resources.Text_CheckAllCertificates;
            this.button_CheckAll.UseVisualStyleBackColor = true;
            this.button_CheckAll.Click += new System.EventHandler(this.button_CheckAll_Click);
            // 
            // button_Check
            // 
            this.button_Check.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Check.Location = new System.Drawing.Point(230, 370);
            this.button_Check.Name = "button_Check";
            this.button_Check.Size = new System.Drawing.Size(170, 23);
            this.button_Check.TabIndex = 3;
            this.button_Check.Text = global::CryptoClient.Properties.Resources.Text_CheckCertificate;
            this.button_Check.UseVisualStyleBackColor = true;
            this.button_Check.Click += new System.EventHandler(this.button_Check_Click);
            // 
            // DeleteSign_Signs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button_Check);
            this.Controls.Add(this.button_CheckAll);
            this.Controls.Add(this.checkBox_Check);
            this.Controls.Add(this.groupBox_Info);
            this.Controls.Add(this.dataGridView);
            this.Name = "DeleteSign_Signs";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(600, 400);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.groupBox_Info.ResumeLayout(false);
            this.groupBox_Info.PerformLayout();
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
