/*
 * User control that draws a caption strip, a grey delimiter line and a flow panel of Item controls
 * below them. Replacing Items resizes the section so its height follows the lowest item, letting
 * the main form stack sections without spare space.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CryptoClient.MainForm
{
	public class Section : UserControl
	{
		private IContainer components;
		public Panel Panel_Delimiter;
		public Panel Panel_Label;
		public Label Label;
		public FlowLayoutPanel FlowLayoutPanel;

		#region Items

		/// <summary>
		/// Элементы управления
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public List<Item> Items
		{
			// Builds a new list on every call and skips any control in the flow panel that is not
			// an Item.
			get
			{
				List<Item> Result = new List<Item>();

				foreach (Control Control in FlowLayoutPanel.Controls)
					if (Control is Item)
						Result.Add((Item)Control);

				return Result;
			}
			set
			{
				// Enumerating the fresh list from the getter means removals don't alter the
				// collection being iterated; non-Item controls are left in place.
				foreach (Item Button in Items)
					FlowLayoutPanel.Controls.Remove(Button);

				// A null value just clears the current items.
				if (value != null)
					foreach (Item Button in value)
						FlowLayoutPanel.Controls.Add(Button);

				// Called directly because adding controls need not change the flow panel's size,
				// so SizeChanged might not fire.
				FlowLayoutPanel_SizeChanged(FlowLayoutPanel, new EventArgs());
			}
		}

		#endregion

		/// <summary>
		/// Конструктор
		/// </summary>
		public Section()
		{
			InitializeComponent();

			// With no items yet the height is 0, so the section starts at 49 + 5 = 54 pixels tall.
			FlowLayoutPanel_SizeChanged(FlowLayoutPanel, new EventArgs());
		}

		/// <summary>
		/// The flow panel height is the lowest bottom edge of its controls, bottom margin included
		/// (the flow panel already places Top below the top margin). For example, Top 3 with a
		/// bottom margin of 3 and height 45 gives 51, and the section height becomes 54 + 51 = 105.
		/// </summary>
		private void FlowLayoutPanel_SizeChanged(object sender, EventArgs e)
		{
			int Height = 0;

			foreach (Control Control in FlowLayoutPanel.Controls)
			{
				int Next = Control.Top + Control.Height + Control.Margin.Bottom;

				if (Next > Height)
					Height = Next;
			}

			FlowLayoutPanel.Height = Height;
			this.Height = Panel_Delimiter.Bottom + Height;

			// Keeps the caption, delimiter and flow panel as wide as the section.
			Panel_Label.Width = Panel_Delimiter.Width = FlowLayoutPanel.Width = ClientRectangle.Width;
		}

		private void Panel_Label_Paint(object sender, PaintEventArgs PaintEventArgs)
		{
			// Left half gets the gradient; for a width of 400 that is 200 pixels of gradient and
			// 200 solid.
			Rectangle Rectangle = new Rectangle(0, 0, Panel_Label.Width >> 1, Panel_Label.Height);
			// A width of 0 or 1 halves to 0, and LinearGradientBrush rejects an empty rectangle,
			// so painting stops here.
			if (Rectangle.Width <= 0 || Rectangle.Height <= 0)
				return;

			using (LinearGradientBrush Brush = new LinearGradientBrush(Rectangle, Color.White, Color.Gainsboro, LinearGradientMode.Horizontal))
				PaintEventArgs.Graphics.FillRectangle(Brush, Rectangle);
			using (SolidBrush Brush = new SolidBrush(Color.Gainsboro))
				PaintEventArgs.Graphics.FillRectangle(Brush, new Rectangle(Rectangle.Width, 0, Panel_Label.Width - Rectangle.Width, Panel_Label.Height));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Panel_Delimiter = new Panel();
			Panel_Label = new Panel();
			Label = new Label();
			FlowLayoutPanel = new FlowLayoutPanel();
			Panel_Label.SuspendLayout();
			SuspendLayout();

			Panel_Label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Panel_Label.Controls.Add(Label);
			Panel_Label.Location = new Point(0, 0);
			Panel_Label.Name = "Panel_Label";
			Panel_Label.Size = new Size(400, 49);
			Panel_Label.TabIndex = 0;
			Panel_Label.Paint += new PaintEventHandler(Panel_Label_Paint);

			Label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Label.BackColor = Color.Transparent;
			Label.Font = new Font("Arial", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
			Label.ForeColor = Color.Gray;
			Label.Location = new Point(5, 0);
			Label.Name = "Label";
			Label.Size = new Size(390, 49);
			Label.TabIndex = 1;
			Label.TextAlign = ContentAlignment.MiddleLeft;

			Panel_Delimiter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Panel_Delimiter.BackColor = Color.FromArgb(147, 149, 152);
			Panel_Delimiter.Location = new Point(0, 49);
			Panel_Delimiter.Name = "Panel_Delimiter";
			Panel_Delimiter.Size = new Size(400, 5);
			Panel_Delimiter.TabIndex = 2;

			FlowLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			FlowLayoutPanel.Location = new Point(0, 54);
			FlowLayoutPanel.Name = "FlowLayoutPanel";
			FlowLayoutPanel.Size = new Size(400, 51);
			FlowLayoutPanel.TabIndex = 3;
			FlowLayoutPanel.SizeChanged += new EventHandler(FlowLayoutPanel_SizeChanged);

			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.White;
			Controls.Add(FlowLayoutPanel);
			Controls.Add(Panel_Label);
			Controls.Add(Panel_Delimiter);
			Margin = new Padding(0);
			Name = "Section";
			Size = new Size(400, 105);
			Panel_Label.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
