// Stand-in for the outside library SPS.UI.WinForms.CertificateStore: CertificatesGrid, the user
// control listing certificates (subject, issuer, serial number, validity, private-key mark) in a
// DataGridView bound to a DataTable.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace SPS.UI.WinForms.CertificateStore
{
    public class CertificatesGrid : UserControl
    {
        public DataGridView dataGridView;

        /// <summary>
        /// One row per certificate, columns in this order: Column_Certificate, Column_HasPrivateKey,
        /// Column_PrivateKey (image), Column_Subject, Column_Issuer, Column_SerialNumber,
        /// Column_Thumbprint, Column_NotBefore, Column_NotAfter. Derived grids append their own
        /// columns and fill rows by position.
        /// </summary>
        protected DataTable dataTable;

        protected DataGridViewImageColumn Column_PrivateKey;
        protected DataGridViewTextBoxColumn Column_Subject;
        protected DataGridViewTextBoxColumn Column_Issuer;
        protected DataGridViewTextBoxColumn Column_SerialNumber;
        protected DataGridViewTextBoxColumn Column_Thumbprint;
        protected DataGridViewTextBoxColumn Column_NotBefore;
        protected DataGridViewTextBoxColumn Column_NotAfter;

        public CertificatesGrid()
        {
            dataTable = new DataTable("Certificates");
            dataTable.Columns.Add("Column_Certificate", typeof(object));
            dataTable.Columns.Add("Column_HasPrivateKey", typeof(bool));
            dataTable.Columns.Add("Column_PrivateKey", typeof(Image));
            dataTable.Columns.Add("Column_Subject", typeof(string));
            dataTable.Columns.Add("Column_Issuer", typeof(string));
            dataTable.Columns.Add("Column_SerialNumber", typeof(string));
            dataTable.Columns.Add("Column_Thumbprint", typeof(string));
            dataTable.Columns.Add("Column_NotBefore", typeof(DateTime));
            dataTable.Columns.Add("Column_NotAfter", typeof(DateTime));

            dataGridView = new DataGridView();
            dataGridView.Name = "dataGridView";
            dataGridView.Dock = DockStyle.Fill;
            dataGridView.AutoGenerateColumns = false;
            dataGridView.AllowUserToAddRows = false;
            dataGridView.AllowUserToDeleteRows = false;
            dataGridView.AllowUserToResizeRows = false;
            dataGridView.ReadOnly = true;
            dataGridView.RowHeadersVisible = false;
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView.BackgroundColor = SystemColors.Window;
            dataGridView.MultiSelect = true;

            Column_PrivateKey = new DataGridViewImageColumn();
            Column_PrivateKey.Name = "Column_PrivateKey";
            Column_PrivateKey.DataPropertyName = "Column_PrivateKey";
            Column_PrivateKey.HeaderText = "";
            Column_PrivateKey.ToolTipText = "Закрытый ключ";
            Column_PrivateKey.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            Column_PrivateKey.Width = 22;
            Column_PrivateKey.Resizable = DataGridViewTriState.False;
            Column_PrivateKey.SortMode = DataGridViewColumnSortMode.NotSortable;
            Column_PrivateKey.DefaultCellStyle.NullValue = null;

            Column_Subject = NewTextColumn("Column_Subject", "Кому выдан", "Владелец сертификата", 35);
            Column_Issuer = NewTextColumn("Column_Issuer", "Кем выдан", "Издатель сертификата", 30);
            Column_SerialNumber = NewTextColumn("Column_SerialNumber", "Серийный номер", "Серийный номер сертификата", 25);
            Column_Thumbprint = NewTextColumn("Column_Thumbprint", "Отпечаток", "Отпечаток (SHA-1) сертификата", 25);
            Column_Thumbprint.Visible = false;
            Column_NotBefore = NewTextColumn("Column_NotBefore", "Действителен с", "Начало срока действия", 15);
            Column_NotBefore.DefaultCellStyle.Format = "dd.MM.yyyy";
            Column_NotAfter = NewTextColumn("Column_NotAfter", "Действителен по", "Окончание срока действия", 15);
            Column_NotAfter.DefaultCellStyle.Format = "dd.MM.yyyy";

            dataGridView.Columns.AddRange(new DataGridViewColumn[] {
                Column_PrivateKey, Column_Subject, Column_Issuer, Column_SerialNumber,
                Column_Thumbprint, Column_NotBefore, Column_NotAfter });
            // Its own binding context makes the rows exist at once, before the control is shown,
            // so AddCertificate can return a row index.
            dataGridView.BindingContext = new BindingContext();
            dataGridView.DataSource = dataTable.DefaultView;

            Controls.Add(dataGridView);
            Size = new Size(400, 150);
        }

        private static DataGridViewTextBoxColumn NewTextColumn(string name, string header, string toolTip, float fillWeight)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.Name = name;
            column.DataPropertyName = name;
            column.HeaderText = header;
            column.ToolTipText = toolTip;
            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            column.FillWeight = fillWeight;
            column.ReadOnly = true;
            column.SortMode = DataGridViewColumnSortMode.Automatic;
            return column;
        }

        #region Appearance

        public Color DataGridView_BackgroundColor
        {
            get { return dataGridView.BackgroundColor; }
            set { dataGridView.BackgroundColor = value; }
        }

        public Color DataGridView_DefaultCellStyle_BackColor
        {
            get { return dataGridView.DefaultCellStyle.BackColor; }
            set { dataGridView.DefaultCellStyle.BackColor = value; }
        }

        public bool MultiSelect
        {
            get { return dataGridView.MultiSelect; }
            set { dataGridView.MultiSelect = value; }
        }

        public ScrollBars ScrollBars
        {
            get { return dataGridView.ScrollBars; }
            set { dataGridView.ScrollBars = value; }
        }

        public bool ShowSerialNumber
        {
            get { return Column_SerialNumber.Visible; }
            set { Column_SerialNumber.Visible = value; }
        }

        public bool ShowThumbprint
        {
            get { return Column_Thumbprint.Visible; }
            set { Column_Thumbprint.Visible = value; }
        }

        /// <summary>
        /// Row filter over the table columns (DataView.RowFilter syntax, e.g.
        /// "Column_HasPrivateKey = true"); null or empty shows every row.
        /// </summary>
        [DefaultValue(null)]
        public string Filter
        {
            get { return string.IsNullOrEmpty(dataTable.DefaultView.RowFilter) ? null : dataTable.DefaultView.RowFilter; }
            set { dataTable.DefaultView.RowFilter = value ?? ""; }
        }

        #endregion

        #region Certificates

        /// <summary>
        /// The certificates of the rows shown, in grid order; they are the instances that were
        /// added. Setting replaces every row (null clears the grid).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public X509Certificate2Collection Certificates
        {
            get
            {
                X509Certificate2Collection certificates = new X509Certificate2Collection();
                foreach (DataRowView rowView in dataTable.DefaultView)
                {
                    X509Certificate2 certificate = rowView.Row["Column_Certificate"] as X509Certificate2;
                    if (certificate != null) certificates.Add(certificate);
                }
                return certificates;
            }
            set
            {
                dataTable.Rows.Clear();
                if (value == null) return;
                foreach (X509Certificate2 certificate in value)
                    AddCertificate(certificate, false);
            }
        }

        /// <summary>Adds a row; returns its index in dataGridView.Rows.</summary>
        public virtual int AddCertificate(X509Certificate2 Certificate)
        {
            return AddCertificate(Certificate, true);
        }

        /// <summary>
        /// Adds a row for the certificate and returns its index in dataGridView.Rows (-1 when the
        /// filter hides it). AddToCertificates is true when a caller adds one more certificate to
        /// the grid: a certificate already listed is then not added twice and the index of its row
        /// is returned. The Certificates setter passes false, as it loads a whole list.
        /// </summary>
        protected virtual int AddCertificate(X509Certificate2 Certificate, bool AddToCertificates)
        {
            if (Certificate == null) throw new ArgumentNullException("Certificate");

            if (AddToCertificates)
            {
                DataGridViewRow existing = GetRowByCertificate(Certificate);
                if (existing != null) return existing.Index;
            }

            DataRow dataRow = dataTable.Rows.Add(
                Certificate,
                Certificate.HasPrivateKey,
                Certificate.HasPrivateKey ? UIImages.PrivateKey : UIImages.EmptyIcon,
                NameOf(Certificate, false),
                NameOf(Certificate, true),
                Certificate.SerialNumber,
                Certificate.Thumbprint,
                Certificate.NotBefore,
                Certificate.NotAfter);

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                DataRowView rowView = row.DataBoundItem as DataRowView;
                if (rowView != null && rowView.Row == dataRow) return row.Index;
            }
            return -1;
        }

        /// <summary>The simple name (CN, else e-mail, else the whole DN) of the subject or issuer.</summary>
        private static string NameOf(X509Certificate2 Certificate, bool Issuer)
        {
            string name = Certificate.GetNameInfo(X509NameType.SimpleName, Issuer);
            if (string.IsNullOrEmpty(name)) name = Issuer ? Certificate.Issuer : Certificate.Subject;
            return name;
        }

        /// <summary>The certificate held by a grid row (null for a row of another grid).</summary>
        public X509Certificate2 GetCertificate(DataGridViewRow Row)
        {
            if (Row == null) throw new ArgumentNullException("Row");
            DataRowView rowView = Row.DataBoundItem as DataRowView;
            return rowView == null ? null : rowView.Row["Column_Certificate"] as X509Certificate2;
        }

        /// <summary>
        /// The row holding this certificate: the same instance, or one with the same content
        /// (thumbprint). Null when the grid does not show it.
        /// </summary>
        public DataGridViewRow GetRowByCertificate(X509Certificate2 Certificate)
        {
            if (Certificate == null) return null;
            DataGridViewRow match = null;
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                X509Certificate2 certificate = GetCertificate(row);
                if (certificate == null) continue;
                if (ReferenceEquals(certificate, Certificate)) return row;
                if (match == null && string.Equals(certificate.Thumbprint, Certificate.Thumbprint, StringComparison.OrdinalIgnoreCase))
                    match = row;
            }
            return match;
        }

        public void RemoveSelectedRows()
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataGridViewRow row in SelectedRows)
            {
                DataRowView rowView = row.DataBoundItem as DataRowView;
                if (rowView != null) rows.Add(rowView.Row);
            }
            foreach (DataRow row in rows)
                dataTable.Rows.Remove(row);
        }

        public void RemoveAllRows()
        {
            dataTable.Rows.Clear();
        }

        #endregion

        #region Selection and order

        /// <summary>
        /// Get: the selected rows in grid order. Set: selects exactly these rows (null entries are
        /// skipped) and scrolls to the first one.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<DataGridViewRow> SelectedRows
        {
            get
            {
                List<DataGridViewRow> rows = new List<DataGridViewRow>();
                foreach (DataGridViewRow row in dataGridView.SelectedRows)
                    rows.Add(row);
                rows.Sort(delegate (DataGridViewRow a, DataGridViewRow b) { return a.Index.CompareTo(b.Index); });
                return rows;
            }
            set
            {
                dataGridView.ClearSelection();
                if (value == null) return;
                DataGridViewRow first = null;
                foreach (DataGridViewRow row in value)
                {
                    if (row == null || row.DataGridView != dataGridView) continue;
                    row.Selected = true;
                    if (first == null || row.Index < first.Index) first = row;
                }
                if (first != null) ShowRow(first);
            }
        }

        public void SelectRow(int Index)
        {
            SelectRow(dataGridView.Rows[Index]);
        }

        public void SelectRow(DataGridViewRow Row)
        {
            if (Row == null) throw new ArgumentNullException("Row");
            dataGridView.ClearSelection();
            Row.Selected = true;
            ShowRow(Row);
        }

        private void ShowRow(DataGridViewRow Row)
        {
            if (Row.Index < 0 || !Row.Visible) return;
            if (!Row.Displayed)
            {
                try { dataGridView.FirstDisplayedScrollingRowIndex = Row.Index; }
                catch (InvalidOperationException) { }
            }
        }

        /// <summary>Sorts the rows again by the current sort column and direction (if any).</summary>
        public void Sort()
        {
            DataGridViewColumn column = dataGridView.SortedColumn;
            if (column == null) return;
            Sort(column.Name, dataGridView.SortOrder == SortOrder.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending);
        }

        /// <summary>Sorts by the grid column of this name; the selection is kept.</summary>
        public void Sort(string ColumnName, ListSortDirection Direction)
        {
            DataGridViewColumn column = dataGridView.Columns[ColumnName];
            if (column == null) throw new ArgumentException("No column " + ColumnName, "ColumnName");

            List<DataRow> selected = new List<DataRow>();
            foreach (DataGridViewRow row in dataGridView.SelectedRows)
            {
                DataRowView rowView = row.DataBoundItem as DataRowView;
                if (rowView != null) selected.Add(rowView.Row);
            }

            dataGridView.Sort(column, Direction);

            dataGridView.ClearSelection();
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                DataRowView rowView = row.DataBoundItem as DataRowView;
                if (rowView != null && selected.Contains(rowView.Row)) row.Selected = true;
            }
        }

        #endregion
    }
}
