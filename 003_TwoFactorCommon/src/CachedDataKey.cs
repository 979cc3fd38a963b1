/*
 * Key names used in CacheManager's dictionary and therefore in its cache file.
 */
namespace TwoFactor.Common
{
	internal class CachedDataKey
	{
        internal const string IsLicenseValid = "IsLicenseValid";
        internal const string ExpirationDate = "ExpirationDate";
        internal const string IsRemoteWorkLicenseValid = "IsRemoteWorkLicenseValid";
    }
}
