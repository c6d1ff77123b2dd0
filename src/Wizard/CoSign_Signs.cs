/*
 * Wizard page of a co-signing flow that lists each task's input file and, under it, the tree of
 * signatures, countersignatures and timestamps found in that file. It lets the user tick which
 * signatures to co-sign and shows the certificate and verification state of each. LoadTasks
 * refills the grid on every Activate: it adds a file row and then, depth first through
 * LoadSignature, one row per signature, so every signature row lies below its own file row and
 * FindTaskForSignatureRow can find the owning task by walking upward. Per-signature state lives in
 * each task's SignaturesStatus dictionary; the Get* methods compute certificate and signature
 * states into it, and the matching Set* methods render that state into grid cells and refresh the
 * info box through ShowInfo. Link clicks in the grid choose a missing certificate or run pending
 * checks. CanGoNextPage copies the ticked rows into each task's CheckedSignatures and refuses to
 * continue when none is ticked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using SPS.Crypto;
using static SPS.Crypto.CMS.API;
using System.Security.Cryptography.Xml;
using SPS.UI.WinForms.CertificateStore;
using Signature = SPS.Crypto.CMS.Signature;
using TimeStamp = SPS.Crypto.CMS.TimeStamp;
using CryptoRoutines = CryptoClient.CryptoRoutines;
using DataGridViewsRoutines = CryptoClient.DataGridViewsRoutines;
using MouseRoutines = CryptoClient.MouseRoutines;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Page whose grid has four columns: a detached/attached icon, the file-or-signature tree with
    /// checkboxes, a certificate-status link and a signature-status link.
    /// </summary>
    public class CoSign_Signs : CoSignDesignerHelper
    {
        /// <summary>
        /// Sets up the designer controls, attaches the tooltip for the "always check certificates"
        /// checkbox and reshapes the bottom row of controls.
        /// </summary>
        public CoSign_Signs()
        {
            InitializeComponent();

            // The tooltip is created here rather than in InitializeComponent, so it is not tied to
            // the components container.
            ToolTip toolTip_Check = new ToolTip();

            toolTip_Check.AutoPopDelay = 4000;
            toolTip_Check.InitialDelay = 1000;
            toolTip_Check.ReshowDelay = 500;
            toolTip_Check.ShowAlways = true;
            toolTip_Check.SetToolTip(this.checkBox_Check, Properties.Resources.Text_AlwaysCheckCertificatesToolTip);

            // The single-certificate Check button is hidden, and the checkbox is widened into the
            // freed space: it starts at x=5, so a width of 395 ends at x=400, just left of the
            // Check All button at x=405.
            this.button_Check.Visible = false;
            this.checkBox_Check.Width = 395;
        }

        #region Обязательные методы для пэйджей

        /// <summary>
        /// Called each time the wizard shows this page; Back is disabled, and both Next and Finish
        /// are offered.
        /// </summary>
        public override void Activate()
        {
            Context.Wizard.PrevButton.Enabled = false;
            Context.Wizard.NextButton.Enabled = true;
            Context.Wizard.FinishButton.Enabled = true;

            // LoadTasks may validate certificates and verify every signature, so the wait cursor
            // covers the whole reload.
            using( new MouseRoutines.WaitCursor() )
            {
                LoadTasks();
            }
        }

        /// <summary>
        /// Builds the selection handed to later pages: the static CheckCertificates flag and each
        /// task's CheckedSignatures list, rebuilt from scratch out of the ticked grid rows.
        /// </summary>
        public override bool CanGoNextPage()
        {
            // Stored in a static so the next LoadTasks, on a return to this page, restores the
            // checkbox.
            FileData_CoSign.CheckCertificates = checkBox_Check.Checked;

            // Every task's list is emptied first, so rows unticked since the last pass do not
            // linger.
            foreach( FileData_CoSign fdT in Context.Tasks )
            {
                fdT.CheckedSignatures.Clear();
            }

            bool checkedSignatureFound = false;
            // File rows (Tag is a task) and timestamp rows (which never show a checkbox) are
            // skipped; plain signatures and countersignatures at any depth of the tree are
            // collected.
            foreach( DataGridViewRow row in dataGridView.Rows )
            {
                Signature signature = row.Tag as Signature;
                if( signature == null )
                    continue;
                if( signature is TimeStamp )
                    continue;

                DataGridViewsRoutines.DataGridViewTextBoxCell_Tree dataGridCell = row.Cells[Column_FileSign.Index] as DataGridViewsRoutines.DataGridViewTextBoxCell_Tree;
                if( !dataGridCell.Checked )
                    continue;

                // The owning task is the nearest file row above; for example, a countersignature
                // at row 3 under a signature at row 2 under the file at row 1 is added to that
                // file's list.
                FileData_CoSign fd_Ex = FindTaskForSignatureRow(row);
                fd_Ex.CheckedSignatures.Add(signature);

                checkedSignatureFound = true;
            }

            // At least one ticked signature over all files is required; one tick in one file is
            // enough to pass.
            if( !checkedSignatureFound )
            {
                MessageBox.Show(string.Format(Properties.Resources.CoSign_Signs_NoSigns), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Back is disabled in Activate, so this only saves the checkbox state and always blocks
        /// moving back.
        /// </summary>
        public override bool CanGoPreviousPage()
        {
            FileData_CoSign.CheckCertificates = checkBox_Check.Checked;
            return false;
        }
        #endregion

        /// <summary>
        /// Rebuilds the grid from Context.Tasks: one row per task, and for a task whose State is
        /// OK, the full signature tree below it.
        /// </summary>
        private void LoadTasks()
        {
            checkBox_Check.Checked = FileData_CoSign.CheckCertificates;
            // Check All stays disabled unless at least one task reaches the OK branch below, even
            // one whose file has no signatures.
            button_CheckAll.Enabled = false;

            // Layout is suspended while many rows are added, and resumed at the end of the method.
            dataGridView.SuspendLayout();
            dataGridView.Rows.Clear(); // loaded afresh on every activation (Back from the certificates page)

            foreach( FileData_CoSign fd in Context.Tasks )
            {
                int rowId = dataGridView.Rows.Add();
                DataGridViewRow row = dataGridView.Rows[rowId];
                row.Tag = fd;

                // A detached task shows an empty icon and an attached one shows the paper clip,
                // matching the column header image.
                row.Cells[Column_Detached.Index].Value = fd.Detached ? Properties.Resources.EmptyIcon : Properties.Resources.sc_PapaerClip;
                row.Cells[Column_Detached.Index].ToolTipText = fd.Detached ? Properties.Resources.Verify_Files_Detached_ToolTipText : Properties.Resources.Verify_Files_Attached_ToolTipText;

                // File rows have no certificate status; only signature rows fill this column.
                row.Cells[Column_CertificateStatus.Index].Value = "";
                row.Cells[Column_CertificateStatus.Index].ToolTipText = "";

                // The status link of a file row is never clickable; it only reports when the file
                // has no signatures.
                DataGridViewsRoutines.DataGridViewLinkCell_ColorFix cell = row.Cells[Column_SignStatus.Index] as DataGridViewsRoutines.DataGridViewLinkCell_ColorFix;
                cell.LinkEnabled = false;

                if( fd.Signatures.Count == 0 )
                {
                    cell.Value = Properties.Resources.Text_Absent;
                    cell.ToolTipText = Properties.Resources.Text_NoSignsInFile;
                }
                else
                {
                    cell.Value = "";
                    cell.ToolTipText = "";
                }

                // Runs after row.Tag is set, because SetColumn_FileSign decides between file and
                // signature by the Tag.
                SetColumn_FileSign(row);

                // Only an OK task gets signature rows; Abort, Error and None leave just the file
                // row, whose info text comes from fd.Result.Message in ShowInfo.
                switch( fd.Result.State )
                {
                    case ProceedState.OK:
                        DataGridViewsRoutines.DataGridViewTextBoxCell_Tree cellTree = row.Cells[Column_FileSign.Index]
                            as DataGridViewsRoutines.DataGridViewTextBoxCell_Tree;

                        // Each top-level signature row is added at the end of the grid and filled
                        // at once, and LoadSignature appends its inner signatures right after it,
                        // which keeps the subtree contiguous under its parent.
                        foreach( Signature signature in fd.Signatures )
                        {
                            int rowId2 = dataGridView.Rows.Add();
                            DataGridViewRow row2 = dataGridView.Rows[rowId2];

                            // The Tag must be set before LoadSignature, which reads it and uses
                            // the row's index to find the task.
                            row2.Tag = signature;

                            LoadSignature(row2);
                            cellTree.AddChild(row2);
                        }
                        button_CheckAll.Enabled = true;
                        break;
                    case ProceedState.Abort:
                        break;
                    case ProceedState.Error:
                        break;
                    case ProceedState.None:
                        break;
                    default:
                        throw new NotSupportedException(Properties.Resources.NotSupportedProceedState);
                }
            }

            dataGridView.ResumeLayout();
        }

        /// <summary>
        /// Fills one signature row: finds its certificate once, sets the label, computes or shows
        /// statuses, then recurses into the inner signatures as tree children.
        /// </summary>
        private void LoadSignature(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;
            if( signature == null )
                throw new Exception("LoadSignature(): signature == null");

            // Throws if the task has no SignatureStatus entry for this signature; every row of an
            // OK task is expected to have one.
            FileData_CoSign fd = FindTaskForSignatureRow(Row);
            CryptoRoutines.SignatureStatus status;
            // Changes made below go to the status object taken from the dictionary and are never
            // written back, so they persist only through that object.
            if( !fd.SignaturesStatus.TryGetValue(signature, out status) )
                throw new Exception("LoadSignature(): Can not find SignatureStatus for signature");

            TimeStamp timeStamp = signature as TimeStamp;

            // A certificate found on an earlier activation is kept, together with its checked
            // state; only a missing one is looked up again.
            if( status.Certificate == null )
            {
                if( timeStamp == null )
                {
                    // A plain signature or countersignature is looked up by issuer and serial
                    // among the file's certificates, with the AddressBook and My store names also
                    // passed.
                    status.Certificate = CryptoRoutines.FindCertificate(signature.IssuerSerial
                        , fd.Certificates
                        , StoreName.AddressBook, StoreName.My
                        );
                }
                else
                {
                    if( timeStamp.TSACertificate == null )
                    {
                        // A timestamp without its own TSA certificate is searched in a copy of the
                        // file's certificates extended with those carried in the timestamp, so
                        // fd.Certificates itself stays unchanged.
                        X509Certificate2Collection certs = new X509Certificate2Collection(fd.Certificates);
                        if( timeStamp.Certificates != null )
                        {
                            certs.AddRange(timeStamp.Certificates);
                        }

                        status.Certificate = CryptoRoutines.FindCertificate(signature.IssuerSerial
                            , certs
                            , StoreName.AddressBook, StoreName.My
                            );
                    }
                    else
                    {
                        // An embedded TSA certificate is used directly, but only if its issuer and
                        // serial match the timestamp's; otherwise the whole load throws.
                        if( !CryptoRoutines.CompareIssuerSerials(timeStamp.TSACertificate, signature.IssuerSerial) )
                            throw new Exception("LoadSignature(): CompareIssuerSerials( timestamp.Certificate, signature.IssuerSerial ) == false");

                        status.Certificate = timeStamp.TSACertificate;
                    }
                }
                // A certificate just resolved has not been validated yet, so its state starts at
                // None with no message.
                status.CertificateStatus = CryptoRoutines.Status.None;
                status.CertificateErrorMessage = "";
            }

            // Signature rows never show the detached or attached icon; that column applies to file
            // rows only.
            Row.Cells[Column_Detached.Index].Value = Properties.Resources.EmptyIcon;
            Row.Cells[Column_Detached.Index].ToolTipText = "";

            SetColumn_FileSign(Row);

            {
                // With the checkbox on, certificates are validated while loading; otherwise the
                // cell offers a Check link and validation waits for a click.
                if( checkBox_Check.Checked )
                {
                    GetCertificateStatus(Row);
                }
                else
                {
                    SetCertificateStatus(Row);
                }
                // The signature itself is verified on every load whenever a certificate is known;
                // without one it shows a dash.
                GetSignStatus(Row);
            }

            DataGridViewsRoutines.DataGridViewTextBoxCell_Tree cellTree = Row.Cells[Column_FileSign.Index]
                            as DataGridViewsRoutines.DataGridViewTextBoxCell_Tree;

            // Inner signatures, such as countersignatures and timestamps, become child rows,
            // appended right after this row and its earlier children.
            foreach( Signature innerSignature in signature.InnerSignatures )
            {
                int rowId2 = dataGridView.Rows.Add();
                DataGridViewRow row2 = dataGridView.Rows[rowId2];

                row2.Tag = innerSignature;

                LoadSignature(row2);
                cellTree.AddChild(row2);
            }
        }

        /// <summary>
        /// Sets the tree cell of a row: file rows show the input path; signature rows get an icon,
        /// a label, and a checkbox and link chosen by signature.Kind.
        /// </summary>
        private void SetColumn_FileSign(DataGridViewRow Row)
        {
            if( Row == null )
                throw new ArgumentNullException("SetColumn_FileSign(): Row == null");

            DataGridViewsRoutines.DataGridViewTextBoxCell_Tree cell = Row.Cells[Column_FileSign.Index] as DataGridViewsRoutines.DataGridViewTextBoxCell_Tree;
            if( cell == null )
                throw new Exception("SetColumn_FileSign(): cell == null");

            // A row whose Tag is neither a task nor a signature throws, as does a signature row
            // whose task has no status entry for it.
            FileData_CoSign fd = Row.Tag as FileData_CoSign;
            if( fd == null )
            {
                Signature signature = Row.Tag as Signature;
                if( signature == null )
                    throw new Exception("SetColumn_FileSign(): task == null && signature == null");

                fd = FindTaskForSignatureRow(Row);
                CryptoRoutines.SignatureStatus status;
                if( !fd.SignaturesStatus.TryGetValue(signature, out status) )
                    throw new Exception("SetColumn_FileSign(): Can not find SignatureStatus for signature");

                TimeStamp timeStamp = signature as TimeStamp;
                // A Kind with no bits set above the lowest eight is treated as a plain signature;
                // this test runs first, before the timestamp and countersignature bit tests.
                if( (signature.Kind & 0xFFFFFF00) == 0 )
                {//Signature
                    if( timeStamp != null )
                    {
                        throw new Exception("SetColumn_FileSign(): signature.Kind is Signarure but timestamp != null");
                    }

                    cell.ShowCheckBox = true;
                    // The tick is restored from the CheckedSignatures saved by CanGoNextPage,
                    // matching by ID, so going Back and returning keeps the user's choices.
                    cell.Checked = IsCheckedSignature(signature);
                    // The link opens the certificate viewer, so it is active only when a
                    // certificate is known.
                    cell.Link = (status.Certificate != null);
                    cell.ShowImage = true;
                    cell.Image = Properties.Resources.Signature;
                    // Without a certificate, the label shows the quoted issuer name followed by
                    // the serial; with one, it shows the CN component of the subject.
                    cell.Value = (status.Certificate == null ) ? string.Format("\"{0}\" - {1}", signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber)
                                                                : Helper.GetNameComponent(status.Certificate.Subject, "CN");
                    cell.ToolTipText = string.Format(Properties.Resources.Text_Sign2, cell.Value);

                    return;
                }

                if( (signature.Kind & CryptProvider.MessageType.TimeStamp) == CryptProvider.MessageType.TimeStamp )
                {//TimeStamp
                    if( timeStamp == null )
                    {
                        throw new Exception("SetColumn_FileSign(): signature.Kind is TimeStamp but timestamp == null");
                    }

                    // Timestamps cannot be co-signed, so they get no checkbox, and CanGoNextPage
                    // and the context menu skip them too.
                    cell.ShowCheckBox = false;

                    // The link is always on, because clicking a timestamp shows its own details
                    // even when no certificate is known.
                    cell.Link = true;
                    cell.ShowImage = true;
                    // The label starts with the timestamp time in day.month.year
                    // hours:minutes:seconds form, then the CN, or the quoted issuer name and
                    // serial when no certificate is known.
                    cell.Value = (status.Certificate == null ) ? string.Format("{0} - \"{1}\" - {2}", timeStamp.Time.ToString("dd.MM.yyyy HH:mm:ss"), signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber)
                                                                : string.Format("{0} - \"{1}\"", timeStamp.Time.ToString("dd.MM.yyyy HH:mm:ss"), Helper.GetNameComponent(status.Certificate.Subject, "CN"));
                    // The subtypes are tried in order (message, signature, CAdES), so the first
                    // matching bit group picks the icon and tooltip; a Kind matching none of them
                    // throws.
                    if( (signature.Kind & CryptProvider.MessageType.TimeStampMessage) == CryptProvider.MessageType.TimeStampMessage )
                    {//MessageTimeStamp
                        cell.Image = Properties.Resources.MessageTimeStamp;
                        cell.ToolTipText = string.Format(Properties.Resources.Text_MessageTimeStamp, cell.Value);
                    }
                    else if( (signature.Kind & CryptProvider.MessageType.TimeStampSignature) == CryptProvider.MessageType.TimeStampSignature )
                    {//SignatureTimeStamp
                        cell.Image = Properties.Resources.SignatureTimeStamp;
                        cell.ToolTipText = string.Format(Properties.Resources.Text_SignatureTimeStamp, cell.Value);
                    }
                    else if( (signature.Kind & CryptProvider.MessageType.TimeStampCAdESSignature) == CryptProvider.MessageType.TimeStampCAdESSignature )
                    {//CAdESTimeStamp
                        cell.Image = Properties.Resources.CAdESTimeStamp;
                        cell.ToolTipText = string.Format(Properties.Resources.Text_CAdESTimeStamp, cell.Value);
                    }
                    else
                    {
                        throw new NotSupportedException("SetColumn_FileSign(): Not supported signature.Kind");
                    }

                    return;
                }

                // A countersignature is shown like a plain signature, with a checkbox, saved tick
                // state and certificate link, but with its own icon and tooltip.
                if( (signature.Kind & CryptProvider.MessageType.CounterSignature) == CryptProvider.MessageType.CounterSignature )
                {//CounterSignature
                    if( timeStamp != null )
                    {
                        throw new Exception("SetColumn_FileSign(): signature.Kind is CounterSignarure but timestamp != null");
                    }

                    cell.ShowCheckBox = true;
                    cell.Checked = IsCheckedSignature(signature);

                    cell.Link = (status.Certificate != null);
                    cell.ShowImage = true;
                    cell.Image = Properties.Resources.CounterSignature;
                    cell.Value = ( status.Certificate == null ) ? string.Format("\"{0}\" - {1}", signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber)
                                                                : Helper.GetNameComponent(status.Certificate.Subject, "CN");
                    cell.ToolTipText = string.Format(Properties.Resources.Text_CounterSignature, cell.Value);

                    return;
                }

                // Any Kind outside the three groups makes the row unusable, so loading stops with
                // an exception.
                throw new NotSupportedException("SetColumn_FileSign(): Not supported signature.Kind");
            }else
            {
                cell.ShowCheckBox = false;
                cell.Value = fd.InputFile;
                cell.ToolTipText = fd.InputFile;
            }
        }

        /// <summary>
        /// Tells whether a signature with the same ID is in the CheckedSignatures of any task, not
        /// only the task that owns the row.
        /// </summary>
        private bool IsCheckedSignature(SPS.Crypto.CMS.Signature Signature)
        {
            foreach( FileData_CoSign fdT in Context.Tasks )
            {
                foreach( SPS.Crypto.CMS.Signature sig in fdT.CheckedSignatures )
                {
                    if( sig.ID == Signature.ID )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks up from the row to the nearest row tagged with a task; this depends on LoadTasks
        /// placing each file row above its whole signature subtree, and it throws if no such row
        /// exists above.
        /// </summary>
        private FileData_CoSign FindTaskForSignatureRow(DataGridViewRow Row)
        {
            int pp = Row.Index;
            while( pp >= 0 )
            {
                FileData_CoSign fd = dataGridView.Rows[pp].Tag as FileData_CoSign;
                if( fd != null )
                {
                    return fd;
                }
                pp--;
            }
            throw new Exception("FindTaskForSignatureRow(): can not find task");
        }

        /// <summary>
        /// Renders the certificate-status cell from the stored status without running any check,
        /// then refreshes the info box for this row.
        /// </summary>
        private void SetCertificateStatus(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;
            FileData_CoSign fd = FindTaskForSignatureRow(Row);
            CryptoRoutines.SignatureStatus status;
            if( !fd.SignaturesStatus.TryGetValue(signature, out status) )
                throw new Exception("SetCertificateStatus(): Can not find SignatureStatus for signature");

            DataGridViewsRoutines.DataGridViewLinkCell_ColorFix cell = Row.Cells[Column_CertificateStatus.Index] as DataGridViewsRoutines.DataGridViewLinkCell_ColorFix;

            // With no certificate, the link opens the certificate picker in
            // dataGridView_CellContentClick.
            if( status.Certificate == null )
            {
                cell.Value = Properties.Resources.Text_ChooseCertificate;
                cell.ToolTipText = Properties.Resources.Text_ChooseCertificate;
                cell.LinkEnabled = true;
            }
            else
            {
                switch( status.CertificateStatus )
                {
                    // None means a certificate is known but not yet validated, so the link offers
                    // the check.
                    case CryptoRoutines.Status.None:
                        cell.Value = Properties.Resources.Text_Check;
                        cell.ToolTipText = Properties.Resources.Text_Check;
                        cell.LinkEnabled = true;
                        break;
                    case CryptoRoutines.Status.OK:
                        cell.Value = Properties.Resources.Text_Valid;
                        cell.ToolTipText = Properties.Resources.Text_Valid;
                        cell.LinkEnabled = false;
                        // OK restores the grid's default colors, clearing red left on this cell by
                        // an earlier Error.
                        cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
                        cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
                        break;
                    case CryptoRoutines.Status.Error:
                        cell.Value = Properties.Resources.Text_Error;
                        cell.ToolTipText = Properties.Resources.Text_Error;
                        cell.LinkEnabled = false;
                        cell.Style.ForeColor = Color.Red;
                        cell.Style.SelectionForeColor = Color.Red;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            // ShowInfo writes the info box for this row even if another row is selected, so
            // callers that walk many rows restore the selection's text afterwards.
            ShowInfo(Row);
        }

        /// <summary>
        /// Validates the row's certificate into the stored status and then renders it; file rows
        /// are ignored quietly, and a row without a certificate only gets its cell re-rendered.
        /// </summary>
        private void GetCertificateStatus(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;
            if( signature == null )
                return;

            FileData_CoSign fd = FindTaskForSignatureRow(Row);
            CryptoRoutines.SignatureStatus status;
            if( !fd.SignaturesStatus.TryGetValue(signature, out status) )
                throw new Exception("GetCertificateStatus(): Can not find SignatureStatus for signature");

            if( status.Certificate != null )
            {
                TimeStamp timeStamp = signature as TimeStamp;

                if( timeStamp == null )
                {
                    string ErrorMessage;
                    // A signer certificate is validated with the file's certificates passed along;
                    // on failure, the returned message is kept for ShowInfo.
                    if( CryptoRoutines.ValidateCertificate(status.Certificate, fd.Certificates, out ErrorMessage) )
                    {
                        status.CertificateStatus = CryptoRoutines.Status.OK;
                    }
                    else
                    {
                        status.CertificateStatus = CryptoRoutines.Status.Error;
                        status.CertificateErrorMessage = ErrorMessage;
                    }
                }
                else
                {
                    // For a timestamp, the returned text is the error itself, and a null or empty
                    // result counts as OK.
                    status.CertificateErrorMessage = CryptoRoutines.VerifyTimeStampCertificate(timeStamp, status.Certificate);
                    if( string.IsNullOrEmpty(status.CertificateErrorMessage) )
                    {
                        status.CertificateStatus = CryptoRoutines.Status.OK;
                    }
                    else
                    {
                        status.CertificateStatus = CryptoRoutines.Status.Error;
                    }
                }
            }

            SetCertificateStatus(Row);
        }

        /// <summary>
        /// Renders the signature-status cell from the stored status without verifying anything,
        /// then refreshes the info box for this row.
        /// </summary>
        private void SetSignStatus(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;
            FileData_CoSign fd = FindTaskForSignatureRow(Row);
            CryptoRoutines.SignatureStatus status;
            if( !fd.SignaturesStatus.TryGetValue(signature, out status) )
                throw new Exception("SetSignStatus(): Can not find SignatureStatus for signature");

            DataGridViewsRoutines.DataGridViewLinkCell_ColorFix cell = Row.Cells[Column_SignStatus.Index] as DataGridViewsRoutines.DataGridViewLinkCell_ColorFix;

            // A signature cannot be verified without a certificate, so the cell shows a dash with
            // default colors and no link.
            if( status.Certificate == null )
            {
                cell.Value = Properties.Resources.Dash;
                cell.ToolTipText = Properties.Resources.Dash;
                cell.LinkEnabled = false;

                cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
                cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
            }
            else
            {
                switch( status.Status )
                {
                    // None means not yet verified; the link lets a click in
                    // dataGridView_CellContentClick run GetSignStatus.
                    case CryptoRoutines.Status.None:
                        cell.Value = Properties.Resources.Text_Check;
                        cell.ToolTipText = Properties.Resources.Text_Check;
                        cell.LinkEnabled = true;
                        break;
                    case CryptoRoutines.Status.OK:
                        cell.Value = Properties.Resources.Text_SignOK;
                        cell.ToolTipText = Properties.Resources.Text_SignOK;
                        cell.LinkEnabled = false;
                        cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
                        cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
                        break;
                    case CryptoRoutines.Status.Error:
                        cell.Value = Properties.Resources.Text_Error;
                        cell.ToolTipText = Properties.Resources.Text_Error;
                        cell.LinkEnabled = false;
                        cell.Style.ForeColor = Color.Red;
                        cell.Style.SelectionForeColor = Color.Red;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            ShowInfo(Row);
        }

        /// <summary>
        /// Verifies the signature with its known certificate, stores OK or Error with the message,
        /// then renders the cell; without a certificate the stored state is left as it is.
        /// </summary>
        private void GetSignStatus(DataGridViewRow Row)
        {
            Signature signature = Row.Tag as Signature;
            FileData_CoSign fd = FindTaskForSignatureRow(Row);
            CryptoRoutines.SignatureStatus status;
            if( !fd.SignaturesStatus.TryGetValue(signature, out status) )
                throw new Exception("GetSignStatus(): Can not find SignatureStatus for signature");

            if( status.Certificate != null )
            {
                TimeStamp timeStamp = signature as TimeStamp;

                if( timeStamp == null )
                {
                    try
                    {
                        // A plain signature or countersignature is verified against the task's
                        // message handle; any exception it throws marks the row as Error with the
                        // exception text.
                        SPS.Crypto.CMS.VerifySignature(fd.HCRYPTMSG, signature, status.Certificate);
                        status.Status = CryptoRoutines.Status.OK;
                        status.ErrorMessage = "";
                    }
                    catch( Exception ex )
                    {
                        status.Status = CryptoRoutines.Status.Error;
                        status.ErrorMessage = ex.Message;
                    }
                }
                else
                {
                    // A timestamp is checked by a call that returns its failure as an exception
                    // object instead of throwing it; null means success.
                    Exception exception = CryptoRoutines.VerifyTimeStamp(timeStamp, status.Certificate);
                    if( exception == null )
                    {
                        status.Status = CryptoRoutines.Status.OK;
                        status.ErrorMessage = "";
                    }
                    else
                    {
                        status.Status = CryptoRoutines.Status.Error;
                        status.ErrorMessage = exception.Message;
                    }
                }
            }

            SetSignStatus(Row);
        }

        /// <summary>
        /// Fills the info box: for a file row, the task's outcome text; for a signature row, the
        /// signature error followed by the certificate error, each part empty when it has nothing
        /// to report.
        /// </summary>
        private void ShowInfo(DataGridViewRow Row)
        {
            if( Row == null || Row.Tag == null ) // a row just added has no Tag yet
            {
                textBox_Info.Text = "";
                return;
            }

            FileData_CoSign fd = FindTaskForSignatureRow(Row);
            Signature signature = Row.Tag as Signature;
            // For a file row, a non-OK task shows its result message, and an OK task shows the
            // no-signatures text only when the file has none.
            if( signature == null )
            {
                switch( fd.Result.State )
                {
                    case ProceedState.Abort:
                    case ProceedState.Error:
                    case ProceedState.None:
                        textBox_Info.Text = fd.Result.Message;
                        break;
                    case ProceedState.OK:
                        {
                            if( fd.Signatures.Count == 0 )
                            {
                                textBox_Info.Text = Properties.Resources.Text_NoSignsInFile;
                            }
                            else
                            {
                                textBox_Info.Text = "";
                            }
                        }
                        break;
                    default:
                        throw new NotSupportedException(Properties.Resources.NotSupportedProceedState);
                }
                return;
            }

            CryptoRoutines.SignatureStatus status;
            if( !fd.SignaturesStatus.TryGetValue(signature, out status) )
                throw new Exception("ShowInfo(): Can not find SignatureStatus for signature");

            string info_SignatureStatus;
            // Only an Error state adds text, worded for a signature or for a timestamp; for
            // example, Error with message m and a certificate in state OK shows just the signature
            // error built from m.
            switch( status.Status )
            {
                case CryptoRoutines.Status.None:
                    info_SignatureStatus = "";
                    break;
                case CryptoRoutines.Status.Error:
                    TimeStamp timeStamp = signature as TimeStamp;
                    if( timeStamp == null )
                    {
                        info_SignatureStatus = string.Format(Properties.Resources.Text_SignatureVerifyError, status.ErrorMessage);
                    }
                    else
                    {
                        info_SignatureStatus = string.Format(Properties.Resources.Text_TimeStampCheckError, status.ErrorMessage);
                    }
                    break;
                case CryptoRoutines.Status.OK:
                    info_SignatureStatus = "";
                    break;
                default:
                    throw new NotSupportedException();
            }

            string info_CertificateStatus;
            // A missing certificate always adds the not-found text, whatever the signature state
            // is.
            if( status.Certificate == null ) {
                info_CertificateStatus = string.Format(Properties.Resources.Text_CertificateNotFound);
            }
            else {
                switch( status.CertificateStatus ) {
                    case CryptoRoutines.Status.None:
                        info_CertificateStatus = "";
                        break;
                    case CryptoRoutines.Status.Error:
                        info_CertificateStatus = string.Format(Properties.Resources.Text_CertificateCheck_Error, status.CertificateErrorMessage);
                        break;
                    case CryptoRoutines.Status.OK:
                        info_CertificateStatus = "";
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            this.textBox_Info.Text = string.Format("{0}{1}", info_SignatureStatus, info_CertificateStatus);
        }

        /// <summary>
        /// Handles link and tree-cell clicks; it ignores header clicks, rows of tasks that did not
        /// load, and file rows, then acts by column.
        /// </summary>
        private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if( e.RowIndex < 0 )
                return;

            // The cursor position is read once, for the tree cell's hit test below.
            Point point = Cursor.Position;
            DataGridViewRow row = dataGridView.Rows[e.RowIndex];

            FileData_CoSign fd = FindTaskForSignatureRow(row);
            if( fd.Result.State != ProceedState.OK )
            {
                return;
            }

            Signature signature = row.Tag as Signature;
            if( signature == null )
            {
                return;
            }

            CryptoRoutines.SignatureStatus status;
            if( !fd.SignaturesStatus.TryGetValue(signature, out status) )
                throw new Exception("dataGridView_CellContentClick(): Can not find SignatureStatus for signature");

            TimeStamp timeStamp = signature as TimeStamp;

            if( e.ColumnIndex == Column_FileSign.Index )
            {
                DataGridViewsRoutines.DataGridViewTextBoxCell_Tree cell = row.Cells[Column_FileSign.Index] as DataGridViewsRoutines.DataGridViewTextBoxCell_Tree;
                Control control = sender as Control;
                if( control != null )
                {
                    // A tree click opens something only when there is a certificate to show or the
                    // row is a timestamp, which matches where SetColumn_FileSign turns the link
                    // on.
                    if( (timeStamp != null) || (status.Certificate != null) )
                    {
                        // Only clicks on the label text or the icon count, so other parts of the
                        // tree cell keep their own behavior.
                        if( cell.GetCellContentPart(point) == DataGridViewsRoutines.DataGridViewTextBoxCell_Tree.CellContentPart.Text
                         || cell.GetCellContentPart(point) == DataGridViewsRoutines.DataGridViewTextBoxCell_Tree.CellContentPart.Image
                        )
                        {
                            // The grid's mouse capture is released before a modal window opens
                            // over it.
                            control.Capture = false;
                            if( timeStamp == null )
                            {
                                X509Certificate2UI.DisplayCertificate(status.Certificate, this.Handle);
                            }
                            else
                            {
                                CryptoRoutines.ShowTimeStampInfo(this, null, timeStamp);
                            }
                        }
                    }
                }
            }
            else if( e.ColumnIndex == Column_CertificateStatus.Index )
            {
                // Only the None state has an active link in this column, so clicks on Valid or
                // Error cells do nothing.
                if( status.CertificateStatus == CryptoRoutines.Status.None )
                {
                    if( status.Certificate == null )
                    {
                        // The picker is filtered to the signature's issuer and serial; with no
                        // certificate known, the initial selection is empty.
                        List<X509IssuerSerial> issuerSerials = new List<X509IssuerSerial>(1);
                        issuerSerials.Add(signature.IssuerSerial);

                        X509Certificate2Collection initialSelection;
                        if( status.Certificate == null )
                        {
                            initialSelection = new X509Certificate2Collection();
                        }
                        else
                        {
                            initialSelection = new X509Certificate2Collection(status.Certificate);
                        }

                        CertificateStore.StoreType stores = CertificateStore.StoreType.SearchInTasks
                                                           | CertificateStore.StoreType.SearchInAllStores;
                        CertificateStore frm = new CertificateStore(stores, false, true, issuerSerials, initialSelection);
                        // A certificate is taken only when the dialog returns OK with exactly one
                        // selection; otherwise the row stays as it was.
                        if( frm.ShowDialog() == DialogResult.OK && frm.SelectedCertificates.Count == 1 )
                        {
                            // A newly chosen certificate resets both the certificate and signature
                            // states, and then the cells are redone in order: certificate status,
                            // label and link, and a fresh signature verification.
                            status.Certificate = frm.SelectedCertificates[0];
                            status.CertificateStatus = CryptoRoutines.Status.None;
                            status.CertificateErrorMessage = "";

                            if( checkBox_Check.Checked )
                            {
                                GetCertificateStatus(row);
                            }
                            else
                            {
                                SetCertificateStatus(row);
                            }

                            SetColumn_FileSign(row);

                            status.Status = CryptoRoutines.Status.None;
                            status.ErrorMessage = "";
                            GetSignStatus(row);
                        }
                        // The dialog is disposed whether or not a certificate was chosen.
                        frm.Dispose();
                    }
                    else {
                        // A certificate is known but unchecked, which is the Check link, so it is
                        // validated now.
                        GetCertificateStatus(row);
                    }
                }
            }
            else if( e.ColumnIndex == Column_SignStatus.Index )
            {
                // Verification runs only for the Check link state; Dash, OK and Error cells ignore
                // the click.
                if( (status.Certificate != null) && (status.Status == CryptoRoutines.Status.None) ) {
                    GetSignStatus(row);
                }
            }
        }

        /// <summary>
        /// MultiSelect is off, so at most one row is selected; with none, the info box is cleared.
        /// </summary>
        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            if( dataGridView.SelectedRows.Count == 1 ) {
                ShowInfo(dataGridView.SelectedRows[0]);
            }
            else {
                ShowInfo(null);
            }
        }

        /// <summary>
        /// Handler of the button hidden in the constructor; it validates only the selected row.
        /// </summary>
        private void button_Check_Click(object sender, EventArgs e)
        {
            if( dataGridView.SelectedRows.Count == 1 ) {
                GetCertificateStatus(dataGridView.SelectedRows[0]);
            }
        }

        /// <summary>
        /// Validates the certificate of every signature row in all files, even when the checkbox is
        /// off.
        /// </summary>
        private void button_CheckAll_Click(object sender, EventArgs e)
        {
            foreach( DataGridViewRow row in dataGridView.Rows ) {
                Signature signature = row.Tag as Signature;
                if( signature != null ) {
                    GetCertificateStatus(row);
                }
            }

            // Each GetCertificateStatus left the info box showing the last row processed, so it is
            // refreshed for the actual selection.
            dataGridView_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Stores the checkbox state in the CheckCertificatesCoSign setting; rows already shown
        /// keep their statuses until they are loaded or checked again.
        /// </summary>
        private void checkBox_Check_Click(object sender, EventArgs e)
        {
            Settings.Load().CheckCertificatesCoSign = checkBox_Check.Checked;
        }

        /// <summary>
        /// Ticks every plain signature and countersignature in all files; the ticks reach
        /// CheckedSignatures only when CanGoNextPage runs.
        /// </summary>
        private void toolStripMenuItem_Check_Click(object sender, EventArgs e)
        {
            foreach( DataGridViewRow row in dataGridView.Rows )
            {
                Signature signature = row.Tag as SPS.Crypto.CMS.Signature;
                if( signature == null )
                    continue;
                if( signature is SPS.Crypto.CMS.TimeStamp )
                    continue;

                DataGridViewsRoutines.DataGridViewTextBoxCell_Tree cell = row.Cells[Column_FileSign.Index] as DataGridViewsRoutines.DataGridViewTextBoxCell_Tree;
                cell.Checked = true;
            }
        }

        /// <summary>
        /// Clears the tick of every plain signature and countersignature in all files; timestamps
        /// and file rows have no checkbox and are skipped.
        /// </summary>
        private void toolStripMenuItem_Uncheck_Click(object sender, EventArgs e)
        {
            foreach( DataGridViewRow row in dataGridView.Rows )
            {
                Signature signature = row.Tag as SPS.Crypto.CMS.Signature;
                if( signature == null )
                    continue;
                if( signature is SPS.Crypto.CMS.TimeStamp )
                    continue;

                DataGridViewsRoutines.DataGridViewTextBoxCell_Tree cell = row.Cells[Column_FileSign.Index] as DataGridViewsRoutines.DataGridViewTextBoxCell_Tree;
                cell.Checked = false;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// InitializeComponent does not assign this container, so it stays null and Dispose skips
        /// it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only on an explicit dispose, not during
            // finalization.
            if( disposing && (components != null) ) {
                components.Dispose();
            }

            // The base class releases the child controls, including the grid and the context menu
            // strip.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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
            this.toolStripMenuItem_Check.Text = Properties.Resources.Text_CheckAllSigns;
            this.toolStripMenuItem_Check.Click += new System.EventHandler(this.toolStripMenuItem_Check_Click);
            // 
            // toolStripMenuItem_Uncheck
            // 
            this.toolStripMenuItem_Uncheck.Name = "toolStripMenuItem_Uncheck";
            this.toolStripMenuItem_Uncheck.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem_Uncheck.Text = Properties.Resources.Text_UncheckAllSigns;
            this.toolStripMenuItem_Uncheck.Click += new System.EventHandler(this.toolStripMenuItem_Uncheck_Click);
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToOrderColumns = true;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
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
            this.Column_Detached.HeaderImage = Properties.Resources.sc_PapaerClip;
            this.Column_Detached.HeaderText = "Column_Detached";
            this.Column_Detached.Image = global::CryptoClient.Properties.Resources.EmptyIcon;
            this.Column_Detached.MinimumWidth = 25;
            this.Column_Detached.Name = "Column_Detached";
            this.Column_Detached.ReadOnly = true;
            this.Column_Detached.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column_Detached.ToolTipText = Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
            this.Column_Detached.Width = 25;
            // 
            // Column_FileSign
            // 
            this.Column_FileSign.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_FileSign.HeaderText = Properties.Resources.Text_FilesAndSigns;
            this.Column_FileSign.Name = "Column_FileSign";
            this.Column_FileSign.ReadOnly = true;
            this.Column_FileSign.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column_FileSign.ToolTipText = Properties.Resources.Text_FilesAndSigns2;
            // 
            // Column_CertificateStatus
            // 
            this.Column_CertificateStatus.ActiveLinkColor = System.Drawing.Color.Blue;
            this.Column_CertificateStatus.HeaderText = Properties.Resources.Text_Certificate;
            this.Column_CertificateStatus.Name = "Column_CertificateStatus";
            this.Column_CertificateStatus.ReadOnly = true;
            this.Column_CertificateStatus.ToolTipText = Properties.Resources.Text_CertificateStatus;
            this.Column_CertificateStatus.TrackVisitedState = false;
            this.Column_CertificateStatus.VisitedLinkColor = System.Drawing.Color.Blue;
            // 
            // Column_SignStatus
            // 
            this.Column_SignStatus.ActiveLinkColor = System.Drawing.Color.Blue;
            this.Column_SignStatus.HeaderText = Properties.Resources.Text_Sign;
            this.Column_SignStatus.Name = "Column_SignStatus";
            this.Column_SignStatus.ReadOnly = true;
            this.Column_SignStatus.ToolTipText = Properties.Resources.Text_SignStatus;
            this.Column_SignStatus.TrackVisitedState = false;
            this.Column_SignStatus.VisitedLinkColor = System.Drawing.Color.Blue;
            // 
            // checkBox_Check
            // 
            this.checkBox_Check.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBox_Check.Location = new System.Drawing.Point(5, 370);
            this.checkBox_Check.Name = "checkBox_Check";
            this.checkBox_Check.Size = new System.Drawing.Size(200, 25);
            this.checkBox_Check.TabIndex = 2;
            this.checkBox_Check.Text = Properties.Resources.Text_AlwaysCheckCertificates;
            this.checkBox_Check.UseVisualStyleBackColor = true;
            this.checkBox_Check.Click += new System.EventHandler(this.checkBox_Check_Click);
            // 
            // groupBox_Info
            // 
            this.groupBox_Info.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_Info.Controls.Add(this.textBox_Info);
            this.groupBox_Info.Location = new System.Drawing.Point(5, 270);
            this.groupBox_Info.Name = "groupBox_Info";
            this.groupBox_Info.Size = new System.Drawing.Size(590, 90);
            this.groupBox_Info.TabIndex = 1;
            this.groupBox_Info.TabStop = false;
            this.groupBox_Info.Text = Properties.Resources.Text_Information;
            // 
            // textBox_Info
            // 
            this.textBox_Info.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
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
            this.button_CheckAll.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_CheckAll.Location = new System.Drawing.Point(405, 370);
            this.button_CheckAll.Name = "button_CheckAll";
            this.button_CheckAll.Size = new System.Drawing.Size(190, 23);
            this.button_CheckAll.TabIndex = 4;
            this.button_CheckAll.Text = Properties.Resources.Text_CheckAllCertificates;
            this.button_CheckAll.UseVisualStyleBackColor = true;
            this.button_CheckAll.Click += new System.EventHandler(this.button_CheckAll_Click);
            // 
            // button_Check
            // 
            this.button_Check.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Check.Location = new System.Drawing.Point(230, 370);
            this.button_Check.Name = "button_Check";
            this.button_Check.Size = new System.Drawing.Size(170, 23);
            this.button_Check.TabIndex = 3;
            this.button_Check.Text = Properties.Resources.Text_CheckCertificate;
            this.button_Check.UseVisualStyleBackColor = true;
            this.button_Check.Click += new System.EventHandler(this.button_Check_Click);
            // 
            // CoSign_Signs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button_Check);
            this.Controls.Add(this.button_CheckAll);
            this.Controls.Add(this.checkBox_Check);
            this.Controls.Add(this.groupBox_Info);
            this.Controls.Add(this.dataGridView);
            this.Name = "CoSign_Signs";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(600, 400);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.groupBox_Info.ResumeLayout(false);
            this.groupBox_Info.PerformLayout();
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Holds, one after another, each file row followed by its signature tree; each row's Tag
        /// is either a task or a signature.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.GroupBox groupBox_Info;
        /// <summary>
        /// Read-only multiline box written only by ShowInfo.
        /// </summary>
        private System.Windows.Forms.TextBox textBox_Info;
        /// <summary>
        /// Mirrors the static CheckCertificates flag and decides whether certificates are validated
        /// automatically while loading and after a certificate is picked.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox_Check;
        /// <summary>
        /// Enabled in LoadTasks only when some task loaded with State OK.
        /// </summary>
        private System.Windows.Forms.Button button_CheckAll;
        private DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached;
        /// <summary>
        /// Tree column whose cells hold the checkbox, icon, link and child rows used throughout the
        /// page.
        /// </summary>
        private DataGridViewsRoutines.DataGridViewTextBoxColumn_Tree Column_FileSign;
        /// <summary>
        /// Link column showing the state of the signer certificate, or the prompt to pick one.
        /// </summary>
        private DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix Column_CertificateStatus;
        /// <summary>
        /// Link column showing the result of verifying the signature or timestamp itself.
        /// </summary>
        private DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix Column_SignStatus;
        /// <summary>
        /// Hidden in the constructor; its handler still validates the selected row if it is ever
        /// shown.
        /// </summary>
        private System.Windows.Forms.Button button_Check;
        /// <summary>
        /// Shown on the grid; its two items tick or clear all checkboxes at once.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Check;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Uncheck;
        #endregion
    }
}
