/*
 * Edits an ordered list of ConnectionSettings inside a checkable group box, with each grid row
 * holding its settings in Tag beside an Address cell, a choose button and a settings link. The TSA
 * getter returns null while the box is unchecked; otherwise it returns the Tags of rows that have
 * an address. The choose button copies an entry picked from the saved Settings into the row, and
 * the link edits the row's own settings. Address validation defers wholly to
 * NetRoutines.IsUriValid with its extra argument set.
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
	public class TSA_View2 : UserControl
	{
        #region Свойства

        /// <summary>
        /// Признак включения.
        /// </summary>
		public bool Checked
		{
			get
			{
                // Reads and writes the group box's check state, which TSA consults before
                // returning anything.
                return collapsableGroupBox_CheckBox.Checked;
			}
			set
			{
                collapsableGroupBox_CheckBox.Checked = value;
			}
		}

		/// <summary>
		/// Заголовок.
		/// </summary>
		public string Text
		{
			set
			{
                // Sets the group box caption; there is no getter.
                collapsableGroupBox_CheckBox.Text = value;
			}
		}

		/// <summary>
		/// Возвращает список настроек служб штампов времени.
		/// </summary>
		public List<ConnectionSettings> TSA
		{
			get
			{
				// Unchecked yields null rather than an empty list, so callers can tell a
				// switched-off list from an empty one. Rows without an address are skipped, and an
				// addressed row without a ConnectionSettings Tag throws.
				if ( Checked )
				{
					List<ConnectionSettings> list = new List<ConnectionSettings>();

					foreach ( DataGridViewRow row in dataGridView.Rows )
					{
						if ( !string.IsNullOrEmpty( row.Cells[ "Column_Address"].Value as string) )
						{
							ConnectionSettings settings = row.Tag as ConnectionSettings;

							if  (settings == null)
							{
								throw new Exception( "TSA: connectionSettings == null.");
							}

							// Adds the Tag object itself, in grid row order.
							list.Add( settings);
						}
					}

					return list;
				}

				return null;
			}
			set
			{
				// Replaces all rows and leaves the check state alone; null clears the grid, and
				// each listed settings object must be non-null.
				dataGridView.Rows.Clear();

				if ( value != null )
				{
					foreach ( ConnectionSettings settings in value )
					{
						DataGridViewRow row = dataGridView.Rows[ dataGridView.Rows.Add()];

						row.Tag = settings;

						row.Cells[ "Column_Address"].Value         = settings.Uri;
						row.Cells[ "Column_Address"].ToolTipText   = settings.Uri;
						row.Cells[ "Column_Choose"].Value          = CryptoClient.Properties.Resources.Text_Ellipsis;
						row.Cells[ "Column_Choose"].ToolTipText    = CryptoClient.Properties.Resources.Text_ChooseTSA2;
						row.Cells[ "Column_Settings"].Value        = CryptoClient.Properties.Resources.Text_Settings;
						row.Cells[ "Column_Settings"].ToolTipText  = CryptoClient.Properties.Resources.Text_ConnectionSettings;
					}
				}
			}
		}
		#endregion

		#region Конструктор

		public TSA_View2()
		{
			InitializeComponent();
		}
        #endregion

        #region Управление

        private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if ( e.RowIndex < 0 )
			{
				return;
			}

			DataGridViewRow row = dataGridView.Rows[ e.RowIndex];

			// Loads Settings anew on each click and shows ChooseTSA over it. On OK with a name
			// chosen, the address cell and its tooltip take that entry's Uri, and the Tag becomes
			// a new ConnectionSettings built from the entry; an empty name or any other result
			// changes nothing. This branch needs no existing Tag.
			if ( e.ColumnIndex == Column_Choose.Index )
			{
			    // Выбор из списка служб штампов времени.
			    Settings settings = Settings.Load();

			    ChooseTSA chooseTSA = new ChooseTSA( settings);
			    if ( chooseTSA.ShowDialog() == DialogResult.OK )
			    {
			    	if ( !string.IsNullOrEmpty( chooseTSA.TSA_Name) )
			    	{
			    		row.Cells[ "Column_Address"].Value = settings.TSA[ chooseTSA.TSA_Name].Uri;
			    		row.Cells[ "Column_Address"].ToolTipText = settings.TSA[ chooseTSA.TSA_Name].Uri;
			    		row.Tag = new ConnectionSettings( settings.TSA[ chooseTSA.TSA_Name]);
			    	}
			    }
			    chooseTSA.Dispose();
			}

			// The settings link, unlike the choose button, requires a Tag; OK replaces it with the
			// dialog's result.
			if ( e.ColumnIndex == Column_Settings.Index )
			{
			    // Редактирование параметров соединения.
			    ConnectionSettings settings = row.Tag as ConnectionSettings;

			    if  (settings == null)
                {
			    	throw new Exception( "dataGridView_CellContentClick(): settings == null.");
			    }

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

			// Every validated cell of the row requires a Tag, including the choose and settings
			// columns.
			ConnectionSettings settings = row.Tag as ConnectionSettings;

			if  (settings == null)
            {
				throw new Exception( "dataGridView_CellValidating(): settings == null.");
			}

			if ( e.ColumnIndex == Column_Address.Index )
			{
				// Адрес.
				string text = (e.FormattedValue as string) ?? "";

				// Unlike the named view there is no empty-text shortcut: IsUriValid, called with
				// true, alone decides whether even empty text passes. On success the possibly
				// rewritten text goes to both the cell and the Tag's Uri; otherwise the edit is
				// cancelled without a message.
				if ( NetRoutines.IsUriValid( text, out text, true) )
				{
					row.Cells[ "Column_Address"].Value = settings.Uri = text;
					return;
				}
				
				e.Cancel = true;
			}
		}

		private void dataGridView_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
		{
			if ( e.RowIndex < 0 )
			{
				return;
			}

			DataGridViewRow row = dataGridView.Rows[ e.RowIndex];

			// Only the address is required; an empty one moves focus back to its cell and opens
			// the editor.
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
				// Runs the row check on the current row first, so an incomplete row blocks adding.
				DataGridViewCellCancelEventArgs e1 = new DataGridViewCellCancelEventArgs( dataGridView.CurrentCell.ColumnIndex, dataGridView.CurrentCell.RowIndex);
				dataGridView_RowValidating( dataGridView, e1);
				if ( e1.Cancel )
				{
					return;
				}
			}

			// Добавление новой записи.
			DataGridViewRow row = dataGridView.Rows[ dataGridView.Rows.Add()];

			// A fresh Tag keeps the handlers from throwing. Cell 0 is the address column here, so
			// editing starts there.
			row.Tag = new ConnectionSettings();
				
			row.Cells[ "Column_Choose"  ].Value = CryptoClient.Properties.Resources.Text_Ellipsis;
			row.Cells[ "Column_Choose"  ].ToolTipText = CryptoClient.Properties.Resources.Text_ChooseTSA2;
			row.Cells[ "Column_Settings"].Value = CryptoClient.Properties.Resources.Text_Settings;
			row.Cells[ "Column_Settings"].ToolTipText = CryptoClient.Properties.Resources.Text_ConnectionSettings;
			
			dataGridView.CurrentCell = row.Cells[ 0];
			dataGridView.BeginEdit( false);
		}

		private void button_Del_Click(object sender, EventArgs e)
		{
			if ( dataGridView.CurrentRow != null )
			{
				dataGridView.Rows.Remove( dataGridView.CurrentRow);
			}
		}

		protected override void OnResize(EventArgs EventArgs)
		{
			base.OnResize( EventArgs);

			// The grid's left offset serves as side margin, bottom margin and button gap. With the
			// designer layout dx is 5 and the grid top is 20, so a 500 by 200 control gets a 490
			// by 147 grid and buttons at top 172.
			int dx = dataGridView.Left;

			// The group box always fills the whole control.
			collapsableGroupBox_CheckBox.Size = Size;

			dataGridView.Size = new Size( this.Width - dx * 2, this.Height - dataGridView.Top - dx * 2 - button_Add.Height);
			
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

		private IContainer components = null;
		CollapsableGroupBox_CheckBox collapsableGroupBox_CheckBox;
		private System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Address;
		private System.Windows.Forms.DataGridViewButtonColumn Column_Choose;
		private DataGridViewLinkColumn_ColorFix Column_Settings;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Dummy;
		private System.Windows.Forms.Button button_Add;
		private System.Windows.Forms.Button button_Del;

		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			this.collapsableGroupBox_CheckBox = new CollapsableGroupBox_CheckBox();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.Column_Address = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column_Choose = new System.Windows.Forms.DataGridViewButtonColumn();
			this.Column_Settings = new DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix();
			this.Column_Dummy = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.button_Add = new System.Windows.Forms.Button();
			this.button_Del = new System.Windows.Forms.Button();
			this.collapsableGroupBox_CheckBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// collapsableGroupBox_CheckBox
			// 
			this.collapsableGroupBox_CheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.collapsableGroupBox_CheckBox.Checkable = true;
			this.collapsableGroupBox_CheckBox.Checked = false;
			this.collapsableGroupBox_CheckBox.Collapsable = false;
			this.collapsableGroupBox_CheckBox.Controls.Add(this.dataGridView);
			this.collapsableGroupBox_CheckBox.Controls.Add(this.button_Add);
			this.collapsableGroupBox_CheckBox.Controls.Add(this.button_Del);
			this.collapsableGroupBox_CheckBox.Location = new System.Drawing.Point(0, 0);
			this.collapsableGroupBox_CheckBox.Name = "collapsableGroupBox_CheckBox";
			this.collapsableGroupBox_CheckBox.Size = new System.Drawing.Size(500, 200);
			this.collapsableGroupBox_CheckBox.TabIndex = 0;
			this.collapsableGroupBox_CheckBox.TabStop = false;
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
            this.Column_Address,
            this.Column_Choose,
            this.Column_Settings,
            this.Column_Dummy});
			this.dataGridView.Location = new System.Drawing.Point(5, 20);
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
			this.dataGridView.Size = new System.Drawing.Size(490, 140);
			this.dataGridView.TabIndex = 0;
			this.dataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellContentClick);
			this.dataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView_CellValidating);
			this.dataGridView.RowValidating += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridView_RowValidating);
			// 
			// Column_Address
			// 
			this.Column_Address.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.Column_Address.FillWeight = 50F;
			this.Column_Address.HeaderText = global::CryptoClient.Properties.Resources.Text_Address;
			this.Column_Address.Name = "Column_Address";
			this.Column_Address.ToolTipText = global::CryptoClient.Properties.Resources.Text_TSA_Address;
			// 
			// Column_Choose
			// 
			this.Column_Choose.HeaderText = "";
			this.Column_Choose.Name = "Column_Choose";
			this.Column_Choose.ReadOnly = true;
			this.Column_Choose.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.Column_Choose.ToolTipText = global::CryptoClient.Properties.Resources.Text_ChooseTSA;
			this.Column_Choose.Width = 25;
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
			this.button_Add.Location = new System.Drawing.Point(5, 170);
			this.button_Add.Name = "button_Add";
			this.button_Add.Size = new System.Drawing.Size(75, 23);
			this.button_Add.TabIndex = 1;
			this.button_Add.Text = global::CryptoClient.Properties.Resources.Text_Add;
			this.button_Add.UseVisualStyleBackColor = true;
			this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
			// 
			// button_Del
			// 
			this.button_Del.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.button_Del.Location = new System.Drawing.Point(85, 170);
			this.button_Del.Name = "button_Del";
			this.button_Del.Size = new System.Drawing.Size(75, 23);
			this.button_Del.TabIndex = 2;
			this.button_Del.Text = global::CryptoClient.Properties.Resources.Text_Remove;
			this.button_Del.UseVisualStyleBackColor = true;
			this.button_Del.Click += new System.EventHandler(this.button_Del_Click);
			// 
			// TSA_View2
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.collapsableGroupBox_CheckBox);
			this.Name = "TSA_View2";
			this.Size = new System.Drawing.Size(500, 200);
			this.collapsableGroupBox_CheckBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
