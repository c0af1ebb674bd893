/*
 * Implements a colour picker as a combo box whose closed face is painted as a swatch of the
 * current colour. Clicking it opens a nested popup form with 40 palette cells in rows of 8, an
 * optional Transparent button above them and an optional More Colors button below them. Mouse
 * hovering and arrow keys both set the popup's hot index, and that index decides what a click,
 * Enter or Space applies. A pick stores the colour on the selector, closes the popup and raises
 * Changed, and the popup's closing repaints the selector.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace IxlaLix
{
	[ToolboxBitmap(typeof(IxlaLix.ColorSelector), "ColorSelector.ico")]
	public class ColorSelector : System.Windows.Forms.ComboBox
	{
		#region Member variables

		private Container components;
		/// <summary>
		/// Starts as Transparent. OnDrawItem reads it to paint the swatch, and the popup reads it
		/// to mark the current cell. The setter only stores the value and does not repaint.
		/// </summary>
		private Color selectedColor = Color.Transparent;
		private bool transparentButton = true;
		private bool moreButton = true;

		/// <summary>
		/// MakeButtonLegends sets both texts on every click. The popup reads them to size itself
		/// and to caption its buttons.
		/// </summary>
		private string transparentButtonText;
		private string moreButtonText;

		/// <summary>
		/// Only the popup raises this, through OnChanged, after a colour is applied. Escape, a
		/// click outside the popup or a cancelled ColorDialog close it without raising Changed.
		/// </summary>
		public event System.EventHandler Changed;

		#endregion

		public ColorSelector()
		{
			InitializeComponent();

			// DropDownList with OwnerDrawFixed leaves the face of the control to OnDrawItem.
			DropDownStyle = ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;

			Size = new Size(35, 18);
			ItemHeight = 12;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		protected virtual void OnChanged(System.EventArgs e)
		{
			if (Changed != null)
				Changed(this, e);
		}

		#region Public Properties

		public Color Color
		{
			get {return selectedColor;}
			set {selectedColor = value;}
		}
		public bool TransparentButton
		{
			get {return transparentButton;}
			set {transparentButton = value;}
		}
		public bool MoreColorsButton
		{
			get {return moreButton;}
			set {moreButton = value;}
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion


		#region Event handling overrides

		/// <summary>
		/// The anchor is the control's bottom-left corner, converted to screen coordinates through
		/// Parent, so the popup opens just below the box. This relies on Parent being set.
		/// MakeButtonLegends has to run before the ColorPanel constructor because the constructor
		/// reads both texts to compute its height.
		/// </summary>
		protected override void OnClick(System.EventArgs e)
		{
			Refresh();

			Point pt = Parent.PointToScreen(new Point(Left, Bottom));

			MakeButtonLegends();

			ColorPanel pnl = new ColorPanel(pt, this);
			if (pnl != null)
				pnl.Show();
		}

		/// <summary>
		/// Matches the current thread culture's two-letter code against six languages, and every
		/// other code gets the English texts. Because this runs on each click, a culture change
		/// takes effect the next time the popup opens.
		/// </summary>
		private void MakeButtonLegends()
		{
			// Derive the button texts from the current culture.
			string language = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

			if (language.Equals("fr")) 
			{
				this.transparentButtonText = "Transparent";
				this.moreButtonText = "Plus de Couleurs...";
			} 
			else if (language.Equals("de")) 
			{
				this.transparentButtonText = "Transparent";
				this.moreButtonText = "Mehr Farben...";
			} 
			else if (language.Equals("es")) 
			{
				this.transparentButtonText = "Transparente";
				this.moreButtonText = "Más Colores...";
			} 
			else if (language.Equals("it")) 
			{
				this.transparentButtonText = "Transparente";
				this.moreButtonText = "Più Colori...";
			} 
			else if (language.Equals("pt")) 
			{
				this.transparentButtonText = "Transparente";
				this.moreButtonText = "Mais Cores...";
			} 
			else if (language.Equals("nl")) 
			{
				this.transparentButtonText = "Transparant";
				this.moreButtonText = "Meer Kleuren ...";
			} 
			else 
			{
				// Default language: returns in English
				this.transparentButtonText = "Transparent";
				this.moreButtonText = "More Colors...";
			}
		}

		/// <summary>
		/// Fills the whole item bounds with the selected colour and draws no text. A Transparent
		/// colour has zero alpha, so its fill paints nothing.
		/// </summary>
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			Color col = selectedColor;
			using (SolidBrush brush = new SolidBrush(col))
				e.Graphics.FillRectangle(brush, e.Bounds);
		}
		#endregion


		#region Nested type: ColorPanel
		/// <summary>
		/// A popup form without a title bar or control box. It paints and hit-tests its own grid
		/// and buttons from one shared layout: start at (6,5), a 23-pixel button row, cells on an
		/// 18-pixel pitch, then the More Colors row.
		/// </summary>
		protected class ColorPanel : System.Windows.Forms.Form
		{
			/// <summary>
			/// These sentinels sit outside the palette range 0..39, so colorIndex can name either
			/// one of the cells or one of the two buttons.
			/// </summary>
			private const int transparentIndex = 500;
			private const int moreColorIndex = 501;

			/// <summary>
			/// The hot item: -1 means nothing, 0..39 a cell, and 500 or 501 a button. OnPaint uses
			/// it to draw the hover look, and OnClick uses it to decide what to apply.
			/// </summary>
			private int colorIndex = -1;
			/// <summary>
			/// -50 means no keyboard position yet, and OnPaint seeds it with the current colour's
			/// cell. Otherwise -8..-1 stands for the Transparent row, 0..39 for the cells and
			/// 40..47 for the More Colors row, so moving up or down by 8 lands on a button.
			/// </summary>
			private int keyboardIndex = -50;

			private ColorSelector colorSelector;

			#region Color Panel
			/// <summary>
			/// The palette is in row-major order with 8 per row: index i is drawn at column i % 8,
			/// row i / 8.
			/// </summary>
			private Color[] colorList = new Color[] {	Color.FromArgb(0, 0, 0),
														Color.FromArgb(153, 51, 0),
														Color.FromArgb(51, 51, 0),
														Color.FromArgb(0, 51, 0),
														Color.FromArgb(0, 51, 102),
														Color.FromArgb(0, 0, 128),
														Color.FromArgb(51, 51, 153),
														Color.FromArgb(51, 51, 51),
														Color.FromArgb(128, 0, 0),
														Color.FromArgb(255, 102, 0),
														Color.FromArgb(128, 128, 0),
														Color.FromArgb(0, 128, 0),
														Color.FromArgb(0, 128, 128),
														Color.FromArgb(0, 0, 255),
														Color.FromArgb(102, 102, 153),
														Color.FromArgb(128, 128, 128),
														Color.FromArgb(255, 0, 0),
														Color.FromArgb(255, 153, 0),
														Color.FromArgb(153, 204, 0),
														Color.FromArgb(51, 153, 102),
														Color.FromArgb(51, 204, 204),
														Color.FromArgb(51, 102, 255),
														Color.FromArgb(128, 0, 128),
														Color.FromArgb(153, 153, 153),
														Color.FromArgb(255, 0, 255),
														Color.FromArgb(255, 204, 0),
														Color.FromArgb(255, 255, 0),
														Color.FromArgb(0, 255, 0),
														Color.FromArgb(0, 255, 255),
														Color.FromArgb(0, 204, 255),
														Color.FromArgb(153, 51, 102),
														Color.FromArgb(192, 192, 192),
														Color.FromArgb(255, 153, 204),
														Color.FromArgb(255, 204, 153),
														Color.FromArgb(255, 255, 153),
														Color.FromArgb(204, 255, 204),
														Color.FromArgb(204, 255, 255),
														Color.FromArgb(153, 204, 255),
														Color.FromArgb(204, 153, 255),
														Color.FromArgb(255, 255, 255)
													};
			#endregion

			public ColorPanel(Point pt, ColorSelector aColorSelector)
			{
				this.colorSelector = aColorSelector;

				this.FormBorderStyle = FormBorderStyle.FixedDialog;
				MinimizeBox = false;
				MaximizeBox = false;
				ControlBox = false;
				ShowInTaskbar = false;
				TopMost = true;

	  			SetStyle(ControlStyles.DoubleBuffer, true);
				SetStyle(ControlStyles.UserPaint, true);
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);

				// The base height holds the five cell rows, and 23 pixels are added for each
				// non-empty button text.
				Width = 156;
				Height = 100;

				if (this.colorSelector.transparentButtonText != "")
					Height += 23;

				if (this.colorSelector.moreButtonText != "")
					Height += 23;

				CenterToScreen();
				// Location is set after CenterToScreen, so the final position is pt.
				Location = pt;

				// Capturing the mouse routes clicks outside the form to OnMouseDown, which closes
				// the popup.
				Capture = true;
			}

			protected override void OnClosed(System.EventArgs e)
			{
				base.OnClosed (e);
				// Repaints the selector so that OnDrawItem shows any newly chosen colour.
				this.colorSelector.Refresh();
			}

			protected override void OnPaint( PaintEventArgs e ) 
			{
				base.OnPaint (e);


				Pen dark = new Pen(SystemColors.ControlDark);
				Pen light = new Pen(SystemColors.ControlLightLight);
				SolidBrush back = new SolidBrush(SystemColors.ControlLightLight);
				// Ends up true when the colour is Transparent with that button shown, or when it
				// equals a palette cell. More Colors is drawn as selected only when it is false,
				// which marks a custom colour.
				bool noSelection = false;

				int x = 6;
				int y = 5;

				if (this.colorSelector.transparentButton) 
				{
					// Draw Transparent button
					noSelection = this.colorSelector.Color == Color.Transparent;
					DrawButton(e, x, y, this.colorSelector.transparentButtonText, transparentIndex, noSelection);
					y += 23;
				}

				// Color buttons
				for (int i = 0 ; i < 40 ; i++)
				{
					if (this.colorSelector.Color.ToArgb() == colorList[i].ToArgb())
						// Cache whether or not current color is one of our palette colors
						noSelection = true;
	
					// Determine button state: selected or not
					if (this.colorIndex == i)
					{
						// Color Cell selected and mouse hovering
						e.Graphics.DrawRectangle(light, x - 3, y - 3, 17, 17);
						// A hovered cell gets a light outline with dark bottom and right edges,
						// which gives a raised look.
						e.Graphics.DrawLine(dark, x - 2, y + 14, x + 14, y + 14);
						e.Graphics.DrawLine(dark, x + 14, y - 2, x + 14, y + 14);
					}
					else
						if (this.colorSelector.Color.ToArgb() == colorList[i].ToArgb())
					{
						// Color Cell selected and mouse not hovering
						if (this.keyboardIndex == -50)
							this.keyboardIndex = i;
		
						// The current colour's cell, when not hovered, gets a light fill with dark
						// top and left edges, which gives a sunken look.
						e.Graphics.FillRectangle(back, x - 3, y - 3, 18, 18);
						e.Graphics.DrawLine(dark, x - 3, y - 3, x + 13, y - 3);
						e.Graphics.DrawLine(dark, x - 3, y - 3, x - 3, y + 13);
					}

					// Color Cell draw
					using (SolidBrush cell = new SolidBrush(colorList[i]))
						e.Graphics.FillRectangle(cell, x, y, 11, 11);
					e.Graphics.DrawRectangle(dark, x, y, 11, 11);

					// Wraps after every 8th cell. After cell 39, x is back to 6 and y is one row
					// lower, which is where the More Colors button is drawn.
					if ((i + 1) % 8 == 0)
					{
						x = 6;
						y += 18;
					}
					else
					{
						x += 18;
					}
				}

				if (this.colorSelector.moreButton) 
				{
					// Draw More Colors button
					DrawButton(e, x, y, this.colorSelector.moreButtonText, moreColorIndex, !noSelection);
				}
				dark.Dispose();
				light.Dispose();
				back.Dispose();
			}

			/// <summary>
			/// The arrow keys move one column (±1) or one row (±8) through MoveIndex. Enter and
			/// Space apply whatever MoveIndex or the mouse made hot.
			/// </summary>
			protected override void OnKeyDown( KeyEventArgs e )
			{
				if (e.KeyCode == Keys.Escape)
				{
					Close();	
					return;
				}

				if (e.KeyCode == Keys.Left)
				{
					MoveIndex(-1);
					return;
				}

				if (e.KeyCode == Keys.Up)
				{
					MoveIndex(-8);
					return;
				}

				if (e.KeyCode == Keys.Down)
				{
					MoveIndex(8);
					return;
				}

				if (e.KeyCode == Keys.Right)
				{
					MoveIndex(1);
					return;
				}

				if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
				{
					OnClick(EventArgs.Empty);
					return;
				}

				base.OnKeyDown (e);
			}

			private void MoveIndex(int delta)
			{
				// With both buttons shown, top is -8, bottom is 47 and range is 56. Up from cell 3
				// gives -5, which is the Transparent row. Up again gives -13, which is below top,
				// so adding 56 gives 43, the More Colors row.
				int top = this.colorSelector.transparentButton ? -8 : 0;
				int bottom = 39 + (this.colorSelector.moreButton ? 8 : 0);
				int range = bottom - top + 1;

				// Left from Transparent jumps to the bottom. Right from More Colors wraps to the
				// top, Right from Transparent enters cell 0, and Left from More Colors goes to
				// cell 39.
				if (delta == -1 && this.keyboardIndex < 0)
				{
					// Move to bottom button (More Colors)
					this.keyboardIndex = bottom;
				}
				else if (delta == 1 && this.keyboardIndex > 39)
				{
					// Move to top button (Transparent)
					this.keyboardIndex = top;
				}
				else if (delta == 1 && this.keyboardIndex < 0)
				{
					// Move to first cell
					this.keyboardIndex = 0;
				}
				else if (delta == -1 && this.keyboardIndex > 39)
				{
					// Move to last cell
					this.keyboardIndex = 39;
				}
				else
				{
					// Move one Cell
					this.keyboardIndex += delta;
				}

				if (this.keyboardIndex < top)
				{
					// Above top button (Transparent), wrap to bottom
					this.keyboardIndex += range;
				}
				
				if (this.keyboardIndex > bottom)
				{
					// Beyond bottom button (More Colors), wrap to top (Transparent)
					this.keyboardIndex -= range;
				}

				// Set index for movement onscreen
				if (this.keyboardIndex < 0)
					colorIndex = transparentIndex;
				else if (keyboardIndex > 39)
					colorIndex = moreColorIndex;
				else
					colorIndex = keyboardIndex;

				// Wipe out old graphics
				Refresh();
			}

			/// <summary>
			/// The screen rectangle test works because Capture delivers clicks outside the form
			/// here, and any such click closes the popup.
			/// </summary>
			protected override void OnMouseDown( MouseEventArgs e )
			{
				if (RectangleToScreen(ClientRectangle).Contains(Cursor.Position))
					base.OnMouseDown (e);
				else
					Close();
			}
			
			protected override void OnMouseMove( MouseEventArgs e )
			{
				base.OnMouseMove (e);

				// Figure out which color button the cursor is over, if any
				if (RectangleToScreen(ClientRectangle).Contains(Cursor.Position))
				{
					// This walk has to match OnPaint's layout step for step. Moving anything in
					// OnPaint without changing it here breaks hovering.
					Point pt = PointToClient(Cursor.Position);

					// Y adjustment for top "Transparent" button
					int x = 6;
					int y = 5;

					if (this.colorSelector.transparentButton)
					{
						// The 143-by-22 hit area is the same as DrawButton's hover outline.
						if (SetColorIndex(new Rectangle(x - 3, y - 3, 23 * 6 + 5, 22), pt, transparentIndex))
							return;

						y += 23;
					}

					for (int i = 0 ; i < 40 ; i++)
					{
						// The 17-pixel square spans x-3..x+13 on an 18-pixel pitch, so the
						// one-pixel gap between cells belongs to no cell and clears the hover.
						if (SetColorIndex(new Rectangle(x - 3, y - 3, 17, 17), pt, i))
							return;

						if ((i + 1) % 8 == 0)
						{
							x = 6;
							y += 18;
						}
						else
						{
							x += 18;
						}
					}

					if (this.colorSelector.moreButton)
					{
						// y should now point to the "More Colors" button
						if (SetColorIndex(new Rectangle(x - 3, y - 3, 23 * 6 + 5, 22), pt, moreColorIndex))
							return;
					}
				}

				// If the code wasn't returned from while hovering over a button, mark it as not hovering
				if (colorIndex != -1)
				{
					// Invalidates only when leaving a hot item, which avoids repainting on every
					// mouse move.
					colorIndex = -1;
					Invalidate();
				}
			}

			protected override void OnClick( EventArgs e )
			{
				// For example, Enter pressed before any arrow or hover finds -1 here and does
				// nothing.
				if (colorIndex < 0)
					return;

				if (colorIndex < 40)
					this.colorSelector.Color = colorList[colorIndex];
				else
					if (colorIndex == transparentIndex)
					this.colorSelector.Color = Color.Transparent;
				else
				{
					// Opens the full ColorDialog seeded with the current colour. Cancelling closes
					// the popup with the colour unchanged.
					ColorDialog cd = new ColorDialog();
					cd.Color = this.colorSelector.Color;
					cd.FullOpen = true;
					if (cd.ShowDialog(this) != DialogResult.OK)
					{
						cd.Dispose();
						Close();
						return;
					}
					this.colorSelector.Color = cd.Color;
					cd.Dispose();
				}

				// Closing first runs OnClosed, which repaints the selector, and then Changed is
				// raised.
				Close();
				this.colorSelector.OnChanged(EventArgs.Empty);
			}

			#region Utilities
			/// <summary>
			/// A hot button gets a raised outline, and a selected one a sunken fill. The caption is
			/// always drawn centred in a framed 137-by-16 box in the selector's Font.
			/// </summary>
			protected void DrawButton(PaintEventArgs e, int x, int y, string text, int index, bool selected)
			{
				Pen dark = new Pen(SystemColors.ControlDark);
				Pen light = new Pen(SystemColors.ControlLightLight);
				SolidBrush back = new SolidBrush(SystemColors.ControlLightLight);

				// See if the cursor is over this button
				if (this.colorIndex == index)
				{
					e.Graphics.DrawRectangle(light, x - 3, y - 3, 23 * 6 + 5, 22);
					e.Graphics.DrawLine(dark, x - 2, y + 19, x + 140, y + 19);
					e.Graphics.DrawLine(dark, x + 140, y - 2, x + 140, y + 19);
				}
				else
					if (selected)
				{
					e.Graphics.FillRectangle(back, x - 3, y - 3, 23 * 6 + 6, 23);
					e.Graphics.DrawLine(dark, x - 3, y - 3, x + 23 * 6 + 1, y - 3);
					e.Graphics.DrawLine(dark, x - 3, y - 3, x - 3, y + 18);
				}

				// Draw the text on the button.
				Rectangle rc = new Rectangle(x, y, 137, 16);
				SolidBrush textBrush = new SolidBrush(SystemColors.ControlText);
				StringFormat sf = new StringFormat();
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment= StringAlignment.Center;
				e.Graphics.DrawRectangle(dark, rc);
				e.Graphics.DrawString(text, this.colorSelector.Font, textBrush, rc, sf);
				dark.Dispose();
				light.Dispose();
				back.Dispose();
				textBrush.Dispose();
				sf.Dispose();
			}

			/// <summary>
			/// Returns true when pt is inside rc, so callers stop scanning. It invalidates only
			/// when the hot index actually changes.
			/// </summary>
			protected bool SetColorIndex(Rectangle rc, Point pt, int index)
			{
				if (rc.Contains(pt))
				{
					if (this.colorIndex != index)
					{
						colorIndex = index;
						Invalidate();
					}

					return true;
				}
				
				return false;
			}
			#endregion
		}
		#endregion
	}
}
