// Stand-in for the ASCOM Platform's ASCOM.Helper profile store, which this machine cannot have:
// named string values per device type and driver id, kept in the current user's registry under
// Software\ASCOM\<device type> Drivers\<driver id> (Mono keeps that registry in files).
using Microsoft.Win32;

namespace ASCOM.Helper
{
    public class Profile
    {
        public string DeviceTypeV { get; set; }

        private string KeyName(string DriverID)
        {
            return @"Software\ASCOM\" + DeviceTypeV + @" Drivers\" + DriverID;
        }

        /// <summary>
        /// Stores the description as the driver's default value.
        /// </summary>
        public void Register(string DriverID, string Description)
        {
            WriteValue(DriverID, "", Description);
        }

        public void Unregister(string DriverID)
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyName(DriverID), false);
        }

        /// <summary>
        /// Returns "" for a name that was never written.
        /// </summary>
        public string GetValue(string DriverID, string Name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName(DriverID)))
            {
                return key == null ? "" : (string)key.GetValue(Name, "");
            }
        }

        public void WriteValue(string DriverID, string Name, string Value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName(DriverID)))
            {
                key.SetValue(Name, Value);
            }
        }
    }

    /// <summary>
    /// The same store under the name that COM registration creates.
    /// </summary>
    public class ProfileClass : Profile
    {
    }
}
