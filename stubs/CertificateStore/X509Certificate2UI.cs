// Stand-in for System.Security's X509Certificate2UI.DisplayCertificate, which Mono does not implement
// (it throws NotImplementedException): a read-only dialog listing the certificate's fields.
// Callers reach it through `using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;`.
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace SPS.UI.WinForms.CertificateStore.Viewer
{
    public static class X509Certificate2UI
    {
        /// <summary>Shows the certificate in a modal read-only dialog owned by the window hwndParent.</summary>
        public static void DisplayCertificate(X509Certificate2 certificate, IntPtr hwndParent)
        {
            if (certificate == null) throw new ArgumentNullException("certificate");

            // Control.FromHandle gives null for a handle that is not a Windows Forms control, so
            // such an hwndParent leaves this dialog without an owner, while the Windows
            // certificate dialog accepts any window handle as its parent.
            Control owner = hwndParent == IntPtr.Zero ? null : Control.FromHandle(hwndParent);
            using (CertificateForm form = new CertificateForm(certificate))
            {
                if (owner != null)
                    form.ShowDialog(owner.FindForm() ?? owner);
                else
                    form.ShowDialog();
            }
        }

        private sealed class CertificateForm : Form
        {
            private readonly ListView listView;
            private readonly TextBox textBox;

            public CertificateForm(X509Certificate2 certificate)
            {
                Text = "Сертификат: " + certificate.GetNameInfo(X509NameType.SimpleName, false);
                ClientSize = new Size(560, 440);
                MinimumSize = new Size(400, 320);
                StartPosition = FormStartPosition.CenterParent;
                ShowIcon = false;
                ShowInTaskbar = false;
                MinimizeBox = false;
                MaximizeBox = false;

                Label status = new Label();
                status.Dock = DockStyle.Top;
                status.Height = 36;
                status.Padding = new Padding(4);
                status.Text = Status(certificate);

                listView = new ListView();
                listView.Dock = DockStyle.Fill;
                listView.View = View.Details;
                listView.FullRowSelect = true;
                listView.HideSelection = false;
                listView.MultiSelect = false;
                listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
                listView.Columns.Add("Поле", 170);
                listView.Columns.Add("Значение", 360);
                listView.SelectedIndexChanged += delegate
                {
                    textBox.Text = listView.SelectedItems.Count == 1 ? (string)listView.SelectedItems[0].Tag : "";
                };

                textBox = new TextBox();
                textBox.Dock = DockStyle.Bottom;
                textBox.Height = 120;
                textBox.Multiline = true;
                textBox.ReadOnly = true;
                textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
                textBox.Font = new Font(FontFamily.GenericMonospace, 9F);

                Button ok = new Button();
                ok.Text = "ОК";
                ok.DialogResult = DialogResult.OK;
                ok.Size = new Size(90, 23);
                ok.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
                Panel buttons = new Panel();
                buttons.Dock = DockStyle.Bottom;
                buttons.Height = 32;
                ok.Location = new Point(buttons.Width - ok.Width - 8, 5);
                buttons.Controls.Add(ok);
                buttons.Resize += delegate { ok.Left = buttons.ClientSize.Width - ok.Width - 8; };
                AcceptButton = ok;
                CancelButton = ok;

                Controls.Add(listView);
                Controls.Add(textBox);
                Controls.Add(status);
                Controls.Add(buttons);

                Fill(certificate);
                if (listView.Items.Count > 0) listView.Items[0].Selected = true;
            }

            /// <summary>
            /// The status is judged only by the validity dates and the presence of a private key;
            /// no chain is built, unlike the Windows dialog, which also reports whether the
            /// certificate can be verified up to a trusted root.
            /// </summary>
            private static string Status(X509Certificate2 certificate)
            {
                DateTime now = DateTime.Now;
                string validity = now < certificate.NotBefore ? "Срок действия сертификата ещё не начался."
                    : now > certificate.NotAfter ? "Срок действия сертификата истёк."
                    : "Сертификат действителен по сроку.";
                return validity + (certificate.HasPrivateKey ? " Есть закрытый ключ, соответствующий этому сертификату." : "");
            }

            private void Add(string field, string value)
            {
                value = value ?? "";
                ListViewItem item = new ListViewItem(field);
                item.SubItems.Add(value.Replace("\r", " ").Replace("\n", " "));
                item.Tag = value;
                listView.Items.Add(item);
            }

            /// <summary>
            /// All fields go into one flat list, and there is no certification path view as in the
            /// Windows dialog. Critical extensions are marked only by the "! " prefix.
            /// </summary>
            private void Fill(X509Certificate2 certificate)
            {
                Add("Версия", "V" + certificate.Version);
                Add("Серийный номер", Spaced(certificate.SerialNumber));
                Add("Алгоритм подписи", Oid(certificate.SignatureAlgorithm));
                Add("Издатель", certificate.Issuer);
                Add("Действителен с", certificate.NotBefore.ToString("dd.MM.yyyy HH:mm:ss"));
                Add("Действителен по", certificate.NotAfter.ToString("dd.MM.yyyy HH:mm:ss"));
                Add("Субъект", certificate.Subject);

                string keyText = Oid(certificate.PublicKey.Oid);
                try
                {
                    AsymmetricAlgorithm key = certificate.PublicKey.Key;
                    if (key != null) keyText += " (" + key.KeySize + " бит)";
                }
                catch (CryptographicException) { }
                catch (NotSupportedException) { }
                Add("Открытый ключ", keyText + Environment.NewLine + Hex(certificate.PublicKey.EncodedKeyValue.RawData));

                foreach (X509Extension extension in certificate.Extensions)
                {
                    string value;
                    try { value = extension.Format(true).TrimEnd(); }
                    catch (Exception) { value = Hex(extension.RawData); }
                    if (string.IsNullOrEmpty(value)) value = Hex(extension.RawData);
                    Add((extension.Critical ? "! " : "") + Oid(extension.Oid), value);
                }

                Add("Отпечаток (SHA-1)", Spaced(certificate.Thumbprint));
                Add("Закрытый ключ", certificate.HasPrivateKey ? "есть" : "нет");
            }

            private static string Oid(Oid oid)
            {
                if (oid == null) return "";
                return string.IsNullOrEmpty(oid.FriendlyName) ? oid.Value : oid.FriendlyName + " (" + oid.Value + ")";
            }

            private static string Spaced(string hex)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hex.Length; i += 2)
                {
                    if (i > 0) sb.Append(' ');
                    sb.Append(hex, i, Math.Min(2, hex.Length - i));
                }
                return sb.ToString();
            }

            private static string Hex(byte[] data)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    if (i > 0) sb.Append(i % 16 == 0 ? Environment.NewLine : " ");
                    sb.Append(data[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
