/*
 * Drives Camera through ICamera as a client does, with settings kept in the current user's
 * registry under the driver id. ResetProfile empties that key and writes the settings a test
 * needs, and Connect then connects a new Camera, so each test starts from known values. Expose
 * adds binning, frame and a 0.1 s exposure, then waits up to 10 s for the image. WithDialog
 * reaches into modal dialogs from the idle loop. Each test disconnects at its end so that the next
 * connection starts fresh.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM.Helper;
using ASCOM.Interface;
using Xunit;

namespace ASCOM.VELBELOR.Tests
{
    /// <summary>
    /// Drives Camera as an ASCOM client does, against the stand-ins of stubs/. The simulated
    /// camera's pixel is its readout column plus row on the sensor.
    /// </summary>
    public class CameraTests
    {
        /// <summary>
        /// This is the registry key name under Camera Drivers; both the profile reads and Camera's
        /// registration use it.
        /// </summary>
        const string DriverID = "ASCOM.VELBELOR.Camera";

        static Profile CameraProfile()
        {
            Profile P = new Profile();
            P.DeviceTypeV = "Camera";
            return P;
        }

        /// <summary>
        /// Empties the driver's profile, then stores the given name, value pairs.
        /// </summary>
        static void ResetProfile(params string[] settings)
        {
            // Deleting the whole key first keeps values from earlier tests out. Settings come in
            // name, value pairs, so an odd count throws at settings[i + 1].
            Profile P = CameraProfile();
            P.Unregister(DriverID);
            for (int i = 0; i < settings.Length; i += 2)
                P.WriteValue(DriverID, settings[i], settings[i + 1]);
        }

        /// <summary>
        /// The profile is written before connecting because the tests expect the settings to be
        /// read when Connected becomes true.
        /// </summary>
        static ICamera Connect(params string[] settings)
        {
            ResetProfile(settings);
            ICamera camera = new Camera();
            camera.Connected = true;
            return camera;
        }

        static void WaitForImage(ICamera camera)
        {
            // The 10 s cap makes a camera that never finishes fail the assert instead of hanging
            // the run.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!camera.ImageReady && DateTime.Now < end)
                Thread.Sleep(10);
            Assert.True(camera.ImageReady);
        }

        /// <summary>
        /// The frame is set after connecting, because NumX throws while disconnected, and before
        /// StartExposure.
        /// </summary>
        static ICamera Expose(short bin, int startX, int startY, int numX, int numY, params string[] settings)
        {
            ICamera camera = Connect(settings);
            camera.BinX = bin;
            camera.BinY = bin;
            camera.StartX = startX;
            camera.StartY = startY;
            camera.NumX = numX;
            camera.NumY = numY;
            camera.StartExposure(0.1, true);
            WaitForImage(camera);
            return camera;
        }

        /// <summary>
        /// Calls call, which opens a modal dialog; once it runs, look reads it and closes it.
        /// </summary>
        static void WithDialog(Action call, Action<Form> look)
        {
            // The handler is declared as null first so that the lambda can unsubscribe itself.
            EventHandler onIdle = null;
            onIdle = (sender, e) =>
            {
                // Idle can fire before the modal form is open, so the handler waits until one
                // exists. It unsubscribes before look runs, so a nested idle cannot run look
                // twice. Closing the form ends ShowDialog, which lets call return.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                Application.Idle -= onIdle;
                look(dialog);
                dialog.Close();
            };
            Application.Idle += onIdle;
            call();
            // This removes the handler if no modal dialog ever opened.
            Application.Idle -= onIdle;
        }

        [Fact]
        public void RegisterStoresTheDriverAndUnregisterRemovesIt()
        {
            Camera.RegisterASCOM(typeof(Camera));
            Assert.Equal("VELBELOR-ValtaNor", CameraProfile().GetValue(DriverID, ""));

            Camera.UnregisterASCOM(typeof(Camera));
            // Unregister deletes the key, and GetValue gives "" for a missing key.
            Assert.Equal("", CameraProfile().GetValue(DriverID, ""));
        }

        [Fact]
        public void SetupDialogShowsAndStoresTheSettings()
        {
            // ReadoutSpeed 2 should check the slow radio button. The missing Offset should show as
            // 125, and while disconnected the firmware shows as unknown.
            ResetProfile("Gain", "33", "ReadoutSpeed", "2");
            Camera camera = new Camera();
            string shown = null;
            bool locked = true;
            WithDialog(camera.SetupDialog, form =>
            {
                SetupDialogForm F = (SetupDialogForm)form;
                shown = F.trackBarGain.Value + " " + F.labelGainNum.Text + " " + F.trackBarOffset.Value + " " + F.radioButtonSlowSpeed.Checked + " " + F.label1.Text;
                locked = !F.checkBoxOnly.Enabled || !F.checkShowBar.Enabled || !F.checkLimitBIN.Enabled;
                F.trackBarGain.Value = 50;
                F.trackBarOffset.Value = 100;
                F.radioButtonHighSpeed.Checked = true;
                F.checkBoxClamp.Checked = true;
            });

            // The shown string is gain value, gain label, offset, slow-speed checked and version
            // text, in that order.
            Assert.Equal("33 33 125 True Ver1.1 FW:unknown", shown);
            Assert.False(locked);
            Profile P = CameraProfile();
            // High speed is stored as "1" and check boxes as lowercase "true" or "false".
            // TECProtect is written even though it was left unchecked.
            Assert.Equal(new[] { "50", "100", "1", "true", "false" },
                new[] { "Gain", "Offset", "ReadoutSpeed", "CLAMP", "TECProtect" }.Select(name => P.GetValue(DriverID, name)));
            Assert.Equal(new byte[] { 50, 100, 1 }, new[] { Common.C_Gain, Common.C_Offset, Common.C_ReadoutSpeed });
        }

        [Fact]
        public void ConnectReadsTheCameraAndItsSettingsAndDisconnectEndsIt()
        {
            ResetProfile();
            ICamera camera = new Camera();
            Assert.ThrowsAny<Exception>(() => camera.NumX);

            camera.Connected = true;
            Assert.True(camera.Connected);
            // The full sensor is 1436 x 1050 with MaxBinX 4. Connecting also writes defaults such
            // as Gain "20".
            Assert.Equal(new[] { 1436, 1050, 4 }, new[] { camera.CameraXSize, camera.CameraYSize, camera.MaxBinX });
            Assert.Equal("20", CameraProfile().GetValue(DriverID, "Gain"));
            Assert.Equal("false", CameraProfile().GetValue(DriverID, "EffectiveAreaOnly"));
            // The test takes the last visible window because earlier tests can leave hidden
            // FastSetting forms in OpenForms.
            FastSetting window = Application.OpenForms.OfType<FastSetting>().Last(f => f.Visible);
            string version = null;
            bool unlocked = true;
            WithDialog(camera.SetupDialog, form =>
            {
                SetupDialogForm F = (SetupDialogForm)form;
                version = F.label1.Text;
                unlocked = F.checkBoxOnly.Enabled || F.checkShowBar.Enabled || F.checkLimitBIN.Enabled;
            });
            Assert.Equal("Ver1.1 FW:2-3-5", version);
            // While connected, all three of these options are disabled.
            Assert.False(unlocked);

            camera.Connected = false;
            Assert.False(camera.Connected);
            Assert.False(window.Visible);
            Assert.ThrowsAny<Exception>(() => camera.NumX);

            camera = Connect("EffectiveAreaOnly", "true", "LimitBIN", "true");
            // The effective area shrinks the sensor to 1392 x 1038, and LimitBIN caps MaxBinX at
            // 2.
            Assert.Equal(new[] { 1392, 1038, 2 }, new[] { camera.CameraXSize, camera.CameraYSize, camera.MaxBinX });
            camera.Connected = false;
        }

        /// <summary>
        /// The cases are a full frame at binning 1, a binned subframe of the effective area, and a
        /// full frame at binning 4: 1436 / 4 = 359, 1050 / 4 = 262.
        /// </summary>
        [Theory]
        [InlineData(1, false, 0, 0, 1436, 1050)]
        [InlineData(2, true, 10, 20, 100, 50)]
        [InlineData(4, false, 0, 0, 359, 262)]
        public void ExposureGivesTheFrameThatTheCameraRead(short bin, bool effectiveArea, int startX, int startY, int numX, int numY)
        {
            DateTime before = DateTime.UtcNow.AddSeconds(-1);
            ICamera camera = Expose(bin, startX, startY, numX, numY, "EffectiveAreaOnly", effectiveArea ? "true" : "false");
            int[,] image = (int[,])camera.ImageArray;

            // Effective-area offsets for binning 2; a 4x4 pixel merges two 2x2 readout pixels.
            int column0 = startX + (effectiveArea ? 20 : 0), row0 = startY + (effectiveArea ? 6 : 0);
            // The case is a subframe when its width differs from the full binned width; at binning
            // 4, 359 equals 1436 / 4, so it is not a subframe.
            bool subFrame = numX != 1436 / bin;
            Assert.Equal(new[] { numX, numY }, new[] { image.GetLength(0), image.GetLength(1) });
            for (int y = 0; y < numY; y++)
            {
                for (int x = 0; x < numX; x++)
                {
                    int column = column0 + x, row = row0 + y;
                    // A binning-4 pixel at (c, r) is the sum of readout pixels (2c, r) and (2c +
                    // 1, r); for c = 1, r = 2: (2+2) + (3+2) = 9 = 4 + 4 + 1.
                    int pixel = bin == 4 ? 4 * column + 2 * row + 1 : column + row;
                    // Because && binds tighter than ||, this zeroes the two first and two last
                    // rows of subframes and of binning 4, plus the first and last column of
                    // subframes. For the 100 x 50 case, rows 0, 1, 48, 49 and columns 0 and 99 are
                    // zero.
                    if ((subFrame || bin == 4) && (y < 2 || y >= numY - 2) || subFrame && (x == 0 || x == numX - 1))
                        pixel = 0;
                    Assert.Equal(pixel, image[x, y]);
                }
            }
            // A second read of ImageArray must give the same pixels.
            Assert.Equal(image, (int[,])camera.ImageArray);
            Assert.Equal(CameraStates.cameraIdle, camera.CameraState);
            Assert.Equal(0.1, camera.LastExposureDuration);
            // The start time is UTC to whole seconds, which is why before is one second early.
            DateTime start = DateTime.ParseExact(camera.LastExposureStartTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(start, before, DateTime.UtcNow);
            camera.Connected = false;
        }

        [Fact]
        public void Binning3IsRefusedWithAMessage()
        {
            ICamera camera = Connect();
            camera.BinX = 3;
            camera.BinY = 3;
            bool told = false;
            // The refusal is expected as a modal message, so any dialog appearing counts.
            WithDialog(() => camera.StartExposure(0.1, true), dialog => told = true);

            Assert.True(told);
            Assert.Equal(CameraStates.cameraIdle, camera.CameraState);
            Assert.False(camera.ImageReady);
            camera.Connected = false;
        }

        [Theory]
        [InlineData(1, 100, 50, 200, 30)]
        [InlineData(4, 0, 0, 359, 262)]
        public void ImageArrayVariantHoldsTheImageRowAfterRow(short bin, int startX, int startY, int numX, int numY)
        {
            ICamera camera = Expose(bin, startX, startY, numX, numY);
            int[,] image = (int[,])camera.ImageArray;
            // The flat array is row-major: in the 200-wide case, pixel (5, 2) is at 2 * 200 + 5 =
            // 405.
            int[] flat = (int[])camera.ImageArrayVariant;

            Assert.Equal(numX * numY, flat.Length);
            for (int y = 0; y < numY; y++)
                for (int x = 0; x < numX; x++)
                    Assert.Equal(image[x, y], flat[y * numX + x]);
            camera.Connected = false;
        }

        [Fact]
        public void StopExposureEndsTheWaitAndReadsTheImage()
        {
            ICamera camera = Connect();
            camera.StartExposure(10, true);
            Thread.Sleep(300);
            DateTime stopped = DateTime.Now;
            camera.StopExposure();

            WaitForImage(camera);
            // Stopping a 10 s exposure must give the image within 2 s. The last corner pixel, 1435
            // + 1049, shows that the full frame was read.
            Assert.InRange((DateTime.Now - stopped).TotalSeconds, 0, 2);
            Assert.Equal(1435 + 1049, ((int[,])camera.ImageArray)[1435, 1049]);
            camera.Connected = false;
        }

        [Fact]
        public void AbortExposureReturnsToIdleWithoutAnImage()
        {
            ICamera camera = Connect();
            camera.StartExposure(10, true);
            Thread.Sleep(300);
            camera.AbortExposure();

            Assert.Equal(CameraStates.cameraIdle, camera.CameraState);
            Thread.Sleep(500);
            // Half a second after the abort there is still no image.
            Assert.False(camera.ImageReady);
            camera.Connected = false;
        }

        [Fact]
        public void CoolerIsDrivenOnEverySecondPollButNotDuringReadout()
        {
            ICamera camera = Connect();
            camera.CoolerOn = true;
            camera.SetCCDTemperature = 23;
            // Cooling from 25 toward 23 moves one degree on every second poll. Power is compared
            // to 6 decimal places.
            Assert.Equal(new double[] { 25, 24, 24, 23, 23, 23 }, Enumerable.Range(0, 6).Select(i => camera.CCDTemperature).ToArray());
            Assert.Equal(13.0 / 255 * 100, camera.CoolerPower, 6);

            camera.SetCCDTemperature = 20;
            camera.StartExposure(1, true);
            // The loop busy-waits for download. The four polls made then leave the temperature at
            // 23, and cooling resumes after the image.
            while (camera.CameraState != CameraStates.cameraDownload)
                Thread.Sleep(1);
            Assert.Equal(new double[] { 23, 23, 23, 23 }, Enumerable.Range(0, 4).Select(i => camera.CCDTemperature).ToArray());
            WaitForImage(camera);
            Assert.Equal(new double[] { 23, 22 }, Enumerable.Range(0, 2).Select(i => camera.CCDTemperature).ToArray());

            // With the cooler off it warms up; with TECProtect the PWM stays at 200.
            camera.CoolerOn = false;
            Assert.Equal(new double[] { 22, 23 }, Enumerable.Range(0, 2).Select(i => camera.CCDTemperature).ToArray());
            Assert.Equal(0, camera.CoolerPower);
            camera.Connected = false;
            camera = Connect("TECProtect", "true");
            camera.CoolerOn = true;
            camera.SetCCDTemperature = -20;
            // Over 200 polls the coldest reading should be 25 - 40 * 200 / 255, about -6.37, far
            // above the -20 target.
            Assert.Equal(25 - 40 * 200 / 255.0, Enumerable.Range(0, 200).Min(i => camera.CCDTemperature), 6);
            Assert.Equal(200 / 255.0 * 100, camera.CoolerPower, 6);
            camera.Connected = false;
        }

        [Fact]
        public void FastSettingWindowSwitchesSpeedAndFollowsTheExposure()
        {
            ICamera camera = Connect("ShowProgressBar", "true");
            FastSetting window = Application.OpenForms.OfType<FastSetting>().Last(f => f.Visible);
            Assert.Equal(88, window.Height);

            // The click sets speed 1 and FastSettingChanged. The CCDTemperature read that follows
            // is what stores it in the profile.
            window.button1.PerformClick();
            double temperature = camera.CCDTemperature;
            Assert.Equal("1", CameraProfile().GetValue(DriverID, "ReadoutSpeed"));
            Assert.Equal(1, Common.C_ReadoutSpeed);

            camera.StartExposure(0.1, true);
            Assert.Equal(camera.CameraState.ToString(), window.label1.Text);
            WaitForImage(camera);
            // The download bar ends full, with its value equal to its maximum.
            Assert.Equal(114, window.progressBarDownload.Maximum);
            Assert.Equal(114, window.progressBarDownload.Value);
            camera.Connected = false;
        }

        [Fact]
        public void PulseGuideLastsItsDuration()
        {
            ICamera camera = Connect();
            bool guiding = false;
            // The watcher samples IsPulseGuiding 100 ms in while PulseGuide blocks this thread.
            // guiding is read only after Join.
            Thread watch = new Thread(() => { Thread.Sleep(100); guiding = camera.IsPulseGuiding; });
            DateTime start = DateTime.Now;
            watch.Start();
            camera.PulseGuide(GuideDirections.guideNorth, 300);

            // PulseGuide is expected to block for at least its 300 ms and to return within a
            // second.
            Assert.InRange((DateTime.Now - start).TotalMilliseconds, 300, 1000);
            watch.Join();
            Assert.True(guiding);
            Assert.False(camera.IsPulseGuiding);
            camera.Connected = false;
        }
    }
}
