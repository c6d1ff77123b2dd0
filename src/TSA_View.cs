/*
 * Edits a named list of ConnectionSettings in a grid, one row per entry, with each row keeping its
 * settings object in Tag beside the Name, Address and settings-link cells. The TSA property loads
 * rows from a dictionary and rebuilds one from the rows that have both a name and an address. Cell
 * validation rejects duplicate names and any non-empty address that NetRoutines.IsUriValid
 * refuses. Row validation keeps focus on a row until both cells are filled, and the Add button
 * runs that same check before appending a row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using static CryptoClient.DataGridViewsRoutines;

namespace CryptoClient
{
	/// <summary>
	/// Управление элементом управления - список служб штампов времени.
	/// </summary>
	public class TSA_View : UserControl
	{
		#region Поля

		bool m_ReadOnly = false; // Только чтение.
		#endregion

		#region Свойства

		/// <summary>
		/// Только чтение.
		/// </summary>
		[Browsable(true)]
		[DefaultValue( false)]
		[EditorBrowsable( EditorBrowsableState.Always)]
		public bool ReadOnly
        {
			get
            {
				return m_ReadOnly;
            }
			set
            {
				m_ReadOnly = value;
            }
        }

		/// <summary>
		/// Возвращает список настроек служб штампов времени.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable( EditorBrowsableState.Never)]
		public Dictionary<string, ConnectionSettings> TSA
		{
			// Builds a new dictionary on each read, keyed by the Name text. Incomplete rows are
			// skipped, and a complete row without a ConnectionSettings Tag throws. Dictionary.Add
			// throws on a repeated name, which the name check in cell validation blocks while
			// editing.
			get
			{
				Dictionary<string, ConnectionSettings> list = new Dictionary<string, ConnectionSettings>();

				foreach ( DataGridViewRow row in dataGridView.Rows )
				{
					if ( !string.IsNullOrEmpty( row.Cells[ "Column_Name"].Value as string) &&
						 !string.IsNullOrEmpty( row.Cells[ "Column_Address"].Value as string) )
					{
						// The stored value is the Tag object itself, so a later address edit,
						// which sets its Uri in place, also shows in a dictionary already
						// returned.
						ConnectionSettings settings = row.Tag as ConnectionSettings;

						if  (settings == null)
                        {
							throw new Exception( "TSA: connectionSettings == null.");
                        }

						list.Add( row.Cells[ "Column_Name"].Value.ToString(), settings);
					}
				}

				return list;
			}
			set
			{
				dataGridView.Rows.Clear();

				if ( value != null )
				{
					foreach ( string name in value.Keys )
					{
						ConnectionSettings settings = value[ name];

						DataGridViewRow row = dataGridView.Rows[ dataGridView.Rows.Add()];

						row.Tag = settings;

						row.Cells[ "Column_Name"    ].Value = name;
						row.Cells[ "Column_Name"    ].ToolTipText = name;
						// Each value must be non-null, since its Uri is read here.
						row.Cells[ "Column_Address" ].Value = settings.Uri;
						row.Cells[ "Column_Address" ].ToolTipText = settings.Uri;
						row.Cells[ "Column_Settings"].Value = CryptoClient.Properties.Resources.Text_Settings;
						row.Cells[ "Column_Settings"].ToolTipText = CryptoClient.Properties.Resources.Text_ConnectionSettings;
					}
				}
			}
		}
		#endregion
		public TSA_View()
		{
			InitializeComponent();
		}
        #region Управление

		/// <summary>
		/// Header clicks (row -1) are ignored, and any other cell needs a Tag. Only the settings
		/// link opens the dialog: OK replaces the Tag with the dialog's result, any other result
		/// keeps the old object, and the dialog is disposed either way.
		/// </summary>
		private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if ( e.RowIndex < 0 )
			{
				return;
			}

			DataGridViewRow row = dataGridView.Rows[ e.RowIndex];

			ConnectionSettings settings = row.Tag as ConnectionSettings;

			if  (settings == null)
            {
				throw new Exception( "dataGridView_CellContentClick(): settings == null.");
			}

			if ( e.ColumnIndex == Column_Settings.Index )
			{
				// Редактирование параметров соединения.
				ConnectionSettingsUI connectionSettingsUI = new ConnectionSettingsUI( false, true, settings);
				if ( connectionSettingsUI.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
					row.Tag = connectionSettingsUI.ConnectionSettings;
				}
				connectionSettingsUI.Dispose();
			}
		}

		private void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			if ( e.RowIndex < 0 )
			{
				return;
			}

			DataGridViewRow row = dataGridView.Rows[ e.RowIndex];

			ConnectionSettings settings = row.Tag as ConnectionSettings;

			if  (settings == null)
            {
				throw new Exception( "dataGridView_CellValidating(): settings == null.");
			}

			// Empty names pass here and are caught by row validation. Other names are compared
			// exactly, case included, with each other row's stored name, so renaming a second row
			// to the first row's name shows an error and e.Cancel keeps the user in the cell.
			if ( e.ColumnIndex == Column_Name.Index )
			{
				// Наименование.
				string text = (e.FormattedValue as string) ?? "";

				if  (!string.IsNullOrEmpty( text))
				{
				    foreach ( DataGridViewRow r in dataGridView.Rows )
				    {
						// Нельзя создавать две службы с одинаковыми именами.
					    if ( r.Index != row.Index && r.Cells[ e.ColumnIndex].Value != null && r.Cells[ e.ColumnIndex].Value.ToString() == text )
					    {
						    System.Windows.Forms.MessageBox.Show( string.Format( Properties.Resources.Text_TSA_Exists), Properties.Resources.Text_Error, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
						    e.Cancel = true;
						    return;
					    }
				    }
				}
			}

			if ( e.ColumnIndex == Column_Address.Index )
			{
				// Адрес.
				string text = (e.FormattedValue as string) ?? "";

				// An empty address passes and is left to row validation. A non-empty one must
				// satisfy IsUriValid, which can return a rewritten form in text, and a refusal
				// cancels without any message.
				if ( !string.IsNullOrEmpty( text) && !NetRoutines.IsUriValid( text, out text) )
				{
					e.Cancel = true;
					return;
				}

				// Keeps the cell and the Tag's Uri in step, so the getter returns what the grid
				// shows.
				row.Cells[ "Column_Address"].Value = settings.Uri = text;
			}
		}

		private void dataGridView_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
		{
			if ( e.RowIndex < 0 )
			{
				return;
			}

			// Also called directly by the Add button. Name is checked before address, so a row
			// with both empty sends the user to the name cell first; BeginEdit(false) opens the
			// editor without selecting its text.
			DataGridViewRow row = dataGridView.Rows[ e.RowIndex];

			if ( string.IsNullOrEmpty( row.Cells[ "Column_Name"].Value as string) )
			{
				dataGridView.CurrentCell = row.Cells[ "Column_Name"];
				dataGridView.BeginEdit( false);
				e.Cancel = true;

				return;
			}

			if ( string.IsNullOrEmpty( row.Cells[ "Column_Address"].Value as string) )
			{
				dataGridView.CurrentCell = row.Cells[ "Column_Address"];
				dataGridView.BeginEdit( false);
				e.Cancel = true;
			}
		}

		private void button_Add_Click(object sender, EventArgs e)
		{
			// Проверка данных.
			if ( dataGridView.CurrentRow != null )
			{
				// The same row rules run on the current row before adding, and a failing row keeps
				// the user on it.
				DataGridViewCellCancelEventArgs e1 = new DataGridViewCellCancelEventArgs( dataGridView.CurrentCell.ColumnIndex, dataGridView.CurrentCell.RowIndex);
				dataGridView_RowValidating( dataGridView, e1);
				if ( e1.Cancel )
				{
					return;
				}
			}

			// Добавление новой записи.
			DataGridViewRow row = dataGridView.Rows[ dataGridView.Rows.Add()];

			// A fresh Tag is needed because the click and validation handlers throw on a row
			// without one; cell 0 below is the name column.
			row.Tag = new ConnectionSettings();
				
			row.Cells[ "Column_Settings"].Value = CryptoClient.Properties.Resources.Text_Settings;
			row.Cells[ "Column_Settings"].ToolTipText = CryptoClient.Properties.Resources.Text_ConnectionSettings;
			
			dataGridView.CurrentCell = row.Cells[0];
			dataGridView.BeginEdit( false);
		}

		private void button_Del_Click(object sender, EventArgs e)
		{
			// Keyboard deletion is off in the designer, so rows leave only here or through the TSA
			// setter.
			if ( dataGridView.CurrentRow != null )
			{
				dataGridView.Rows.Remove( dataGridView.CurrentRow);
			}
		}

		protected override void OnResize(EventArgs EventArgs)
		{
			base.OnResize( EventArgs);

			// The horizontal gap between the buttons is reused as the vertical gap. With the
			// designer layout dx is 105 - 100 = 5, so a 500 by 200 control gets a grid 172 high
			// and buttons at top 177.
			int dx = button_Del.Left - button_Add.Right;

			dataGridView.Size = new Size( this.Width, this.Height - dx - button_Add.Height);
			button_Add.Top = button_Del.Top = dataGridView.Bottom + dx;
		}
        #endregion

		#region IDisposable
		protected override void Dispose(bool disposing)
		{
			if ( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.Column_Name = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column_Address = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column_Settings = new DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix();
			this.Column_Dummy = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.button_Add = new System.Windows.Forms.Button();
			this.button_Del = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_Name,
            this.Column_Address,
            this.Column_Settings,
            this.Column_Dummy});
			this.dataGridView.Location = new System.Drawing.Point(0, 0);
			this.dataGridView.MultiSelect = false;
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.RowHeadersVisible = false;
			dataGridViewCellStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridView.RowsDefaultCellStyle = dataGridViewCellStyle;
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.dataGridView.ShowCellErrors = false;
			this.dataGridView.ShowEditingIcon = false;
			this.dataGridView.ShowRowErrors = false;
			this.dataGridView.Size = new System.Drawing.Size(500, 170);
			this.dataGridView.TabIndex = 0;
			this.dataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView_CellValidating);
			this.dataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellContentClick);
			this.dataGridView.RowValidating += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridView_RowValidating);
			// 
			// Column_Name
			// 
			this.Column_Name.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.Column_Name.FillWeight = 50F;
			this.Column_Name.HeaderText = global::CryptoClient.Properties.Resources.Text_Name2;
			this.Column_Name.Name = "Column_Name";
			this.Column_Name.ToolTipText = global::CryptoClient.Properties.Resources.Text_TSA_Name;
			// 
			// Column_Address
			// 
			this.Column_Address.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.Column_Address.FillWeight = 50F;
			this.Column_Address.HeaderText = global::CryptoClient.Properties.Resources.Text_Address;
			this.Column_Address.Name = "Column_Address";
			this.Column_Address.ToolTipText = global::CryptoClient.Properties.Resources.Text_TSA_Address;
			// 
			// Column_Settings
			// 
			this.Column_Settings.ActiveLinkColor = System.Drawing.Color.Blue;
			this.Column_Settings.HeaderText = "";
			this.Column_Settings.Name = "Column_Settings";
			this.Column_Settings.ReadOnly = true;
			this.Column_Settings.TrackVisitedState = false;
			this.Column_Settings.VisitedLinkColor = System.Drawing.Color.Blue;
			this.Column_Settings.Width = 120;
			// 
			// Column_Dummy
			// 
			this.Column_Dummy.HeaderText = "";
			this.Column_Dummy.MinimumWidth = 2;
			this.Column_Dummy.Name = "Column_Dummy";
			this.Column_Dummy.ReadOnly = true;
			this.Column_Dummy.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.Column_Dummy.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.Column_Dummy.Width = 2;
			// 
			// button_Add
			// 
			this.button_Add.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.button_Add.Location = new System.Drawing.Point(0, 175);
			this.button_Add.Name = "button_Add";
			this.button_Add.Size = new System.Drawing.Size(100, 23);
			this.button_Add.TabIndex = 1;
			this.button_Add.Text = global::CryptoClient.Properties.Resources.Text_Add2;
			this.button_Add.UseVisualStyleBackColor = true;
			this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
			// 
			// button_Del
			// 
			this.button_Del.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.button_Del.Location = new System.Drawing.Point(105, 175);
			this.button_Del.Name = "button_Del";
			this.button_Del.Size = new System.Drawing.Size(100, 23);
			this.button_Del.TabIndex = 2;
			this.button_Del.Text = global::CryptoClient.Properties.Resources.Text_Remove;
			this.button_Del.UseVisualStyleBackColor = true;
			this.button_Del.Click += new System.EventHandler(this.button_Del_Click);
			// 
			// TSA_View
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dataGridView);
			this.Controls.Add(this.button_Add);
			this.Controls.Add(this.button_Del);
			this.Name = "TSA_View";
			this.Size = new System.Drawing.Size(500, 200);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Name;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Address;
		private DataGridViewLinkColumn_ColorFix Column_Settings;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Dummy;
		private System.Windows.Forms.Button button_Add;
		private System.Windows.Forms.Button button_Del;
		#endregion
	}
}
