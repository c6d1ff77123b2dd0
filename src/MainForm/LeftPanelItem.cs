/*
 * A left panel entry: a bold link label fills the control above a thin delimiter strip docked at
 * the bottom. The three-argument constructor sets the control's Name and the label's text, and
 * attaches the handler to the label's Click event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CryptoClient.MainForm
{
  public class LeftPanelItem : UserControl
  {
    private IContainer components;
    private Panel Panel_Delimiter;
    private LinkLabel LinkLabel_Command;

    public LeftPanelItem()
    {
      InitializeComponent();
    }

    public LeftPanelItem( string Name, string Command, EventHandler OnCommand ) : this()
    {
      this.Name = Name; 
      LinkLabel_Command.Text = Command;
      LinkLabel_Command.Click += OnCommand; 
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
        components.Dispose();
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      Panel_Delimiter = new Panel();
      LinkLabel_Command = new LinkLabel();
      SuspendLayout();
      // 
      // Panel_Delimiter
      // 
      Panel_Delimiter.BackgroundImage = CryptoClient.Properties.Resources.Delimiter_1;
      Panel_Delimiter.Dock = DockStyle.Bottom;
      Panel_Delimiter.Location = new Point( 0, 35 );
      Panel_Delimiter.Name = "Panel_Delimiter";
      Panel_Delimiter.Size = new Size( 174, 5 );
      Panel_Delimiter.TabIndex = 1;
      // 
      // LinkLabel_Command
      // 
      LinkLabel_Command.ActiveLinkColor = Color.FromArgb( 147, 149, 152 );
      LinkLabel_Command.DisabledLinkColor = Color.FromArgb( 147, 149, 152 );
      LinkLabel_Command.Dock = DockStyle.Fill;
      LinkLabel_Command.Font = new Font( "Verdana", 12F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 204 ) ) );
      LinkLabel_Command.LinkBehavior = LinkBehavior.NeverUnderline;
      LinkLabel_Command.LinkColor = Color.FromArgb( 147, 149, 152 );
      LinkLabel_Command.Location = new Point( 0, 0 );
      LinkLabel_Command.Name = "LinkLabel_Command";
      LinkLabel_Command.Size = new Size( 174, 35 );
      LinkLabel_Command.TabIndex = 0;
      LinkLabel_Command.TextAlign = ContentAlignment.MiddleLeft;
      LinkLabel_Command.VisitedLinkColor = Color.FromArgb( 147, 149, 152 );
      // 
      // LeftPanelItem
      // 
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = Color.Transparent;
      Controls.Add( LinkLabel_Command );
      Controls.Add( Panel_Delimiter );
      Name = "LeftPanelItem";
      Size = new Size( 174, 40 );
      ResumeLayout( false );
    }
  }
}
