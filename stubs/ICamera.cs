// Stand-in for the ASCOM Platform's ASCOM.Interface assembly, which this machine cannot have:
// the camera interface through which a client drives the driver, and the enums it uses, declared
// from the members that the driver implements.
namespace ASCOM.Interface
{
    public enum CameraStates
    {
        cameraIdle,
        cameraWaiting,
        cameraExposing,
        cameraReading,
        cameraDownload,
        cameraError
    }

    public enum GuideDirections
    {
        guideNorth,
        guideSouth,
        guideEast,
        guideWest
    }

    public interface ICamera
    {
        short BinX { get; set; }
        short BinY { get; set; }
        double CCDTemperature { get; }
        CameraStates CameraState { get; }
        int CameraXSize { get; }
        int CameraYSize { get; }
        bool CanAbortExposure { get; }
        bool CanAsymmetricBin { get; }
        bool CanGetCoolerPower { get; }
        bool CanPulseGuide { get; }
        bool CanSetCCDTemperature { get; }
        bool CanStopExposure { get; }
        bool Connected { get; set; }
        bool CoolerOn { get; set; }
        double CoolerPower { get; set; }
        string Description { get; }
        double ElectronsPerADU { get; }
        double FullWellCapacity { get; }
        bool HasShutter { get; }
        double HeatSinkTemperature { get; }
        object ImageArray { get; }
        object ImageArrayVariant { get; }
        bool ImageReady { get; }
        bool IsPulseGuiding { get; }
        string LastError { get; }
        double LastExposureDuration { get; }
        string LastExposureStartTime { get; }
        int MaxADU { get; }
        short MaxBinX { get; }
        short MaxBinY { get; }
        int NumX { get; set; }
        int NumY { get; set; }
        double PixelSizeX { get; }
        double PixelSizeY { get; }
        double SetCCDTemperature { get; set; }
        int StartX { get; set; }
        int StartY { get; set; }
        void AbortExposure();
        void PulseGuide(GuideDirections Direction, int Duration);
        void SetupDialog();
        void StartExposure(double Duration, bool Light);
        void StopExposure();
    }
}
