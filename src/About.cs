using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace CryptoClient
{
    public class About : Form
    {
        #region система generated code
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose( bool disposing )
        {
            // Only an explicit Dispose call (disposing true) releases the designer container, and
            // only when it has been assigned.
            if( disposing && (components != null) )
                components.Dispose();
            base.Dispose( disposing );
        }

        private System.Windows.Forms.Label label_AssemblyFileVersion;
        private System.Windows.Forms.Label label_AssemblyCompany;
        private System.Windows.Forms.Label label_AssemblyCopyright;
        private System.Windows.Forms.Button button_OK;
        private Label label_AssemblyProduct;
    private PictureBox pictureBox_Logo;

        private void InitializeComponent()
        {
            this.label_AssemblyFileVersion = new System.Windows.Forms.Label();
            this.label_AssemblyCompany = new System.Windows.Forms.Label();
            this.label_AssemblyCopyright = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.label_AssemblyProduct = new System.Windows.Forms.Label();
            this.pictureBox_Logo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // label_AssemblyFileVersion
            // 
            this.label_AssemblyFileVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_AssemblyFileVersion.Location = new System.Drawing.Point(10, 125);
            this.label_AssemblyFileVersion.Name = "label_AssemblyFileVersion";
            this.label_AssemblyFileVersion.Size = new System.Drawing.Size(225, 25);
            this.label_AssemblyFileVersion.TabIndex = 2;
            this.label_AssemblyFileVersion.Text = "AssemblyFileVersion";
            this.label_AssemblyFileVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_AssemblyCompany
            // 
            this.label_AssemblyCompany.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_AssemblyCompany.Location = new System.Drawing.Point(10, 95);
            this.label_AssemblyCompany.Name = "label_AssemblyCompany";
            this.label_AssemblyCompany.Size = new System.Drawing.Size(225, 25);
            this.label_AssemblyCompany.TabIndex = 1;
            this.label_AssemblyCompany.Text = "AssemblyCompany";
            this.label_AssemblyCompany.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_AssemblyCopyright
            // 
            this.label_AssemblyCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_AssemblyCopyright.Location = new System.Drawing.Point(10, 155);
            this.label_AssemblyCopyright.Name = "label_AssemblyCopyright";
            this.label_AssemblyCopyright.Size = new System.Drawing.Size(225, 25);
            this.label_AssemblyCopyright.TabIndex = 3;
            this.label_AssemblyCopyright.Text = "AssemblyCopyright";
            this.label_AssemblyCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(72, 205);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(100, 23);
            this.button_OK.TabIndex = 6;
            this.button_OK.Text = global::CryptoClient.Properties.Resources.Text_OK;
            this.button_OK.UseVisualStyleBackColor = true;
            // 
            // label_AssemblyProduct
            // 
            this.label_AssemblyProduct.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label_AssemblyProduct.Location = new System.Drawing.Point(10, 65);
            this.label_AssemblyProduct.Name = "label_AssemblyProduct";
            this.label_AssemblyProduct.Size = new System.Drawing.Size(225, 25);
            this.label_AssemblyProduct.TabIndex = 7;
            this.label_AssemblyProduct.Text = "AssemblyProduct";
            this.label_AssemblyProduct.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox_Logo
            // 
            this.pictureBox_Logo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox_Logo.Image = global::CryptoClient.Properties.Resources.logo_sc;
            this.pictureBox_Logo.Location = new System.Drawing.Point(5, 10);
            this.pictureBox_Logo.Name = "pictureBox_Logo";
            this.pictureBox_Logo.Size = new System.Drawing.Size(240, 50);
            this.pictureBox_Logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox_Logo.TabIndex = 8;
            this.pictureBox_Logo.TabStop = false;
            // 
            // About
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_OK;
            this.ClientSize = new System.Drawing.Size(250, 235);
            this.Controls.Add(this.pictureBox_Logo);
            this.Controls.Add(this.label_AssemblyProduct);
            this.Controls.Add(this.label_AssemblyFileVersion);
            this.Controls.Add(this.label_AssemblyCompany);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.label_AssemblyCopyright);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::CryptoClient.Properties.Resources.fj_logo;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = global::CryptoClient.Properties.Resources.Text_AboutProgram;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Replaces each label's design-time placeholder text with the matching assembly attribute
        /// value.
        /// </summary>
        public About()
        {
            //
            // Обязательный вызов конструктора для работы конструктора формы Windows.Forms
            //
            InitializeComponent();

            Assembly Assembly = Assembly.GetExecutingAssembly();
            Attribute[] Attributes;

            Attributes = Attribute.GetCustomAttributes(Assembly, typeof(AssemblyProductAttribute));
            // Each lookup falls back to an empty string when the assembly has no such attribute.
            // For example, with no AssemblyCompanyAttribute the company label is blank rather than
            // showing its placeholder.
            label_AssemblyProduct.Text = Attributes.Length > 0 ? ((AssemblyProductAttribute)(Attributes[0])).Product : "";

            Attributes = Attribute.GetCustomAttributes(Assembly, typeof(AssemblyCompanyAttribute));
            label_AssemblyCompany.Text = Attributes.Length > 0 ? ((AssemblyCompanyAttribute)(Attributes[0])).Company : "";

            Attributes = Attribute.GetCustomAttributes(Assembly, typeof(AssemblyProductAttribute));
            label_AssemblyFileVersion.Text = Attributes.Length > 0 ? ((AssemblyProductAttribute)(Attributes[0])).Product : "";

            Attributes = Attribute.GetCustomAttributes(Assembly, typeof(AssemblyFileVersionAttribute));
            // This last assignment sets the text that the file version label finally shows: the
            // AssemblyFileVersionAttribute version string.
            label_AssemblyFileVersion.Text = Attributes.Length > 0 ? ((AssemblyFileVersionAttribute)(Attributes[0])).Version : "";
                
            Attributes = Attribute.GetCustomAttributes(Assembly, typeof(AssemblyCopyrightAttribute));
            label_AssemblyCopyright.Text = Attributes.Length > 0 ? ((AssemblyCopyrightAttribute)(Attributes[0])).Copyright : "";
        }
    }
}
