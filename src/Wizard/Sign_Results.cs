/*
 * Shows the signing results. For attached signatures with at least one successful task, it adds a
 * checkbox that sets the wizard's ApplicationKey to "-e" when checked. The info box is hidden for
 * successful rows and shows the stored message for other rows.
 */
using System;
using System.Windows.Forms;

using CryptoClient.Properties;
using SPS.UI.WinForms.Wizard;

namespace CryptoClient.Wizard
{
  class Sign_Results : Base_Results<FileData_Sign>
  {
    private CheckBox checkBox_Encrypt;

    public override void Activate()
    {
      base.Activate();

      if (!FileData_Sign.Detached)
      {
        // A single OK task is enough to add the checkbox.
        bool HasSuccessfullResults = false;

        foreach (FileData fd in Context.Tasks)
          if (fd.Result.State == ProceedState.OK)
            HasSuccessfullResults = true;

        if (HasSuccessfullResults)
        {
          this.checkBox_Encrypt = new System.Windows.Forms.CheckBox();

          this.checkBox_Encrypt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));

          // The checkbox sits 30 px above the bottom and is as wide as the grid; the info box is
          // raised 50 px to make room for it.
          this.checkBox_Encrypt.Location = new System.Drawing.Point(5, this.Height - 30);
          this.checkBox_Encrypt.Name = "checkBox_Encrypt";
          this.checkBox_Encrypt.Size = new System.Drawing.Size(this.dataGridView.Width, 25);
          this.checkBox_Encrypt.TabIndex = 1;
          this.checkBox_Encrypt.Text = Resources.Sign_Results_checkBox_Encrypt_Text;
          this.checkBox_Encrypt.UseVisualStyleBackColor = true;
          this.checkBox_Encrypt.CheckedChanged += new System.EventHandler(this.checkBox_Encrypt_CheckedChanged);

          this.groupBox_Info.Top -= 50;

          this.Controls.Add(this.checkBox_Encrypt);
          this.PerformLayout();
        }
      }
    }

    protected override void ShowInfo(DataGridViewRow Row)
    {
      if (Row == null)
      {
        // With no row selected, the info box stays visible and the grid ends 5 px above it.
        dataGridView.Height = groupBox_Info.Top - 5 - dataGridView.Top;
        groupBox_Info.Visible = true;
        return;
      }

      FileData file = GetTask(Row);

      switch (file.Result.State)
      {
        case ProceedState.Abort:
        case ProceedState.Error:
        case ProceedState.None:
          dataGridView.Height = groupBox_Info.Top - 5 - dataGridView.Top;
          groupBox_Info.Visible = true;
          textBox_Info.Text = file.Result.Message;

          break;
        case ProceedState.OK:
          // For successful rows, the grid also fills the space of the hidden info box.
          dataGridView.Height = groupBox_Info.Top + groupBox_Info.Height - dataGridView.Top;
          groupBox_Info.Visible = false;
          break;

        default:
          // Any other state is rejected with an exception.
          throw new NotSupportedException(Resources.NotSupportedProceedState);
      }
    }

    private void checkBox_Encrypt_CheckedChanged(object sender, EventArgs e)
    {
      // Unchecking sets the key back to an empty string.
      if (checkBox_Encrypt.Checked)
        Context.Wizard.ApplicationKey = "-e";
      else
        Context.Wizard.ApplicationKey = "";
    }

  }
}
