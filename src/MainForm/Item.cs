/*
 * A clickable tile showing a bold link-style title over a grey description, with a hand cursor
 * over the whole control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CryptoClient.MainForm
{
  /// <summary>
  /// Плитка раздела: заголовок-ссылка и описание под ним; щелчок в любом месте плитки выполняет команду.
  /// </summary>
  public class Item : UserControl
  {
    private IContainer components;
    private LinkLabel LinkLabel_Title;
    private Label Label_Description;

    public Item()
    {
      InitializeComponent();
    }

    public Item( string Name, string Title, string Description, EventHandler OnClick ) : this()
    {
      this.Name = Name;
      LinkLabel_Title.Text = Title;
      Label_Description.Text = Description;
      Click += OnClick;
      // Label clicks are forwarded with the Item as sender, so the handler sees the same sender
      // wherever the tile is clicked. Clicks on the Item itself reach OnClick directly.
      LinkLabel_Title.Click += delegate( object sender, EventArgs e ) { OnClick( this, e ); };
      Label_Description.Click += delegate( object sender, EventArgs e ) { OnClick( this, e ); };
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
        components.Dispose();
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      LinkLabel_Title = new LinkLabel();
      Label_Description = new Label();
      SuspendLayout();
      // 
      // LinkLabel_Title
      // 
      LinkLabel_Title.Font = new Font( "Verdana", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 204 ) ) );
      LinkLabel_Title.LinkBehavior = LinkBehavior.HoverUnderline;
      LinkLabel_Title.Location = new Point( 3, 1 );
      LinkLabel_Title.Name = "LinkLabel_Title";
      LinkLabel_Title.Size = new Size( 554, 16 );
      LinkLabel_Title.TabIndex = 0;
      // 
      // Label_Description
      // 
      Label_Description.ForeColor = Color.FromArgb( 147, 149, 152 );
      Label_Description.Location = new Point( 3, 18 );
      Label_Description.Name = "Label_Description";
      Label_Description.Size = new Size( 554, 15 );
      Label_Description.TabIndex = 1;
      // 
      // Item
      // 
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = Color.Transparent;
      Controls.Add( LinkLabel_Title );
      Controls.Add( Label_Description );
      Cursor = Cursors.Hand;
      Name = "Item";
      Size = new Size( 560, 34 );
      ResumeLayout( false );
    }
  }
}
