/*
 * Runs one exposure through the driver from the command line, as an ASCOM client would. It
 * registers the driver, optionally shows its setup dialog, then connects and prints the sensor
 * size. It sets binning and a full binned frame, starts a light exposure and polls until the image
 * is ready. Finally it prints the pixel statistics and start time, sends a guide pulse and
 * disconnects. Frame properties are set only after Connected is true and before StartExposure.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ASCOM.Interface;

namespace ASCOM.VELBELOR.Example
{
    /// <summary>
    /// Plays the part of the ASCOM client that loads the driver: Example.exe [seconds] [binning] [setup]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // The seconds are parsed with the invariant culture, so "0.5" works under any locale.
            double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 1;
            short binning = args.Length > 1 ? short.Parse(args[1]) : (short)1;

            Camera.RegisterASCOM(typeof(Camera));
            ICamera camera = new Camera();
            // "setup" may appear anywhere, but the first two arguments are parsed as numbers, so
            // "Example.exe setup" fails in double.Parse; in practice it comes third.
            if (Array.IndexOf(args, "setup") >= 0) camera.SetupDialog();

            camera.Connected = true;
            Console.WriteLine("{0}: {1} x {2}, MaxBin {3}", camera.Description, camera.CameraXSize, camera.CameraYSize, camera.MaxBinX);

            camera.BinX = binning;
            camera.BinY = binning;
            // The frame size is in binned pixels, and integer division drops the remainder: 1050 /
            // 4 = 262.
            camera.NumX = camera.CameraXSize / binning;
            camera.NumY = camera.CameraYSize / binning;
            camera.StartExposure(seconds, true);
            // The tests show that a refused binning, such as 3, leaves the camera idle with no
            // image straight after StartExposure.
            if (camera.CameraState == CameraStates.cameraIdle && !camera.ImageReady)
            {
                Console.WriteLine("Binning {0} refused", binning);
                camera.Connected = false;
                return;
            }

            // Starting from cameraError makes the first polled state print; after that, only
            // changes are printed.
            CameraStates state = CameraStates.cameraError;
            while (!camera.ImageReady)
            {
                // The temperature is read on every pass, not only when printed, because the tests
                // show that these polls drive the cooler.
                double temperature = camera.CCDTemperature;
                if (camera.CameraState != state)
                {
                    state = camera.CameraState;
                    Console.WriteLine("{0}: CCD {1:F1} C, cooler {2:F1} %", state, temperature, camera.CoolerPower);
                }
                Application.DoEvents();
                Thread.Sleep(100);
            }

            int[,] image = (int[,])camera.ImageArray;
            // The sum is a long because the total of over a million pixels can pass int.MaxValue.
            long sum = 0;
            int min = int.MaxValue, max = int.MinValue;
            foreach (int pixel in image)
            {
                sum += pixel;
                min = Math.Min(min, pixel);
                max = Math.Max(max, pixel);
            }
            Console.WriteLine("Image {0} x {1}: min {2}, max {3}, mean {4:F1}", image.GetLength(0), image.GetLength(1), min, max, (double)sum / image.Length);
            Console.WriteLine("Exposure started {0} UTC", camera.LastExposureStartTime);

            camera.PulseGuide(GuideDirections.guideNorth, 200);
            camera.Connected = false;
        }
    }
}
