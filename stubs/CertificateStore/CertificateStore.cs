// Stand-in for the outside library SPS.UI.WinForms.CertificateStore: CertificateStore, the dialog
// that picks certificates from the framework's X509Store (StoreType says which stores and which
// certificates), and its LoadFromStore search by issuer and serial number.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.X509;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace SPS.UI.WinForms.CertificateStore
{
    public class CertificateStore : Form
    {
        /// <summary>What the dialog lists.</summary>
        [Flags]
        public enum StoreType
        {
            /// <summary>Own certificates with a private key (CurrentUser My), for signing.</summary>
            Personal = 0x1,
            /// <summary>The current user's own certificates with a private key (CurrentUser My).</summary>
            CurrentUser = 0x2,
            /// <summary>The user's identities: own certificates with a private key (CurrentUser My).</summary>
            IdentityStore = 0x4,
            /// <summary>The personal store (CurrentUser My) filtered to certificates with a private key.</summary>
            MyFilter = 0x8,
            /// <summary>Every certificate of the personal and other people's stores (My, AddressBook), e.g. recipients.</summary>
            ALL = 0x10,
            /// <summary>Own certificates with a private key (My) whose issuer and serial are in the given list.</summary>
            IssuerSerialList = 0x20,
            /// <summary>Search by issuer and serial among the certificates the caller passes.</summary>
            SearchInTasks = 0x40,
            /// <summary>Search by issuer and serial in every store of the user and of the machine.</summary>
            SearchInAllStores = 0x80,
            /// <summary>Find a signer's certificate by issuer and serial: given certificates and every store.</summary>
            Search = SearchInTasks | SearchInAllStores,
            /// <summary>Enumerates every store and the given certificates for the issuer and serial (as Search).</summary>
            FILE_STOREENUM = SearchInTasks | SearchInAllStores,
        }

        private const StoreType OwnTypes = StoreType.Personal | StoreType.CurrentUser | StoreType.IdentityStore | StoreType.MyFilter | StoreType.IssuerSerialList;

        private readonly StoreType type;
        private readonly bool multiSelect;
        private readonly List<X509IssuerSerial> issuerSerials;
        private X509Certificate2Collection selectedCertificates = new X509Certificate2Collection();
        private readonly X509Certificate2Collection initialCertificates;

        private Label label_Info;
        private CertificatesGrid certificatesGrid;
        private Button button_OK;
        private Button button_Cancel;
        private Button button_Properties;

        /// <param name="type">Which stores and certificates are listed.</param>
        /// <param name="multiSelect">True for an "add" dialog (several certificates; the given
        /// certificates are those already chosen and are not offered again); false to choose one
        /// (the given certificates are offered too and are selected at start).</param>
        /// <param name="showProperties">Shows the "Свойства" button that opens the selected certificate.</param>
        /// <param name="issuerSerials">When not null, only certificates with one of these issuers and serial numbers are listed.</param>
        /// <param name="certificates">See multiSelect; may be null.</param>
        public CertificateStore(StoreType type, bool multiSelect, bool showProperties, List<X509IssuerSerial> issuerSerials, X509Certificate2Collection certificates)
        {
            this.type = type;
            this.multiSelect = multiSelect;
            this.issuerSerials = issuerSerials;

            InitializeComponent();
            button_Properties.Visible = showProperties;
            certificatesGrid.MultiSelect = multiSelect;
            Text = multiSelect ? "Выбор сертификатов" : "Выбор сертификата";

            X509Certificate2Collection list = multiSelect
                ? LoadCertificates(type, issuerSerials, null, certificates)
                : LoadCertificates(type, issuerSerials, certificates, null);
            certificatesGrid.Certificates = list;
            certificatesGrid.Sort("Column_Subject", System.ComponentModel.ListSortDirection.Ascending);

            initialCertificates = multiSelect ? null : certificates;
            label_Info.Text = Description(list.Count);
            EnableButtons();
        }

        /// <summary>The certificates chosen when the dialog was closed with OK (empty otherwise).</summary>
        public X509Certificate2Collection SelectedCertificates
        {
            get { return selectedCertificates; }
        }

        #region Loading

        /// <summary>
        /// The certificates of the named store (current user, then local machine) that pass the
        /// filters: with a private key when PrivateKeyOnly, with an issuer and serial number from
        /// IssuerSerials when that is not null. AdditionalCertificates (may be null) are searched
        /// with the same filters after the store; certificates equal to one of
        /// ExcludeCertificates (may be null) are left out. Each certificate is listed once.
        /// </summary>
        public static X509Certificate2Collection LoadFromStore(StoreName StoreName, bool PrivateKeyOnly, List<X509IssuerSerial> IssuerSerials,
            X509Certificate2Collection AdditionalCertificates, X509Certificate2Collection ExcludeCertificates)
        {
            X509Certificate2Collection result = new X509Certificate2Collection();
            Dictionary<string, bool> seen = Seen(ExcludeCertificates);
            AddFromStore(result, seen, StoreLocation.CurrentUser, StoreName, PrivateKeyOnly, IssuerSerials);
            AddFromStore(result, seen, StoreLocation.LocalMachine, StoreName, PrivateKeyOnly, IssuerSerials);
            AddMatching(result, seen, AdditionalCertificates, PrivateKeyOnly, IssuerSerials);
            return result;
        }

        private static X509Certificate2Collection LoadCertificates(StoreType Type, List<X509IssuerSerial> IssuerSerials,
            X509Certificate2Collection Additional, X509Certificate2Collection Exclude)
        {
            X509Certificate2Collection result = new X509Certificate2Collection();
            Dictionary<string, bool> seen = Seen(Exclude);

            if ((Type & OwnTypes) != 0)
            {
                AddFromStore(result, seen, StoreLocation.CurrentUser, StoreName.My, true, IssuerSerials);
                if ((Type & StoreType.IssuerSerialList) != 0)
                {
                    // The recipient's key may also be in the machine's store.
                    AddFromStore(result, seen, StoreLocation.LocalMachine, StoreName.My, true, IssuerSerials);
                    AddMatching(result, seen, Additional, true, IssuerSerials);
                }
            }
            if ((Type & StoreType.ALL) != 0)
            {
                AddFromStore(result, seen, StoreLocation.CurrentUser, StoreName.My, false, IssuerSerials);
                AddFromStore(result, seen, StoreLocation.CurrentUser, StoreName.AddressBook, false, IssuerSerials);
            }
            if ((Type & StoreType.SearchInTasks) != 0)
            {
                AddMatching(result, seen, Additional, false, IssuerSerials);
            }
            if ((Type & StoreType.SearchInAllStores) != 0)
            {
                foreach (StoreLocation location in new StoreLocation[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
                {
                    foreach (StoreName name in Enum.GetValues(typeof(StoreName)))
                    {
                        // Certificates the user has marked as untrusted are not offered.
                        if (name != StoreName.Disallowed)
                            AddFromStore(result, seen, location, name, false, IssuerSerials);
                    }
                }
            }
            return result;
        }

        private static Dictionary<string, bool> Seen(X509Certificate2Collection Exclude)
        {
            Dictionary<string, bool> seen = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            if (Exclude != null)
            {
                foreach (X509Certificate2 certificate in Exclude)
                    seen[certificate.Thumbprint] = true;
            }
            return seen;
        }

        private static void AddFromStore(X509Certificate2Collection Result, Dictionary<string, bool> Seen, StoreLocation Location,
            StoreName Name, bool PrivateKeyOnly, List<X509IssuerSerial> IssuerSerials)
        {
            X509Store store = new X509Store(Name, Location);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
            }
            catch (CryptographicException)
            {
                return; // the store does not exist
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            try
            {
                AddMatching(Result, Seen, store.Certificates, PrivateKeyOnly, IssuerSerials);
            }
            finally
            {
                store.Close();
            }
        }

        private static void AddMatching(X509Certificate2Collection Result, Dictionary<string, bool> Seen, X509Certificate2Collection Certificates,
            bool PrivateKeyOnly, List<X509IssuerSerial> IssuerSerials)
        {
            if (Certificates == null) return;
            foreach (X509Certificate2 certificate in Certificates)
            {
                if (Seen.ContainsKey(certificate.Thumbprint)) continue;
                if (PrivateKeyOnly && !certificate.HasPrivateKey) continue;
                if (IssuerSerials != null && !MatchesAny(certificate, IssuerSerials)) continue;
                Seen[certificate.Thumbprint] = true;
                Result.Add(certificate);
            }
        }

        private static bool MatchesAny(X509Certificate2 Certificate, List<X509IssuerSerial> IssuerSerials)
        {
            foreach (X509IssuerSerial issuerSerial in IssuerSerials)
            {
                if (Matches(Certificate, issuerSerial)) return true;
            }
            return false;
        }

        /// <summary>
        /// True when the certificate has this issuer and serial number. The serial may be written
        /// in decimal (as XML signatures do) or in hex; the issuer name is compared by its parts,
        /// in any order.
        /// </summary>
        internal static bool Matches(X509Certificate2 Certificate, X509IssuerSerial IssuerSerial)
        {
            if (IssuerSerial.SerialNumber == null || IssuerSerial.IssuerName == null) return false;

            byte[] serialBytes = (byte[])Certificate.GetSerialNumber().Clone(); // little-endian
            Array.Reverse(serialBytes);
            BigInteger serial = new BigInteger(1, serialBytes);
            string text = IssuerSerial.SerialNumber.Replace(" ", "").Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
            bool serialMatches = false;
            if (text.Length > 0 && IsDigits(text, false) && serial.Equals(new BigInteger(text, 10))) serialMatches = true;
            if (!serialMatches && text.Length > 0 && IsDigits(text, true) && serial.Equals(new BigInteger(text, 16))) serialMatches = true;
            if (!serialMatches) return false;

            try
            {
                X509Name issuer = new X509Name(Certificate.IssuerName.Name);
                return issuer.Equivalent(new X509Name(IssuerSerial.IssuerName), false);
            }
            catch (ArgumentException)
            {
                return string.Equals(Certificate.IssuerName.Name, IssuerSerial.IssuerName, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static bool IsDigits(string Text, bool Hex)
        {
            foreach (char c in Text)
            {
                bool ok = (c >= '0' && c <= '9') || (Hex && ((c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')));
                if (!ok) return false;
            }
            return true;
        }

        #endregion

        #region UI

        private string Description(int Count)
        {
            string text;
            if ((type & (StoreType.SearchInTasks | StoreType.SearchInAllStores)) != 0)
                text = "Выберите сертификат, которым создана подпись.";
            else if ((type & StoreType.IssuerSerialList) != 0)
                text = "Выберите сертификат получателя, закрытым ключом которого будет расшифрован файл.";
            else if ((type & StoreType.ALL) != 0)
                text = multiSelect ? "Выберите сертификаты получателей." : "Выберите сертификат получателя.";
            else
                text = multiSelect ? "Выберите личные сертификаты (с закрытым ключом)." : "Выберите личный сертификат (с закрытым ключом).";

            if (issuerSerials != null && issuerSerials.Count > 0)
            {
                foreach (X509IssuerSerial issuerSerial in issuerSerials)
                    text += Environment.NewLine + "Издатель: " + issuerSerial.IssuerName + "; серийный номер: " + issuerSerial.SerialNumber;
            }
            if (Count == 0)
                text += Environment.NewLine + "Подходящие сертификаты не найдены.";
            return text;
        }

        private void InitializeComponent()
        {
            label_Info = new Label();
            certificatesGrid = new CertificatesGrid();
            button_OK = new Button();
            button_Cancel = new Button();
            button_Properties = new Button();
            SuspendLayout();

            label_Info.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label_Info.Location = new System.Drawing.Point(8, 8);
            label_Info.Size = new System.Drawing.Size(624, 44);
            label_Info.Name = "label_Info";

            certificatesGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            certificatesGrid.Location = new System.Drawing.Point(8, 56);
            certificatesGrid.Size = new System.Drawing.Size(624, 300);
            certificatesGrid.Name = "certificatesGrid";
            certificatesGrid.TabIndex = 0;
            certificatesGrid.dataGridView.SelectionChanged += delegate { EnableButtons(); };
            certificatesGrid.dataGridView.CellDoubleClick += dataGridView_CellDoubleClick;

            button_Properties.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button_Properties.Location = new System.Drawing.Point(8, 365);
            button_Properties.Size = new System.Drawing.Size(90, 23);
            button_Properties.Name = "button_Properties";
            button_Properties.Text = "Свойства";
            button_Properties.TabIndex = 1;
            button_Properties.UseVisualStyleBackColor = true;
            button_Properties.Click += button_Properties_Click;

            button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_OK.Location = new System.Drawing.Point(446, 365);
            button_OK.Size = new System.Drawing.Size(90, 23);
            button_OK.Name = "button_OK";
            button_OK.Text = "ОК";
            button_OK.TabIndex = 2;
            button_OK.UseVisualStyleBackColor = true;
            button_OK.Click += button_OK_Click;

            button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_Cancel.DialogResult = DialogResult.Cancel;
            button_Cancel.Location = new System.Drawing.Point(542, 365);
            button_Cancel.Size = new System.Drawing.Size(90, 23);
            button_Cancel.Name = "button_Cancel";
            button_Cancel.Text = "Отмена";
            button_Cancel.TabIndex = 3;
            button_Cancel.UseVisualStyleBackColor = true;

            AcceptButton = button_OK;
            CancelButton = button_Cancel;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(640, 396);
            MinimumSize = new System.Drawing.Size(420, 260);
            Controls.Add(label_Info);
            Controls.Add(certificatesGrid);
            Controls.Add(button_Properties);
            Controls.Add(button_OK);
            Controls.Add(button_Cancel);
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "CertificateStore";
            ResumeLayout(false);
        }

        /// <summary>
        /// A single choice starts on the caller's current certificate, or on the only one listed;
        /// an "add" dialog starts with nothing selected. Done once the grid is shown, because the
        /// grid selects its first row when it appears.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            if (!multiSelect)
            {
                if (initialCertificates != null)
                {
                    foreach (X509Certificate2 certificate in initialCertificates)
                    {
                        DataGridViewRow row = certificatesGrid.GetRowByCertificate(certificate);
                        if (row != null) { rows.Add(row); break; }
                    }
                }
                if (rows.Count == 0 && certificatesGrid.dataGridView.Rows.Count == 1)
                    rows.Add(certificatesGrid.dataGridView.Rows[0]);
            }
            certificatesGrid.SelectedRows = rows;
            EnableButtons();
        }

        private void EnableButtons()
        {
            int count = certificatesGrid.SelectedRows.Count;
            button_OK.Enabled = count > 0;
            button_Properties.Enabled = count > 0;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            foreach (DataGridViewRow row in certificatesGrid.SelectedRows)
            {
                X509Certificate2 certificate = certificatesGrid.GetCertificate(row);
                if (certificate != null) selected.Add(certificate);
            }
            if (selected.Count == 0) return;
            selectedCertificates = selected;
            DialogResult = DialogResult.OK;
        }

        private void dataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            certificatesGrid.SelectRow(e.RowIndex);
            button_OK_Click(sender, e);
        }

        private void button_Properties_Click(object sender, EventArgs e)
        {
            List<DataGridViewRow> rows = certificatesGrid.SelectedRows;
            if (rows.Count < 1) return;
            X509Certificate2 certificate = certificatesGrid.GetCertificate(rows[rows.Count - 1]);
            if (certificate != null)
                Viewer.X509Certificate2UI.DisplayCertificate(certificate, Handle);
        }

        #endregion
    }
}
