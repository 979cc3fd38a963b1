/*
 * Declares an enum with three states: disabled, enabled, or too many groups.
 */
namespace TwoFactor.Common
{
    internal enum EnabledStatus
    {
        Disabled,
        Enabled,
        TooManyGroups
    }
}
