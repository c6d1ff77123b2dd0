/*
 * Extends CertificatesGrid to list certificates held on a GOST token, adding two text columns for
 * the token serial and an identifier. The constructor appends matching columns to the base data
 * table and to the grid, and lowers the base fill weights to make room. The X509Certificate2
 * overloads of AddCertificate throw NotSupportedException, so rows come only through the
 * TokenGost.Certificate overload. That overload passes values by position in the table's column
 * order.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using SPS.UI.WinForms.CertificateStore;
using SPS.Crypto;
using SPS.UI.WinForms;

namespace CryptoClient
{
    public class CertificatesGridTokenGost : CertificatesGrid
    {
        public CertificatesGridTokenGost()
        {
            InitializeComponent();

            // These data columns go after the ones the base class created. AddCertificate passes
            // the token serial and ID as its last two values, so this order must stay in step with
            // it.
            this.dataTable.Columns.Add("Column_TokenSerial", typeof(String));
            this.dataTable.Columns.Add("Column_Id", typeof(String));

            // Fill weights are relative shares of the width among Fill-mode columns. Lowering
            // these three gives the two new columns, with weights 25 and 30, a visible share.
            Column_Subject.FillWeight = 25;
            Column_Issuer.FillWeight = 25;
            Column_SerialNumber.FillWeight = 20;

            Column_TokenSerial = new System.Windows.Forms.DataGridViewTextBoxColumn();
            // DataPropertyName binds this grid column to the data table column with the same name,
            // so the cell shows that row's stored value.
            Column_TokenSerial.DataPropertyName = "Column_TokenSerial";
            Column_TokenSerial.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            Column_TokenSerial.FillWeight = 25;
            Column_TokenSerial.HeaderText = "Serial";
            Column_TokenSerial.Name = "Column_TokenSerial";
            Column_TokenSerial.ReadOnly = true;
            Column_TokenSerial.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            Column_TokenSerial.ToolTipText = "Серийный номер токена ГОСТ";

            Column_Id = new System.Windows.Forms.DataGridViewTextBoxColumn();
            Column_Id.DataPropertyName = "Column_Id";
            Column_Id.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            Column_Id.FillWeight = 30;
            Column_Id.HeaderText = "ID";
            Column_Id.Name = "Column_Id";
            Column_Id.ReadOnly = true;
            Column_Id.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            Column_Id.ToolTipText = "Идентификатор";

            // The grid columns are added last, after the data columns exist, so binding by name
            // finds them.
            dataGridView.Columns.Add(Column_TokenSerial);
            dataGridView.Columns.Add(Column_Id);
        }
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_TokenSerial;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_Id;
        #region Component Designer generated code
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion

        /// <summary>
        /// Both X509Certificate2 overloads throw, so any code that adds through the base type fails
        /// at run time instead of leaving the token columns empty.
        /// </summary>
        public override int AddCertificate(X509Certificate2 Certificate)
        {
            throw new NotSupportedException();
        }
        protected override int AddCertificate(X509Certificate2 Certificate, bool AddToCertificates)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Adds one row and returns its index. The values are positional: the certificate object,
        /// its private-key flag, an icon chosen by that flag, shortened subject and issuer names,
        /// serial number, thumbprint, validity dates, then token serial and ID. If this argument
        /// order and the column order differ, values land in the wrong columns. If there are more
        /// values than columns, DataRowCollection.Add throws ArgumentException.
        /// </summary>
        public int AddCertificate(TokenGost.Certificate Certificate)
        {
            DataRow dataRow = dataTable.Rows.Add(
                Certificate //        DataRow["Column_Certificate"]
                , Certificate.HasPrivateKey //        DataRow["Column_HasPrivateKey"]
                , Certificate.HasPrivateKey ? UIImages.PrivateKey : UIImages.EmptyIcon //       Image
                , Helper.GetFioFromNameComponent(Certificate.Subject) //        DataRow["Column_Subject"]
                , Helper.GetFioFromNameComponent(Certificate.Issuer) //        DataRow["Column_Issuer"]
                , Certificate.SerialNumber //        DataRow["Column_SerialNumber"]
                , Certificate.Thumbprint //        DataRow["Column_Thumbprint"]
                , Certificate.NotBefore //        DataRow["Column_NotBefore"]
                , Certificate.NotAfter //        DataRow["Column_NotAfter"] 
                , Certificate.TokenSerial //        DataRow["Column_TokenSerial"] 
                , Certificate.IdString //        DataRow["Column_Id"]
                );
            // IndexOf looks up where the new row sits in dataTable.Rows and returns that position
            // to the caller.
            return dataTable.Rows.IndexOf(dataRow);
        }
    }
}
