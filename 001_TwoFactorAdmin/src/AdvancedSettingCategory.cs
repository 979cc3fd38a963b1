/*
 * Enumerates two advanced setting categories: product and security.
 */
namespace TwoFactor.Admin
{
    enum AdvancedSettingCategory
    {
        Product,
        Security
    }
}
