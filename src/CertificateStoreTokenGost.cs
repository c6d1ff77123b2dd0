/*
 * Lists the certificates found on connected GOST tokens in a CertificatesGridTokenGost and returns
 * the chosen ones through SelectedCertificates. The constructor fills and sorts the grid once.
 * OnShown then clears the selection and disables OK, and the SelectionChanged handler enables OK
 * only while at least one row is selected. OK, Enter or a double-click on a data row all run
 * button_OK_Click, which closes with DialogResult.OK only when the selection yields a certificate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CryptoClient
{
    /// <summary>
    /// Выбор сертификатов с токенов ГОСТ: сертификаты, которые перечисляет TokenGost.GetCertificates(), с серийным
    /// номером токена и идентификатором ключа. SelectedCertificates - выбранные объекты TokenGost.Certificate.
    /// </summary>
    public class CertificateStoreTokenGost : Form
    {
        private Label label_Info;
        private CertificatesGridTokenGost certificatesGrid;
        private Panel panel_Buttons;
        private Button button_OK;
        private Button button_Cancel;
        /// <summary>
        /// Starts empty and is replaced only by a successful OK, so after Cancel callers get an
        /// empty collection, never null.
        /// </summary>
        private X509Certificate2Collection selectedCertificates = new X509Certificate2Collection();

        public CertificateStoreTokenGost(bool MultiSelect)
        {
            InitializeComponent();
            certificatesGrid.MultiSelect = MultiSelect;
            Text = MultiSelect ? "Выбор сертификатов с токена ГОСТ" : "Выбор сертификата с токена ГОСТ";
            label_Info.Text = MultiSelect ? "Выберите сертификаты на подключенных токенах ГОСТ." : "Выберите сертификат на подключенном токене ГОСТ.";
            try
            {
                // If enumeration fails partway, the rows already added stay and the error is shown
                // in the label; the sort below still runs.
                foreach (TokenGost.Certificate certificate in TokenGost.GetCertificates())
                    certificatesGrid.AddCertificate(certificate);
                if (certificatesGrid.dataGridView.Rows.Count == 0)
                    label_Info.Text += Environment.NewLine + "Сертификаты на токенах не найдены.";
            }
            catch (Exception ex)
            {
                Settings.Trace("[CertificateStoreTokenGost] > [GetCertificates] - " + ex);
                label_Info.Text += Environment.NewLine + "Ошибка чтения токена: " + ex.Message;
            }
            certificatesGrid.Sort("Column_Subject", ListSortDirection.Ascending);
        }

        /// <summary>Выбранные сертификаты (TokenGost.Certificate), если окно закрыто кнопкой ОК.</summary>
        public X509Certificate2Collection SelectedCertificates
        {
            get { return selectedCertificates; }
        }

        /// <summary>
        /// The grid is added to Controls before the label and the panel, so WinForms docks the Top
        /// and Bottom controls first and the Fill grid takes the space left over. The OK button has
        /// no DialogResult of its own, so only its click handler closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            label_Info = new Label();
            certificatesGrid = new CertificatesGridTokenGost();
            panel_Buttons = new Panel();
            button_OK = new Button();
            button_Cancel = new Button();
            SuspendLayout();

            // Docked: the grid scales its own font, so Mono's form scaling would leave anchored bounds unscaled.
            label_Info.Dock = DockStyle.Top;
            label_Info.Height = 44;
            label_Info.Name = "label_Info";

            certificatesGrid.Dock = DockStyle.Fill;
            certificatesGrid.Name = "certificatesGrid";
            certificatesGrid.TabIndex = 0;
            certificatesGrid.dataGridView.SelectionChanged += delegate { button_OK.Enabled = certificatesGrid.SelectedRows.Count > 0; };
            certificatesGrid.dataGridView.CellDoubleClick += delegate (object sender, DataGridViewCellEventArgs e) { if (e.RowIndex >= 0) button_OK_Click(sender, e); };

            panel_Buttons.Dock = DockStyle.Bottom;
            panel_Buttons.Size = new Size(704, 36);
            panel_Buttons.Controls.Add(button_OK);
            panel_Buttons.Controls.Add(button_Cancel);

            button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_OK.Location = new Point(518, 9);
            button_OK.Size = new Size(90, 23);
            button_OK.Name = "button_OK";
            button_OK.Text = "ОК";
            button_OK.TabIndex = 1;
            button_OK.UseVisualStyleBackColor = true;
            button_OK.Click += button_OK_Click;

            button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_Cancel.DialogResult = DialogResult.Cancel;
            button_Cancel.Location = new Point(614, 9);
            button_Cancel.Size = new Size(90, 23);
            button_Cancel.Name = "button_Cancel";
            button_Cancel.Text = "Отмена";
            button_Cancel.TabIndex = 2;
            button_Cancel.UseVisualStyleBackColor = true;

            AcceptButton = button_OK;
            CancelButton = button_Cancel;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(720, 396);
            MinimumSize = new Size(480, 260);
            Padding = new Padding(8);
            Controls.Add(certificatesGrid);
            Controls.Add(label_Info);
            Controls.Add(panel_Buttons);
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "CertificateStoreTokenGost";
            ResumeLayout(false);
        }

        /// <summary>
        /// Сетка выделяет первую строку при показе; выбор начинается с пустого выделения.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            certificatesGrid.SelectedRows = null;
            button_OK.Enabled = false;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            foreach (DataGridViewRow row in certificatesGrid.SelectedRows)
                selected.Add(certificatesGrid.GetCertificate(row));
            // An empty selection leaves the dialog open and SelectedCertificates unchanged.
            if (selected.Count == 0) return;
            selectedCertificates = selected;
            DialogResult = DialogResult.OK;
        }
    }
}
