/*
 * Time units for positions, numbered 0 to 5 in declared order.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DraleTix
{
    public enum TimeFormat
    {
        None,
        Frame,
        Sample,
        Field,
        Byte,
        MediaTime
    }
}
