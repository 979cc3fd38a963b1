/*
 * Lists ten advanced setting keys, numbered from zero in declared order.
 */
namespace TwoFactor.Admin
{
    enum AdvancedSettingKey
    {
        ValidityBeforeFirstSession,
        ValidityAfterFirstSession,
        Issuer,
        Discrepency,
        Digits,
        TwilioMessageTemplate,
        Period,
        Threashold,
        DisplayDomainApp,
        AllowNotConfiguredUsers,
    }
}
