/*
 * A modal Windows Forms dialog that shows the details of one time stamp as read-only text: the
 * time-stamping service's name and certificate, the serial number, time, accuracy, policy ID and
 * hash algorithm. The constructor that takes a time stamp first runs the parameterless
 * constructor, so the controls exist before they are filled. Show creates, displays and disposes
 * the dialog in one call. Clicking the certificate link opens a certificate viewer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using SPS.Crypto;
using static SPS.Crypto.CMS;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;


namespace CryptoClient
{
    public class TimeStampInfo : Form
    {
        #region Properties...
        /// <summary>
        /// Set only by the data constructor and later read by the link handler.
        /// </summary>
        public TimeStamp TimeStamp { get; private set; }
        #endregion

        #region Constructors...
        public TimeStampInfo()
        {
            InitializeComponent();
        }
        #endregion

        #region public TimeStampInfo: Constructors.
        /// <summary>Konstruktor für Anzeige einer Zeitstempelinformation</summary>
        /// <param name="TimeStamp">Zeitstempel</param>
        public TimeStampInfo(TimeStamp TimeStamp)
            : this()
        {
            if (TimeStamp == null) throw new ArgumentNullException("TimeStampInfo(): TimeStamp == null");
            this.TimeStamp = TimeStamp;
            textBox_Service_TSAName.Text = TimeStamp.TSAName;
            // Only the CN part of the subject is shown. Without a certificate the link text is
            // empty, which replaces the placeholder text set in InitializeComponent.
            linkLabel_Service_TSACertificate.Text = TimeStamp.TSACertificate != null ? Helper.GetNameComponent(TimeStamp.TSACertificate.Subject, "CN") : string.Empty;
            textBox_TimeStamp_SerialNumber.Text = TimeStamp.SerialNumber;
            // Day-first order and a 24-hour clock with seconds, independent of the user's date
            // order.
            textBox_TimeStamp_Time.Text = TimeStamp.Time.ToString("dd.MM.yyyy HH:mm:ss");
            textBox_TimeStamp_Accuracy.Text = TimeStamp.Accuracy.ToString();
            textBox_TimeStamp_PolicyID.Text = TimeStamp.PolicyID;
            textBox_TimeStamp_HashAlgorithm.Text = TimeStamp.HashAlgorithm;
        }
        #endregion


        #region public static DialogResult Show(IWin32Window Owner, TimeStamp TimeStamp): Zeitstemepl anzeigen
        /// <summary>Zeitstempel anzeigen.</summary>
        /// <param name="Owner">Besitzer</param>
        /// <param name="TimeStamp">Zeitstempel</param>
        public static DialogResult Show(IWin32Window Owner, TimeStamp TimeStamp)
        {
            // A form shown with ShowDialog is hidden, not disposed, when it closes, so the using
            // block frees it.
            using (TimeStampInfo dialog = new TimeStampInfo(TimeStamp))
                return dialog.ShowDialog(Owner);
        }
        #endregion

        #region private void linkLabel_Service_TSACertificate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e): Anzuegung des TSA-Zertifikat über Doppelklick
        private void linkLabel_Service_TSACertificate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link stays visible even when there is no certificate, so a click must be ignored
            // then.
            if (TimeStamp.TSACertificate != null)
            {
                // Mouse capture is released before the viewer opens, with this form's handle as
                // its owner.
                linkLabel_Service_TSACertificate.Capture = false;
                X509Certificate2UI.DisplayCertificate(TimeStamp.TSACertificate, Handle);
            }
        }
        #endregion


        #region protected override void Dispose(bool disposing)
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose call, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region private void InitializeComponent()
        /// <summary>
        /// button_Close returns OK and is both AcceptButton and CancelButton, so Enter and Escape
        /// also close the dialog with OK. The equal minimum and maximum heights of 305 allow only
        /// horizontal resizing.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox_Service = new System.Windows.Forms.GroupBox();
            this.label_Service_TSACertificate = new System.Windows.Forms.Label();
            this.textBox_Service_TSAName = new System.Windows.Forms.TextBox();
            this.label_Service_TSAName = new System.Windows.Forms.Label();
            this.groupBox_TimeStamp = new System.Windows.Forms.GroupBox();
            this.textBox_TimeStamp_HashAlgorithm = new System.Windows.Forms.TextBox();
            this.textBox_TimeStamp_PolicyID = new System.Windows.Forms.TextBox();
            this.textBox_TimeStamp_Accuracy = new System.Windows.Forms.TextBox();
            this.textBox_TimeStamp_Time = new System.Windows.Forms.TextBox();
            this.textBox_TimeStamp_SerialNumber = new System.Windows.Forms.TextBox();
            this.label_TimeStamp_HashAlgorithm = new System.Windows.Forms.Label();
            this.label_TimeStamp_PolicyID = new System.Windows.Forms.Label();
            this.label_TimeStamp_SerialNumber = new System.Windows.Forms.Label();
            this.label_TimeStamp_Accuracy = new System.Windows.Forms.Label();
            this.label_TimeStamp_Time = new System.Windows.Forms.Label();
            this.button_Close = new System.Windows.Forms.Button();
            this.linkLabel_Service_TSACertificate = new System.Windows.Forms.LinkLabel();
            this.groupBox_Service.SuspendLayout();
            this.groupBox_TimeStamp.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_Service
            // 
            this.groupBox_Service.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_Service.Controls.Add(this.linkLabel_Service_TSACertificate);
            this.groupBox_Service.Controls.Add(this.label_Service_TSACertificate);
            this.groupBox_Service.Controls.Add(this.textBox_Service_TSAName);
            this.groupBox_Service.Controls.Add(this.label_Service_TSAName);
            this.groupBox_Service.Location = new System.Drawing.Point(5, 5);
            this.groupBox_Service.Name = "groupBox_Service";
            this.groupBox_Service.Size = new System.Drawing.Size(500, 70);
            this.groupBox_Service.TabIndex = 9;
            this.groupBox_Service.TabStop = false;
            this.groupBox_Service.Text = global::CryptoClient.Properties.Resources.Text_ServiceInformation;
            // 
            // label_Service_TSACertificate
            // 
            this.label_Service_TSACertificate.Location = new System.Drawing.Point(5, 40);
            this.label_Service_TSACertificate.Name = "label_Service_TSACertificate";
            this.label_Service_TSACertificate.Size = new System.Drawing.Size(200, 20);
            this.label_Service_TSACertificate.TabIndex = 6;
            this.label_Service_TSACertificate.Text = global::CryptoClient.Properties.Resources.Text_Certificate2;
            this.label_Service_TSACertificate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox_Service_TSAName
            // 
            this.textBox_Service_TSAName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Service_TSAName.Location = new System.Drawing.Point(210, 15);
            this.textBox_Service_TSAName.Name = "textBox_Service_TSAName";
            this.textBox_Service_TSAName.ReadOnly = true;
            this.textBox_Service_TSAName.Size = new System.Drawing.Size(285, 20);
            this.textBox_Service_TSAName.TabIndex = 5;
            // 
            // label_Service_TSAName
            // 
            this.label_Service_TSAName.Location = new System.Drawing.Point(5, 15);
            this.label_Service_TSAName.Name = "label_Service_TSAName";
            this.label_Service_TSAName.Size = new System.Drawing.Size(200, 20);
            this.label_Service_TSAName.TabIndex = 4;
            this.label_Service_TSAName.Text = global::CryptoClient.Properties.Resources.Text_Name;
            this.label_Service_TSAName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox_TimeStamp
            // 
            this.groupBox_TimeStamp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_TimeStamp.Controls.Add(this.textBox_TimeStamp_HashAlgorithm);
            this.groupBox_TimeStamp.Controls.Add(this.textBox_TimeStamp_PolicyID);
            this.groupBox_TimeStamp.Controls.Add(this.textBox_TimeStamp_Accuracy);
            this.groupBox_TimeStamp.Controls.Add(this.textBox_TimeStamp_Time);
            this.groupBox_TimeStamp.Controls.Add(this.textBox_TimeStamp_SerialNumber);
            this.groupBox_TimeStamp.Controls.Add(this.label_TimeStamp_HashAlgorithm);
            this.groupBox_TimeStamp.Controls.Add(this.label_TimeStamp_PolicyID);
            this.groupBox_TimeStamp.Controls.Add(this.label_TimeStamp_SerialNumber);
            this.groupBox_TimeStamp.Controls.Add(this.label_TimeStamp_Accuracy);
            this.groupBox_TimeStamp.Controls.Add(this.label_TimeStamp_Time);
            this.groupBox_TimeStamp.Location = new System.Drawing.Point(5, 80);
            this.groupBox_TimeStamp.Name = "groupBox_TimeStamp";
            this.groupBox_TimeStamp.Size = new System.Drawing.Size(500, 145);
            this.groupBox_TimeStamp.TabIndex = 10;
            this.groupBox_TimeStamp.TabStop = false;
            this.groupBox_TimeStamp.Text = global::CryptoClient.Properties.Resources.Text_TimeStampInformation;
            // 
            // textBox_TimeStamp_HashAlgorithm
            // 
            this.textBox_TimeStamp_HashAlgorithm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_TimeStamp_HashAlgorithm.Location = new System.Drawing.Point(210, 115);
            this.textBox_TimeStamp_HashAlgorithm.Name = "textBox_TimeStamp_HashAlgorithm";
            this.textBox_TimeStamp_HashAlgorithm.ReadOnly = true;
            this.textBox_TimeStamp_HashAlgorithm.Size = new System.Drawing.Size(285, 20);
            this.textBox_TimeStamp_HashAlgorithm.TabIndex = 18;
            // 
            // textBox_TimeStamp_PolicyID
            // 
            this.textBox_TimeStamp_PolicyID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_TimeStamp_PolicyID.Location = new System.Drawing.Point(210, 90);
            this.textBox_TimeStamp_PolicyID.Name = "textBox_TimeStamp_PolicyID";
            this.textBox_TimeStamp_PolicyID.ReadOnly = true;
            this.textBox_TimeStamp_PolicyID.Size = new System.Drawing.Size(285, 20);
            this.textBox_TimeStamp_PolicyID.TabIndex = 17;
            // 
            // textBox_TimeStamp_Accuracy
            // 
            this.textBox_TimeStamp_Accuracy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_TimeStamp_Accuracy.Location = new System.Drawing.Point(210, 65);
            this.textBox_TimeStamp_Accuracy.Name = "textBox_TimeStamp_Accuracy";
            this.textBox_TimeStamp_Accuracy.ReadOnly = true;
            this.textBox_TimeStamp_Accuracy.Size = new System.Drawing.Size(285, 20);
            this.textBox_TimeStamp_Accuracy.TabIndex = 16;
            // 
            // textBox_TimeStamp_Time
            // 
            this.textBox_TimeStamp_Time.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_TimeStamp_Time.Location = new System.Drawing.Point(210, 40);
            this.textBox_TimeStamp_Time.Name = "textBox_TimeStamp_Time";
            this.textBox_TimeStamp_Time.ReadOnly = true;
            this.textBox_TimeStamp_Time.Size = new System.Drawing.Size(285, 20);
            this.textBox_TimeStamp_Time.TabIndex = 15;
            // 
            // textBox_TimeStamp_SerialNumber
            // 
            this.textBox_TimeStamp_SerialNumber.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_TimeStamp_SerialNumber.Location = new System.Drawing.Point(210, 15);
            this.textBox_TimeStamp_SerialNumber.Name = "textBox_TimeStamp_SerialNumber";
            this.textBox_TimeStamp_SerialNumber.ReadOnly = true;
            this.textBox_TimeStamp_SerialNumber.Size = new System.Drawing.Size(285, 20);
            this.textBox_TimeStamp_SerialNumber.TabIndex = 14;
            // 
            // label_TimeStamp_HashAlgorithm
            // 
            this.label_TimeStamp_HashAlgorithm.Location = new System.Drawing.Point(5, 115);
            this.label_TimeStamp_HashAlgorithm.Name = "label_TimeStamp_HashAlgorithm";
            this.label_TimeStamp_HashAlgorithm.Size = new System.Drawing.Size(200, 20);
            this.label_TimeStamp_HashAlgorithm.TabIndex = 13;
            this.label_TimeStamp_HashAlgorithm.Text = global::CryptoClient.Properties.Resources.Text_HashAlgorithm;
            this.label_TimeStamp_HashAlgorithm.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label_TimeStamp_PolicyID
            // 
            this.label_TimeStamp_PolicyID.Location = new System.Drawing.Point(5, 90);
            this.label_TimeStamp_PolicyID.Name = "label_TimeStamp_PolicyID";
            this.label_TimeStamp_PolicyID.Size = new System.Drawing.Size(200, 20);
            this.label_TimeStamp_PolicyID.TabIndex = 12;
            this.label_TimeStamp_PolicyID.Text = global::CryptoClient.Properties.Resources.Text_PolicyID;
            this.label_TimeStamp_PolicyID.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label_TimeStamp_SerialNumber
            // 
            this.label_TimeStamp_SerialNumber.Location = new System.Drawing.Point(5, 15);
            this.label_TimeStamp_SerialNumber.Name = "label_TimeStamp_SerialNumber";
            this.label_TimeStamp_SerialNumber.Size = new System.Drawing.Size(200, 20);
            this.label_TimeStamp_SerialNumber.TabIndex = 11;
            this.label_TimeStamp_SerialNumber.Text = global::CryptoClient.Properties.Resources.Text_SerialNumber2;
            this.label_TimeStamp_SerialNumber.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label_TimeStamp_Accuracy
            // 
            this.label_TimeStamp_Accuracy.Location = new System.Drawing.Point(5, 65);
            this.label_TimeStamp_Accuracy.Name = "label_TimeStamp_Accuracy";
            this.label_TimeStamp_Accuracy.Size = new System.Drawing.Size(200, 20);
            this.label_TimeStamp_Accuracy.TabIndex = 10;
            this.label_TimeStamp_Accuracy.Text = global::CryptoClient.Properties.Resources.Text_Accuracy;
            this.label_TimeStamp_Accuracy.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label_TimeStamp_Time
            // 
            this.label_TimeStamp_Time.Location = new System.Drawing.Point(5, 40);
            this.label_TimeStamp_Time.Name = "label_TimeStamp_Time";
            this.label_TimeStamp_Time.Size = new System.Drawing.Size(200, 20);
            this.label_TimeStamp_Time.TabIndex = 9;
            this.label_TimeStamp_Time.Text = global::CryptoClient.Properties.Resources.Text_TimeStampTime;
            this.label_TimeStamp_Time.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // button_Close
            // 
            this.button_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_Close.Location = new System.Drawing.Point(430, 240);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new System.Drawing.Size(75, 23);
            this.button_Close.TabIndex = 11;
            this.button_Close.Text = global::CryptoClient.Properties.Resources.Text_Close;
            this.button_Close.UseVisualStyleBackColor = true;
            // 
            // linkLabel_Service_TSACertificate
            // 
            this.linkLabel_Service_TSACertificate.ActiveLinkColor = System.Drawing.Color.Blue;
            this.linkLabel_Service_TSACertificate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabel_Service_TSACertificate.LinkColor = System.Drawing.Color.Blue;
            this.linkLabel_Service_TSACertificate.Location = new System.Drawing.Point(210, 40);
            this.linkLabel_Service_TSACertificate.Name = "linkLabel_Service_TSACertificate";
            this.linkLabel_Service_TSACertificate.Size = new System.Drawing.Size(285, 20);
            this.linkLabel_Service_TSACertificate.TabIndex = 7;
            this.linkLabel_Service_TSACertificate.TabStop = true;
            this.linkLabel_Service_TSACertificate.Text = "linkLabel1";
            this.linkLabel_Service_TSACertificate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.linkLabel_Service_TSACertificate.VisitedLinkColor = System.Drawing.Color.Blue;
            this.linkLabel_Service_TSACertificate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_Service_TSACertificate_LinkClicked);
            // 
            // TimeStampInfo
            // 
            this.AcceptButton = this.button_Close;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Close;
            this.ClientSize = new System.Drawing.Size(512, 271);
            this.Controls.Add(this.button_Close);
            this.Controls.Add(this.groupBox_TimeStamp);
            this.Controls.Add(this.groupBox_Service);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(2000, 305);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(520, 305);
            this.Name = "TimeStampInfo";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = global::CryptoClient.Properties.Resources.Text_TimeStampProperties;
            this.groupBox_Service.ResumeLayout(false);
            this.groupBox_Service.PerformLayout();
            this.groupBox_TimeStamp.ResumeLayout(false);
            this.groupBox_TimeStamp.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        private IContainer components;
        private GroupBox groupBox_Service;
        private LinkLabel linkLabel_Service_TSACertificate;
        private Label label_Service_TSACertificate;
        private TextBox textBox_Service_TSAName;
        private Label label_Service_TSAName;
        private GroupBox groupBox_TimeStamp;
        private Label label_TimeStamp_HashAlgorithm;
        private Label label_TimeStamp_PolicyID;
        private Label label_TimeStamp_SerialNumber;
        private Label label_TimeStamp_Accuracy;
        private Label label_TimeStamp_Time;
        private TextBox textBox_TimeStamp_HashAlgorithm;
        private TextBox textBox_TimeStamp_PolicyID;
        private TextBox textBox_TimeStamp_Accuracy;
        private TextBox textBox_TimeStamp_Time;
        private TextBox textBox_TimeStamp_SerialNumber;
        private Button button_Close;
    }
}
