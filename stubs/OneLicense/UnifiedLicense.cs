// Stand-in for the licensing library of namespace OneLicense and its licence server, which
// cannot be had here. The server always refuses: no licence is ever valid and there is no key.
namespace OneLicense
{
    public class UnifiedLicense
    {
        public static UnifiedLicense Current { get; private set; } = new UnifiedLicense();

        public static void Refresh(string product, bool refreshAllProducts)
        {
            Current = new UnifiedLicense();
        }

        public bool GetLicenseIsCurrentlyValid()
        {
            return false;
        }

        public bool GetLicenseIsCurrentlyValid(string product)
        {
            return false;
        }
    }
}
