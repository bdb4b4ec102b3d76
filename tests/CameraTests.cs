using System;
using ASCOM.Helper;
using ASCOM.VELBELOR;
using Xunit;

namespace ASCOM.VELBELOR.Tests
{
    public class CameraTests
    {
        const string DriverID = "ASCOM.VELBELOR.Camera";

        static Profile CameraProfile()
        {
            Profile P = new Profile();
            P.DeviceTypeV = "Camera";
            return P;
        }

        [Fact]
        public void RegisterStoresTheDriverAndUnregisterRemovesIt()
        {
            Camera.RegisterASCOM(typeof(Camera));
            Assert.Equal("VELBELOR-ValtaNor", CameraProfile().GetValue(DriverID, ""));

            Camera.UnregisterASCOM(typeof(Camera));
            Assert.Equal("", CameraProfile().GetValue(DriverID, ""));
        }
    }
}
