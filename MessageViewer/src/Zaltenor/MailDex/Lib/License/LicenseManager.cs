namespace Zaltenor.MailDex.Lib.License
{
    /// <summary>The licence of the mail-reading library, as the program sets it at start.</summary>
    public static class LicenseManager
    {
        public static LicenseInfo LicenseInfo { get; set; }
    }

    public class LicenseInfo
    {
        public string LicenseKey { get; set; }
    }
}
