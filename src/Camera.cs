/*
 * Implements the ASCOM camera interface for a USB camera driven through native libraries called
 * via P/Invoke. Connected opens the device, reads its firmware code and loads persisted settings
 * from the ASCOM Profile into the shared Common fields and into instance fields; SetupDialog edits
 * those settings and writes them back. StartExposure waits for Idle, then runs Exposure on a
 * worker thread: it fills the CCDREG register block, sends it, waits out most of the exposure, and
 * reads the raw frame into the shared ImgData buffer on a second thread before setting
 * C_ImageReady and returning to Idle. ImageArray and ImageArrayVariant block until that flag is
 * set, then crop the 16-bit buffer to NumX by NumY. Every second CCDTemperature read also drives
 * the cooler through the native temperature call.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ASCOM.Helper;
using ASCOM.Interface;
using System.Drawing;

namespace ASCOM.VELBELOR
{
    /// <summary>
    /// The fixed Guid is the COM class identity this driver is registered under, and
    /// ClassInterfaceType.None exposes the class to COM clients only through ICamera.
    /// </summary>
    [Guid("88C2A81A-ED72-44a6-B2B4-1580839B17F3")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Camera : ASCOM.Interface.ICamera
    {
        /// <summary>
        /// Capability flags and sensor figures that the Can*, ElectronsPerADU, FullWellCapacity,
        /// HasShutter, MaxADU and PixelSize properties return unchanged.
        /// </summary>
        private const bool C_CanAsymmetricBin = false;
        private const bool C_CanPulseGuide = false;
        private const bool C_CanSetCCDTemperature = true;
        private const bool C_CanGetCoolerPower = true;
        private const bool C_CanStopExposure = true;
        private const bool C_CanAbortExposure = true;
        private const double C_ElectronsPerADU = 0.5;
        private const double C_FullWellCapacity = 25000;
        private const bool C_HasShutter = false;
        private const int C_MaxADU = 65535;
        private const double C_PixelSizeX = 6.45;
        private const double C_PixelSizeY = 6.45;
        /// <summary>
        /// Device name passed to the native calls; Download and PulseGuide pass reg.devname
        /// instead, which Exposure sets to this same value.
        /// </summary>
        private const string DevName = "QHY2P-0";

        #region Variables

        /// <summary>
        /// Gates most properties and StartExposure; only the Connected setter changes it.
        /// </summary>
        private bool C_Connected = false;
        /// <summary>
        /// Shared between the client thread and the exposure worker: StartExposure, Exposure and
        /// AbortExposure write it, while StartExposure's wait loop, the image getters and
        /// CCDTemperature read it.
        /// </summary>
        private CameraStates C_CameraState = CameraStates.cameraIdle;
        /// <summary>
        /// Cleared by StartExposure and set by Exposure once the frame is in ImgData; the image
        /// getters wait on it.
        /// </summary>
        private bool C_ImageReady = false;
        /// <summary>
        /// Loaded from the "CLAMP" profile value and copied into reg.CLAMP on each exposure.
        /// </summary>
        private bool C_Clamp;
        private bool C_isPulseGuiding = false;
        private string FirmwareVersion = "unknown";
        private string ASCOMDriverVersion = "Ver1.1";

        /// <summary>
        /// Requested output size in binned pixels; the defaults equal the full unbinned frame, so
        /// an untouched 1x1 exposure is read as a full frame rather than a subframe.
        /// </summary>
        private int C_NumX = 1436;
        private int C_NumY = 1050;
        /// <summary>
        /// Client-set origin; ChangeStartValue derives the offsets actually used from it.
        /// </summary>
        private int C_StartX = 0;
        private int C_StartY = 0;
        /// <summary>
        /// Crop offsets in buffer pixels used by Exposure for SKIP_TOP and by the image getters;
        /// they equal StartX/StartY unless the effective-area option adds fixed margins.
        /// </summary>
        private int C_StandardStartX = 0;
        private int C_StandardStartY = 0;
        /// <summary>
        /// Set from the "EffectiveAreaOnly" profile value at connect; it switches the reported
        /// sensor size and the margins in ChangeStartValue.
        /// </summary>
        private bool C_ShowEffArea = false;
        private bool C_CoolerOn = false;
        /// <summary>
        /// Target in degrees Celsius, sent to the native temperature call on each polled
        /// CCDTemperature read.
        /// </summary>
        private double C_TargetTemp = -10;
        /// <summary>
        /// Percent value derived from the last accepted PWM reading in CCDTemperature.
        /// </summary>
        private double C_CoolerPower = 0;
        /// <summary>
        /// Only returned as is; nothing in this class updates it.
        /// </summary>
        private double C_HeatSinkTemperature = 40;
        /// <summary>
        /// Last accepted sensor reading; it keeps 25 until a reading inside the accepted range
        /// arrives.
        /// </summary>
        private double C_CCDTEMP = 25;
        /// <summary>
        /// Exposure configures the camera only for equal pairs of 1, 2 or 4; BinY also selects the
        /// line length and byte order in the image getters.
        /// </summary>
        private short C_BinX = 1;
        private short C_BinY = 1;
        private string C_LastError = "";
        /// <summary>
        /// Both are set by StartExposure when an exposure is launched.
        /// </summary>
        private double C_LastExposureDuration = 0;
        private string C_LastExposureStartTime = "";
        private string C_Description = "QHYCCD VELBELOR";

        // Wrapper
        public class Dll
        {
            /// <summary>
            /// P/Invoke declarations for the native guider and camera libraries, plus C_ wrappers
            /// that pin managed arrays so the native code can write its results through pointers.
            /// </summary>
            [DllImport("bioCCDDLL.dll", CharSet = CharSet.Ansi)]
            public static extern void setBioCCDGuider_INT(string devname, byte guideCommand, ushort guidePulse);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern byte checkCamera(string devname);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern byte closeCamera(string devname);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern byte openCamera(string devname);

            /// <summary>
            /// Fills ImgData with Total_P packets of P_size bytes; Exposure treats the value
            /// written through Posi as the count of packets done so far and shows it as download
            /// progress.
            /// </summary>
            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern unsafe byte readUSB2B(string devname, uint P_size, uint Total_P, byte* ImgData,
                                                   uint* Posi);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern unsafe byte readUSB2(string devname, uint P_size, uint Total_P, ushort* ImgData);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern unsafe void getCameraCode(string devname, byte* buffer);

            /// <summary>
            /// Takes the register block by value and returns the packet count and patch number
            /// through the two pointers; Exposure uses Total_P[0] for the download and for the
            /// progress bar maximum.
            /// </summary>
            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern unsafe void sendRegisterQHYCCDOld(CCDREG reg, uint P_Size, uint* Total_P, uint* PatchNumber);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern void beginVideo(string devname);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern void sendForceStop(string devname);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern void sendAbortCapture(string devname);

            /// <summary>
            /// Applied in place to the 4x4 buffer after the download, with 359 pixels per line.
            /// </summary>
            [DllImport("QHY8DLL.dll", CharSet = CharSet.Ansi)]
            public static extern unsafe void ConvertQHY8DataBIN22(byte* ImgData, int x, int y, uint PixShift);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi)]
            public static extern unsafe void TempControl(string devname, double targetTemp, byte maxPWM, double* currentTemp, byte* currentPWM);

            /// <summary>
            /// Pins the one-element arrays so the native call can write the current temperature and
            /// PWM into element 0; the pins hold only for the duration of the call.
            /// </summary>
            public static unsafe void C_TempControl(string devname, double targetTemp, byte maxPWM, double[] currentTemp, byte[] currentPWM)
            {
               
                fixed (double* currentTemp_ = currentTemp)
                {
                    fixed (byte* currentPWM_ = currentPWM)
                    {
                        TempControl(devname, targetTemp, maxPWM, currentTemp_, currentPWM_);
                    }
                }
            }

            /// <summary>
            /// The native call writes into the pinned buffer, so the array must be large enough;
            /// Connected passes 10 bytes and reads the first two.
            /// </summary>
            public static unsafe void C_getCameraCode(string devname,byte[] buffer)
            {
                fixed(byte* buffer_=buffer)
                getCameraCode(devname, buffer_);
            }

            /// <summary>
            /// Pins the one-element output arrays for the register call so Total_P[0] and
            /// PatchNumber[0] receive the results.
            /// </summary>
            public static unsafe void C_sendRegisterQHYCCDOld(CCDREG reg, uint P_Size, uint[] Total_P, uint[] PatchNumber)
            {
               
                fixed (uint* Total_P_ = Total_P)
                {
                    fixed (uint* PatchNumber_ = PatchNumber)
                    {
                        sendRegisterQHYCCDOld(reg, P_Size, Total_P_, PatchNumber_);
                    }
                }
            }

            /// <summary>
            /// Runs on the download thread, so ImgData and Posi stay pinned for the whole transfer
            /// while Exposure's thread polls Posi[0].
            /// </summary>
            public static unsafe void C_readUSB2B(string devname, uint P_size, uint Total_P, byte[] ImgData,
                                                   uint[] Posi)
            {
                fixed (byte* ImgData_ = ImgData)
                {
                    fixed (uint* Posi_ = Posi)
                    {
                        readUSB2B(devname, P_size, Total_P, ImgData_, Posi_);
                    }
                }
            }

            /// <summary>
            /// Pins the image buffer for the in-place 4x4 conversion.
            /// </summary>
            public static unsafe void C_ConvertQHY8DataBIN22(byte[] ImgData, int x, int y, uint PixShift)
            {
                fixed (byte* ImgData_ = ImgData)
                {
                    ConvertQHY8DataBIN22(ImgData_, x, y, PixShift);
                }
            }
        }

        /// <summary>
        /// PWM cap while the cooler is on: 255 normally, 200 when the "TECProtect" profile value is
        /// anything but "false".
        /// </summary>
        private byte C_MaxPWM=255;

        /// <summary>
        /// Reported maximum binning: 4, or 2 when the "LimitBIN" profile value is anything but
        /// "false".
        /// </summary>
        private short C_MaxBinX=4;
        private short C_MaxBinY=4;

        /// <summary>
        /// Register block that Exposure fills before every exposure and passes by value to the
        /// native register call; the field order and types form the layout the native side reads,
        /// so reordering or retyping fields changes what the camera receives.
        /// </summary>
        public struct CCDREG
        {
            public String devname;
            public Byte Gain;
            public Byte Offset;
            /// <summary>
            /// Exposure time in milliseconds, as converted by StartExposure.
            /// </summary>
            public uint Exptime;
            /// <summary>
            /// The 4x4 mode sends HBIN 2 and VBIN 4, and the horizontal halving is done afterwards
            /// by the conversion call.
            /// </summary>
            public Byte HBIN;
            public Byte VBIN;
            /// <summary>
            /// Pixels per line and lines read; for subframes, SKIP_TOP and SKIP_BOTTOM are the
            /// lines left out above and below VerticalSize.
            /// </summary>
            public UInt16 LineSize;
            public UInt16 VerticalSize;
            public UInt16 SKIP_TOP;
            public UInt16 SKIP_BOTTOM;
            public UInt16 LiveVideo_BeginLine;
            public UInt16 AnitInterlace;
            public Byte MultiFieldBIN;
            public Byte AMPVOLTAGE;
            public Byte DownloadSpeed;
            public Byte TgateMode;
            public Byte ShortExposure;
            public Byte VSUB;
            public Byte CLAMP;
            public Byte TransferBIT;
            public Byte TopSkipNull;
            /// <summary>
            /// Pixels at the start of the buffer that the image getters skip, at 2 bytes each.
            /// </summary>
            public UInt16 TopSkipPix;
            public Byte MechanicalShutterMode;
            public Byte DownloadCloseTEC;
            public Byte SDRAM_MAXSIZE;
            public UInt16 ClockADJ;
            public Byte Trig;
            public Byte MotorHeating;
            public Byte WindowHeater;
            public Byte ADCSEL;
        }

        /// <summary>
        /// One-element arrays used as output parameters for the native calls, kept as fields so
        /// Exposure and Download share them.
        /// </summary>
        uint[] Total_P = new uint[1];
        uint[] PatchNumber = new uint[1];
        /// <summary>
        /// Shared raw frame buffer of 15,000,000 bytes, 2 bytes per pixel; a full 1x1 frame needs
        /// 1436*1050*2 = 3,015,600 bytes plus the skipped lead-in pixels.
        /// </summary>
        byte[] ImgData = new byte[15000000];
        uint[] Posi = new uint[1];

       

        /// <summary>
        /// Outputs of the temperature call, read back by CCDTemperature.
        /// </summary>
        double[] currentTemp = new double[1];
        byte[] currentPWM = new byte[1];

        /// <summary>
        /// Set by StopExposure to end Exposure's wait loop early; Exposure resets it after the wait
        /// so the next exposure runs its full time.
        /// </summary>
        bool onForceStop = false;

        /// <summary>
        /// Status window that is shown on connect and hidden on disconnect; it displays the camera
        /// state, the readout speed button and the progress bars.
        /// </summary>
        private FastSetting FS = new FastSetting();

        /// <summary>
        /// Packet size that Exposure sets (0x6800 for every binning) and Download passes to the
        /// read call.
        /// </summary>
        private uint P_Size;

        /// <summary>
        /// thread runs Exposure and is the one AbortExposure aborts; threadDownload runs Download
        /// while Exposure polls it.
        /// </summary>
        Thread thread;
        Thread threadDownload;

        /// <summary>
        /// Chooses which wait-and-download branch Exposure runs; it is set from the
        /// "ShowProgressBar" profile value at connect.
        /// </summary>
        private bool isShowProgressBar;

        /// <summary>
        /// Filled by Exposure; the image getters read TopSkipPix, and Download and PulseGuide read
        /// devname.
        /// </summary>
        CCDREG reg;

        /// <summary>
        /// Counts CCDTemperature reads; the hardware is queried only on even counts.
        /// </summary>
        int temperaturePolls = 0;
        /// <summary>
        /// Set by each Exposure call and read by the image getters to choose the row start and the
        /// border zeroing.
        /// </summary>
        bool isSubFrame = false;

        #endregion

        /// <summary>
        /// Does no device work; the device is opened by Connected.
        /// </summary>
        public Camera()
        {


        }

        /// <summary>
        /// Key under which the driver registers with ASCOM and stores all its profile settings.
        /// </summary>
        private static string s_csDriverID = "ASCOM.VELBELOR.Camera";
        private static string s_csDriverDescription = "VELBELOR-ValtaNor";

        //
        // Register or unregister driver for ASCOM. This is harmless if already
        // registered or unregistered. 
        //
        /// <summary>
        /// Register or unregister the driver with the ASCOM Profile database
        /// </summary>
        /// <param name="bRegister">If <c>true</c>, registers the driver, otherwise unregisters it.</param>
    
        private static void RegUnregASCOM(bool bRegister)
        {
            // The device type must be set on the profile object before Register or Unregister is
            // called, so the entry goes under the Camera type.
            Profile P = new ASCOM.Helper.ProfileClass();
            P.DeviceTypeV = "Camera";
            if (bRegister)
            {
                P.Register(s_csDriverID, s_csDriverDescription);
            }
            else
            {
                P.Unregister(s_csDriverID);
            }
            try
            {
                // Releases the COM reference right away instead of leaving it to garbage
                // collection; any failure is ignored.
                Marshal.ReleaseComObject(P);
            }
            catch (Exception)
            {
            }
            P = null;
        }

        /// <summary>
        /// Runs when the assembly is registered for COM interop, adding the driver to the ASCOM
        /// profile; the unregister function below removes it.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }

        /// <summary>
        /// The getter requires a connection but the setter does not, and the setter stores any
        /// value; the next Exposure and ChangeStartValue act on it, and StartExposure refuses 3.
        /// </summary>
        public short BinX
        {
            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                return C_BinX;
            }
            set
            {
                C_BinX = value;
            }
        }

        /// <summary>
        /// Besides the register setup, BinY picks the buffer line length and the byte order in both
        /// image getters.
        /// </summary>
        public short BinY
        {
            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                return C_BinY;
            }
            set
            {
                C_BinY = value;
            }

        }

        /// <summary>
        /// Besides returning the temperature, this getter persists fast-setting changes and drives
        /// the cooler. Example: the first read returns the cached value, the second queries the
        /// hardware, the third returns the cached value again.
        /// </summary>
        public double CCDTemperature
        {
            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                // When the shared flag is set, the current shared gain, offset and readout speed
                // are written to the profile and the flag is cleared; a speed other than 0 or 1
                // leaves the stored speed unchanged.
                if(Common.FastSettingChanged)
                {
                    Profile P = new Profile();
                    P.DeviceTypeV = "Camera";
                    P.WriteValue(s_csDriverID, "Gain", Common.C_Gain.ToString());
                    P.WriteValue(s_csDriverID, "Offset", Common.C_Offset.ToString());
                    if(Common.C_ReadoutSpeed==0)P.WriteValue(s_csDriverID, "ReadoutSpeed", "0");
                    if (Common.C_ReadoutSpeed == 1) P.WriteValue(s_csDriverID, "ReadoutSpeed", "1");
                    Common.FastSettingChanged = false;
                }

                temperaturePolls++;
                if (temperaturePolls % 2 == 0)
                {
                    // The native temperature call is skipped while the camera is waiting, reading
                    // or downloading, so the cached values are returned during readout.
                    if (C_CameraState != CameraStates.cameraWaiting && C_CameraState != CameraStates.cameraDownload && C_CameraState != CameraStates.cameraReading)
                    {
                        // The PWM is capped at C_MaxPWM, and at 0 while the cooler is off.
                        Dll.C_TempControl(DevName, C_TargetTemp, C_CoolerOn ? C_MaxPWM : (byte)0, currentTemp, currentPWM);
                        // Readings at or beyond ±50 are discarded, keeping both the previous
                        // temperature and the previous cooler power.
                        if (currentTemp[0] > -50 && currentTemp[0] < 50)
                        {
                            // PWM 0..255 is mapped to percent.
                            // Example: PWM 128 gives 128/255*100 ≈ 50.2.
                            C_CoolerPower = (double)currentPWM[0] / 255 * 100;
                            C_CCDTEMP = currentTemp[0];
                        }

                    }
                }
                return C_CCDTEMP;
            }
        }

        /// <summary>
        /// Reading the state also mirrors its name into the status window label.
        /// </summary>
        public CameraStates CameraState
        {
            get
            {
                FS.label1.Text = C_CameraState.ToString();
                return C_CameraState;
            }
        }

        /// <summary>
        /// 1436 by 1050, or 1392 by 1038 when the effective-area option was on at connect; Exposure
        /// compares NumX and NumY against these values, divided by the binning, to detect
        /// subframes.
        /// </summary>
        public int CameraXSize
        {
            get
            {
                return C_CameraXSize;
            }
        }

        private int C_CameraXSize = 1436;
        private int C_CameraYSize = 1050;

        public int CameraYSize
        {
            get
            {
                return C_CameraYSize;
            }
        }

        public bool CanAbortExposure
        {
            get
            {
                return C_CanAbortExposure;
            }
        }

        public bool CanAsymmetricBin
        {
            get
            {
                return C_CanAsymmetricBin;
            }
        }

        public bool CanGetCoolerPower
        {
            get
            {
                return C_CanGetCoolerPower;
            }
        }

        public bool CanPulseGuide
        {
            get
            {
                return C_CanPulseGuide;
            }
        }

        public bool CanSetCCDTemperature
        {
            get
            {
                return C_CanSetCCDTemperature;
            }
        }

        public bool CanStopExposure
        {
            get
            {
                return C_CanStopExposure;
            }
        }

        /// <summary>
        /// Setting true closes the device, then opens it; a return of 1 means success, and the code
        /// then shows the status window, reads the firmware code and loads the settings. On failure
        /// the device is closed and an exception is thrown. Setting false closes the device and
        /// hides the window.
        /// </summary>
        public bool Connected
        {
            get
            {
                return C_Connected;
            }
            set
            {
                if (value)
                {
                    Dll.closeCamera("");
                    if (Dll.openCamera(DevName) == 1)
                    {
                        C_Connected = true;
                        FS.Visible = true;
                      
                        Profile P = new Profile();
                        P.DeviceTypeV = "Camera";

                        //Firmware version
                        byte[] version = new byte[10];
                        Dll.C_getCameraCode(DevName, version);
                        // The first byte is split into its high and low nibble and the second byte
                        // is appended. Example: bytes 0x23 and 7 give "2-3-7".
                        FirmwareVersion = (version[0] / 16).ToString() + "-" +
                                          (version[0] % 16).ToString() + "-" + version[1].ToString();

                        //读取DRIVER SETTINGS
                        if (P.GetValue(s_csDriverID, "Gain") == "") P.WriteValue(s_csDriverID, "Gain", "20");
                        // Missing values get defaults so the conversions below get a number;
                        // SetupDialog writes different gain and offset defaults (0 and 125), so
                        // whichever runs first decides the stored default.
                        if (P.GetValue(s_csDriverID, "Offset") == "") P.WriteValue(s_csDriverID, "Offset", "120");
                        if (P.GetValue(s_csDriverID, "TECProtect") == "") P.WriteValue(s_csDriverID, "TECProtect", "false");
                        if (P.GetValue(s_csDriverID, "CLAMP") == "") P.WriteValue(s_csDriverID, "CLAMP", "false");
                        if (P.GetValue(s_csDriverID, "ReadoutSpeed") == "") P.WriteValue(s_csDriverID, "ReadoutSpeed", "0");
                        if (P.GetValue(s_csDriverID, "FocusMode") == "") P.WriteValue(s_csDriverID, "FocusMode", "false");
                        if (P.GetValue(s_csDriverID, "EffectiveAreaOnly") == "") P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false");
                        if (P.GetValue(s_csDriverID, "ShowProgressBar") == "") P.WriteValue(s_csDriverID, "ShowProgressBar", "false");
                        if (P.GetValue(s_csDriverID, "LimitBIN") == "") P.WriteValue(s_csDriverID, "LimitBIN", "false");

                        // Convert.ToByte throws if a stored value is not a number from 0 to 255.
                        Common.C_Gain = Convert.ToByte(P.GetValue(s_csDriverID, "Gain"));
                        Common.C_Offset = Convert.ToByte(P.GetValue(s_csDriverID, "Offset"));
                        Common.C_ReadoutSpeed = Convert.ToByte(P.GetValue(s_csDriverID, "ReadoutSpeed"));

                        // Any non-zero speed, including 2, is shown as the red "High Speed"
                        // button.
                        if (Common.C_ReadoutSpeed == 0)
                        {
                            FS.button1.BackColor=System.Drawing.Color.FromArgb(128,255,128);
                            FS.button1.Text="Normal Speed";
                        }
                        else
                        {
                            FS.button1.BackColor = System.Drawing.Color.FromArgb(255, 128, 128);
                            FS.button1.Text="High Speed";
                        }

                        // Only the exact string "false" keeps the 4x4 maximum; any other stored
                        // value limits binning to 2.
                        if(P.GetValue(s_csDriverID, "LimitBIN")=="false")
                        {
                            C_MaxBinX = 4;C_MaxBinY = 4;
                        }
                        else
                        {
                            C_MaxBinX=2;C_MaxBinY=2;
                        }

                        if (P.GetValue(s_csDriverID, "TECProtect") == "false") C_MaxPWM = 255; else C_MaxPWM=200;
                        if (P.GetValue(s_csDriverID, "CLAMP") == "false") C_Clamp = false; else C_Clamp=true;

                        // The sensor size chosen here feeds subframe detection in Exposure; it is
                        // set only at connect, so changing the option later takes effect on the
                        // next connect.
                        if (P.GetValue(s_csDriverID, "EffectiveAreaOnly") == "false")
                        {
                            C_ShowEffArea = false;
                            C_CameraXSize = 1436;
                            C_CameraYSize = 1050;

                        }
                        else
                        {
                            C_ShowEffArea = true;
                            C_CameraXSize = 1392;
                            C_CameraYSize = 1038;
                        }


                        // The window height grows to show the progress bars.
                        if (P.GetValue(s_csDriverID, "ShowProgressBar") == "false")
                        {
                            isShowProgressBar = false;
                            FS.Height = 62;
                        }
                        else
                        {
                            isShowProgressBar = true;
                            FS.Height = 88;
                        }

                    }
                    else
                    {
                        Dll.closeCamera("");
                        C_Connected = false;
                        throw new Exception("The method or operation is not implemented.");
                    }
                }
                else
                {
                    // Disconnecting leaves the cooler settings and the cached readings as they
                    // are.
                    Dll.closeCamera("");
                    C_Connected = false;
                    FS.Visible = false;
                }
            }
        }

        /// <summary>
        /// Only stored; the next polled CCDTemperature read turns it into a PWM cap of C_MaxPWM or
        /// 0.
        /// </summary>
        public bool CoolerOn
        {
            get
            {
                return C_CoolerOn;
            }
            set
            {
                C_CoolerOn = value;
            }
        }

        /// <summary>
        /// A value set here is overwritten by the next accepted temperature reading.
        /// </summary>
        public double CoolerPower
        {
            get
            {
                return C_CoolerPower;
            }
            set
            {
                C_CoolerPower = value;
            }
        }

        public string Description
        {
            get
            {
                return C_Description;
            }
        }

        public double ElectronsPerADU
        {
            get
            {
                return C_ElectronsPerADU;
            }
        }

        public double FullWellCapacity
        {
            get
            {
                return C_FullWellCapacity;
            }
        }

        public bool HasShutter
        {
            get
            {
                return C_HasShutter;
            }
        }

        public double HeatSinkTemperature
        {
            get
            {
                return C_HeatSinkTemperature;
            }
        }


        /// <summary>
        /// Returns the image as [x, y], blocking while an exposure runs until Exposure sets
        /// C_ImageReady; with no image it throws. Pixels are taken from the raw buffer and cropped
        /// to NumX x NumY at the start offsets.
        /// </summary>
        public object ImageArray
        {
            get
            {

                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }

                // Waits only while an exposure is running; with none, there is no image to read.
                while (!C_ImageReady && C_CameraState != CameraStates.cameraIdle)
                {
                    Thread.Sleep(20);
                }
                if (!C_ImageReady) throw new Exception("No image is ready.");

                // The array is indexed [x, y] and sized from NumX and NumY at read time, so
                // changing them between the exposure and the read changes the crop.
                int[,] data = new int[C_NumX, C_NumY];
                // For any BinY other than 1, 2 or 4, linesize stays 0.
                int linesize = 0;
                // The buffer row length in pixels depends on binning. 4x4 is read as 2x2 by the
                // camera and then merged by ConvertQHY8DataBIN22 (in Exposure) into rows of 359
                // pixels.
                if (C_BinY == 1)
                {
                    linesize = 1436;
                }
                else if (C_BinY == 2)
                {
                    linesize = 718;
                }
                else if (C_BinY == 4)
                {
                    linesize = 359;
                   
                }

                int i = 0;
                int startY;
                if (isSubFrame) startY = 0; else startY = C_StandardStartY;
                i = reg.TopSkipPix*2;
                for (int k=0;k< startY;k++)
                        i+= linesize*2;

                // Each row skips StandardStartX pixels, copies NumX pixels and skips the rest of
                // the line. Example: 2x2 with StandardStartX 20 and NumX 678 advances 40 + 1356 +
                // 40 = 1436 bytes, exactly one 718-pixel line.
                for (int k=0;k<C_NumY;k++)
                {
                   i+= C_StandardStartX*2;
                    for (int l=0;l< C_NumX;l++)
                    {
                        // The converted 4x4 data is low byte first, the others high byte first.
                        // Example: bytes 0x12, 0x34 give 0x1234 = 4660 for 1x1 and 0x3412 for 4x4.
                        if(C_BinY==4) data[l, k] = ImgData[i + 1] * 256 + ImgData[i];
                        else data[l, k] = ImgData[i] * 256 + ImgData[i + 1];
                        i+=2;
                    }
                    i +=(linesize - C_StandardStartX - C_NumX)*2;
                }

                // Subframes get their first two and last two rows and their first and last columns
                // set to 0; this needs NumY of at least 2, or the row writes fall outside the
                // array.
                if(isSubFrame)
                {
                    for (int k=0;k<C_NumX;k++)
                    {
                        data[k,0]=0;
                        data[k,1]=0;
                        data[k,C_NumY-1]=0;
                        data[k,C_NumY-2]=0;
                    }

                   for (int k=0;k<C_NumY;k++)
                    { 
                        data[0, k]=0;
                        data[C_NumX - 1, k]=0;
                   }

                }
               

                    // Full 4x4 frames zero only the top two and bottom two rows.
                    if (!isSubFrame && C_BinY == 4)
                    {
                        for (int k = 0; k < C_NumX; k++)
                        {
                            data[k, 0] = 0;
                            data[k, 1] = 0;
                            data[k, C_NumY - 1] = 0;
                            data[k, C_NumY - 2] = 0;
                        }
                    }
                

                return data;

            }
        }

        /// <summary>
        /// Flat row-major variant of ImageArray: the same pixels, row after row.
        /// </summary>
        public object ImageArrayVariant
        {
            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }

                // Waits only while an exposure is running; with none, there is no image to read.
                while (!C_ImageReady && C_CameraState != CameraStates.cameraIdle)
                {
                    Thread.Sleep(20);
                }
                if (!C_ImageReady) throw new Exception("No image is ready.");
                int[] data = new int[C_NumX * C_NumY];
                int linesize = 0;
                if (C_BinY == 1)
                {
                    linesize = 1436;
                }
                else if (C_BinY == 2)
                {
                    linesize = 718;
                }
                else if (C_BinY == 4)
                {
                    linesize = 359;
                }
                // Same start as ImageArray, but the StandardStartY lines of a full frame are
                // skipped in one step. Example: a full 1x1 frame with offsets (30, 12) starts at
                // 3000 + 60 + 12*1436*2 = 37524.
                int index = reg.TopSkipPix * 2;
                if (isSubFrame) index += C_StandardStartX * 2; else index += C_StandardStartX * 2 + C_StandardStartY * linesize * 2;
                for (int i = 0;i<data.Length;i++)
                {
                    if (C_BinY == 4) data[i] = ImgData[index] + ImgData[index + 1] * 256;
                    else data[i] = ImgData[index] * 256 + ImgData[index + 1];
                    // After NumX pixels of a row the index jumps over the rest of the line to the
                    // next row's start column.
                    if ((i + 1) % C_NumX == 0)
                        index += (linesize - C_NumX) * 2 + 2;
                    else
                        index += 2;
                }

                // The flat layout puts row r at r*NumX, so the subframe border is zeroed as the
                // first 2*NumX entries, the last 2*NumX entries, every index divisible by NumX
                // (first column) and every index of the form NumX-1 plus a multiple of NumX (last
                // column).
                if(isSubFrame)
                {
                    for (int i = 0; i < C_NumX * 2; i++)
                        data[i] = 0;
                    for (int i = C_NumX * C_NumY - C_NumX * 2; i < C_NumX * C_NumY; i++)
                        data[i] = 0;
                    for (int i = 0; i < C_NumX*NumY; i+=C_NumX)
                        data[i] = 0;
                    for (int i = C_NumX-1; i < C_NumX * C_NumY; i+=C_NumX)
                        data[i] = 0;

                }

                // Full 4x4 frames get their first and last two rows zeroed, as in ImageArray.
                if (!isSubFrame && C_BinY == 4)
                {
                    for (int i = 0; i < C_NumX * 2; i++)
                        data[i] = 0;
                    for (int i = C_NumX * C_NumY - C_NumX * 2; i < C_NumX * C_NumY; i++)
                        data[i] = 0;
                }

                    C_ImageReady = true;

                return data;
            }
        }

        /// <summary>
        /// Returns the flag Exposure sets; it does not wait.
        /// </summary>
        public bool ImageReady
        {
            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }

                return C_ImageReady;
            }
        }

        public bool IsPulseGuiding
        {
            get
            {
                return C_isPulseGuiding;
            }
        }

        public string LastError
        {
            get
            {
                return C_LastError;
            }
        }

        public double LastExposureDuration
        {
            get
            {
                return C_LastExposureDuration;
            }
        }

        public string LastExposureStartTime
        {
            get
            {
                return C_LastExposureStartTime;
            }
        }

        public int MaxADU
        {
            get
            {
                return C_MaxADU;
            }
        }

        public short MaxBinX
        {
            get
            {
                return C_MaxBinX;
            }
        }

        public short MaxBinY
        {
            get
            {
                return C_MaxBinY;
            }
        }

        /// <summary>
        /// The setter requires a connection but no range check is made; the value is used by the
        /// next Exposure for the subframe decision and by the image getters for the array size.
        /// </summary>
        public int NumX
        {

            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                return C_NumX;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                C_NumX = value;
            }
        }


        public int NumY
        {
            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                return C_NumY;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                C_NumY = value;
            }
        }

        public double PixelSizeX
        {
            get
            {
                return C_PixelSizeX;
            }
        }
        public double PixelSizeY
        {
            get
            {
                return C_PixelSizeY;
            }
        }
        /// <summary>
        /// Duration is cast to ushort for the native call, so 70000 becomes 4464, while the sleep
        /// still uses the full 70000 ms. Direction codes are 2 north, 4 south, 1 east, 8 west. The
        /// calling thread blocks for Duration with IsPulseGuiding true, and reg.devname is set only
        /// once Exposure has run.
        /// </summary>
        public void PulseGuide(GuideDirections Direction, int Duration)
        {

            ushort duration = (ushort)Duration;

            C_isPulseGuiding = true;
            if (Direction == GuideDirections.guideNorth) Dll.setBioCCDGuider_INT(reg.devname, 2, duration);
            if (Direction == GuideDirections.guideSouth) Dll.setBioCCDGuider_INT(reg.devname, 4, duration);
            if (Direction == GuideDirections.guideEast) Dll.setBioCCDGuider_INT(reg.devname, 1, duration);
            if (Direction == GuideDirections.guideWest) Dll.setBioCCDGuider_INT(reg.devname, 8, duration);

            Thread.Sleep(Duration);
            C_isPulseGuiding = false;

        }

        /// <summary>
        /// Only stored here; it reaches the camera on the next polled CCDTemperature read.
        /// </summary>
        public double SetCCDTemperature
        {
            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                return C_TargetTemp;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                C_TargetTemp = value;
            }
        }

        /// <summary>
        /// Fills in missing profile values, loads them into the modal form, then writes every
        /// control back and reloads gain, offset, speed, TEC cap and clamp. The effective-area,
        /// progress-bar and binning-limit options are disabled while connected because they are
        /// applied only at connect.
        /// </summary>
        public void SetupDialog()
        {
            Profile P = new Profile();
            P.DeviceTypeV = "Camera";

            SetupDialogForm F = new SetupDialogForm();

            if (P.GetValue(s_csDriverID, "Gain") == "") P.WriteValue(s_csDriverID, "Gain", "0");
            if (P.GetValue(s_csDriverID, "Offset") == "") P.WriteValue(s_csDriverID, "Offset", "125");
            if (P.GetValue(s_csDriverID, "TECProtect") == "") P.WriteValue(s_csDriverID, "TECProtect", "false");
            if (P.GetValue(s_csDriverID, "CLAMP") == "") P.WriteValue(s_csDriverID, "CLAMP", "false");
            if (P.GetValue(s_csDriverID, "ReadoutSpeed") == "") P.WriteValue(s_csDriverID, "ReadoutSpeed", "0");
            if (P.GetValue(s_csDriverID, "FocusMode") == "") P.WriteValue(s_csDriverID, "FocusMode", "false");
            if (P.GetValue(s_csDriverID, "EffectiveAreaOnly") == "") P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false");
            if (P.GetValue(s_csDriverID, "ShowProgressBar") == "") P.WriteValue(s_csDriverID, "ShowProgressBar", "false");
            if (P.GetValue(s_csDriverID, "LimitBIN") == "") P.WriteValue(s_csDriverID, "LimitBIN", "false");

            F.trackBarGain.Value = Convert.ToByte(P.GetValue(s_csDriverID, "Gain"));
            F.trackBarOffset.Value = Convert.ToByte(P.GetValue(s_csDriverID, "Offset"));

            if (P.GetValue(s_csDriverID, "TECProtect") == "false")
                F.checkBoxTEC.Checked = false;
            else
                F.checkBoxTEC.Checked = true;

            if (P.GetValue(s_csDriverID, "CLAMP") == "false")
                F.checkBoxClamp.Checked = false;
            else
                F.checkBoxClamp.Checked = true;

            // Speed values 1, 0 and 2 select a radio button; any other stored value leaves none
            // checked.
            if (P.GetValue(s_csDriverID, "ReadoutSpeed") == "1")
                F.radioButtonHighSpeed.Checked = true;

            if (P.GetValue(s_csDriverID, "ReadoutSpeed") == "0")
                F.radioButtonNormalSpeed.Checked = true;

            if (P.GetValue(s_csDriverID, "ReadoutSpeed") == "2")
                F.radioButtonSlowSpeed.Checked = true;

            // checkLimitBIN is set from both "FocusMode" and "LimitBIN"; the "LimitBIN" value,
            // applied second, is what it shows.
            if (P.GetValue(s_csDriverID, "FocusMode") == "false")
                F.checkLimitBIN.Checked = false;
            else
                F.checkLimitBIN.Checked = true;

            if (P.GetValue(s_csDriverID, "EffectiveAreaOnly") == "false")
                F.checkBoxOnly.Checked = false;
            else
                F.checkBoxOnly.Checked = true;

            if (P.GetValue(s_csDriverID, "ShowProgressBar") == "false")
                F.checkShowBar.Checked = false;
            else
                F.checkShowBar.Checked = true;

            if (P.GetValue(s_csDriverID, "LimitBIN") == "false")
                F.checkLimitBIN.Checked = false;
            else
                F.checkLimitBIN.Checked = true;

            F.labelGainNum.Text = P.GetValue(s_csDriverID, "Gain").ToString();
            F.labelOffsetNum.Text = P.GetValue(s_csDriverID, "Offset").ToString();


            if (!C_Connected)
            {
                F.checkBoxOnly.Enabled = true;
            }
            else
            {
                F.checkBoxOnly.Enabled = false;
            }
            if (!C_Connected)
            {
                F.checkShowBar.Enabled = true;
            }
            else
            {
                F.checkShowBar.Enabled = false;
            }

            if (!C_Connected)
            {
                F.checkLimitBIN.Enabled = true;
            }
            else
            {
                F.checkLimitBIN.Enabled = false;
            }
            // Until a connect has read the firmware code, the version shows "unknown".
            F.label1.Text = ASCOMDriverVersion + " FW:"+FirmwareVersion;



            // The values are written back after the dialog closes, whichever way it was closed.
            F.ShowDialog();

            P.WriteValue(s_csDriverID, "Gain", F.trackBarGain.Value.ToString());
            P.WriteValue(s_csDriverID, "Offset", F.trackBarOffset.Value.ToString());

            // Checked.ToString() gives "True" or "False", so each check box maps to the lower-case
            // strings the rest of the code compares with. "FocusMode" and "LimitBIN" are both
            // written from checkLimitBIN.
            if (F.checkBoxTEC.Checked.ToString() == "False") P.WriteValue(s_csDriverID, "TECProtect", "false"); else P.WriteValue(s_csDriverID, "TECProtect", "true");
            if (F.checkBoxClamp.Checked.ToString() == "False") P.WriteValue(s_csDriverID, "CLAMP", "false"); else P.WriteValue(s_csDriverID, "CLAMP", "true");
            if (F.checkLimitBIN.Checked.ToString() == "False") P.WriteValue(s_csDriverID, "FocusMode", "false"); else P.WriteValue(s_csDriverID, "FocusMode", "true");
            if (F.checkBoxOnly.Checked.ToString() == "False") P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false"); else P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "true");
            if (F.checkShowBar.Checked.ToString() == "False") P.WriteValue(s_csDriverID, "ShowProgressBar", "false"); else P.WriteValue(s_csDriverID, "ShowProgressBar", "true");
            if (F.checkLimitBIN.Checked.ToString() == "False") P.WriteValue(s_csDriverID, "LimitBIN", "false"); else P.WriteValue(s_csDriverID, "LimitBIN", "true");
            // If no radio button is checked, the stored speed is left as it was.
            if (F.radioButtonHighSpeed.Checked) P.WriteValue(s_csDriverID, "ReadoutSpeed", "1");
            if (F.radioButtonNormalSpeed.Checked) P.WriteValue(s_csDriverID, "ReadoutSpeed", "0");
            if (F.radioButtonSlowSpeed.Checked) P.WriteValue(s_csDriverID, "ReadoutSpeed", "2");

            Common.C_Gain = Convert.ToByte(P.GetValue(s_csDriverID, "Gain"));
            Common.C_Offset = Convert.ToByte(P.GetValue(s_csDriverID, "Offset"));
            Common.C_ReadoutSpeed = Convert.ToByte(P.GetValue(s_csDriverID, "ReadoutSpeed"));

            if (P.GetValue(s_csDriverID, "TECProtect") == "false") C_MaxPWM = 255; else C_MaxPWM = 200;
            if (P.GetValue(s_csDriverID, "CLAMP") == "false") C_Clamp = false; else C_Clamp = true;

            // The status window button reflects the new speed right away, as in Connected.
            if (Common.C_ReadoutSpeed == 0)
            {
                FS.button1.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
                FS.button1.Text = "Normal Speed";
            }
            else
            {
                FS.button1.BackColor = System.Drawing.Color.FromArgb(255, 128, 128);
                FS.button1.Text = "High Speed";
            }

        }


        /// <summary>
        /// Does nothing when disconnected, and shows a message instead of exposing for BinX 3.
        /// Otherwise it waits for Idle, so a second call blocks until the running exposure has
        /// finished its download.
        /// </summary>
        public void StartExposure(double Duration, bool Light)
        {
            if (C_Connected == true)
            {

                if (C_BinX == 3)
                {
                    MessageBox.Show("Not Support!");
                }
                else
                {
                    while (C_CameraState != CameraStates.cameraIdle)
                    {

                        Thread.Sleep(10);
                    }

                    // Seconds to whole milliseconds, truncated. Example: 2.5 s gives 2500 and
                    // 0.0004 s gives 0.
                    int exptime = (int)(Duration * 1000);
                    C_ImageReady = false;
                    // The flag is cleared and the state set before the worker starts, so image
                    // getters that run right away wait instead of reading the previous frame.
                    C_CameraState = CameraStates.cameraExposing;
                    thread = new Thread(() => Exposure(exptime));
                    C_LastExposureStartTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
                    thread.Start();
                    C_LastExposureDuration = Duration;
                }

            }

        }

        /// <summary>
        /// With the effective-area option, fixed margins are added per binning. Example: binning 2
        /// with StartX 5 gives StandardStartX 25. For other binnings the previous offsets stay;
        /// without the option the offsets equal StartX and StartY.
        /// </summary>
        public void ChangeStartValue(int Binning)
        {
            if (C_ShowEffArea)
            {

                if (Binning == 1)
                {
                    C_StandardStartX = C_StartX + 30;
                    C_StandardStartY = C_StartY + 12;
                }
                else if (Binning == 2)
                {
                    C_StandardStartX = C_StartX + 20;
                    C_StandardStartY = C_StartY + 6;
                }
                else if (Binning == 4)
                {
                    C_StandardStartX = C_StartX + 10;
                    C_StandardStartY = C_StartY + 1;
                }
            }
            else
            {
                C_StandardStartX = C_StartX;
                C_StandardStartY = C_StartY;
            }

        }

        /// <summary>
        /// Both accessors require a connection; the value reaches the crop only through
        /// ChangeStartValue at the next exposure.
        /// </summary>
        public int StartX
        {
            set
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                C_StartX = value;
            }

            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                return C_StartX;
            }

        }

        public int StartY
        {
            set
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                C_StartY = value;
            }

            get
            {
                if (!C_Connected)
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                return C_StartY;
            }
        }

        /// <summary>
        /// Blocks until the native read returns; Exposure runs it on its own thread so it can poll
        /// Posi[0] meanwhile.
        /// </summary>
        public void Download()
        {
            Dll.C_readUSB2B(reg.devname, P_Size, Total_P[0], ImgData, Posi);
        }


        /// <summary>
        /// Worker run by StartExposure: it sets crop offsets, fills reg for the binning, sends the
        /// registers, starts the exposure, waits, downloads, converts 4x4 data, then publishes the
        /// image.
        /// </summary>
        public void Exposure(int Duration)
        {
            // Must come first, because SKIP_TOP below uses StandardStartY.
            ChangeStartValue(C_BinX);

            reg.devname = DevName;
            reg.Gain = Common.C_Gain;
            reg.Offset = Common.C_Offset;
            reg.Exptime=(uint)Duration;

            // Reset on every exposure; a nonzero start or a size other than the full frame at this
            // binning makes it a subframe.
            isSubFrame = false;
            if (C_BinX == 1 && C_BinY == 1)
            {
                // Example: 1436 by 1050 from (0, 0) is a full frame; NumY 500 from StartY 100
                // without margins gives SKIP_TOP 100 and SKIP_BOTTOM 1050 - 500 - 100 = 450.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize || C_NumY != C_CameraYSize) isSubFrame = true;
                if (!isSubFrame)
                {
                    reg.LineSize = 1436;
                    reg.VerticalSize = 1050;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                }
                else
                {
                    reg.LineSize = 1436;
                    reg.VerticalSize = (ushort)C_NumY;
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    // The difference is cast to ushort, so when NumY plus SKIP_TOP exceeds 1050 it
                    // wraps. Example: -10 becomes 65526.
                    reg.SKIP_BOTTOM = (ushort)(1050 - reg.VerticalSize - reg.SKIP_TOP);
                }

                reg.HBIN = 1;
                reg.VBIN = 1;
                P_Size = 0x6800;
                reg.TopSkipPix = 1500;
            }
            else if (C_BinX == 2 && C_BinY == 2)
            {
                // The full 2x2 frame is 718 by 525; with the effective-area option, CameraXSize/2
                // and CameraYSize/2 are 696 and 519.
                if (C_StartX !=0 || C_StartY!=0 || C_NumX != C_CameraXSize/2 || C_NumY != C_CameraYSize/2 )isSubFrame = true;
                if (isSubFrame == false)
                {
                    reg.LineSize = 718;
                    reg.VerticalSize = 525;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                }
                else
                {
                    reg.LineSize = 718;
                    reg.VerticalSize = (ushort)C_NumY;
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(525 - reg.VerticalSize - reg.SKIP_TOP);
                }

                reg.HBIN = 2;
                reg.VBIN = 2;
                P_Size = 0x6800;
                reg.TopSkipPix = 1280;
            }
            else if (C_BinX == 4 && C_BinY == 4)
            {

                // Integer division makes the full 4x4 size 359 by 262 (1050/4); the camera still
                // reads 718-pixel lines, which the conversion after the download halves.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize/4 || C_NumY != C_CameraYSize/4) isSubFrame = true;
                if (isSubFrame == false)
                {
                    reg.LineSize = 718;
                    reg.VerticalSize = 262;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                }
                else
                {
                    reg.LineSize = 718;
                    reg.VerticalSize = (ushort)C_NumY;
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(262 - reg.VerticalSize - reg.SKIP_TOP);
                }

                reg.HBIN = 2;
                reg.VBIN = 4;
                P_Size = 0x6800;
                reg.TopSkipPix = 0;
            }

            // The remaining fields are the same for every binning; only DownloadSpeed and CLAMP
            // come from the settings.
            reg.AMPVOLTAGE = 1;
            reg.DownloadSpeed = Common.C_ReadoutSpeed;
            reg.LiveVideo_BeginLine = 0;
            reg.AnitInterlace = 0;
            reg.MultiFieldBIN = 0;
            reg.TgateMode = 0;
            reg.ShortExposure = 0;
            reg.VSUB = 0;
            reg.TransferBIT = 0;
            reg.TopSkipNull = 30;
            reg.MechanicalShutterMode = 0;
            reg.DownloadCloseTEC = 0;
            reg.SDRAM_MAXSIZE = 100;
            reg.ClockADJ = 0;
            reg.ADCSEL = 0;
            reg.Trig = 0;
            if (C_Clamp) reg.CLAMP = 1; else reg.CLAMP = 0;
            reg.MotorHeating = 1;
            reg.WindowHeater = 1;

            // The registers must be sent before beginVideo starts the exposure; the register call
            // also fills Total_P[0] for the download.
            Dll.C_sendRegisterQHYCCDOld(reg, P_Size, Total_P, PatchNumber);
            Dll.beginVideo(reg.devname);

            // Both branches follow the same sequence; the second also drives the status window's
            // progress bars.
            if (!isShowProgressBar)
            {
                C_CameraState = CameraStates.cameraExposing;
                DateTime dt = DateTime.Now;
                long long_interval = 0;
                // Ticks are 100 ns, so dividing by 10000 gives milliseconds. The wait ends 3000 ms
                // before the set time and is skipped for 3000 ms or less. Example: 10000 ms waits
                // about 7000 ms before the download starts.
                if (reg.Exptime > 3000)
                {
                    while (long_interval < (reg.Exptime - 3000) && onForceStop == false)
                    {
                        Thread.Sleep(10);
                        long_interval = (DateTime.Now.Ticks - dt.Ticks) / 10000;
                    }
                }
                onForceStop = false;
                // The state passes through Reading straight to Download, so other threads rarely
                // see Reading.
                C_CameraState = CameraStates.cameraReading;

                C_CameraState = CameraStates.cameraDownload;
                threadDownload = new Thread(() => Download());
                threadDownload.Start();
                Posi[0] = 0;
                
                // Waits for the download thread to finish.
                while(threadDownload.IsAlive)
                {
                    Thread.Sleep(20);
                }

              
            }
            else
            {
                C_CameraState = CameraStates.cameraExposing;
                DateTime dt = DateTime.Now;
                long long_interval = 0;
                // A maximum of 1 lets the bar jump to full below for exposures of 3000 ms or less.
                FS.progressBarExpTime.Maximum = 1;
                FS.progressBarExpTime.Value = 0;

                if (reg.Exptime > 3000)
                {
                    if (reg.Exptime != 0) FS.progressBarExpTime.Maximum = (int)reg.Exptime;
                    while (long_interval < (reg.Exptime - 3000) && onForceStop == false)
                    {
                        Thread.Sleep(10);
                        FS.progressBarExpTime.Value = (int)long_interval;
                        long_interval = (DateTime.Now.Ticks - dt.Ticks) / 10000;
                    }
                }
                FS.progressBarExpTime.Value = FS.progressBarExpTime.Maximum;
                onForceStop = false;
                C_CameraState = CameraStates.cameraReading;

                C_CameraState = CameraStates.cameraDownload;
                threadDownload = new Thread(() => Download());
                threadDownload.Start();
                FS.progressBarDownload.Value = 0;
                // Total_P[0] was set by the register call, so the bar counts packets.
                if (Total_P[0] != 0) FS.progressBarDownload.Maximum = (int)Total_P[0];
                Posi[0] = 0;
                while(threadDownload.IsAlive)
                {
                    // Only values strictly between 0 and the maximum are shown; the bar is filled
                    // once the thread ends.
                    int temp=(int)Posi[0];
                    if (temp > 0 && temp < FS.progressBarDownload.Maximum)
                        FS.progressBarDownload.Value = temp;
                    Thread.Sleep(10);
                }
                FS.progressBarDownload.Value = FS.progressBarDownload.Maximum;
            }
            // 4x4 is read as 2x2; the horizontal pairs are merged in place once the download is done.
            if (C_BinY == 4) Dll.C_ConvertQHY8DataBIN22(ImgData, 359, reg.VerticalSize, 0);
            // ImageReady is set before Idle, so a new StartExposure cannot clear it first.
            C_ImageReady = true;
            C_CameraState = CameraStates.cameraIdle;

        }



        /// <summary>
        /// Acts only while exposing: the flag ends Exposure's wait early and the native stop is
        /// sent; Exposure then still downloads, so an image is produced.
        /// </summary>
        public void StopExposure()
        {            
            if (C_CameraState == CameraStates.cameraExposing)
            {
                onForceStop = true;
                Dll.sendForceStop(DevName);
            }

        }




        /// <summary>
        /// Acts only while exposing: sends the native abort, aborts the worker thread and sets
        /// Idle. C_ImageReady stays false, so the image getters throw instead of waiting.
        /// </summary>
        public void AbortExposure()
        {

            if (C_CameraState == CameraStates.cameraExposing)
            {
                Dll.sendAbortCapture(DevName);
                thread.Abort();
                C_CameraState = CameraStates.cameraIdle;
            }
        }


    }
}
