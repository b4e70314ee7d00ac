using System;

namespace iep_app.Utils
{
    /// <summary>
    /// Base addresses of the servers the program calls. A setting (environment variable) points
    /// each one elsewhere, e.g. at a server on this machine; without it the address stays the one
    /// the program always called.
    /// </summary>
    static class ServerAddress
    {
        public static string Zone => Get("IEP_ZONE_SERVER", "https://zone-manager.example");
        public static string Telemetry => Get("IEP_TELEMETRY_SERVER", "https://telemetry.example");

        private static string Get(string setting, string default_address)
        {
            string address = Environment.GetEnvironmentVariable(setting);
            return string.IsNullOrEmpty(address) ? default_address : address.TrimEnd('/');
        }
    }
}
