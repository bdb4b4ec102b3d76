namespace ASCOM.VELBELOR
{
    /// <summary>
    /// Settings shared by the driver, its setup dialog and the fast-setting window. Connected and
    /// SetupDialog load them from the profile, Exposure sends them to the camera.
    /// </summary>
    public static class Common
    {
        public static byte C_Gain = 0;
        public static byte C_Offset = 0;
        public static byte C_ReadoutSpeed = 0;
        /// <summary>
        /// Set by the fast-setting window; CCDTemperature then stores the settings and clears it.
        /// </summary>
        public static bool FastSettingChanged = false;
    }
}
