/*
 * Automatic exposure modes; Off is 0, the metering modes follow from 1.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleTix
{
    public enum ExposureAutoModes
    {
        Off,
        AG_PM_NONE,
        AG_PM_SENS_CENTER_WEIGHTED,
        AG_PM_SENS_CENTER_SPOT,
        AG_PM_SENS_PORTRAIT,
        AG_PM_SENS_LANDSCAPE
    }
}
