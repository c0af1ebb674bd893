/*
 * Which callback, if any, the sample grabber delivers frames through.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleTix
{
    public enum CallbackModes
    {
        None,
        SampleCB,
        BufferCB
    }
}
