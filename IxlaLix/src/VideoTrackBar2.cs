/*
 * Draws a horizontal trackbar control whose long-valued cursor and two limit markers map onto
 * pixels between a play/pause button and backward/forward buttons, with one set of value-to-pixel
 * formulas shared by drawing and mouse handling. Each move erases the old marker by repainting the
 * background gradient over it, and a mutex serializes paint, resize and value changes. While
 * playing, timer ticks advance the cursor by step times direction inside the limits, wrapping or
 * bouncing, and raise NewCursorValue. Mouse drags snap values to whole steps and report
 * FirstSelect, Move and LastSelect. CursorEventArgs carries these notifications, and TimeAndSample
 * converts between times and sample indices.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace IxlaLix
{
	public delegate void CursorEventHandler(object sender, CursorEventArgs e);

	/// <summary>
	/// Notification data whose value and state are fixed at construction; Processed starts false
	/// and is the one thing a handler can write back, which SignalCursorValue returns to its
	/// caller.
	/// </summary>
	public class CursorEventArgs : EventArgs
	{
		/// <summary>
		/// FirstSelect is raised on mouse down, Move during drags, timer steps and button steps,
		/// and LastSelect on mouse up.
		/// </summary>
		public enum CursorState { FirstSelect, Move, LastSelect };

		private float valeur;
		private bool processed;
		private CursorState state;

		public CursorEventArgs(float cursorValue, CursorState cursorState)
		{
			valeur = cursorValue;
			state = cursorState;
			processed = false;
		}

		public CursorEventArgs(float cursorValue)
		{
			valeur = cursorValue;
			state = CursorState.Move;
			processed = false;
		}

		public float CursorValue
		{
			get	{ return valeur; }
		}

		public bool Processed
		{
			get { return processed; }
			set { processed = value; }
		}

		public CursorState State
		{
			get { return state; }
		}
	}

	/// <summary>
	/// Keeps frequency in hertz and the period in seconds and milliseconds consistent, so either
	/// setter updates all three; the default of 50 gives a 20 ms period.
	/// </summary>
	public class TimeAndSample
	{
		double frequency;
		double periodInSec;
		double periodInMillisec;

		public TimeAndSample()
		{
			Frequency = 50.0;
		}

		public TimeAndSample(float freq)
		{
			Frequency = freq;
		}

		public double Frequency
		{
			get { return frequency; }
			set
			{
				// Zero or negative input is ignored and the previous values are kept, so the
				// divisions below never divide by zero.
				if(value > 0)
				{
					frequency = value;
					periodInSec = 1.0 / frequency;
					periodInMillisec = 1000.0 / frequency;
				}
			}
		}

		/// <summary>
		/// Period is in milliseconds: setting 40 gives periodInSec 0.04 and frequency 25.
		/// </summary>
		public double Period
		{
			get { return periodInMillisec; }
			set
			{
				if(value > 0)
				{
					periodInMillisec = value;
					periodInSec = value / 1000.0;
					frequency = 1.0 / periodInSec;
				}
			}
		}

		public long TimeInSecToSample(double time)
		{
			// The cast truncates toward zero: 1.99 s at 50 Hz is 99.5, giving sample 99.
			return (long)(time * frequency);
		}

		public long TimeInMillisecToSample(double time)
		{
			// Rounds half away from zero: at 50 Hz, 30 ms gives (1500 + 500) / 1000 = 2, 29 ms
			// gives 1.95 and so 1, and -30 ms gives -2.
			if(time >= 0)
				return (long)((time * frequency + 500.0) / 1000.0);
			else
				return (long)((time * frequency - 500.0) / 1000.0);
		}

		public double SampleToTimeInSec(long sample)
		{
			// At 50 Hz, sample 99 gives 0.02 * 99 = 1.98 s.
			return (periodInSec * sample);
		}

		public double SampleToTimeInMillisec(long sample)
		{
			return (periodInMillisec * sample);
		}
	}

	/// <summary>
	/// These values are stored in cursorSens by the step buttons; cursorSens can later grow to a
	/// magnitude of 10 through IncOrDecPlaybackRate.
	/// </summary>
	public enum CursorSens { backward = -1, forward = +1 };
	public delegate void ImageListPopupEventHandler(object sender, ImageListPopupEventArgs ilpea);

	public enum PictureSizeRatio { full, r1over2, r1over4, r1over8, r1over16, r1over32 };
	public enum PictureSource { none, testPicture, defaultPicture, selectedPicture };
	public enum Position { topLeft, topRight, bottomRight, bottomLeft };


	[ToolboxBitmap(typeof(VideoTrackBar2), "VideoTrackBar.ico")]
	public class VideoTrackBar2 : System.Windows.Forms.UserControl
	{
		#region Constants
		// Cursor Bar value constants
		private const int kHalfCursorWidth = 2;
		/// <summary>
		/// Five pixels, drawn centred on the cursor position with two pixels either side.
		/// </summary>
		private const int kCursorWidth = (kHalfCursorWidth << 1) + 1;
		// Limit Delimitor constants
		private const int kDelimitorHalfWidth = 2;
		private const int kDelimitorWidth = (kDelimitorHalfWidth << 1);
		#endregion

		#region Private attributes
		// Timers stuff:
		private ToggleButton playPauseToggleButton;
		private ImagButton backwardToggleButton;
		private ImagButton forwardToggleButton;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Held while any Graphics is in use; GetGraphics and DisposeGraphics bracket it for
		/// CreateGraphics callers, and OnPaint takes it directly.
		/// </summary>
		private System.Threading.Mutex graphicsLock = new System.Threading.Mutex();
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Created in OnLoad, like accurateTimer, so members that touch either timer need the
		/// control to be loaded first.
		/// </summary>
		private System.Timers.Timer timer2;
		private AccurateTimer accurateTimer;
		private Pen borderPen;

		// Cursor stuff:
		private Pen cursorPen;
		private Pen delimitorPen;
		private SolidBrush cursorBrush;
		private SolidBrush delimitorBrush;
		private LinearGradientBrush upInteriorBrush;
		private LinearGradientBrush downInteriorBrush;
		//
		private int currPos = -1;
		private int semiHeight;
		private long minValue;
		private long maxValue;
		private long currCursorValue;
		/// <summary>
		/// Divisor of every value-to-pixel mapping; it is maxValue - minValue.
		/// </summary>
		private long deltaValue;
		private long cursorValueStep;
		private long leftLimitValue;
		private long rightLimitValue;
		/// <summary>
		/// Sign is the direction and magnitude multiplies cursorValueStep per tick.
		/// </summary>
		private int cursorSens = +1;
		/// <summary>
		/// -1 means the delimiter has not been drawn yet, so there is nothing to erase.
		/// </summary>
		private int currLeftDelimPos = -1;
		private int currRightDelimPos = -1;
		/// <summary>
		/// Pixel span that corresponds to deltaValue.
		/// </summary>
		private int currRangePos;
		/// <summary>
		/// Number of ticks skipped between cursor steps; playbackRateCounter counts down from it.
		/// </summary>
		private int playbackRate;
		private int playbackRateCounter;
		//
		private bool loopOn = true;
		//
		private GraphicsPath leftDelimGrPath;
		private GraphicsPath rightDelimGrPath;
		//
		private bool cursorMove;
		private bool leftDelimitorMove;
		private bool rightDelimitorMove;
		private bool handCursor;
		//
		private bool autoPlayEnabled = true;
		private bool useAccurateTimer = true;
		//
		private bool loaded;
		//
		private bool signalOnlyIfLastTickProcessed;
		/// <summary>
		/// False only while UpdateCursor runs inside a tick; checked only when
		/// signalOnlyIfLastTickProcessed is on.
		/// </summary>
		private bool lastTickEventProcessed = true;

		// Internal computated constants
		private int cLeftMargin;
		private int cRightMargin;
		private int cCurrMinPos;
		private long cCursorHalfWidthValue;
		#endregion

		#region Constructors
		/// <summary>
		/// The order matters: CalculateCotes reads the buttons made by InitializeComponent, the
		/// delimiter paths and brushes need semiHeight, and CalculateChangeableCotes needs
		/// currRangePos.
		/// </summary>
		public VideoTrackBar2()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			borderPen = new Pen(Color.DarkGray);
			cursorBrush = new SolidBrush(Color.LightGreen);
			cursorPen = new Pen(Color.DarkRed);
			delimitorBrush = new SolidBrush(Color.Green);
			delimitorPen = new Pen(Color.Green);
			// The default range is 0 to 5000, with both limits at the range ends.
			leftLimitValue = minValue = 0;
			rightLimitValue = maxValue = 5000;
			deltaValue = maxValue - minValue;
			currCursorValue = 0;
			cursorValueStep = 1;
			CalculateCotes();
			BuildLeftDelimitor();
			BuildRightDelimitor();
			CalculateChangeableCotes();
			// The gradients are built for the height at construction and are not rebuilt on
			// resize.
			upInteriorBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, semiHeight), 
				Color.DarkGray, Color.Gray);
			downInteriorBrush = new LinearGradientBrush(new Point(0, semiHeight), 
				new Point(0, Height - 1), Color.Gray, Color.DarkGray);
			loaded = true;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Both timers tick every 20 ms; SynchronizingObject makes timer2 raise Elapsed on this
			// control's thread.
			timer2 = new System.Timers.Timer(20);
			timer2.Elapsed += new System.Timers.ElapsedEventHandler(timer2_Elapsed);
			timer2.SynchronizingObject = this;
			//
			accurateTimer = new AccurateTimer(20);
			accurateTimer.Elapsed += new System.EventHandler<TimerEventArgs>(accurateTimer_Elapsed);
 		}

		/// <summary>
		/// Switching stops the timer no longer in use but does not start the chosen one; Play or
		/// the play button does that.
		/// </summary>
		public bool UseAccurateTimer
		{
			get { return useAccurateTimer; }
			set
			{
				useAccurateTimer = value;
				if(useAccurateTimer)
				{
					if(timer2 != null)
						timer2.Enabled = false;
				}
				else
				{
					if(accurateTimer != null)
						accurateTimer.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Write-only; if timer2 does not exist yet, the NullReferenceException is caught and the
		/// value is dropped.
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject
		{
			set
			{
				try
				{
					timer2.SynchronizingObject = value;
				}
				catch
				{
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			// The accurate timer is disposed even on the finalizer path, while the pens, brushes,
			// paths and mutex are released only when disposing is true.
			if(accurateTimer != null)
				accurateTimer.Dispose();
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(timer2 != null)
					timer2.Dispose();
				borderPen.Dispose();
				cursorPen.Dispose();
				delimitorPen.Dispose();
				cursorBrush.Dispose();
				delimitorBrush.Dispose();
				upInteriorBrush.Dispose();
				downInteriorBrush.Dispose();
				leftDelimGrPath.Dispose();
				rightDelimGrPath.Dispose();
				graphicsLock.Close();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Trackbar drawing
		/// <summary>
		/// With the designer sizes (width 300, play button width 16, backward button at x 260):
		/// cLeftMargin 16, cRightMargin 40, cCurrMinPos 16 + 2 + 1 + 4 = 23, currRangePos 300 - 16
		/// - 40 - 5 - 8 - 2 = 229, and semiHeight (19 + 1) / 2 = 10.
		/// </summary>
		private void CalculateCotes()
		{
			this.cLeftMargin = playPauseToggleButton.Width;
			this.cRightMargin = this.Width - backwardToggleButton.Location.X;
			this.cCurrMinPos = cLeftMargin + kHalfCursorWidth + 1 + kDelimitorWidth;
			currRangePos = this.Width - cLeftMargin - cRightMargin - kCursorWidth - (kDelimitorWidth << 1) - kHalfCursorWidth;
			semiHeight = (Height + 1) / 2;
		}

		private void CalculateChangeableCotes()
		{
			// Integer maths for the value span of two pixels, rounded up to a step multiple: delta
			// 5000, range 229 and step 1 give 10000 / 229 = 43, plus 1, so 44. currRangePos and
			// cursorValueStep must be nonzero here.
			cCursorHalfWidthValue = (int)((2 * deltaValue / currRangePos / cursorValueStep) + 1) * cursorValueStep;
		}

		/// <summary>
		/// Builds a circular segment whose chord spans the full height and whose bulge is halfWidth
		/// = 3 wide, using r = (h² + d²) / 2h. With semiHeight 10, r = 109 / 6 ≈ 18.2 and the half
		/// angle is about 33°. The arc sits around 0° at the right edge of a circle placed left of
		/// the origin, so the shape lies just left of its draw position.
		/// </summary>
		private void BuildLeftDelimitor()
		{
			float halfWidth = kDelimitorHalfWidth + 1;
			float radius, halfAngle;
			float delta = semiHeight;	// where the center should be (calibrate delta for max range center)
			leftDelimGrPath = new GraphicsPath();
			leftDelimGrPath.StartFigure();
			radius = (halfWidth * halfWidth + delta * delta) / (2.0f * halfWidth);
			halfAngle = (float)Math.Acos((radius - halfWidth) / radius);
			halfAngle *= 57.29578f;		// Convert rd to degree 
			leftDelimGrPath.AddArc(-2 * radius, delta - radius, 2 * radius - 1, 2 * radius - 2,
				360 - halfAngle, 2 * halfAngle);
			leftDelimGrPath.CloseFigure();
		}

		private void BuildRightDelimitor()
		{
			float halfWidth = kDelimitorHalfWidth + 1;
			float radius, halfAngle;
			float delta = semiHeight;	// where the center should be (calibrate delta for max range center)
			rightDelimGrPath = new GraphicsPath();
			rightDelimGrPath.StartFigure();
			radius = (halfWidth * halfWidth + delta * delta) / (2.0f * halfWidth);
			halfAngle = (float)Math.Acos((radius - halfWidth) / radius);
			halfAngle *= 57.29578f;		// Convert rd to degree 
			// Mirror of the left delimiter: the arc is centred on 180°, so the shape lies just
			// right of its draw position.
			rightDelimGrPath.AddArc(0, delta - radius, 2 * radius - 1, 2 * radius - 2,
				180 - halfAngle, 2 * halfAngle);
			rightDelimGrPath.CloseFigure();
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoTrackBar2));
			this.playPauseToggleButton = new ToggleButton();
			this.backwardToggleButton = new ImagButton();
			this.forwardToggleButton = new ImagButton();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.playPauseToggleButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.backwardToggleButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.forwardToggleButton)).BeginInit();
			this.SuspendLayout();
			// 
			// playPauseToggleButton
			// 
			this.playPauseToggleButton.AltImage = ((System.Drawing.Image)(resources.GetObject("playPauseToggleButton.AltImage")));
			this.playPauseToggleButton.Image = ((System.Drawing.Image)(resources.GetObject("playPauseToggleButton.Image")));
			this.playPauseToggleButton.Location = new System.Drawing.Point(1, 2);
			this.playPauseToggleButton.LogicalState = false;
			this.playPauseToggleButton.Name = "playPauseToggleButton";
			this.playPauseToggleButton.Size = new System.Drawing.Size(16, 16);
			this.playPauseToggleButton.TabIndex = 0;
			this.playPauseToggleButton.TabStop = false;
			this.toolTip1.SetToolTip(this.playPauseToggleButton, "Play/Pause movie");
			this.playPauseToggleButton.Click += new System.EventHandler(this.playPauseButton_Click);
			// 
			// backwardToggleButton
			// 
			this.backwardToggleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.backwardToggleButton.Image = ((System.Drawing.Image)(resources.GetObject("backwardToggleButton.Image")));
			this.backwardToggleButton.Location = new System.Drawing.Point(260, 2);
			this.backwardToggleButton.Name = "backwardToggleButton";
			this.backwardToggleButton.Size = new System.Drawing.Size(16, 16);
			this.backwardToggleButton.TabIndex = 1;
			this.backwardToggleButton.TabStop = false;
			this.toolTip1.SetToolTip(this.backwardToggleButton, "Step back/Backward");
			this.backwardToggleButton.Click += new System.EventHandler(this.backwardButton_Click);
			// 
			// forwardToggleButton
			// 
			this.forwardToggleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.forwardToggleButton.Image = ((System.Drawing.Image)(resources.GetObject("forwardToggleButton.Image")));
			this.forwardToggleButton.Location = new System.Drawing.Point(282, 2);
			this.forwardToggleButton.Name = "forwardToggleButton";
			this.forwardToggleButton.Size = new System.Drawing.Size(16, 16);
			this.forwardToggleButton.TabIndex = 2;
			this.forwardToggleButton.TabStop = false;
			this.toolTip1.SetToolTip(this.forwardToggleButton, "Step/Forward");
			this.forwardToggleButton.Click += new System.EventHandler(this.forwardButton_Click);
			// 
			// VideoTrackBar2
			// 
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.Controls.Add(this.forwardToggleButton);
			this.Controls.Add(this.backwardToggleButton);
			this.Controls.Add(this.playPauseToggleButton);
			this.Name = "VideoTrackBar2";
			this.Size = new System.Drawing.Size(300, 19);
			((System.ComponentModel.ISupportInitialize)(this.playPauseToggleButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.backwardToggleButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.forwardToggleButton)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private Graphics GetGraphics()
		{
			// Each call must be paired with DisposeGraphics on the same thread, because a Mutex
			// can only be released by its owner; callers use try/finally for this.
			graphicsLock.WaitOne();
			return CreateGraphics();
		}

		private void DisposeGraphics(Graphics g)
		{
			g.Dispose();
			graphicsLock.ReleaseMutex();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Only the pixel geometry is recomputed; the delimiter paths, gradient brushes and
			// cCursorHalfWidthValue keep their earlier values.
			if(loaded)
			{
				CalculateCotes();
				Graphics g = GetGraphics();
				DrawTrackbar(g);
				DisposeGraphics(g);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			// e.Graphics belongs to the paint event, so the lock is taken directly rather than
			// through GetGraphics, which would create and dispose its own Graphics.
			graphicsLock.WaitOne();
			DrawTrackbar(e.Graphics);
			graphicsLock.ReleaseMutex();
		}

		protected void DrawTrackbar(Graphics g)
		{
			try
			{
				// Clear trackbar:
				g.FillRectangle(upInteriorBrush, cLeftMargin, 1, Width - cLeftMargin - cRightMargin, semiHeight);
				g.FillRectangle(downInteriorBrush, cLeftMargin, semiHeight,
					Width - cLeftMargin - cRightMargin, semiHeight - 1);
				g.DrawRectangle(borderPen, 0, 0, (Width - 1), (Height - 1));
				// The fill above already covered the old cursor, so currPos is reset to stop
				// DrawCursor from erasing it again.
				currPos = -1;
				// Draw limits and cursor:
				RefreshLeftDelimitor(g);
				RefreshRightDelimitor(g);
				RefreshCursor(g);
			}
			catch(Exception){}
		}

		protected void RefreshCursor(Graphics g)
		{
			// With the default geometry, value 2500 maps to 23 + 2500 * 229 / 5000 = 137, and 5000
			// maps to 252.
			DrawCursor(g, (int)(cCurrMinPos + (currCursorValue - minValue) * currRangePos / deltaValue));
		}

		protected void RefreshLeftDelimitor(Graphics g)
		{
			// Offset two pixels left of the cursor mapping, so limit 0 draws at 21 and its shape
			// covers 17 to 21, just inside the 16-pixel left margin.
			DrawLeftDelimitor(g, (int)((cCurrMinPos - kHalfCursorWidth) +
				(leftLimitValue - minValue) * currRangePos / deltaValue));
		}

		protected void RefreshRightDelimitor(Graphics g)
		{
			// Offset four pixels right, so limit 5000 draws at 256 and its shape ends at 260,
			// where the backward button starts.
			DrawRightDelimitor(g, (int)(cCurrMinPos + kHalfCursorWidth + kDelimitorHalfWidth +
				(rightLimitValue - minValue) * currRangePos / deltaValue));
		}

		/// <summary>
		/// Moves and notifies even when the value is unchanged. It returns the handler's Processed
		/// flag, or false when the value is outside the limits or nobody listens.
		/// </summary>
		public bool SetCursorValue2(long value)
		{
			if(value >= leftLimitValue && value <= rightLimitValue)
			{
				Graphics g = GetGraphics();
				try { MoveCursor(g, value); }
				finally { DisposeGraphics(g); }
				return SignalCursorValue(CursorEventArgs.CursorState.Move);
			}
			return false;
		}
		
		public void MoveCursorSteps(int step)
		{
			// Wraps to the opposite limit whatever loopOn says: limits 0 to 100, step 10, value 5
			// and step -1 give -5, so the cursor jumps to 100.
			long s = currCursorValue + cursorValueStep * step;
			if(s < leftLimitValue)
				s = rightLimitValue;
			else if(s > rightLimitValue)
				s = leftLimitValue;
			Graphics g = GetGraphics();
			try { MoveCursor(g, s); }
			finally { DisposeGraphics(g); }
			SignalCursorValue(CursorEventArgs.CursorState.Move);
		}

		private bool SignalCursorValue(CursorEventArgs.CursorState cursorState)
		{
			if(NewCursorValue != null)
			{
				CursorEventArgs cea = new CursorEventArgs(currCursorValue, cursorState);
				NewCursorValue(this, cea);
				return cea.Processed;
			}
			return false;
		}

		protected void MoveCursor(Graphics g, long value)
		{
			// No limit check is done here; every caller checks first.
			int pos = (int)(cCurrMinPos + ((value - minValue) * currRangePos / deltaValue));
			currCursorValue = value;
			DrawCursor(g, pos);
		}

		protected void DrawCursor(Graphics g, int pos)
		{
			// hide old cursor:
			if(currPos > 0)
			{
				g.FillRectangle(upInteriorBrush, currPos - kHalfCursorWidth, 1, kCursorWidth + 1, semiHeight);
				g.FillRectangle(downInteriorBrush, currPos - kHalfCursorWidth, semiHeight, kCursorWidth + 1, semiHeight - 2);
			}

			// Draw current cursor:
			g.DrawRectangle(cursorPen, pos - kHalfCursorWidth, 1, kCursorWidth, Height - 3);
			g.FillRectangle(cursorBrush, pos - kHalfCursorWidth + 1, 2, kCursorWidth - 1, Height - 4);

			currPos = pos;
		}

		protected void MoveLeftDelimitor(Graphics g, long value)
		{
			int pos = (int)(((cCurrMinPos - kHalfCursorWidth) + ((value - minValue) * currRangePos / deltaValue)));
			leftLimitValue = value;
			DrawLeftDelimitor(g, pos);
		}

		protected void DrawLeftDelimitor(Graphics g, int pos)
		{
			// hide old limit:
			if(currLeftDelimPos >= 0)
			{
				g.FillRectangle(upInteriorBrush, currLeftDelimPos - kDelimitorWidth, 1,
					kDelimitorWidth, semiHeight);
				g.FillRectangle(downInteriorBrush, currLeftDelimPos - kDelimitorWidth, semiHeight,
					kDelimitorWidth, semiHeight - 1);
				g.DrawLine(borderPen, currLeftDelimPos - kDelimitorWidth, 0, currLeftDelimPos, 0);
				g.DrawLine(borderPen, currLeftDelimPos - kDelimitorWidth, Height - 1, currLeftDelimPos, Height - 1);
			}
			// Save current graphics state
			GraphicsContainer grCont = g.BeginContainer();
			// Translate origin:
			g.TranslateTransform(pos, 0);
			// Draw delimitor
			g.DrawPath(delimitorPen, leftDelimGrPath);
			g.FillPath(delimitorBrush, leftDelimGrPath);
			// Restore to saved state:
			g.EndContainer(grCont);

			currLeftDelimPos = pos;
		}

		protected void MoveRightDelimitor(Graphics g, long value)
		{
			int pos = (int)(cCurrMinPos + kHalfCursorWidth + kDelimitorHalfWidth +
				((value - minValue) * currRangePos / deltaValue));
			rightLimitValue = value;
			DrawRightDelimitor(g, pos);
		}

		protected void DrawRightDelimitor(Graphics g, int pos)
		{
			// hide old limit:
			if(currRightDelimPos >= 0)
			{
				g.FillRectangle(upInteriorBrush, currRightDelimPos, 1,
					kDelimitorWidth, semiHeight);
				g.FillRectangle(downInteriorBrush, currRightDelimPos, semiHeight,
					kDelimitorWidth, semiHeight - 1);
				g.DrawLine(borderPen, currRightDelimPos, 0,
					currRightDelimPos + kDelimitorWidth, 0);
				g.DrawLine(borderPen, currRightDelimPos, Height - 1,
					currRightDelimPos + kDelimitorWidth, Height - 1);
			}

			// Save current graphics state
			GraphicsContainer grCont = g.BeginContainer();
			// Translate origin:
			g.TranslateTransform(pos, 0);
			// Draw delimitors
			g.DrawPath(delimitorPen, rightDelimGrPath);
			g.FillPath(delimitorBrush, rightDelimGrPath);
			// Restore to saved state:
			g.EndContainer(grCont);

			currRightDelimPos = pos;
		}
		#endregion

		#region Trackbar control API
		public bool AutoPlayEnabled
		{
			get { return autoPlayEnabled; }
			set { autoPlayEnabled = value; }
		}

		public bool IsPlaying()
		{
			return playPauseToggleButton.LogicalState;
		}

		/// <summary>
		/// The button shows play even when autoPlay is false, but the timer then stays off.
		/// </summary>
		public void Play(bool play, bool autoPlay)
		{
			playPauseToggleButton.LogicalState = play;
			if(useAccurateTimer)
				accurateTimer.Enabled = play & autoPlay;
			else
				timer2.Enabled = play & autoPlay;
		}

		public int GetPlayInterval()
		{
			if(useAccurateTimer)
				return accurateTimer.Interval;
			return (int)timer2.Interval;
		}

		public void SetPlayInterval(int interval)
		{
			// Zero or negative intervals are ignored, and only the timer in use changes.
			if(interval > 0)
			{
				if(useAccurateTimer)
					accurateTimer.Interval = interval;
				else
					timer2.Interval = interval;
			}
		}

		public void SetNormalPlaybackRate()
		{
			playbackRate = 0;
			// Drops the speed multiplier but keeps the direction, so -4 becomes -1.
			cursorSens = cursorSens > 0 ? 1 : -1;
		}

		/// <summary>
		/// Slowing uses playbackRate from 0 to 9 and speeding uses the magnitude of cursorSens up
		/// to 10; a negative delta speeds up and a positive one slows down. From sens 1 and rate 0:
		/// -1 gives sens 2, +1 gives sens 1 again, and another +1 gives rate 1, so the cursor steps
		/// every second tick.
		/// </summary>
		public void IncOrDecPlaybackRate(int deltaRate)
		{
			if(playbackRate > 0 || (playbackRate == 0
				&& Math.Abs(cursorSens) == 1 && deltaRate > 0))
			{
				int newRate = playbackRate + deltaRate;
				if(newRate >= 0 && newRate < 10)
				{
					playbackRate = newRate;
				}
			}
			else
			{
				if(cursorSens < 0 && cursorSens + deltaRate >= -10)
					cursorSens += deltaRate;
				else if(cursorSens > 0 && cursorSens - deltaRate <= 10)
					cursorSens -= deltaRate;
			}
		}

		public long CursorValue
		{
			get { return currCursorValue; }
			// Moves silently, with no NewCursorValue event; values outside the limits, or equal to
			// the current value, are ignored.
			set
			{
				if(value >= leftLimitValue &&
					value <= rightLimitValue && value != currCursorValue)
				{
					Graphics g = GetGraphics();
					try { MoveCursor(g, value); }
					finally { DisposeGraphics(g); }
				}
			}
		}
		
		public long CursorValueStep
		{
			get { return cursorValueStep; }
			// Recomputes cCursorHalfWidthValue but leaves the current value where it is, even if
			// it is not a step multiple.
			set
			{
				cursorValueStep = value;
				CalculateChangeableCotes();
			}
		}
		
		public void GetCursorRange(out long mini, out long maxi)
		{
			mini = minValue;
			maxi = maxValue;
		}
		
		/// <summary>
		/// Limits are only pulled inward: limits 0 to 5000 with a new range of 100 to 3000 become
		/// 100 to 3000, and widening the range later leaves them there. The cursor value is not
		/// clamped and nothing is redrawn.
		/// </summary>
		public void SetCursorRange(long mini, long maxi)
		{
			minValue = mini;
			if(mini > leftLimitValue)
				leftLimitValue = mini;
			maxValue = maxi;
			if(maxi < rightLimitValue)
				rightLimitValue = maxi;
			deltaValue = maxValue - minValue;
			CalculateChangeableCotes();
		}
		
		public void SetCursorSens(int sens)
		{
			cursorSens = sens;
		}
		
		public int GetCursorSens()
		{
			return cursorSens;
		}
		
		public void ChangeCursorSens()
		{
			cursorSens *= -1;
		}
		
		public void SetLoopMode(bool on)
		{
			loopOn = on;
		}
		
		public bool IsInLoopMode()
		{
			return loopOn;
		}

		public long LeftLimitValue
		{
			get { return leftLimitValue; }
			set
			{
				// Above the right limit the value is set one step below it: with right 5000 and
				// step 10, setting 6000 gives 4990. The delimiter is always redrawn, but no event
				// is raised and the cursor is not moved.
				if(value < minValue)
					leftLimitValue = minValue;
				else if(value > rightLimitValue)
					leftLimitValue = rightLimitValue - cursorValueStep;
				else
					leftLimitValue = value;				
				Graphics g = GetGraphics();
				try { MoveLeftDelimitor(g, leftLimitValue); }
				finally { DisposeGraphics(g); }
			}
		}

		/// <summary>
		/// Used by drags: it clamps through LeftLimitValue, then reports the resulting value as a
		/// Move.
		/// </summary>
		private void SetLeftDelimitorValue(long value)
		{
			LeftLimitValue = value;
			SignalLeftDelimitorValue(CursorEventArgs.CursorState.Move);
		}

		private void SignalLeftDelimitorValue(CursorEventArgs.CursorState cursorState)
		{
			if(NewLeftDelimitorValue != null)
			{
				CursorEventArgs cea = new CursorEventArgs(leftLimitValue, cursorState);
				NewLeftDelimitorValue(this, cea);
			}
		}

		public long RightLimitValue
		{
			get { return rightLimitValue; }
			set
			{
				// Mirrors LeftLimitValue: below the left limit the value becomes one step above
				// it.
				if(value > maxValue)
					rightLimitValue = maxValue;
				else if(value < leftLimitValue)
					rightLimitValue = leftLimitValue + cursorValueStep;
				else
					rightLimitValue = value;
				Graphics g = GetGraphics();
				try { MoveRightDelimitor(g, rightLimitValue); }
				finally { DisposeGraphics(g); }
			}
		}

		private void SetRightDelimitorValue(long value)
		{
			RightLimitValue = value;
			SignalRightDelimitorValue(CursorEventArgs.CursorState.Move);
		}

		private void SignalRightDelimitorValue(CursorEventArgs.CursorState cursorState)
		{
			if(NewRightDelimitorValue != null)
			{
				CursorEventArgs cea = new CursorEventArgs(rightLimitValue, cursorState);
				NewRightDelimitorValue(this, cea);
			}
		}

		public bool IsInsideDelimitors(long value)
		{
			return (value >= leftLimitValue && value <= rightLimitValue);
		}

		public event CursorEventHandler NewCursorValue;
		public event CursorEventHandler NewLeftDelimitorValue;
		public event CursorEventHandler NewRightDelimitorValue;

		#endregion

		#region Button operation

		/// <summary>
		/// Codes passed to ReactOnAction as its first argument, with null as the second.
		/// </summary>
		public const int Action_Play = 1;
		public const int Action_Pause = 2;
		public const int Action_Backward = 3;
		public const int Action_Forward = 4;
		public ReactOnActionDlg ReactOnAction;

		private void forwardButton_Click(object sender, System.EventArgs e)
		{
			// This resets any speed multiplier to 1; when paused, a click makes one step.
			cursorSens = (int)(CursorSens.forward);
			if(ReactOnAction != null)
				ReactOnAction(Action_Forward, null);
			if(!playPauseToggleButton.LogicalState)
			{
				UpdateCursor();
			}
		}

		private void backwardButton_Click(object sender, System.EventArgs e)
		{
			cursorSens = (int)(CursorSens.backward);
			if(ReactOnAction != null)
				ReactOnAction(Action_Backward, null);
			if(!playPauseToggleButton.LogicalState)
			{
				UpdateCursor();
			}
		}

		private void playPauseButton_Click(object sender, System.EventArgs e)
		{
			// The branch follows LogicalState as seen from the Click handler. The timer starts
			// only after Action_Play is reported and is stopped before Action_Pause is reported.
			if(playPauseToggleButton.LogicalState)
			{
				if(ReactOnAction != null)
					ReactOnAction(Action_Play, null);

				if( useAccurateTimer )
					accurateTimer.Enabled = true;
				else
					timer2.Enabled = true;
			}
			else
			{
				if( useAccurateTimer )
					accurateTimer.Enabled = false;
				else
					timer2.Enabled = false;
				if(ReactOnAction != null)
					ReactOnAction(Action_Pause, null);
			}
		}
		#endregion

		#region Timer operation
		private void timer2_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The result is discarded, because this timer's event data has nothing to carry it
			// back.
			DoTimerTick();
		}

		private void accurateTimer_Elapsed( object sender, TimerEventArgs e )
		{
			e.Processed = DoTimerTick();
		}

		public bool SignalOnlyIfLastTickProcessed
		{
			get { return signalOnlyIfLastTickProcessed; }
			set
			{
				signalOnlyIfLastTickProcessed = value;
				// Resetting the flag keeps a tick that was left unfinished from blocking later
				// ticks.
				lastTickEventProcessed = true;		// Just in case ...
			}
		}

		private bool DoTimerTick()
		{
			bool done = false;
			if(playPauseToggleButton.LogicalState)
			{
				// The counter reloads from playbackRate after each action, so a rate of 2 acts on
				// every third tick.
				if(playbackRateCounter == 0)
				{
					if(autoPlayEnabled)
					{
						// Synchronous (blocking) mode ONLY IF playPauseToggleButton.LogicalState is true
						// We cannot be sure that every entering in here will reached OnTimerTick user code...
						if(!signalOnlyIfLastTickProcessed || lastTickEventProcessed)
						{
							// If UpdateCursor throws, the flag stays false and, with the option
							// on, later ticks are skipped until SignalOnlyIfLastTickProcessed is
							// set again.
							lastTickEventProcessed = false;
							done = UpdateCursor();		// CURSOR CHANGE PROCESSING
							lastTickEventProcessed = true;
						}

					}
					else
					{
						// When auto play is off, the tick only calls user code; the cursor stays
						// still and the tick reports false.
						if(TimerTick != null)
							TimerTick();		// User code 
					}

					playbackRateCounter = playbackRate;
				}
				else
					playbackRateCounter--;
			}

			return done;
		}

		public TimerTickDlg TimerTick;
		#endregion

		#region Cursor operation
		private bool UpdateCursor()
		{
			bool done = false;
			// With limits 0 to 100, step 10 and sens 1, the value 95 gives 105: looping goes to 0,
			// while bouncing stops at 100 and flips sens to -1, keeping its magnitude.
			long nextValue = currCursorValue + (cursorValueStep * cursorSens);
			if(loopOn)
			{
				if(nextValue > rightLimitValue)
					nextValue = leftLimitValue;
				else if(nextValue < leftLimitValue)
					nextValue = rightLimitValue;
			}
			else
			{
				if(nextValue > rightLimitValue)
				{
					nextValue = rightLimitValue;
					cursorSens = cursorSens * -1;
				}
				else if(nextValue < leftLimitValue)
				{
					nextValue = leftLimitValue;
					cursorSens = cursorSens * -1;
				}
			}

			done = SetCursorValue2(nextValue);	// CURSOR CHANGE PROCESSING

			return done;
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			int mouseX = PointToClient(Control.MousePosition).X;
			ChangeCursor(mouseX, 0);
			base.OnMouseEnter (e);
		}

		protected override void OnMouseHover(EventArgs e)
		{
			// X is taken as the screen position minus the form's and this control's locations,
			// unlike OnMouseEnter, which uses PointToClient.
			int mouseX = Control.MousePosition.X - this.FindForm().Location.X - 
				this.Location.X;
			ChangeCursor(mouseX, 0);
			base.OnMouseHover (e);
		}

		/// <summary>
		/// The hand shows within two pixels of the cursor centre, of currLeftDelimPos - 2 or of
		/// currRightDelimPos + 2, the centres of the delimiter shapes. With currPos 137, x 139
		/// shows the hand and x 140 does not; my is not read.
		/// </summary>
		protected void ChangeCursor(int mx, int my)
		{
			int temp = mx - currPos;
			int diff = temp;
			bool overHandle = true;

			if(temp < -kHalfCursorWidth || diff > kHalfCursorWidth)
			{
				temp = Math.Abs(currLeftDelimPos - kHalfCursorWidth - mx);
				diff = temp;
				if(temp < 0 || diff > kHalfCursorWidth)
				{
					temp = Math.Abs(mx - currRightDelimPos - kHalfCursorWidth);
					diff = temp;
					if(temp < 0 || diff > kHalfCursorWidth)
						overHandle = false;
				}
			}

			if(overHandle)
			{
				Cursor = System.Windows.Forms.Cursors.Hand;
				handCursor = true;
			}
			else
			{
				Cursor = System.Windows.Forms.Cursors.Default;
				handCursor = false;
			}
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			if(handCursor)
			{
				Cursor = System.Windows.Forms.Cursors.Default;
				handCursor = false;
			}
			base.OnMouseLeave (e);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			int temp = e.X - currPos;
			int diff = temp;

			// Grabbing the cursor accepts up to four pixels either side, wider than the hover
			// test, and the cursor wins over the delimiters; FirstSelect carries the unchanged
			// value.
			if(diff > -kCursorWidth && diff < kCursorWidth)
			{
				cursorMove = true;
				SignalCursorValue(CursorEventArgs.CursorState.FirstSelect);
			}
			else
			{
				temp = Math.Abs(currLeftDelimPos - kHalfCursorWidth - e.X);
				diff = temp;
				if(temp >= 0 && diff <= kHalfCursorWidth)
				{
					leftDelimitorMove = true;
					SignalLeftDelimitorValue(CursorEventArgs.CursorState.FirstSelect);
				}
				else
				{
					temp = Math.Abs(e.X - currRightDelimPos - kHalfCursorWidth);
					diff = temp;
					if(temp >= 0 && diff <= kHalfCursorWidth)
					{
						rightDelimitorMove = true;
						SignalRightDelimitorValue(CursorEventArgs.CursorState.FirstSelect);
					}
				}      
			}
			base.OnMouseDown (e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(cursorMove)
			{
				// Inverse of the drawing map: x 137 gives (137 - 23) * 5000 / 229 = 2489, before
				// snapping to steps from the current value.
				long mouseValue = minValue +
					(((e.X - (cCurrMinPos)) * deltaValue) / currRangePos);
				if(GetFiniteMouseValue(ref mouseValue, currCursorValue) &&
					mouseValue >= leftLimitValue && mouseValue <= rightLimitValue)
					SetCursorValue2(mouseValue);
			}
			else if(leftDelimitorMove)
			{
				long mouseValue = minValue +
					(((e.X - (cCurrMinPos - kHalfCursorWidth)) * deltaValue) / currRangePos);
				// The left limit may not pass the cursor, and the right limit below may not fall
				// under it.
				if(GetFiniteMouseValue(ref mouseValue, leftLimitValue) &&
					mouseValue <= currCursorValue)
					SetLeftDelimitorValue(mouseValue);
			}
			else if(rightDelimitorMove)
			{
				long mouseValue = minValue +
					(((e.X - (cCurrMinPos + kHalfCursorWidth + kDelimitorHalfWidth)) *
						deltaValue) / currRangePos);
				if(GetFiniteMouseValue(ref mouseValue, rightLimitValue) &&
					mouseValue >= currCursorValue)
					SetRightDelimitorValue(mouseValue);
			}
			else
			{
				ChangeCursor(e.X, e.Y);
				// Base MouseMove is raised only when no drag is in progress.
				base.OnMouseMove (e);
			}
		}

		/// <summary>
		/// Snaps a dragged value to whole steps away from currValue. Returns false, leaving the
		/// value unchanged, when the move is within half a step. Step 10 gives a half of 5: a delta
		/// of 12 becomes +10, 17 becomes +20, 3 is ignored and -12 becomes -10. A half below 2 is
		/// forced to 1, so with step 1 a one-unit move is ignored and a move of 2 gives +2.
		/// </summary>
		private bool GetFiniteMouseValue(ref long mouseValue, long currValue)
		{
			long cursorValueStepHalf = cursorValueStep / 2;
			long cursorValueStepHalf2;
			if((cursorValueStepHalf >> 1) == 0)
				cursorValueStepHalf = 1;
			long delta = mouseValue - currValue;
			if((cursorValueStepHalf2 = delta) > cursorValueStepHalf ||
				cursorValueStepHalf2 < -cursorValueStepHalf)
			{
				// (2 * delta / step + 1) / 2 rounds to the nearest step count: delta 17 and step
				// 10 give 34 / 10 = 3, then 4 / 2 = 2 steps; the int cast limits the step count to
				// the int range.
				if(cursorValueStepHalf2 > 0)
					mouseValue = currValue +(((int)(cursorValueStepHalf2 * 2 / cursorValueStep) + 1) / 2) * cursorValueStep;
				else
					mouseValue = currValue + (((int)(cursorValueStepHalf2 * 2 / cursorValueStep) - 1) / 2) * cursorValueStep;
				return true;
			}
			return false;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Ends whichever drag is active and reports its final value as LastSelect.
			if(leftDelimitorMove)
			{
				leftDelimitorMove = false;
				SignalLeftDelimitorValue(CursorEventArgs.CursorState.LastSelect);
			}
			else if(rightDelimitorMove) 
			{
				rightDelimitorMove = false;
				SignalRightDelimitorValue(CursorEventArgs.CursorState.LastSelect);
			}
			else if(cursorMove)
			{
				cursorMove = false;
				SignalCursorValue(CursorEventArgs.CursorState.LastSelect);
			}

			if(handCursor)
			{
				Cursor = System.Windows.Forms.Cursors.Default;
				handCursor = false;
			}

			base.OnMouseUp (e);
		}
		#endregion
	}
}
