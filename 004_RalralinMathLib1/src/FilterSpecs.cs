using System;
using System.Xml;
using Sy = global::System;
using Sd = global::System.Diagnostics;
using Sr = global::System.Runtime;
using SpCo = global::System.Runtime.CompilerServices;
using SpIo = global::System.Runtime.InteropServices;
using SpS = global::System.Security;

namespace Ralralin.MathLib1 {
    // Filter type to be constructed
    // =============================

    public struct FilterSpecs {
        public MkFilterType filterType;
        public MkFilterMode passMode;
        public FilterWindowMode windowingMode;
        public int order;
        public double sampleRate;
        public double corner1;
        public double corner2;
        public double extraZero;
        public double chebrip;
        public double beta;
        public bool UseMatchedZTransform;
        /// <summary>
        /// A compile-time constant: callers that use it as a default argument keep the value they
        /// were built with, even if this constant changes later.
        /// </summary>
        public const double defBeta = 3.0d;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public FilterSpecs(MkFilterType filterType, MkFilterMode passMode, int order, double corner1, double corner2 = 500.0d, double sampleRate = 2000.0d, double chebrip = -10.0d) : this() { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public FilterSpecs(MkFilterType filterType, MkFilterMode passMode, FilterWindowMode windowingMode, int order, double corner1, double corner2 = 500.0d, double beta = defBeta, double sampleRate = 2000.0d) : this() { }

        // Serialization support

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public void LoadFrom(XmlReader reader) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public void PutTo(XmlWriter writer) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void SkipElement(XmlReader reader) { }

        /// <summary>
        /// The result is returned as object, so callers must cast it to enumType themselves.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static object ReadElementEnum(XmlReader reader, Type enumType, object defaultValue) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void WriteElement(XmlWriter writer, string elementName, string value) { }

        /// <summary>
        /// Overloads for string, int and double values write the same element name with different
        /// value types.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void WriteElement(XmlWriter writer, string elementName, int value) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void WriteElement(XmlWriter writer, string elementName, double value) { }
        /// <summary>
        /// A compile-time constant: renaming it changes the name used for the container element.
        /// </summary>
        public const string XmlElem_Filter = "Filter"; // container element name
    }
}
