/*
 * Exercises BioGenICam's GenICamManager against three cameras that each test lists in a fresh
 * temporary file, whose path goes in the BIOGENICAM_CAMERAS environment variable. xUnit builds a
 * new instance of the class for each test, so the constructor writes the file and Dispose clears
 * the variable and deletes the folder around every test. Most tests open every camera through
 * OpenAll, change options or settings on the manager and check that each camera carries them. The
 * grab tests poll with SpinWait until the background acquisition reports completion. Disposing a
 * manager must release its cameras, since later managers in the same test open them again.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using BioGenICam;
using Xunit;

namespace Tests
{
    public class BioGenICamTests : IDisposable
    {
        /// <summary>
        /// Unique per instance, so no two tests share a camera list or settings file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "biogenicam-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The first two share a model, which the same-model fallback in CreateCamera relies on.
        /// </summary>
        static readonly CameraInfo First = new CameraInfo(CameraModels.acA640_100gc, "1001");
        static readonly CameraInfo Second = new CameraInfo(CameraModels.acA640_100gc, "1002");
        static readonly CameraInfo Third = new CameraInfo(CameraModels.acA2000_50gc, "2001");

        public BioGenICamTests()
        {
            Directory.CreateDirectory(dir);
            string cameras = Path.Combine(dir, "cameras.txt");
            // Each line reads model;serial;width;height;frame rate, as the tests bear out: the 659
            // x 494 sensor is centred in the AOI test, and the 50 of camera 2001 caps
            // CheckFrameRate.
            File.WriteAllLines(cameras, new[] { "acA640_100gc;1001;659;494;100", "acA640_100gc;1002;640;480;100", "acA2000_50gc;2001;2048;1088;50" });
            // The variable is process-wide, so this rests on xUnit not running tests of one class
            // in parallel.
            Environment.SetEnvironmentVariable("BIOGENICAM_CAMERAS", cameras);
        }

        public void Dispose()
        {
            // Cleared before the folder goes, so no later manager reads a path into a deleted
            // folder.
            Environment.SetEnvironmentVariable("BIOGENICAM_CAMERAS", null);
            Directory.Delete(dir, true);
        }

        static GenICamManager OpenAll()
        {
            var manager = new GenICamManager();
            // Opens every listed camera in file order; CreateNextCamera gives null once none is
            // left unopened.
            while (manager.CreateNextCamera(null) != null) { }
            return manager;
        }

        [Fact]
        public void ListsAndOpensTheCamerasOneByOne()
        {
            using (var manager = new GenICamManager())
            {
                // The list follows the file's line order and is filled before any camera is
                // opened.
                Assert.Equal(new[] { First, Second, Third }, manager.CameraInformationsList.ToArray());
                Assert.Equal(First, manager.CreateNextCamera(null).CameraInformation);
                Assert.Equal(Second, manager.CreateNextCamera(null).CameraInformation);
                Assert.Equal(Third, manager.CreateNextCamera(null).CameraInformation);
                Assert.Null(manager.CreateNextCamera(null));
            }
            // Dispose closed them: a new manager opens them again
            using (var manager = OpenAll())
                Assert.Equal(3, manager.Cameras.Count);
        }

        [Fact]
        public void CreateCameraFallsBackToSameModelOnlyWhenAllowedAndRefusesASecondOpening()
        {
            using (var manager = new GenICamManager())
            {
                var unknown = new CameraInfo(CameraModels.acA640_100gc, "9999");
                // Serial 9999 is not listed: without fallback nothing opens, with fallback the
                // first free camera of the same model, 1001, is taken.
                Assert.Null(manager.CreateCamera(unknown, false));
                Assert.Equal(First, manager.CreateCamera(unknown, true).CameraInformation);
                // 1001 is open now, so a second opening is refused.
                Assert.Null(manager.CreateCamera(First, false));
                // No acA645_100gc is listed, so even the fallback finds nothing.
                Assert.Null(manager.CreateCamera(new CameraInfo(CameraModels.acA645_100gc, "1"), true));
                Assert.Equal(Third, manager.CreateCamera(Third, false).CameraInformation);
                // Only 1001 and 2001 opened; the refused calls added nothing.
                Assert.Equal(2, manager.Cameras.Count);
            }
        }

        [Fact]
        public void ExchangeCamerasSwapsCamerasAndTheirSettings()
        {
            using (var manager = OpenAll())
            {
                // ExchangeCameras swaps the settings list too, so one is built from the cameras
                // first.
                manager.CamerasSettings = manager.UpdateSettings(null);
                var c0 = manager.Cameras[0];
                var c2 = manager.Cameras[2];
                // Swapping indexes 0 and 2 moves the camera object, its settings entry and its
                // info entry together.
                Assert.True(manager.ExchangeCameras(c0, c2));
                Assert.Same(c2, manager.Cameras[0]);
                Assert.Equal(Third, manager.CamerasSettings[0].cameraInfo);
                Assert.Equal(Third, manager.CameraInformationsList[0]);
            }
        }

        [Fact]
        public void AoiEgalizeGivesTheLargestCommonRoundedArea()
        {
            using (var manager = OpenAll())
            {
                // The smallest sides of 659x494, 640x480 and 2048x1088 are 640 and 480, already
                // multiples of 8, so nothing is rounded off.
                Assert.Equal(new Size(640, 480), manager.AOI_Egalize(AOI_Positions.Center, 8));
                Assert.All(manager.Cameras, c => Assert.Equal(new Size(640, 480), new Size(c.Width, c.Height)));
                // Centred on the 659 x 494 sensor
                Assert.Equal(new Point(9, 7), manager.Cameras[0].AOI.Location);
                // Three bytes per pixel: 921,600 bytes.
                Assert.Equal(640 * 480 * 3, manager.SizeOfOneImageByCam);
                // 100 frames with a 5% margin is 96,768,000 bytes, which shifts to 92 whole MiB;
                // adding 1 for the remainder gives 93.
                Assert.Equal((int)((long)(640 * 480 * 3 * 100L * 1.05) >> 20) + 1, manager.EstimateMemoryRequirement(100, BayerCompressors.none));
            }
        }

        [Fact]
        public void CheckFrameRateCapsAtTheSlowestCamera()
        {
            using (var manager = OpenAll())
            {
                // Stays 0 unless FrameRateChanged fires.
                float raised = 0;
                manager.FrameRateChanged += (s, e) => raised = e.FrameRate;
                manager.Cameras.ForEach(c => c.Exposure = 30000);
                // 80 exceeds the 50 fps of camera 2001, so the rate is capped and each exposure
                // cut to 1,000,000 / 50 = 20,000.
                Assert.Equal(50f, manager.CheckFrameRate(80, false));
                Assert.Equal(50f, raised);
                Assert.Equal(50f, manager.FrameRate);
                Assert.All(manager.Cameras, c => Assert.Equal(20000f, c.Exposure));
                Assert.Equal(50f, manager.ResultingFrameRate);

                raised = 0;
                // 40 is under the cap and 20,000 fits its 25,000 period, so nothing changes and no
                // event fires.
                Assert.Equal(40f, manager.CheckFrameRate(40, false));
                Assert.Equal(0f, raised);
            }
        }

        [Fact]
        public void CheckFrameRateWithNonProgrammableRateUsesTheCamerasRate()
        {
            using (var manager = OpenAll())
            {
                manager.Cameras.ForEach(c => c.Exposure = 30000);
                // With true the requested 80 is kept instead of capped at 50, and exposures shrink
                // to 1,000,000 / 80 = 12,500.
                Assert.Equal(80f, manager.CheckFrameRate(80, true), 3);
                Assert.All(manager.Cameras, c => Assert.Equal(12500f, c.Exposure));
            }
        }

        [Fact]
        public void GroupOptionsReachEveryCamera()
        {
            using (var manager = OpenAll())
            {
                // Set on the manager only; each camera must end up with the same values.
                manager.TimeOut = 1234;
                manager.UseExternTrigger4Live = true;
                manager.CompressionQuality = 42;
                Assert.All(manager.Cameras, c => Assert.True(c.TimeOut == 1234 && c.UseExternTrigger4Live && c.CompressionQuality == 42));
            }
        }

        [Fact]
        public void GrabFillsEveryCamerasBuffersWithNumberedFrames()
        {
            using (var manager = OpenAll())
            {
                manager.AOI_Egalize(AOI_Positions.TopLeft, 8);
                manager.FrameRate = 200;
                // MultiFrame with 4 fills four buffers per camera, then sets ImagesGrabbed.
                Assert.True(manager.PrepareToGrab(AcquisitionMode.MultiFrame, 4, BayerCompressors.none));
                Assert.True(SpinWait(() => manager.ImagesGrabbed));
                Assert.Equal(4, manager.CapturedImCount);
                unsafe
                {
                    // Buffer 3 is camera 1's fourth frame; its first int holds the frame number,
                    // counted from 1.
                    byte* last = manager.Cameras[1].GetBuffer(3).GetBufferPointer();
                    Assert.Equal(4, *(int*)last);
                    // Offset 640 + 10 is row 1, column 10 of a 640-byte row; the expected pattern
                    // is column + row + frame number, 10 + 1 + 4 = 15.
                    Assert.Equal((byte)(10 + 1 + 4), last[640 + 10]);
                }
                manager.RemoveUnusedBuffers(2);
                Assert.All(manager.Cameras, c => Assert.Equal(2, c.BuffersCount));
                manager.FreeBuffers(true);
                Assert.All(manager.Cameras, c => Assert.Equal(0, c.BuffersCount));
                // Called with no write running; they only need to return.
                manager.CancelWriteToFiles(true);
                manager.CancelWriteToAviFiles(true);
            }
        }

        [Fact]
        public void ContinuousGrabRunsUntilStopped()
        {
            using (var manager = OpenAll())
            {
                manager.AOI_Egalize(AOI_Positions.TopLeft, 8);
                Assert.True(manager.PrepareToGrab(AcquisitionMode.Continuous, 2, BayerCompressors.none));
                // Three or more images with two buffers: continuous mode reuses buffers and runs
                // until stopped.
                Assert.True(SpinWait(() => manager.CapturedImCount >= 3));
                Assert.False(manager.ImagesGrabbed);
                manager.StopGrabImages();
                Assert.True(SpinWait(() => manager.ImagesGrabbed));
            }
        }

        [Fact]
        public void DisposingDuringAGrabLetsTheGrabEndFirst()
        {
            // Not in a using, so Dispose below runs while the continuous grab is still going.
            var manager = OpenAll();
            manager.AOI_Egalize(AOI_Positions.TopLeft, 8);
            Assert.True(manager.PrepareToGrab(AcquisitionMode.Continuous, 3, BayerCompressors.none));
            Assert.True(SpinWait(() => manager.CapturedImCount >= 1));
            manager.Dispose();
            // Reopening the same cameras and finishing a grab shows Dispose ended the grab and
            // released them.
            using (manager = OpenAll())
            {
                manager.AOI_Egalize(AOI_Positions.TopLeft, 8);
                Assert.True(manager.PrepareToGrab(AcquisitionMode.MultiFrame, 2, BayerCompressors.none));
                Assert.True(SpinWait(() => manager.ImagesGrabbed));
                unsafe
                {
                    Assert.All(manager.Cameras, c => Assert.Equal(2, *(int*)c.GetBuffer(1).GetBufferPointer()));
                }
            }
        }

        [Fact]
        public void TriggeredCamerasTakeAnImageForEachImageOfTheMaster()
        {
            using (var manager = OpenAll())
            {
                manager.AOI_Egalize(AOI_Positions.TopLeft, 8);
                manager.TimeOut = 200;
                // External trigger on the falling edge, with camera 2 as the master the others
                // follow.
                manager.TriggerConfig(true, TriggerActivations.FallingEdge, 2);
                Assert.True(manager.ExternalTrigger);
                Assert.Equal(TriggerActivations.FallingEdge, manager.EdgeMode);
                Assert.Equal(2, manager.MasterCameraIdx);
                Assert.True(manager.PrepareToGrab(AcquisitionMode.MultiFrame, 3, BayerCompressors.none));
                Assert.True(SpinWait(() => manager.ImagesGrabbed));
                // One image per master image, 3 in all.
                Assert.Equal(3, manager.CapturedImCount);

                // Without a master, no trigger comes
                manager.TriggerConfig(true, TriggerActivations.RisingEdge, -1);
                // Return value not checked; with no master no camera is triggered.
                manager.PrepareToGrab(AcquisitionMode.MultiFrame, 2, BayerCompressors.none);
                System.Threading.Thread.Sleep(300);
                Assert.Equal(0, manager.Cameras.Max(c => c.CapturedImCount));
                // Stopping ends the grab that waits for triggers.
                manager.StopGrabImages();
                Assert.True(SpinWait(() => manager.ImagesGrabbed));
            }
        }

        [Fact]
        public void BinarySettingsRoundTripRestoresCamerasAndGroupOptions()
        {
            string file = Path.Combine(dir, "settings.bin");
            using (var manager = OpenAll())
            {
                // Values off the defaults, on one camera and on the group, so the round trip
                // shows.
                manager.Cameras[1].AOI = new Rectangle(8, 4, 320, 240);
                manager.Cameras[1].Exposure = 4321;
                manager.FrameRate = 25;
                manager.TriggerConfig(true, TriggerActivations.AnyEdge, 1);
                manager.UseBaslerColorConverter = true;
                // Refreshed from the cameras just before SaveNewSettings writes it.
                manager.CamerasSettings = manager.UpdateSettings(null);
                manager.SaveNewSettings(file);
            }
            // A missing file gives null, not an exception.
            Assert.Null(CameraSettingsList.CreateFrom(Path.Combine(dir, "missing.bin")));
            var list = CameraSettingsList.CreateFrom(file);
            Assert.Equal(3, list.Count);
            using (var manager = OpenAll())
            {
                manager.ApplySettings(list);
                Assert.Equal(new Rectangle(8, 4, 320, 240), manager.Cameras[1].AOI);
                Assert.Equal(4321f, manager.Cameras[1].Exposure);
                Assert.Equal(25f, manager.FrameRate);
                Assert.True(manager.ExternalTrigger);
                Assert.Equal(TriggerActivations.AnyEdge, manager.EdgeMode);
                Assert.Equal(1, manager.MasterCameraIdx);
                // The loaded colour converter choice is saved again
                Assert.True(manager.UpdateSettings(null).UseBaslerColorConverter);
            }
        }

        [Fact]
        public void XmlSettingsRoundTripAndUnknownElementIsSkipped()
        {
            string file = Path.Combine(dir, "settings.xml");
            using (var manager = OpenAll())
            {
                manager.Cameras[2].Exposure = 777;
                // Saved straight from UpdateSettings, without assigning CamerasSettings.
                manager.UpdateSettings(null).SaveXml(file);
            }
            var list = CameraSettingsList.CreateFromXml(file);
            Assert.Equal(Third, list[2].cameraInfo);
            Assert.Equal(777f, list[2].Exposure);

            string odd = Path.Combine(dir, "odd.xml");
            // Inserts an unknown element with a nested child just before FrameRate.
            File.WriteAllText(odd, File.ReadAllText(file).Replace("<FrameRate>", "<Extra><Deep>1</Deep></Extra><FrameRate>"));
            var read = CameraSettingsList.CreateFromXml(odd);
            Assert.Equal(3, read.Count);
            // FrameRate still reads 100, so the reader skips the whole unknown element, child
            // included, and resumes after it.
            Assert.Equal(100f, read.FrameRate);
            Assert.Null(CameraSettingsList.CreateFromXml(Path.Combine(dir, "missing.xml")));
        }

        static bool SpinWait(Func<bool> done)
        {
            // Ten-second ceiling so a grab that never ends fails its assertion instead of hanging
            // the run.
            var end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
                System.Threading.Thread.Sleep(10);
            // Checked once more so a condition met right at the deadline still counts.
            return done();
        }
    }
}
