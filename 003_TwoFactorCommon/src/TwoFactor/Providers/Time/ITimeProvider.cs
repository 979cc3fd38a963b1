/*
 * One-method contract returning a DateTime; each implementation chooses its clock.
 */
using System;

namespace TwoFactor.Common.TwoFactor.Providers.Time
{
    public interface ITimeProvider
    {
        DateTime GetTime();
    }
}
