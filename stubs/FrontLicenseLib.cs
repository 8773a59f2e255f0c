// STAND-IN for the maker's licence checker (FrontLicenseLib), which cannot be had here.
// It checks nothing and always refuses: every code is answered -1, "licence code not correct".
// There is no key that passes it.

namespace FrontCenterObjectLib
{
    public static class FrontLicenseLib
    {
        /// <summary>
        /// Product code of the shop licence, passed to CheckLicenseSoftware.
        /// </summary>
        public static string szProductCodeShopLicense = "ShopLicense";

        /// <summary>
        /// 1 would mean licensed; this stand-in always answers -1.
        /// </summary>
        public static int CheckLicenseSoftware(string szLicenseCode, string szDeviceCode, string szRegisterCode, string szProductCode)
        {
            return -1;
        }
    }
}
