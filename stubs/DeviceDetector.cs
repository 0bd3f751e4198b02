// Stand-in for DeviceDetector.NET (DeviceDetectorNET), an outside library that no package registry serves:
// the device facts the app reads, taken from the user-agent string it is given.
using System.Text.RegularExpressions;

namespace DeviceDetectorNET
{
    public class DeviceDetector
    {
        readonly string _userAgent;

        public DeviceDetector(string userAgent) => _userAgent = userAgent ?? string.Empty;

        bool Has(string pattern) => Regex.IsMatch(_userAgent, pattern, RegexOptions.IgnoreCase);

        public bool IsDesktop() => Has(@"Windows NT|Macintosh|X11|CrOS") && !Has("Mobile|Tablet|Android");

        public string GetDeviceName()
            => Has("iPad|Tablet") ? "tablet" : Has("Mobile|iPhone|Android") ? "smartphone" : IsDesktop() ? "desktop" : string.Empty;

        public string GetBrand()
            => Has("iPhone|iPad|Macintosh") ? "Apple" : Has(@"SM-|Samsung") ? "Samsung" : Has("Pixel") ? "Google" : string.Empty;

        /// <summary>The model: the token before " Build/" on Android, else iPhone or iPad.</summary>
        public string GetModel()
        {
            var android = Regex.Match(_userAgent, @";\s*([^;()]+?)\s+Build/");
            if (android.Success) return android.Groups[1].Value;
            return Regex.Match(_userAgent, "iPhone|iPad").Value;
        }
    }
}
