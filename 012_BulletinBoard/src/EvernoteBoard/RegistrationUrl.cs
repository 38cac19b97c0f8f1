/*
 * Works out the registration and introduction page URLs, first from registry values read through
 * RegistryHelper and otherwise from the machine's WMI OEM string. Initialize must run before the
 * two properties are read; until then they are null. On the fallback path, the sixth character of
 * the OEM string picks a region code, and that code fills both URL formats. The results are
 * written back, so later runs read them directly.
 */
using System;
using System.Linq;
using System.Management;

namespace BulletinBoard.EvernoteBoard
{
    class RegistrationUrl
    {
        private const string REG_OEM_STRING = "OEMString";
        private const string REG_REGISTRATION_URL = "RegistrationUrl";
        private const string REG_INTRODUCTION_URL = "IntroductionUrl";

        private const string REGISTRATION_URL_FORMAT = "https://www.evernote.com/Registration.action?code={0}";
        private const string INTRODUCTION_URL_FORMAT = "http://go.evernote.com/solvimex?code={0}";

        public string RegistrationPageUrl { get; private set; }
        public string IntroductionPageUrl { get; private set; }

        public void Initialize()
        {
            RegistrationPageUrl = RegistryHelper.ReadCullentUserBulletinBoardString(REG_REGISTRATION_URL, null);
            IntroductionPageUrl = RegistryHelper.ReadCullentUserBulletinBoardString(REG_INTRODUCTION_URL, null);

            // Both URLs are rebuilt together if either stored value is null or empty, so the pair
            // always comes from one code.
            if (string.IsNullOrEmpty(RegistrationPageUrl) || string.IsNullOrEmpty(IntroductionPageUrl))
            {
                InitializeFromWmi();
            }
        }

        private void InitializeFromWmi()
        {
            string region = "";
            string oemString = "";
            try
            {
                oemString = ReadWmiOEMString();

                RegistryHelper.WritedBulletinBoardValue(REG_OEM_STRING, oemString);

                // Takes the character at index 5. A string shorter than six characters, a null
                // string, or any failure earlier in this block is logged in the catch and leaves
                // region empty.
                region = oemString.Substring(5, 1);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            // This runs even after a failure, so both properties are still set and stored, using
            // the default code when the region is empty.
            string code = CodeFromRegion(region);

            MyDebug.WriteLine("Region [{0}] Code [{1}] OEM String [{2}]", region, code, oemString);

            RegistrationPageUrl = string.Format(REGISTRATION_URL_FORMAT, code);
            IntroductionPageUrl = string.Format(INTRODUCTION_URL_FORMAT, code);

            RegistryHelper.WritedBulletinBoardValue(REG_REGISTRATION_URL, RegistrationPageUrl);
            RegistryHelper.WritedBulletinBoardValue(REG_INTRODUCTION_URL, IntroductionPageUrl);
        }

        private string CodeFromRegion(string region)
        {
            // ToUpper makes the match case-insensitive. Any letter not listed, including the empty
            // region, falls through to the default code below.
            switch (region.ToUpper())
            {
                case "U":    // US (Asia ex JP/Korea/China)
                    return "gardavan-us";
                case "E":    // EU
                    return "gardavan-eu";
                case "N":    // Japan (New)
                    return "gardavan-jp";
                case "Z":    // Japan (Old)
                    return "gardavan-jp";
                case "Q":    // China
                    return "gardavan-cn";
                case "A":    // ANZ (Australia, New Zealand)
                    return "gardavan-anz";
                case "L":    // SI (Singapore)
                    return "gardavan-si";
                case "G":    // IN (India)
                    return "gardavan-in";
                case "K":    // KR (Korea)
                    return "gardavan-ko";
                case "T":    // TW (Taiwan)
                    return "gardavan-hktw";
                case "H":    // HK (Hong Kong)
                    return "gardavan-hktw";
                case "C":    // CD (Canada)
                    return "gardavan-cnd";
            }
            return "gardavan-intl";
        }

        /// <summary>
        /// WMIからOEMStringを取得する
        /// </summary>
        private string ReadWmiOEMString()
        {
            ManagementClass compSys = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection col = compSys.GetInstances();
            string oemString = null;

            // Each instance overwrites oemString, so the first entry of the last instance's array
            // is returned, or null when there are no instances. A null OEMStringArray throws here,
            // and the exception reaches the caller's catch.
            foreach (ManagementObject mo in col)
            {
                string[] array = (string[])mo["OEMStringArray"];
                oemString = array[0];
            }

            MyDebug.WriteLine("Read OEMString from WMI [{0}]", oemString);

            RegistryHelper.WritedBulletinBoardValue(REG_OEM_STRING, oemString);

            return oemString;
        }
    }
}
