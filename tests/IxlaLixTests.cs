/*
 * Tests custom Windows Forms controls by showing each one on a real form and calling its own
 * protected or private handlers by reflection, as Windows Forms would on user input. Private state
 * such as the cursor state, pixel positions and timers is read back the same way. The colour
 * selector tests reach the ColorPanel form the selector opens; the track bar tests drive the play
 * button, the step buttons and the timer tick handler directly. Tests that change the thread
 * culture restore it in finally, because the later tests read culture-dependent text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IxlaLix;
using Xunit;
using static Tests.FormsHelper;

namespace Tests
{
    public class ColorSelectorTests
    {
        /// <summary>
        /// Clicks the selector and pumps messages so the popup exists, then finds it among the open
        /// forms. Single throws if no panel or a second panel is open, so each panel must be closed
        /// before the next open.
        /// </summary>
        static Form OpenPanel(ColorSelector selector)
        {
            Call(selector, "OnClick", EventArgs.Empty);
            Application.DoEvents();
            return Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "ColorPanel");
        }

        [Fact]
        public void KeyboardMoveThenEnterSetsColorAndRaisesChangedAfterClosing()
        {
            var selector = new ColorSelector();
            using (var form = Show(selector))
            {
                int changed = 0;
                bool panelOpenDuringChanged = true;
                // Records whether the panel was still visible when Changed fired; the assertion
                // requires it to be closed first.
                selector.Changed += (s, e) => { changed++; panelOpenDuringChanged = Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "ColorPanel" && f.Visible); };
                var panel = OpenPanel(selector);
                // Right from the start lands on the first cell, once more on the second
                Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Right));
                Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Right));
                // Enter commits the colour under the keyboard selection, raising Changed exactly
                // once.
                Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal(1, changed);
                Assert.False(panelOpenDuringChanged);
                Assert.NotEqual(Color.Transparent, selector.Color);
                Assert.True(panel.IsDisposed || !panel.Visible);
            }
        }

        [Fact]
        public void TransparentButtonByKeyboardAndEscapeClosesWithoutChange()
        {
            // A colour set in code must survive an Escape, which closes the panel with no Changed
            // event.
            var custom = Color.FromArgb(1, 2, 3);
            var selector = new ColorSelector { Color = custom };
            using (var form = Show(selector))
            {
                int changed = 0;
                selector.Changed += (s, e) => changed++;
                var panel = OpenPanel(selector);
                Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                Assert.Equal(0, changed);
                Assert.Equal(custom, selector.Color);
                // Left from the start goes to the bottom button, Down wraps to Transparent
                panel = OpenPanel(selector);
                Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Left));
                Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Call(panel, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal(1, changed);
                Assert.Equal(Color.Transparent, selector.Color);
            }
        }

        [Fact]
        public void LegendsFollowCurrentCulture()
        {
            var selector = new ColorSelector();
            var saved = Thread.CurrentThread.CurrentCulture;
            using (var form = Show(selector))
                try
                {
                    // The legend is read after opening the panel under each culture: French gives
                    // the French text, and Japanese falls back to English.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                    OpenPanel(selector).Close();
                    Assert.Equal("Plus de Couleurs...", Field<string>(selector, "moreButtonText"));
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                    OpenPanel(selector).Close();
                    Assert.Equal("More Colors...", Field<string>(selector, "moreButtonText"));
                }
                finally { Thread.CurrentThread.CurrentCulture = saved; }
        }
    }

    public class FloatTextBoxTests
    {
        [Fact]
        public void KeyFilterPassesNumberKeysAndRefusesOthers()
        {
            var box = new FloatTextBox();
            using (var form = Show(box))
            {
                int invalid = 0;
                box.InvalidUserEntry += (s, e) => invalid++;
                // Digits, minus, point, comma and backspace pass through unhandled; any other key
                // is marked handled and raises InvalidUserEntry.
                foreach (char c in "0123456789-.,\b")
                {
                    var e = new KeyPressEventArgs(c);
                    Call(box, "OnKeyPress", e);
                    Assert.False(e.Handled);
                }
                var refused = new KeyPressEventArgs('a');
                Call(box, "OnKeyPress", refused);
                Assert.True(refused.Handled);
                Assert.Equal(1, invalid);
            }
        }

        [Fact]
        public void ValueReadsCommaAsDecimalPointAndEmptyAsZero()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            // Under fr-FR the comma is the decimal separator, so "1,5" reads as 1.5; an empty box
            // reads as 0.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                var box = new FloatTextBox();
                box.Text = "1,5";
                Assert.Equal(1.5, box.Value);
                Assert.Equal(0.0, new FloatTextBox().Value);
            }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }
    }

    public class FontComboBoxTests
    {
        [Fact]
        public void ListsRegularFontsDrawsThemAndWidensDropDown()
        {
            var combo = new FontComboBox();
            using (var form = Show(combo))
            {
                // Only families that offer a Regular style are listed, in the same order as
                // FontFamily.Families.
                combo.Populate();
                var regular = FontFamily.Families.Where(f => f.IsStyleAvailable(FontStyle.Regular)).Select(f => f.Name).ToArray();
                Assert.Equal(regular, combo.Items.Cast<string>().ToArray());
                Assert.NotEmpty(regular);
                // Measuring item 0 stores the widest measured item in maxwid, which must exceed
                // the 32 pixels used before the name.
                var measure = new MeasureItemEventArgs(combo.CreateGraphics(), 0, 12);
                Call(combo, "OnMeasureItem", measure);
                int measured = Field<int>(combo, "maxwid");
                Assert.True(measured > 32);
                using (var bmp = new Bitmap(300, 30))
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Magenta);
                    Call(combo, "OnDrawItem", new DrawItemEventArgs(g, combo.Font, new Rectangle(0, 0, 300, 30), 0, DrawItemState.None));
                    // The name is drawn after the symbol, in the text colour
                    bool text = false;
                    for (int x = 32; x < 300 && !text; x++)
                        for (int y = 0; y < 30 && !text; y++)
                            text = bmp.GetPixel(x, y).ToArgb() == SystemColors.WindowText.ToArgb() || bmp.GetPixel(x, y).R < 128;
                    Assert.True(text);
                }
                int drops = 0;
                combo.DropDown += (s, e) => drops++;
                Call(combo, "OnDropDown", EventArgs.Empty);
                // On drop-down the width becomes the measured maximum plus 30, and the DropDown
                // event still fires once.
                Assert.Equal(measured + 30, combo.DropDownWidth);
                Assert.Equal(1, drops);
            }
        }
    }

    public class ImagButtonTests
    {
        [Fact]
        public void MouseStatesRightClickAndLongClick()
        {
            var button = new ImagButton { Image = new Bitmap(16, 16), Size = new Size(16, 16) };
            using (var form = Show(button))
            {
                // Enter, press and release move the button through the MouseOver, Pushed and
                // Normal states in turn.
                Call(button, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(ImagButton.States.MouseOver, Field<ImagButton.States>(button, "state"));
                Call(button, "OnMouseDown", Mouse(MouseButtons.Left, 5, 5));
                Assert.Equal(ImagButton.States.Pushed, Field<ImagButton.States>(button, "state"));
                Call(button, "OnMouseUp", Mouse(MouseButtons.Left, 5, 5));
                Assert.Equal(ImagButton.States.Normal, Field<ImagButton.States>(button, "state"));

                int right = 0, longClicks = 0, ups = 0;
                button.RightClick += (s, e) => right++;
                // A right-button release raises RightClick.
                Call(button, "OnMouseUp", Mouse(MouseButtons.Right, 5, 5));
                Assert.Equal(1, right);

                button.LongClick += (s, e) => longClicks++;
                button.MouseUp += (s, e) => ups++;
                // With a 30 ms delay, holding the button until the private timer flag is raised
                // turns the release into a LongClick and suppresses the MouseUp event.
                button.LongClickDelay = 30;
                Call(button, "OnMouseDown", Mouse(MouseButtons.Left, 5, 5));
                Wait(1000, () => Field<bool>(button, "clickTimerRaised"));
                Call(button, "OnMouseUp", Mouse(MouseButtons.Left, 5, 5));
                Assert.Equal(1, longClicks);
                Assert.Equal(0, ups);
                // A quick release takes the normal path
                Call(button, "OnMouseDown", Mouse(MouseButtons.Left, 5, 5));
                Call(button, "OnMouseUp", Mouse(MouseButtons.Left, 5, 5));
                Assert.Equal(1, longClicks);
                Assert.Equal(1, ups);
            }
        }

        [Fact]
        public void DisabledButtonPaintsGreyedAndDropDownArrow()
        {
            var image = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(image)) g.Clear(Color.Red);
            var button = new ImagButton { Image = image, Size = new Size(16, 16), Enabled = false };
            using (var form = Show(button))
            using (var bmp = new Bitmap(16, 16))
            {
                using (var g = Graphics.FromImage(bmp))
                    Call(button, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 16, 16)));
                var p = bmp.GetPixel(8, 8);
                // Disabled painting must not show the red image: the centre pixel is grey-like,
                // with red and green within 40 of each other.
                Assert.NotEqual(Color.Red.ToArgb(), p.ToArgb());
                Assert.True(Math.Abs(p.R - p.G) < 40);
                button.Enabled = true;
                button.DropDown = true;
                using (var arrow = new Bitmap(16, 16))
                {
                    using (var g = Graphics.FromImage(arrow))
                    {
                        g.Clear(Color.White);
                        Call(button, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 16, 16)));
                    }
                    // the red image is painted, with the arrow drawn over it in the text colour
                    Assert.Contains(Enumerable.Range(0, 16 * 16).Select(i => arrow.GetPixel(i % 16, i / 16).ToArgb()), c => c == SystemColors.ControlText.ToArgb());
                }
            }
        }
    }

    public class VideoTrackBarTests
    {
        /// <summary>
        /// The form comes back through the array slot so the caller can dispose it; the bar gets a
        /// 0–100 range and a step of 10.
        /// </summary>
        static VideoTrackBar Bar(Form[] form)
        {
            var bar = new VideoTrackBar { Width = 300 };
            form[0] = Show(bar);
            bar.SetCursorRange(0, 100);
            bar.CursorValueStep = 10;
            return bar;
        }

        [Fact]
        public void PlayButtonRunsTimerThatMovesCursorUntilPaused()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                int events = 0;
                // Each tick is marked processed so the timer keeps sending new values.
                bar.NewCursorValue += (s, e) => { events++; e.Processed = true; };
                bar.SetPlayInterval(5);
                var play = Field<ToggleButton>(bar, "playPauseToggleButton");
                Call(play, "OnClick", EventArgs.Empty);
                Assert.True(bar.IsPlaying());
                Wait(2000, () => events >= 3);
                Call(play, "OnClick", EventArgs.Empty);
                Assert.False(bar.IsPlaying());
                Assert.True(events >= 3);
                // After pausing, the event count must stay the same across a further 50 ms,
                // showing the timer has stopped.
                Thread.Sleep(50);
                int after = events;
                Thread.Sleep(50);
                Assert.Equal(after, events);
            }
        }

        [Fact]
        public void StepButtonsLoopOrBounceAtTheRangeEnds()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                var forward = Field<ImagButton>(bar, "forwardToggleButton");
                // From 95 a forward step passes the end of the range: in loop mode it wraps to 0,
                // and with looping off it stops at 100.
                bar.CursorValue = 95;
                Call(forward, "OnClick", EventArgs.Empty);
                Assert.Equal(0, bar.CursorValue);
                bar.SetLoopMode(false);
                bar.CursorValue = 95;
                Call(forward, "OnClick", EventArgs.Empty);
                Assert.Equal(100, bar.CursorValue);
                // Forward sets the direction again; bouncing reversed it
                Assert.Equal(-1, bar.GetCursorSens());
            }
        }

        [Fact]
        public void PlaybackRateSkipsTicks()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                // Playing with the timer left to the caller: ticks are sent by hand
                bar.Play(true, false);
                // At rate 2, six hand-sent ticks from 0 end at 20, which is only two 10-unit
                // steps.
                bar.IncOrDecPlaybackRate(2);
                for (int i = 0; i < 6; i++)
                    Call(bar, "accurateTimer_Elapsed", null, new TimerEventArgs());
                Assert.Equal(20, bar.CursorValue);
            }
        }

        [Fact]
        public void DraggingSnapsToWholeSteps()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                // currPos is the cursor's pixel position, so the press lands on the cursor itself.
                int pos = Field<int>(bar, "currPos");
                Call(bar, "OnMouseDown", Mouse(MouseButtons.Left, pos, 5));
                Call(bar, "OnMouseMove", Mouse(MouseButtons.Left, pos + 43, 5));
                Assert.True(bar.CursorValue > 0);
                // A 43-pixel drag moves the value forward but snaps it to a multiple of the 10
                // step.
                Assert.Equal(0, bar.CursorValue % 10);
                Call(bar, "OnMouseUp", Mouse(MouseButtons.Left, pos + 43, 5));

                // With a step of 1 the cursor keeps up with the mouse
                bar.CursorValueStep = 1;
                pos = Field<int>(bar, "currPos");
                Call(bar, "OnMouseDown", Mouse(MouseButtons.Left, pos, 5));
                Call(bar, "OnMouseMove", Mouse(MouseButtons.Left, pos + 40, 5));
                // With a step of 1 the cursor must end within four pixels of the 40-pixel drag.
                Assert.InRange(Field<int>(bar, "currPos"), pos + 36, pos + 40);
                Call(bar, "OnMouseUp", Mouse(MouseButtons.Left, pos + 40, 5));
            }
        }

        [Fact]
        public void GatedTicksWaitForTheTickStillRunning()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                bar.Play(true, false);
                bar.SignalOnlyIfLastTickProcessed = true;
                int entered = 0;
                var inside = new ManualResetEvent(false);
                var release = new ManualResetEvent(false);
                // The first listener call signals it has entered and then blocks until released,
                // keeping that tick running.
                bar.NewCursorValue += (s, e) => { if (Interlocked.Increment(ref entered) == 1) { inside.Set(); release.WaitOne(); } };
                // The first tick runs on a worker thread so the test thread can send overlapping
                // ticks while it is blocked.
                var first = System.Threading.Tasks.Task.Run(() => Call(bar, "accurateTimer_Elapsed", null, new TimerEventArgs()));
                Assert.True(inside.WaitOne(2000));
                // Both overlapping ticks are dropped while the first is still in its listener
                Call(bar, "accurateTimer_Elapsed", null, new TimerEventArgs());
                Call(bar, "accurateTimer_Elapsed", null, new TimerEventArgs());
                Assert.Equal(1, entered);
                release.Set();
                Assert.True(first.Wait(2000));
                // Once the first tick has finished, a new tick reaches the listener again.
                Call(bar, "accurateTimer_Elapsed", null, new TimerEventArgs());
                Assert.Equal(2, entered);
            }
        }

        [Fact]
        public void DrawingThatFailsReleasesTheLock()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                // A zero-width range makes setting the value divide by zero. After the range is
                // restored, a set from another thread must finish within two seconds, so the
                // failed draw must not keep the lock.
                bar.SetCursorRange(5, 5);
                Assert.Throws<DivideByZeroException>(() => bar.CursorValue = 5);
                bar.SetCursorRange(0, 100);
                Assert.True(System.Threading.Tasks.Task.Run(() => bar.SetCursorValue2(50)).Wait(2000));
            }
        }
    }

    public class VideoTrackBar2Tests
    {
        /// <summary>
        /// Same setup as the single-cursor bar, with the right limit also placed at the top of the
        /// range.
        /// </summary>
        static VideoTrackBar2 Bar(Form[] form)
        {
            var bar = new VideoTrackBar2 { Width = 300 };
            form[0] = Show(bar);
            bar.SetCursorRange(0, 100);
            bar.CursorValueStep = 10;
            bar.RightLimitValue = 100;
            return bar;
        }

        [Fact]
        public void PlayButtonTicksBetweenTheLimits()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                // Playing between limits 20 and 50 must keep every value inside them. A 20
                // appearing after the first value shows playback wrapped back to the left limit.
                bar.LeftLimitValue = 20;
                bar.RightLimitValue = 50;
                bar.SetCursorValue2(20);
                var values = new System.Collections.Concurrent.ConcurrentQueue<float>();
                bar.NewCursorValue += (s, e) => { values.Enqueue(e.CursorValue); e.Processed = true; };
                bar.SetPlayInterval(5);
                var play = Field<ToggleButton>(bar, "playPauseToggleButton");
                Call(play, "OnClick", EventArgs.Empty);
                Wait(2000, () => values.Count >= 6);
                Call(play, "OnClick", EventArgs.Empty);
                Assert.True(values.Count >= 6);
                Assert.All(values, v => Assert.True(v >= 20 && v <= 50));
                Assert.Contains(20f, values.Skip(1));
            }
        }

        [Fact]
        public void MoveCursorStepsWrapsBetweenLimits()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                bar.LeftLimitValue = 20;
                bar.RightLimitValue = 60;
                bar.SetCursorValue2(20);
                // Stepping back from the left limit wraps to the right limit, and stepping forward
                // from it wraps back.
                bar.MoveCursorSteps(-1);
                Assert.Equal(60, bar.CursorValue);
                bar.MoveCursorSteps(1);
                Assert.Equal(20, bar.CursorValue);
                Assert.True(bar.IsInsideDelimitors(40));
                Assert.False(bar.IsInsideDelimitors(70));
            }
        }

        [Fact]
        public void LimitSettersClamp()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                // Limits are clamped to the 0–100 range and kept one step apart. With the right
                // limit at 50, a left limit of 80 becomes 50-10 = 40. With the left limit at 40, a
                // right limit of 10 becomes 40+10 = 50.
                bar.LeftLimitValue = -5;
                Assert.Equal(0, bar.LeftLimitValue);
                bar.RightLimitValue = 500;
                Assert.Equal(100, bar.RightLimitValue);
                bar.RightLimitValue = 50;
                bar.LeftLimitValue = 80;
                Assert.Equal(40, bar.LeftLimitValue);
                bar.RightLimitValue = 10;
                Assert.Equal(50, bar.RightLimitValue);
            }
        }

        [Fact]
        public void DraggingCursorAndLimitRaisesTheirEvents()
        {
            var form = new Form[1];
            var bar = Bar(form);
            using (form[0])
            {
                bar.SetCursorValue2(50);
                var states = new System.Collections.Generic.List<CursorEventArgs.CursorState>();
                // Records the state of every cursor event during the drag; the first must be
                // FirstSelect and the last LastSelect.
                bar.NewCursorValue += (s, e) => states.Add(e.State);
                int pos = Field<int>(bar, "currPos");
                Call(bar, "OnMouseDown", Mouse(MouseButtons.Left, pos, 5));
                Call(bar, "OnMouseMove", Mouse(MouseButtons.Left, pos + 50, 5));
                Call(bar, "OnMouseUp", Mouse(MouseButtons.Left, pos + 50, 5));
                Assert.True(bar.CursorValue > 50);
                Assert.Equal(0, bar.CursorValue % 10);
                Assert.Equal(CursorEventArgs.CursorState.FirstSelect, states.First());
                Assert.Equal(CursorEventArgs.CursorState.LastSelect, states.Last());

                int limitEvents = 0;
                bar.NewLeftDelimitorValue += (s, e) => limitEvents++;
                int left = Field<int>(bar, "currLeftDelimPos");
                // Pressing just left of the left limit's marker grabs the limit rather than the
                // cursor. Press, move and release each raise one limit event, three in all.
                Call(bar, "OnMouseDown", Mouse(MouseButtons.Left, left - 2, 5));
                Call(bar, "OnMouseMove", Mouse(MouseButtons.Left, left + 40, 5));
                Call(bar, "OnMouseUp", Mouse(MouseButtons.Left, left + 40, 5));
                // The dragged limit snaps to the step and may not pass the cursor.
                Assert.True(bar.LeftLimitValue > 0 && bar.LeftLimitValue <= bar.CursorValue);
                Assert.Equal(0, bar.LeftLimitValue % 10);
                Assert.Equal(3, limitEvents);

                // With a step of 1 the cursor keeps up with the mouse
                bar.CursorValueStep = 1;
                pos = Field<int>(bar, "currPos");
                Call(bar, "OnMouseDown", Mouse(MouseButtons.Left, pos, 5));
                Call(bar, "OnMouseMove", Mouse(MouseButtons.Left, pos + 40, 5));
                Assert.InRange(Field<int>(bar, "currPos"), pos + 36, pos + 40);
                Call(bar, "OnMouseUp", Mouse(MouseButtons.Left, pos + 40, 5));
            }
        }

        [Fact]
        public void DisposingStopsTheStandardTimer()
        {
            var form = new Form[1];
            var bar = Bar(form);
            // Uses the standard timer, which the play click starts. The form is disposed directly,
            // without using, so the timer can be checked as stopped once the bar is disposed with
            // it.
            bar.UseAccurateTimer = false;
            Call(Field<ToggleButton>(bar, "playPauseToggleButton"), "OnClick", EventArgs.Empty);
            var timer = Field<System.Timers.Timer>(bar, "timer2");
            Assert.True(timer.Enabled);
            form[0].Dispose();
            Assert.False(timer.Enabled);
        }
    }
}
