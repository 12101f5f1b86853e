namespace Agilent.Dalvinor.MfgTools.PsgUtils
{
    public class LicenseKeyNotObfuscated
    {
        /// <summary>
        /// Passed to LicenseHash.InitLicenseKey, so it must pass the ToAuthKey length check.
        /// </summary>
        public static string LicenseKey
        {
            get
            {
                string encodedLicenseKey = "LICENSE_KEY_PLACEHOLDER";
                return encodedLicenseKey;
            }
        }
    }
}
