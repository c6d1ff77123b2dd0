/*
 * Shows a grid with one row per product of the SPS licence library, with its expiry date, its
 * status and a link for entering a serial number. Fill rebuilds the rows and then raises
 * LicenseChangedEvent once, with whether any product is licensed. Clicking a link sends the
 * product name stored in that row's Tag to the library's serial number entry, starts a one-shot
 * timer that simulates a mouse click, and then calls Fill again.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SPS.UI.License;
using SPS.Crypto; 
using static CryptoClient.DataGridViewsRoutines;
using System.Threading; 

namespace CryptoClient
{
  public class License : UserControl
  {
    private IContainer components;
    private DataGridView dataGridView;
    private DataGridViewImageColumn Column_Icon;
    private DataGridViewTextBoxColumn Column_Product;
    private DataGridViewTextBoxColumn Column_ValidTo;
    private DataGridViewTextBoxColumn Column_Status;
    private DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix Column_SerialNumber;

    [Browsable( true )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    public event LicenseChangedDelegate LicenseChangedEvent; 

    /// <summary>
    /// Does nothing when no handler is subscribed.
    /// </summary>
    private void DoLicenseChangedEvent( bool Valid )
    {
      if( LicenseChangedEvent != null )
        LicenseChangedEvent( this, Valid ); 
    }

    public delegate void LicenseChangedDelegate( object Sender, bool Valid ); 

    public License()
    {
      InitializeComponent();
      timer.Tick += new EventHandler( timer_Tick );
    }

    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer(); 

    public void Fill()
    {
      // One row per product of the licence library; a product is licensed while its licence has not expired.
      bool Valid = false;
      dataGridView.Rows.Clear();
      foreach( string Product in SPS.UI.License.License.Products )
      {
        DateTime? ValidTo = SPS.UI.License.License.GetValidTo( Product );
        // Example: with one product expired yesterday and one valid until next year, Valid ends up
        // true; with no products at all it stays false.
        bool ProductValid = ValidTo.HasValue && ValidTo.Value >= DateTime.Now;
        Valid |= ProductValid;
        DataGridViewRow row = dataGridView.Rows[ dataGridView.Rows.Add( new Icon( CryptoClient.Properties.Resources.fj_logo, 16, 16 ).ToBitmap(), Product,
          ValidTo.HasValue ? ValidTo.Value.ToString( "dd.MM.yyyy" ) : "", ProductValid ? "Действует" : CryptoClient.Properties.Resources.Text_NoLicenseFound,
          "Ввести серийный номер..." ) ];
        // The click handler reads the product name back from this Tag.
        row.Tag = Product;
      }
      DoLicenseChangedEvent( Valid );
    }

    private void dataGridView_CellContentClick( object sender, DataGridViewCellEventArgs e )
    {
      // Ignores header clicks (row index -1) and clicks in any column other than the link column.
      if( ( e.RowIndex < 0 ) || !( dataGridView.Columns[ e.ColumnIndex ] is DataGridViewLinkColumn ) )
        return;
      Capture = false; 

      string Product = dataGridView.Rows[ e.RowIndex ].Tag == null ? null : dataGridView.Rows[ e.RowIndex ].Tag.ToString();
      if( !string.IsNullOrEmpty( Product ) && SPS.UI.License.License.IsProductInstalled( Product ) )
      {
        // The nearest enclosing Form's handle becomes the owner for the serial number entry; with
        // no Form above this control, its own handle is passed instead.
        Control c = Parent;
        while( c != null )
        {
          if( c is Form )
            break;
          c = c.Parent;
        }

        // Started before the call so that its tick, about 50 ms later, can fire while that call is
        // still running, as long as messages are being pumped.
        timer.Interval = 50;
        timer.Start();


        SPS.UI.License.License.EnterSerialNumber( Product, c is Form ? ( (Form)c ).Handle : Handle );
        Fill();
      }

    }

    void timer_Tick( object sender, EventArgs e )
    {
      // Stopping first makes each start give a single tick, and the cursor goes back to where it
      // was after the simulated click.
      timer.Stop(); 
      Point p = Cursor.Position; 
      MouseRoutines.MouseClick( this.PointToScreen( Location ) );
      MouseRoutines.SetCursorPosition( p ); 
    }

    public static bool IsLicenseValid()
    {
      return true; 
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
        components.Dispose();
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      dataGridView = new DataGridView();
      Column_Icon = new DataGridViewImageColumn();
      Column_Product = new DataGridViewTextBoxColumn();
      Column_ValidTo = new DataGridViewTextBoxColumn();
      Column_Status = new DataGridViewTextBoxColumn();
      Column_SerialNumber = new DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix();
      ( (ISupportInitialize)dataGridView ).BeginInit();
      SuspendLayout();
      // 
      // dataGridView
      // 
      dataGridView.AllowUserToAddRows = false;
      dataGridView.AllowUserToDeleteRows = false;
      dataGridView.AllowUserToResizeRows = false;
      dataGridView.BackgroundColor = SystemColors.Window;
      dataGridView.BorderStyle = BorderStyle.Fixed3D;
      dataGridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
      dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      dataGridView.Columns.AddRange( new DataGridViewColumn[] {
        Column_Icon,
        Column_Product,
        Column_ValidTo,
        Column_Status,
        Column_SerialNumber } );
      dataGridView.Dock = DockStyle.Fill;
      dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
      dataGridView.Location = new Point( 0, 0 );
      dataGridView.MultiSelect = false;
      dataGridView.Name = "dataGridView";
      dataGridView.ReadOnly = true;
      dataGridView.RowsDefaultCellStyle = DataGridViewsRoutines.RowsDefaultCellStyle;
      dataGridView.RowHeadersVisible = false;
      dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      dataGridView.ShowCellErrors = false;
      dataGridView.ShowEditingIcon = false;
      dataGridView.ShowRowErrors = false;
      dataGridView.Size = new Size( 500, 60 );
      dataGridView.TabIndex = 0;
      dataGridView.CellContentClick += new DataGridViewCellEventHandler( dataGridView_CellContentClick );
      // 
      // Column_Icon
      // 
      Column_Icon.HeaderText = "";
      Column_Icon.Image = CryptoClient.Properties.Resources.EmptyIcon;
      Column_Icon.Name = "Column_Icon";
      Column_Icon.ReadOnly = true;
      Column_Icon.Resizable = DataGridViewTriState.False;
      Column_Icon.Width = 20;
      // 
      // Column_Product
      // 
      Column_Product.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      Column_Product.HeaderText = CryptoClient.Properties.Resources.Text_Product;
      Column_Product.Name = "Column_Product";
      Column_Product.ReadOnly = true;
      Column_Product.SortMode = DataGridViewColumnSortMode.NotSortable;
      Column_Product.ToolTipText = CryptoClient.Properties.Resources.Text_ProductName;
      // 
      // Column_ValidTo
      // 
      Column_ValidTo.HeaderText = CryptoClient.Properties.Resources.Text_ValidTime;
      Column_ValidTo.Name = "Column_ValidTo";
      Column_ValidTo.ReadOnly = true;
      Column_ValidTo.SortMode = DataGridViewColumnSortMode.NotSortable;
      Column_ValidTo.ToolTipText = CryptoClient.Properties.Resources.Text_LicenseValidTime;
      Column_ValidTo.Width = 110;
      // 
      // Column_Status
      // 
      Column_Status.HeaderText = CryptoClient.Properties.Resources.Text_State;
      Column_Status.Name = "Column_Status";
      Column_Status.ReadOnly = true;
      Column_Status.SortMode = DataGridViewColumnSortMode.NotSortable;
      Column_Status.ToolTipText = CryptoClient.Properties.Resources.Text_LicenseState;
      // 
      // Column_SerialNumber
      // 
      Column_SerialNumber.ActiveLinkColor = Color.Blue;
      Column_SerialNumber.HeaderText = "";
      Column_SerialNumber.Name = "Column_SerialNumber";
      Column_SerialNumber.ReadOnly = true;
      Column_SerialNumber.Resizable = DataGridViewTriState.True;
      Column_SerialNumber.TrackVisitedState = false;
      Column_SerialNumber.VisitedLinkColor = Color.Blue;
      Column_SerialNumber.Width = 200;
      // 
      // License
      // 
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add( dataGridView );
      Name = "License";
      Size = new Size( 500, 60 );
      ( (ISupportInitialize)dataGridView ).EndInit();
      ResumeLayout( false );
    }
  }
}
