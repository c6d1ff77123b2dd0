/*
 * Side panel with a logo strip, a coloured delimiter and an area holding a top-docked stack of
 * LeftPanelItem controls, which are set through Items. The top three quarters of the background
 * are painted as a gradient and the rest is white.
 */
using System.Collections.Generic;
using System.ComponentModel; 
using System.Drawing;
using System.Windows.Forms;

namespace CryptoClient.MainForm
{
  public class LeftPanel : UserControl
  {
    private IContainer components;
    private Panel Panel_Logo;
    public Panel Panel_Delimiter;
    private Panel Panel_Items;

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public List<LeftPanelItem> Items
    {
      set
      {
        // Removes only LeftPanelItem controls and walks backwards so that each removal leaves
        // unvisited indices in place; a null value just clears the items.
        for( int i = Panel_Items.Controls.Count - 1; i >= 0; i-- )
          if( Panel_Items.Controls[ i ] is LeftPanelItem )
            Panel_Items.Controls.Remove( Panel_Items.Controls[ i ] ); 

        if( value != null )
          for( int i = value.Count - 1; i >= 0; i-- )
          {
            LeftPanelItem item = value[ i ];
            item.Dock = DockStyle.Top; 
            Panel_Items.Controls.Add( item );
          }
      }

      get
      {
        // A new list is built on each call, so changing it leaves the panel unchanged.
        List<LeftPanelItem> Values = new List<LeftPanelItem>(); 
        foreach( Control c in Panel_Items.Controls )
          if( c is LeftPanelItem )
            Values.Add( (LeftPanelItem)c ); 

        return Values; 
      }
    }

    public LeftPanel()
    {
      InitializeComponent();
    }

    protected override void OnPaintBackground( PaintEventArgs PaintEventArgs )
    {
      // Example: a height of 260 gives 780 >> 2 = 195, so the gradient covers 195 px and white
      // fills the remaining 65.
      Rectangle r = new Rectangle( 0, 0, ClientRectangle.Width, ClientRectangle.Height * 3 >> 2 );
      // A gradient brush can't be built on an empty rectangle.
      if( ( PaintEventArgs.ClipRectangle.Width <= 0 ) || ( PaintEventArgs.ClipRectangle.Height <= 0 ) ||
          ( r.Width <= 0 ) || ( r.Height <= 0 ) )
        return;

      using( System.Drawing.Drawing2D.LinearGradientBrush Brush = new System.Drawing.Drawing2D.LinearGradientBrush( r, Color.Gainsboro, Color.White,
        System.Drawing.Drawing2D.LinearGradientMode.Vertical ) )
        PaintEventArgs.Graphics.FillRectangle( Brush, r ); 

      using( SolidBrush Brush = new SolidBrush( Color.White ) )
        PaintEventArgs.Graphics.FillRectangle( Brush,
              new Rectangle( 0, r.Height, ClientRectangle.Width, ClientRectangle.Height - r.Height ) );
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
      Panel_Logo = new Panel();
      Panel_Items = new Panel();
      SuspendLayout();
      // 
      // Panel_Logo
      // 
      Panel_Logo.BackColor = Color.White;
      Panel_Logo.BackgroundImage = CryptoClient.Properties.Resources.logo_sc;
      Panel_Logo.BackgroundImageLayout = ImageLayout.Stretch;
      Panel_Logo.Dock = DockStyle.Top;
      Panel_Logo.Location = new Point( 0, 0 );
      Panel_Logo.Name = "Panel_Logo";
      Panel_Logo.Size = new Size( 174, 49 );
      Panel_Logo.TabIndex = 0;
      // 
      // Panel_Delimiter
      // 
      Panel_Delimiter.BackColor = Color.FromArgb( 237, 29, 59 );
      Panel_Delimiter.Dock = DockStyle.Top;
      Panel_Delimiter.Location = new Point( 0, 49 );
      Panel_Delimiter.Name = "Panel_Delimiter";
      Panel_Delimiter.Size = new Size( 174, 5 );
      Panel_Delimiter.TabIndex = 1;
      // 
      // Panel_Items
      // 
      Panel_Items.BackColor = Color.Transparent;
      Panel_Items.Dock = DockStyle.Fill;
      Panel_Items.Location = new Point( 0, 54 );
      Panel_Items.Name = "Panel_Items";
      Panel_Items.Padding = new Padding( 5 );
      Panel_Items.Size = new Size( 174, 206 );
      Panel_Items.TabIndex = 2;
      // 
      // LeftPanel
      // 
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add( Panel_Items );
      Controls.Add( Panel_Delimiter );
      Controls.Add( Panel_Logo );
      Name = "LeftPanel";
      Size = new Size( 174, 260 );
      ResumeLayout( false );
    }

  }
}
