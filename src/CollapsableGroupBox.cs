using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SPS.UI;
using System.Windows.Forms.VisualStyles;
using System.Drawing.Drawing2D;

namespace CryptoClient
{
	/// <summary>
	/// CollapsableGroupBox is a subclass of the groupbox control
	/// that allows the programmer to expand (show) and collaps (hide) the contents of the container resulting
	/// in a great saving in display real estate on the form.
	/// </summary>
	public class CollapsableGroupBox : System.Windows.Forms.GroupBox
	{
		public bool							m_Collapsed				 = false;
		private int							m_CollapsedHeight =  15;
		private int							m_ExpandedHeight  = 100;
		private PictureBox					m_Button					= new PictureBox();
        private System.Windows.Forms.Label  m_Label                     = new System.Windows.Forms.Label();

		[ Browsable(true), EditorBrowsable( EditorBrowsableState.Always ) ]
		public event EventHandler CollapsedEvent;	// CollapsedEvent should be raised on every change

		private void DoCollapsedEvent()
		{
			if ( CollapsedEvent != null )
				CollapsedEvent( this, null );
		}
		
		[ Browsable(true), EditorBrowsable( EditorBrowsableState.Always ), DefaultValue(false) ]
		public bool Collapsed
		{
			get { return m_Collapsed; }
			set
			{
				// Every assignment, even to the same value, reapplies height and image and raises
				// CollapsedEvent.
				bool WasCollapsed = m_Collapsed;
				m_Collapsed = value;
				if ( m_Collapsed )
				{
					// Before the handle exists the height is left alone; OnCreateControl reapplies
					// the state once the designer's height is known.
					if ( Created )
					{
						// Only a box that was expanded saves its height, so collapsing again (a
						// new CollapsedHeight) keeps the expanded height.
						if ( !WasCollapsed )
							m_ExpandedHeight = this.Height;
						this.Height = CollapsedHeight;
					}
					this.m_Button.Image = Properties.Resources.plus;
				}
				else
				{
					if ( Created ) 
					{
						this.Height = m_ExpandedHeight;
					}
					this.m_Button.Image = Properties.Resources.minus;
				}
				DoCollapsedEvent();
			}
		}

		[ Browsable(true), EditorBrowsable( EditorBrowsableState.Always ), DefaultValue( 15 ) ]
		public int CollapsedHeight
		{
			get { return m_CollapsedHeight; }
			set
			{
				m_CollapsedHeight = value;
				// Reapplies the current state so the new height takes effect at once.
				Collapsed = Collapsed;
			}
		}

        [Localizable(true)]
        public override string Text
        {
            get
            {
                // The caption is drawn by the label, so the base group box text is kept empty.
                return "";
            }
            set
            {
                m_Label.Text = value;
            }
        }

		protected override void OnCreateControl()
		{
			m_Button.Location = new Point( 5, 2 );
			m_Button.SizeMode = PictureBoxSizeMode.AutoSize;
            m_Button.Click += new EventHandler( m_Button_Click );
			m_Button.DoubleClick += new EventHandler( m_Button_Click );
    
            this.m_Label.AutoSize = true;
            this.m_Label.Font = this.Font;
            this.m_Label.ForeColor = System.Drawing.Color.RoyalBlue;
            this.m_Label.Location = new System.Drawing.Point(14, 0);
            this.Controls.Add(this.m_Button);
            this.Controls.Add(this.m_Label);

            // Saved before reapplying Collapsed so a box created collapsed can later expand to its
            // designed height.
            m_ExpandedHeight = this.Height;
			Collapsed = Collapsed;
		}

		private void m_Button_Click(object sender, EventArgs e)
		{
			Collapsed = !Collapsed;
		}
	}

	/// <summary>
	/// CollapsableGroupBox_CheckBox is a subclass of the groupbox control
	/// that allows the programmer to expand (show) and collaps (hide) the contents of the container resulting
	/// in a great saving in display real estate on the form.
	/// </summary>
	public class CollapsableGroupBox_CheckBox : System.Windows.Forms.GroupBox
	{
		private int m_CollapsedHeight =  16;
		private int m_ExpandedHeight  = 100;

        private System.Windows.Forms.CheckBox m_CheckBox = new System.Windows.Forms.CheckBox();

		[ Browsable(true), EditorBrowsable( EditorBrowsableState.Always ), DefaultValue(false) ]
		public bool Checked
		{
			get{return m_CheckBox.Checked;}
			set
			{
				// Ignored when not checkable, keeping such a box always checked. A change runs the
				// handler through the checkbox's event; the same value reapplies the state.
				if(Checkable)
				{
					if(m_CheckBox.Checked == value)
						m_CheckBox_CheckedChanged(null,null);
					else
						m_CheckBox.Checked = value;
				}
			}
		}

        [Localizable(true)]
        public override string Text
        {
            get
            {
                // While checkable, the caption lives in the checkbox, so the base text stays empty
                // to avoid drawing it twice.
                if(Checkable)
                {
                    return "";
                }
                else
                {
                    return base.Text;
                }
            }
            set
            {
                if(!Checkable)
                {
                    base.Text = value;
                }

                m_CheckBox.Text = value;
            }
        }

		private bool m_Collapsable = true;
		[ Browsable(true), EditorBrowsable( EditorBrowsableState.Always ), DefaultValue( 16 ) ]
		public int CollapsedHeight
		{
			get{return m_CollapsedHeight;}
			set
			{
				m_CollapsedHeight = value;
				m_CheckBox_CheckedChanged(null,null);
			}
		}
		[ Browsable(true), EditorBrowsable( EditorBrowsableState.Always ), DefaultValue( true ) ]
		public bool Collapsable
		{
			get{return m_Collapsable;}
			set
			{
				if(Checkable)
				{
					m_Collapsable = value;
				}
			}
		}

		private bool m_Checkable = true;

		[ Browsable(true), EditorBrowsable( EditorBrowsableState.Always ), DefaultValue( true ) ]
        public bool Checkable
		{
			get{return m_Checkable;}
			set
			{
				// Assignment inside the condition: the new value is stored and then tested.
				if(m_Checkable = value)
				{
					base.Text = "";
					Checked   = Checked;
					m_CheckBox.Visible = true;
				}
				else
				{
					// A box that cannot be checked shows its caption as the normal group box text,
					// is forced non-collapsable and checked so its children stay enabled, and
					// hides the checkbox.
					base.Text = m_CheckBox.Text;
					// Checkable is already false here, so the fields are set directly: the
					// Collapsable and Checked setters store nothing while Checkable is false.
					m_Collapsable = false;
					m_CheckBox.Checked = true;
					m_CheckBox.Visible = false;
				}
			}
		}

		[ Browsable(true), EditorBrowsable( EditorBrowsableState.Always )]
		public event EventHandler CheckedChanged;	// CheckedChanged should be raised when the check changed!

		private void DoCheckedChanged(EventArgs EventArgs)
		{
			if ( CheckedChanged != null )
				CheckedChanged( this, EventArgs );
		}

		public bool m_GroupBoxVisible = true;

		public bool GroupBoxVisible
		{
			get
			{
				return m_GroupBoxVisible;
			}
			set
			{
				// Showing the frame turns off the checkbox caption; hiding it leaves Checkable
				// unchanged.
				if(m_GroupBoxVisible = value)
				{
					Checkable = false;
				}

				this.Invalidate();
			}
		} 

		private Color ParentBackColor = Color.Transparent;

		public CollapsableGroupBox_CheckBox()
		{
			this.m_CheckBox.AutoSize = true;
			this.m_CheckBox.Location = new System.Drawing.Point(5,0);
			this.m_CheckBox.CheckedChanged+=new EventHandler(this.m_CheckBox_CheckedChanged);
			this.m_CheckBox.Font = this.Font;
			this.m_CheckBox.ForeColor = Color.FromArgb(0, 70, 213);
			this.m_CheckBox.Visible = Checkable;
			this.Controls.Add(this.m_CheckBox);
			this.m_CheckBox.TabIndex = 0;

			// Records the designer's initial height before the first collapse check may change it.
			m_ExpandedHeight = this.Height;
			this.m_CheckBox_CheckedChanged(null,null);
		}

		/// <summary>
		/// Disables every child except the caption checkbox when unchecked and enables them when
		/// checked, then focuses the enabled child with the lowest TabIndex that is a tab stop.
		/// Passing nulls lets setters reapply the current state.
		/// </summary>
		private void m_CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			Control FirstTabControl = null;
			foreach (Control Control in this.Controls) 
			{
				if (Control != m_CheckBox)  
				{
					Control.Enabled = m_CheckBox.Checked;
					if(Control.TabStop) 
					{
						if(FirstTabControl == null || Control.TabIndex < FirstTabControl.TabIndex) 
						{
							FirstTabControl = Control;
						}
					}
				}
			}
			if(FirstTabControl != null) FirstTabControl.Focus();
			if(Collapsable)
			{
				// Unchecked shrinks the box to CollapsedHeight after saving the current height, so
				// the disabled children are hidden; checked restores the saved height of a
				// collapsed box. A box already collapsed keeps the saved height.
				if (!m_CheckBox.Checked)
				{
					if (this.Height != this.CollapsedHeight)
						this.m_ExpandedHeight = this.Height;
					this.Height = this.CollapsedHeight;
				}
				else if (this.Height == this.CollapsedHeight)
				{
					this.Height = m_ExpandedHeight;
				}
			}
			DoCheckedChanged(null);
		}


		protected override void OnPaintBackground(PaintEventArgs PaintEventArgs)
		{
			if (this.GroupBoxVisible)
			{
				base.OnPaintBackground(PaintEventArgs);
			}
			else
			{
				// An empty clip rectangle needs no painting and also skips the screen sampling.
				if (!ShapeRoutines.ZeroVolume(PaintEventArgs.ClipRectangle))
				{
					// The first paint after the colour is unknown draws the default background and
					// samples one screen pixel at the control's origin; later paints fill with
					// that cached colour. The cache is never reset, so a later change of the
					// parent's colour is not picked up.
					if (ParentBackColor == Color.Transparent)
					{
						// Ask the Base first:
						base.OnPaintBackground(PaintEventArgs);
						using ( Bitmap Bitmap = new Bitmap(1, 1, PaintEventArgs.Graphics) )
						{
							using ( Graphics G = Graphics.FromImage(Bitmap) )
							{
								 G.CopyFromScreen
								 (
									PointToScreen(new Point(0, 0)),
									new Point(0, 0),
									new Size(1, 1),
									CopyPixelOperation.SourceCopy
								 ); 
							}
							ParentBackColor = Bitmap.GetPixel(0,0);
						}
					}
					else
					{
						using ( SolidBrush SolidBrush = new SolidBrush(ParentBackColor) )
						{
							PaintEventArgs.Graphics.FillRectangle(SolidBrush, PaintEventArgs.ClipRectangle);
						}
					}
				}
			}
		}

		protected override void OnPaint(PaintEventArgs PaintEventArgs)
		{
			if (this.GroupBoxVisible)
			{
				base.OnPaint(PaintEventArgs);
			}
		}
	}
}
