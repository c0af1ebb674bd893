/*
 * Binning steps, each member's value being its factor; Disable is 1.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleTix
{
    public enum BinningFactor
    {
        x16 = 16,
        x8 = 8,
        x4 = 4,
        x2 = 2,
        Disable = 1
    }
}
