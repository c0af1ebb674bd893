using System.Diagnostics.CodeAnalysis;

namespace DraleTix
{
    /// <summary>
    /// White balance modes: off, a single adjustment, or continuous.
    /// </summary>
    public enum WhiteBalanceModes
    {
        Off,
        Once,
        Continous
    }
}
