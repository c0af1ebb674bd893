/*
 * Automatic gain states: Off is 0, Once 1, Continous 2.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleTix
{
    public enum GainAutoModes
    {
        Off,
        Once,
        Continous
    }
}
