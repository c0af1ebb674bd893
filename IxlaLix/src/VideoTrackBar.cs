using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Drawing.Imaging;

namespace IxlaLix
{
	/*----------------------------------------------------------------------------*/

	/// <summary>
	/// <see cref="ReactOnActionDlg"/> is the model of the <see cref="VideoTrackBar"/> class
	/// action listeners. The allowed values of <c>actionId</c> is VideoTrackBar.Action_Play,
	/// VideoTrackBar.Action_Pause, VideoTrackBar.Action_Backward, VideoTrackBar.Action_Forward.
	/// Sender is the object associated with the action invoked. Use a generic object if you
	/// attach this action listener to more than one action of this button. One generic
	/// object would be the object containing the control.
	/// </summary>
	public delegate void ReactOnActionDlg(int actionId, object sender);

	/*----------------------------------------------------------------------------*/

	/// <summary>
	/// <see cref="TimerTickDlg"/> defines the model of the action reacting on timer pulse when
	/// Video should be played. The timer process is controlled by the <see cref="VideoTrackBar"/>.
	/// => <see cref="VideoTrackBar.SetPlayInterval(int)"/>, <see cref="VideoTrackBar.GetPlayInterval()"/>
	/// </summary>
	/// <remarks><see cref="VideoTrackBar.AutoPlayEnabled"/> to <c>false</c></remarks>
	public delegate void TimerTickDlg();

	/*----------------------------------------------------------------------------*/
	/*----------------------------------------------------------------------------*/

	/// <summary>
	/// This is the implementation of a control that can be used to display current run position
	/// (and to control the run, if needed) in a movie or a slide show. The run can be started and
	/// stopped and the run rate can be set.
	/// Depending on the control should be running automatically, or not (e.g. when changes are made
	/// in the image which should be displayed) it can contain all the code needed to run, or not.
	/// Normally the control should be running transparently, i.e. this control should work without
	/// defining any registered actions. E.g. in a slide run this control is responsible for showing
	/// what is the current position in the run, but the images are controlled by some other mechanism.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(VideoTrackBar), "VideoTrackBar.ico")]
	public class VideoTrackBar : System.Windows.Forms.UserControl
	{
		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Public events and actions

		/// <summary>
		/// This event is invoked when there is a change in the value of the current cursor
		/// </summary>
		public event CursorEventHandler NewCursorValue;

		/// <summary>
		/// Start running
		/// </summary>
		public const int Action_Play = 1;
		/// <summary>
		/// Stop
		/// </summary>
		public const int Action_Pause = 2;
		/// <summary>
		/// Run back
		/// </summary>
		public const int Action_Backward = 3;
		/// <summary>
		/// Run forward
		/// </summary>
		public const int Action_Forward = 4;

		/// <summary>
		/// This function is called when some action happen outside of the control (e.g. if time ticks)
		/// Set by the user of this control.
		/// </summary>
		public ReactOnActionDlg ReactOnAction = null;

		/// <summary>
		/// This function is called on timer ticks (which are requested to be appart from the function)
		/// Set by the user of this control.
		/// </summary>
		public TimerTickDlg  TimerTick = null;

		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Private globals

		private int currPos = -1;
		private int cursorSens = 1;    // backward - negative; forward - positive
		private long minValue, maxValue;
		private int currRangePos;
		private long currCursorValue;
		private long deltaValue;
		private long cursorValueStep;
		private int playbackRate = 0;
		private int playbackRateCounter = 0;
		private bool cursorMove = false;
		private bool handCursor = false;
		private bool loopOn = true;
		private bool autoPlayEnabled = true;
		private bool loaded = false;
		private bool useAccurateTimer = true;
		private bool lastTickEventProcessed = true;
		private bool signalOnlyIfLastTickProcessed = false;

		private Mutex graphicsLock = new Mutex();
		private readonly object tickGate = new object();

		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Constructors and Destructors

		/// <summary>
		/// Initialization code when activating the control
		/// </summary>
		public VideoTrackBar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			borderPen = new Pen(Color.DarkGray);
			cursorBrush = new SolidBrush(Color.Green);
			cursorPen = new Pen(Color.DarkRed);
			// CalculateCotes needs the buttons that InitializeComponent creates, so it has to run
			// after that call.
			CalculateCotes();

			minValue = 0;
			maxValue = 5000;
			deltaValue = maxValue - minValue;
			currCursorValue = 0;
			cursorValueStep = 1;

			// create gradient brushes
			upInteriorBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
				new Point(0,0), new Point(0, semiHeight),
				Color.DarkGray, Color.Gray);
			downInteriorBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
				new Point(0,semiHeight), new Point(0, Height - 1),
				Color.Gray, Color.DarkGray);

			// OnResize only recalculates the layout and redraws after construction has finished
			// and the brushes exist.
			loaded = true;
		}

		/// <summary>
		/// Create the timers when the control is loaded
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			// Timers are created here, not in the constructor, so Play, SetPlayInterval and the
			// button handlers need OnLoad to have run before they are used.
			base.OnLoad (e);

			// timers initializations
			accurateTimer = new AccurateTimer(20);
			accurateTimer.Elapsed += new EventHandler<TimerEventArgs>(accurateTimer_Elapsed);
			timer2 = new System.Timers.Timer();
			timer2.Elapsed += new System.Timers.ElapsedEventHandler(this.timer2_Elapsed);
		}

		/// <summary>
		/// Set this property to <c>true</c> if the accurate timer should be used when playing;
		/// otherwise a <see cref="System.Timers.Timer"/> is used.
		/// <para>Default value is <c>true</c></para>
		/// </summary>
		public bool UseAccurateTimer
		{
			get { return useAccurateTimer; }
			set
			{ 
				useAccurateTimer = value;
				// Only the timer that is no longer selected is stopped. The newly selected one
				// stays off until play is started again.
				if (useAccurateTimer)
				{
					if (timer2 != null)
						timer2.Enabled = false;
				}
				else
				{
					if (accurateTimer != null)
						accurateTimer.Enabled = false;
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			if(accurateTimer != null)
				accurateTimer.Dispose();

			if( disposing && components != null )
				components.Dispose();
			if( disposing && timer2 != null )
				timer2.Dispose();
			base.Dispose( disposing );
		}

		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Private constants and fields

		private int semiHeight;
		private const int kHalfCursorWidth = 2;
		private const int kCursorWidth = 5;
		private int cLeftMargin;
		private int cRightMargin;
		private int cCurrMinPos;
		private long cCursorHalfWidthValue;

		private System.Drawing.Pen borderPen = null;
		private System.Drawing.Pen cursorPen = null;
		private System.Drawing.SolidBrush cursorBrush = null;
		private System.Drawing.Drawing2D.LinearGradientBrush upInteriorBrush = null;
		private System.Drawing.Drawing2D.LinearGradientBrush downInteriorBrush = null;
		private System.Windows.Forms.ToolTip toolTip1;
		private ToggleButton playPauseToggleButton;
		private ImagButton backwardToggleButton;
		private ImagButton forwardToggleButton;
		private System.ComponentModel.IContainer components;
		private System.Timers.Timer timer2;
		private AccurateTimer accurateTimer;
		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Thread-protected Graphic handling

		private Graphics GetGraphics()
		{
			// only one thread at the time can use a graphics
			this.graphicsLock.WaitOne();
			return this.CreateGraphics();
		}

		private void DisposeGraphics(Graphics g)
		{
			g.Dispose();
			graphicsLock.ReleaseMutex();
		}
		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Overrides

		/// <summary>
		/// If the control size is changed, the drawing has to be recalculated
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			if (loaded)
			{
				CalculateCotes();
				Graphics g = GetGraphics();
				DrawTrackbar(g);
				DisposeGraphics (g);
			}
		}

		/// <summary>
		/// Redraw the control
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// only one instance is maintaining GUI at any instant
			graphicsLock.WaitOne();
			DrawTrackbar(e.Graphics);
			graphicsLock.ReleaseMutex();
		}
		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Trackbar drawing

		/// <summary>
		/// Draw the parts of the Trackbar that are not changed when the cursor moves, then the cursor.
		/// </summary>
		protected void DrawTrackbar(Graphics g)
		{
			// Drawing exceptions are swallowed so a paint that fails, for example during a resize,
			// does not bring the control down.
			try
			{
				// draw static parts
				g.FillRectangle(upInteriorBrush, cLeftMargin, 1, Width - cLeftMargin - cRightMargin, semiHeight);
				g.FillRectangle(downInteriorBrush, cLeftMargin, semiHeight, Width - cLeftMargin - cRightMargin, semiHeight - 1);
				g.DrawRectangle(borderPen, 0, 0, Width - 1, 18);
				currRangePos = Width - cLeftMargin - cRightMargin - kCursorWidth;
				// The background was just repainted, so the old cursor is already gone; marking
				// the position invalid stops DrawCursor from erasing it a second time.
				currPos = -1;	// initial invalid current position
				// draw the dynamic part - the cursor
				RefreshCursor(g);
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Recalculate attributes that are painting-state dependent. The value of these attributes
		/// are cached, so that less recalculation is needed.
		/// </summary>
		private void CalculateCotes()
		{
			cLeftMargin = playPauseToggleButton.Width;
			// The margin covers both right-hand buttons, because it is measured from the left edge
			// of the backward button to the right edge of the control.
			cRightMargin = Width - backwardToggleButton.Location.X;
			cCurrMinPos = cLeftMargin + kHalfCursorWidth + 1;
			currRangePos = Width - cLeftMargin - cRightMargin - kCursorWidth;
			// Rounds up, so for an odd height such as 19 the upper band gets 10 rows and the lower
			// band fills the remainder.
			semiHeight = (Height + 1) / 2;
		}

		/// <summary>
		/// Recalculate the cached cursor half width expressed in cursor values, which depends
		/// on the value range and the cursor step.
		/// </summary>
		private void CalculateChangeableCotes()
		{
			// Converts the cursor's half width in pixels into cursor values and rounds up to a
			// whole number of steps. With the constructor defaults (range 5000, step 1) and a 300
			// pixel control whose track range is 253 pixels, 2 * 5000 / 253 / 1 + 1 = 40 values.
			// Integer division by currRangePos or cursorValueStep throws when either is zero.
			cCursorHalfWidthValue = (int)(kHalfCursorWidth * deltaValue / currRangePos / cursorValueStep + 1) * cursorValueStep;
		}

		/// <summary>
		/// Repaint the cursor since the cursor position has changed
		/// </summary>
		protected void RefreshCursor(Graphics g)
		{
			// Same value-to-pixel mapping as MoveCursor, but from the stored value, so a full
			// repaint puts the cursor back where it was.
			DrawCursor(g, (int)(cCurrMinPos + ((currCursorValue - minValue) * currRangePos) / deltaValue));
		}
		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Cursor manipulations

		/// <summary>
		/// Set the current cursor value
		/// </summary>
		/// <returns> <c>true</c> if the cursor has been set, <c>false</c>otherwise.</returns>
		public bool SetCursorValue2(long value)
		{
			if (value >= minValue  &&  value <= maxValue)
			{
				// May run on a timer thread. Drawing goes through CreateGraphics under the mutex
				// rather than Invalidate, which does not marshal to the UI thread.
				Graphics g = GetGraphics();
				try { MoveCursor(g, value); }
				finally { DisposeGraphics(g); }

				// The delegate is copied first, so a listener that unsubscribes at the same moment
				// cannot leave a null reference between the check and the call.
				CursorEventHandler ce = NewCursorValue;
				if(ce != null)
				{
					CursorEventArgs c = new CursorEventArgs((float) value);
					ce(this, c);
					// Returns the listener's Processed flag. When there is no listener, or the
					// value is out of range, the result is false even though the cursor may have
					// moved.
					return c.Processed;
				}
			}
			return false;
		}

		/// <summary>
		/// Set the new cursor value.
		/// </summary>
		/// <remarks>Note: This is an internal method. Use <see cref="CursorValue"/> to set
		/// the new cursor value</remarks>
		protected void MoveCursor(Graphics g, long value)
		{
			// Maps the value to a pixel linearly across currRangePos, starting at cCurrMinPos.
			// With min 0, max 5000, value 2500 and a range of 253, the offset is 2500 * 253 / 5000
			// = 126 pixels. deltaValue must be non-zero, so an empty range (min == max) fails
			// here.
			int newCurrPos = cCurrMinPos + (int)((value - minValue) * currRangePos / deltaValue);
			currCursorValue = value;	// don't use recalculation from the position
										// because of loss of attribute resolution
			DrawCursor(g, newCurrPos);
		}

		/// <summary>
		/// Draw the cursor on the specified position, erasing the previous one.
		/// </summary>
		/// <param name="g">Graphics to use for drawing the cursor</param>
		/// <param name="pos">Position of the cursor</param>
		protected void DrawCursor(Graphics g, int pos)
		{
			// currPos is reset to -1 by DrawTrackbar after the background is repainted, so no
			// stale cursor is erased over a freshly drawn track.
			if (currPos > 0)
			{	// erase the last cursor (paint background)
				g.FillRectangle(upInteriorBrush, currPos - kHalfCursorWidth, 1, kCursorWidth + 1, semiHeight);
				g.FillRectangle(downInteriorBrush, currPos - kHalfCursorWidth, semiHeight, kCursorWidth + 1, semiHeight - kHalfCursorWidth);
			}
			g.DrawRectangle(cursorPen, pos - kHalfCursorWidth, 1, kCursorWidth, 16);
			g.FillRectangle(cursorBrush, pos - kHalfCursorWidth + 1, 2, kCursorWidth - 1, 15);
			currPos = pos;
		}
		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Public methods and properties

		/// <summary>
		/// Play associated with this track bar is requested
		/// </summary>
		public bool AutoPlayEnabled
		{
			get { return autoPlayEnabled; }
			set { autoPlayEnabled = value; }
		}

		/// <summary>
		/// Check if play should be processed
		/// </summary>
		/// <returns><c>true</c> if play/pause button is in play state</returns>
		public bool IsPlaying() { return playPauseToggleButton.LogicalState; }
		/// <summary>
		/// Play the VideoTrackBar cursor automatically (or not) - a user has to do it manually
		/// </summary>
		/// <param name="play">start or stop the trackbar run</param>
		/// <param name="autoPlay">start the trackbar run automatically</param>
		/// <remarks>Leave <c>autoPlay</c> on to run the simple trackbar.</remarks>
		public void Play(bool play, bool autoPlay)
		{
			playPauseToggleButton.LogicalState = play;

			// The timer runs only when both play and autoPlay are true. play still sets the button
			// state on its own, so DoTimerTick sees the control as playing.
			if (useAccurateTimer)
				accurateTimer.Enabled = (play && autoPlay);
			else
				timer2.Enabled = (play && autoPlay);
		}

		/// <summary>
		/// Get the frequency of the timer in ms
		/// </summary>
		public int GetPlayInterval()
		{
			if (useAccurateTimer)
				return accurateTimer.Interval;
			return (int) timer2.Interval;
		}

		/// <summary>
		/// Set the frequency of the timer in ms
		/// </summary>
		public void SetPlayInterval(int interval)
		{
			// Zero and negative intervals are ignored.
			if (interval > 0)
			{
				// Both timers are kept at the same interval so switching UseAccurateTimer does not
				// change the playing speed.
				timer2.Interval = interval;
				accurateTimer.Interval = interval;
				// the playback rate has changed, so that some other cotes must be recalculated:
				CalculateChangeableCotes();
			}
		}

		/// <summary>
		/// The play rate is set to normal by increasing the position of the cursor on each page event
		/// </summary>
		public void SetNormalPlaybackRate() { playbackRate = 0; cursorSens = cursorSens > 0 ? 1 : -1; }

		/// <summary>
		/// The playback is adjusted by skipping the fixed number of frame on each frame show/hide event.
		/// <para>If the playback rate is already set to skipping, the playback frequency is adjusted.</para>
		/// </summary>
		public void IncOrDecPlaybackRate(int deltaRate)
		{
			// inc or dec skip number
			if ((playbackRate > 0) || ((playbackRate == 0) && (Math.Abs(cursorSens) == 1) && (deltaRate > 0)))
			{
				int newRate = playbackRate + deltaRate;
				if ((newRate >= 0) && (newRate < 10))
					playbackRate = newRate;
			}
			else
			{	// dec or inc sens
				// The magnitude changes only where it stays at 10 or under, so at 10 it can still
				// be reduced.
				if ((cursorSens < 0) && (cursorSens + deltaRate >= -10))
					cursorSens += deltaRate;
				else if ((cursorSens > 0)  && (cursorSens - deltaRate <= 10))
					cursorSens -= deltaRate;
			}
		}

		/// <summary>
		/// Get or set the current cursor value.
		/// </summary>
		/// <value> The allowed values are <c>long</c>s in the <c>[minValue .. maxValue]</c> region.
		///   <para>Note that you should evaluate the validity of the returned value after obtaining it.
		///   The value setting will be discarded if it is not in the <c>[minValue .. maxValue]</c>
		///   region.
		///  </para></value>
		public long CursorValue
		{
			get { return currCursorValue; }
			set
			{
				// Setting the property draws the cursor but raises no NewCursorValue event, unlike
				// SetCursorValue2. A value equal to the current one is skipped.
				if (value >= minValue  &&  value <= maxValue  &&  value != currCursorValue)
				{
					Graphics g = GetGraphics();
					try { MoveCursor(g, value); }
					finally { DisposeGraphics(g); }
				}
			}
		}

		/// <summary>
		/// Get or set the step of the cursor when moving on/by.
		/// </summary>
		public long CursorValueStep
		{
			get { return cursorValueStep; }
			set
			{
				cursorValueStep = value;

				CalculateChangeableCotes();
			}
		}

		/// <summary>
		/// Get the minimum and maximum value of the VideoTrackBar cursor. It can be used to calculate
		/// the slide number from the cursor value.
		/// </summary>
		public void GetCursorRange(out long mini, out long maxi)
		{
			mini = minValue;
			maxi = maxValue;
		}

		/// <summary>
		/// Set the minimum and maximum value of the VideoTrackBar cursor. It can be used to calculate
		/// the slide number from the cursor value.
		/// </summary>
		public void SetCursorRange(long mini, long maxi) { minValue = mini; maxValue = maxi; deltaValue = maxValue - minValue; }

		/// <summary>
		/// The cursor step sens is controlled by the <i>sens</i> parameter. <c>[positive == forward;
		/// negative == backward]</c>
		/// </summary>
		public void SetCursorSens(int sens) { cursorSens = sens; }

		public int GetCursorSens() { return cursorSens; }

		/// <summary>
		/// Change the sens of the cursor
		/// </summary>
		public void ChangeCursorSens() { cursorSens *= -1; }

		/// <summary>
		/// Manage looping settings. If the looping is on, the cursor will start over from the beginning when
		/// the end is reached; otherwise the cursor sens is changed in this situation.
		/// 
		/// Usually the video cursor has to be configured to loop when used with a slide show, where each slide is
		/// assigned to a page; in other situations not.
		/// </summary>
		public void SetLoopMode(bool on) { loopOn = on; }
		public bool IsInLoopMode() { return loopOn; }

		/// <summary>
		/// If <c>true</c>, a timer tick is processed only if the last tick has been completely processed by all listeners.
		/// Setting it <c>false</c> has <em>bad</em> effect if complex processings are required for ticks,
		/// and the timer is set to run fast ; the system may hang.
		/// </summary>
		public bool SignalOnlyIfLastTickProcessed
		{
			get { return signalOnlyIfLastTickProcessed; }
			set
			{
				signalOnlyIfLastTickProcessed = value;
				// Resets the gate so a tick dropped under the previous setting cannot block the
				// next one.
				lastTickEventProcessed = true;
			}
		}
		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Event Handlers

		private void forwardToggleButton_Click(object sender, System.EventArgs e)
		{
			cursorSens = 1;
			if (ReactOnAction != null)
				ReactOnAction(Action_Forward, null);

			// When stopped, a button press moves one step at once. While playing, it only sets the
			// direction for the next ticks.
			if (!playPauseToggleButton.LogicalState)
				UpdateCursor();
		}

		private void backwardToggleButton_Click(object sender, System.EventArgs e)
		{
			cursorSens = -1;
			if (ReactOnAction != null)
				ReactOnAction(Action_Backward, null);
			if (!playPauseToggleButton.LogicalState)
				UpdateCursor();
		}

		private void playPauseToggleButton_Click(object sender, System.EventArgs e)
		{
			if (playPauseToggleButton.LogicalState)
			{
				if (ReactOnAction != null)
					ReactOnAction(Action_Play, null);
				if (useAccurateTimer)
					accurateTimer.Enabled = true;
				else
					timer2.Enabled = true;
			}
			else
			{
				if (ReactOnAction != null)
					ReactOnAction(Action_Pause, null);
				if (useAccurateTimer)
					accurateTimer.Enabled = false;
				else
					timer2.Enabled = false;
			}
		}

		private void timer2_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			DoTimerTick();
		}

		private void accurateTimer_Elapsed(object sender, TimerEventArgs e)
		{
			// Reports to the accurate timer whether the listeners processed the tick.
			e.Processed = DoTimerTick();
		}

		private bool DoTimerTick()
		{
			// Ticks that arrive after pause, while the timer is still stopping, are ignored.
			if (!playPauseToggleButton.LogicalState)
				return false;

			bool apply = false;
			// Ticks are skipped by playbackRateCounter
			if (playbackRateCounter == 0)
			{
				if (autoPlayEnabled)
				{
					// With the gate on, a tick that arrives while the previous one is still inside
					// UpdateCursor is dropped, so slow listeners do not pile up work. The gate is
					// tested and closed in one step, and only the tick that closed it opens it.
					bool enter;
					lock (tickGate)
					{
						enter = !signalOnlyIfLastTickProcessed || (lastTickEventProcessed == true);
						if (enter)
							lastTickEventProcessed = false;
					}
					if (enter)
					{
						apply = UpdateCursor();
						lastTickEventProcessed = true;
					}
				}
				else
				{
					if (TimerTick != null)
						TimerTick();
				}
				// Reloads the skip counter: with playbackRate n, only one tick in n + 1 does any
				// work.
				playbackRateCounter = playbackRate;
			}
			else
				--playbackRateCounter;

			return apply;
		}

		/// <summary>
		/// Update the cursor position
		/// </summary>
		private bool UpdateCursor()
		{
			// cursorSens acts as a multiplier, so a sens of -3 moves three steps backward per
			// tick.
			long currVal = currCursorValue + (cursorValueStep * cursorSens);

			if (loopOn)
			{
				// Loop mode wraps to the opposite end instead of clamping.
				if (currVal > maxValue)
					currVal = minValue;
				else if (currVal < minValue)
					currVal = maxValue;
			}
			else
			{
				// Bounce mode clamps to the end and reverses direction, so the next tick moves
				// back the other way.
				if (currVal > maxValue)
				{
					currVal = maxValue;
					cursorSens *= -1;
				}
				else if (currVal < minValue)
				{
					currVal = minValue;
					cursorSens *= -1;
				}
			}

			return SetCursorValue2(currVal);
		}
		#endregion

		/*-----------------------------------------------------------------------------*/
		/*-----------------------------------------------------------------------------*/
		#region Mouse events

		/// <summary>
		/// Actualy, this event handling is needed to display the right form cursor
		/// </summary>
		protected override void OnMouseEnter(System.EventArgs e)
		{
			// translate the mouse position from screen coordinates to the coordinates of the control
			int mx = PointToClient(MousePosition).X;
			ChangeCursor(mx, 0);
			base.OnMouseEnter (e);
		}

		/// <summary>
		/// Actualy, this event handling is needed to display the right form cursor
		/// </summary>
		protected override void OnMouseHover(System.EventArgs e)
		{
			// see <see cref="OnMouseEnter"/> as a reason for this statement
			int mx = PointToClient(MousePosition).X;
			ChangeCursor(mx, 0);
			base.OnMouseHover (e);
		}

		/// <summary>
		/// Change the cursor within the MouterEnter, MouseHover and MouseMove events
		/// </summary>
		/// <param name="mx">MouseMove.x - in local orientation</param>
		/// <param name="my">MouseMove.y - in local orientation</param>
		protected void ChangeCursor(int mx, int my)
		{
			int diff = mx - currPos;
			int fdiff = diff;
			// kCursorWidth / 2 is 2 in integer arithmetic, so the hand cursor only shows within 2
			// pixels of the cursor centre.
			if ((fdiff >= -kCursorWidth/2)  &&  (fdiff <= kCursorWidth/2))
			{
				Cursor = Cursors.Hand;
				handCursor = true;
			}
			else
			{
				Cursor = Cursors.Default;
				handCursor = false;
			}
		}

		/// <summary>
		/// If the finger cursor seen on MouseEnter has not been reseted, reset it
		/// </summary>
		protected override void OnMouseLeave(System.EventArgs e)
		{
			if (handCursor)
			{
				this.Cursor = Cursors.Default;
				handCursor = false;
			}
			base.OnMouseLeave (e);
		}

		/// <summary>
		/// If the mouse is dragging the cursor, we need to scan for new coordinates.
		/// Check if the cursor is grabbed.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			int diff = e.X - currPos;
			// Grab tolerance is a full cursor width on either side, wider than the hover test in
			// ChangeCursor.
			if ((diff > -kCursorWidth)  &&  (diff < kCursorWidth))
				cursorMove = true;

			base.OnMouseDown (e);
		}

		/// <summary>
		/// MouseMove event handling - if the mouse is dragging the cursor, then
		/// ensure that its movement is in the cursorValueStep granularity.
		/// Otherwise change the cursor.
		/// </summary>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			// calculate corresponding cursor value from the mouse movement
			long mouseValue =
				minValue + ((e.X - cCurrMinPos) * deltaValue) / currRangePos;

			// cursor is grubbed for dragging
			if (cursorMove)
			{
				if (GetFiniteMouseValue(ref mouseValue, currCursorValue))
					SetCursorValue2(mouseValue);
			}
			else
			{
				ChangeCursor(e.X, e.Y);
				base.OnMouseMove (e);
			}
		}

		/// <summary>
		/// Take the new mouse value and adjust it properly to be in the region that is allowed
		/// with respect to the cursorValueStep granularity.
		/// </summary>
		/// <returns>If the mouse value has been changed. If false, the method won't change
		/// the mouse value.</returns>
		private bool GetFiniteMouseValue(ref long mouseValue, long currValue)
		{
			long vdiff;
			// Half a step is the snapping threshold. It is at least 1, so a step of 1 still needs
			// a one-value move.
			long c2 = cursorValueStep / 2;
			if (c2 == 0)
				c2 = 1;
			long ldiff = mouseValue - currValue;
			vdiff = ldiff;
			if ((vdiff >  c2)  ||  (vdiff < -c2))
			{
				// Rounds to the nearest whole step, counted in half steps. With step 10 and a move
				// of +17: (34 / 10 + 1) / 2 = 2 steps, giving +20. With a move of -7: (-14 / 10 - 1)
				// / 2 = -1 step, giving -10. With step 1 a move of +9 gives +9.
				if (vdiff > 0)
					mouseValue = currValue +
						((int)(vdiff * 2 / cursorValueStep + 1) / 2) *
						cursorValueStep;
				else
					mouseValue = currValue +
						((int)(vdiff * 2 / cursorValueStep - 1) / 2) *
						cursorValueStep;

				return true;
			}
			return false;
		}

		/// <summary>
		/// Check if the cursor has been released
		/// </summary>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			cursorMove = false;

			if (handCursor)
			{
				this.Cursor =  Cursors.Default;
				this.handCursor = false;
			}

			base.OnMouseUp (e);
		}
		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IxlaLix.VideoTrackBar));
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
			this.playPauseToggleButton.Click += new System.EventHandler(this.playPauseToggleButton_Click);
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
			this.backwardToggleButton.Click += new System.EventHandler(this.backwardToggleButton_Click);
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
			this.forwardToggleButton.Click += new System.EventHandler(this.forwardToggleButton_Click);
			// 
			// VideoTrackBar
			// 
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.Controls.Add(this.forwardToggleButton);
			this.Controls.Add(this.backwardToggleButton);
			this.Controls.Add(this.playPauseToggleButton);
			this.Name = "VideoTrackBar";
			this.Size = new System.Drawing.Size(300, 19);
			((System.ComponentModel.ISupportInitialize)(this.playPauseToggleButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.backwardToggleButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.forwardToggleButton)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
