/*
 * Turns a picture box into a button that tracks a Normal, MouseOver or Pushed state from mouse
 * events and repaints on each change. When enabled it draws the image with a tinted frame while
 * hovered. When disabled it draws a greyed image, first pre-scaling it if the size mode stretches.
 * An optional dropdown glyph is drawn at the right edge in either state. Right and long clicks go
 * to delegate fields: a timer started on the left press decides at release whether LongClick fires
 * or the normal MouseUp path runs.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

#endregion


namespace IxlaLix
{
	/// <summary>
	/// Implements an image button control.
	/// </summary>
	[ToolboxBitmap(typeof(ImagButton), "ImagButton.ico")]
	public class ImagButton : PictureBox
	{
		#region Variables and enums

		public enum States {Normal, MouseOver, Pushed};
		/// <summary>
		/// OnPaint draws an overlay only for MouseOver, while the mouse handlers set all three
		/// values.
		/// </summary>
		protected States state = States.Normal;

		private Brush DisabledBackBrush;
		private Brush BackMouseOverBrush;
		private Pen FrameMouseOverPen;

		private Container components = null;

		private bool dropDown = false;
		/// <summary>
		/// These are plain delegate fields rather than events, and the mouse handlers test them for
		/// null before use.
		/// </summary>
		public EventHandler LongClick;
		public EventHandler RightClick;

		/// <summary>
		/// A new timer is created on each left press when LongClick is set, and it is disposed on
		/// the release that follows.
		/// </summary>
		Timer clickTimer;
		bool clickTimerRaised;
		
		/// <summary>
		/// This is in milliseconds and is used as the timer interval. The property is write-only
		/// and applies from the next press.
		/// </summary>
		int longClickDelay = 200;
		#endregion


		#region Constructors and destructors

		public ImagButton()
		{
			InitializeComponent();

			// Zero alpha makes this white fill fully transparent. It clears the scaled bitmap in
			// the disabled stretch path.
			DisabledBackBrush = new SolidBrush(Color.FromArgb(0, Color.White));

			// One hue is used for both: alpha 130 for the hover fill and 230 for its frame.
			Color MouseOverBaseColor = Color.FromArgb(120, 170, 230);
			BackMouseOverBrush = new SolidBrush(Color.FromArgb(130, MouseOverBaseColor));
			FrameMouseOverPen = new Pen(Color.FromArgb(230, MouseOverBaseColor));
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				DisabledBackBrush.Dispose();
				BackMouseOverBrush.Dispose();
				FrameMouseOverPen.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion


		#region Public properties

		[Category("Appearance")]
		[Description("Determines whether a small dropdown arrow will painted."),
		DefaultValue(false)]
		public bool DropDown
		{
			get
			{
				return dropDown;
			}
			set
			{
				dropDown = value;
			}
		}

		public int LongClickDelay
		{
			set
			{
				longClickDelay = value;
			}
		}

		#endregion

		private void clickTimer_Tick(object sender, EventArgs e)
		{
			clickTimer.Stop();
			clickTimer.Enabled=false;
			clickTimerRaised = true;
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion


		#region Helpers
		
		/// <summary>
		/// The test is strict, so pixels on row 0, column 0 or beyond the size count as off the
		/// image. With Width 24, x = 0 is off and x = 23 is on.
		/// </summary>
		protected bool IsOnImage(int x, int y)
		{
			if(x > 0 && y > 0 && x < Width && y < Height)
				return true;
			else
				return false;
		}
		#endregion


		#region Mouse event handling overrides

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(!IsOnImage(e.X, e.Y))
				state = States.Normal;
			else
				state = States.MouseOver;

			Invalidate();
	
			base.OnMouseMove (e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			state = States.MouseOver;
			Invalidate();

			base.OnMouseEnter (e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			state = States.Normal;
			Invalidate();

			base.OnMouseLeave (e);
		}

		/// <summary>
		/// Non-left buttons return before base.OnMouseDown, so no MouseDown event is raised for
		/// them.
		/// </summary>
		protected override void OnMouseDown( MouseEventArgs e )
		{
			if ((e.Button & MouseButtons.Left) != MouseButtons.Left)
				return;

			if(IsOnImage(e.X, e.Y))
			{
				state = States.Pushed;
				this.Focus();
			}
			else
				state = States.Normal;

			Invalidate();

			// When the timer ticks before release, clickTimerRaised is set, and OnMouseUp then
			// treats the press as a long click.
			if (LongClick != null)
			{
				clickTimer = new Timer();
				clickTimer.Tick+=new EventHandler(clickTimer_Tick);
				clickTimer.Interval = longClickDelay;
				clickTimerRaised =false;
				clickTimer.Enabled = true;
			}

			base.OnMouseDown (e);
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
				state = States.Normal;

			Invalidate();

			// A right release with a RightClick handler fires it and skips base.OnMouseUp. With
			// LongClick set, a tick that already happened fires LongClick instead of the base
			// call. An early release stops the timer and runs base.OnMouseUp.
			if (e.Button == MouseButtons.Right && RightClick != null)
			{
				RightClick(this, e);
			}
			else
				if (LongClick != null)
				{
					if (clickTimerRaised)
					{
						LongClick(this, e);
						clickTimerRaised = false;
					}
					else
					{
						if (clickTimer != null) 
							clickTimer.Stop();

						base.OnMouseUp (e);
					}

					if (clickTimer != null)
					{
						clickTimer.Dispose();
						clickTimer = null;
					}
				}
				else 
				{
					base.OnMouseUp (e);
				}
		}
		#endregion


		#region Visual event handling overrides

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);
			Invalidate();
		}

		protected override void OnPaint( PaintEventArgs pe )
		{
			/////
			///// Paint button image
			/////
			if(Image != null)
			{
				// Disabled or normal paint
				if(this.Enabled == false)
				{
					// This if/else is to fix an inconsistency with the DrawImageDisabled member!
					if (this.SizeMode == PictureBoxSizeMode.StretchImage)
					{
						// DrawImageDisabled draws at the image's own size, so the image is first
						// scaled into a control-sized 32-bit bitmap to keep the stretch.
						Image disabledImage = (Image)Image.Clone();

						Bitmap SourceImage = new Bitmap(disabledImage);
						disabledImage.Dispose();

						Bitmap DestImage = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
						Graphics g = Graphics.FromImage(DestImage);
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;

						g.FillRectangle(DisabledBackBrush, 0, 0, DestImage.Width, DestImage.Height);
						g.DrawImage(SourceImage, 0, 0, DestImage.Width, DestImage.Height);
						g.Dispose();

						disabledImage = DestImage;

						ControlPaint.DrawImageDisabled(pe.Graphics, disabledImage, 0, 0, BackColor);
						disabledImage.Dispose();
						SourceImage.Dispose();
					}
					else
						ControlPaint.DrawImageDisabled(pe.Graphics, Image, 0, 0, BackColor);
				}
				else
				{
					// Draw image (normal state)
					base.OnPaint (pe);

					/////
					///// Draw overlays for mouseover and pushed states
					/////
					if(state == States.MouseOver)
					{	
						// Draws a frame around the edge and then a translucent fill inside it over
						// the image.
						pe.Graphics.DrawRectangle(FrameMouseOverPen, 0, 0, this.Width - 1, this.Height - 1);
						pe.Graphics.FillRectangle(BackMouseOverBrush, 1, 1, this.Width - 2, this.Height - 2);
					}
				}
			}

			/////
			///// Draw dropdown arrow overlay
			/////
			if(dropDown)
			{
				// The glyph "6" in the Marlett font is measured first so it can sit flush right
				// and be vertically centred.
				Font MarlettFont = new Font("Marlett", this.Font.Size);
				SizeF DropDownSymbolSize = pe.Graphics.MeasureString("6", MarlettFont);

				// System brushes are shared and must not be disposed, so only the grey brush
				// created here is disposed afterwards.
				Brush ForegroundBrush = this.Enabled ? SystemBrushes.ControlText : new SolidBrush(SystemColors.GrayText);

				pe.Graphics.DrawString("6", MarlettFont, ForegroundBrush, this.Width - DropDownSymbolSize.Width, (this.Height - DropDownSymbolSize.Height) / 2);
				MarlettFont.Dispose();
				if (!this.Enabled)
					ForegroundBrush.Dispose();
			}
		}

		#endregion
	}
}
