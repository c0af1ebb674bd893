/*
 * Holds every setting a filter design reads, for both CMkFilter and FIRfilter, and saves it to or
 * restores it from an XML element. The first constructor suits the pole-based designs, with a
 * Chebyshev ripple and a rectangular window; the second suits windowed designs, with a window and
 * a Kaiser beta. PutTo writes one child element per field inside a Filter element, and LoadFrom
 * reads the same names back; being a struct method, LoadFrom changes only the variable it is
 * called on.
 */
using System;
using System.Xml;

namespace Ralralin.MathLib1 {
    // Filter type to be constructed
    // =============================

    public struct FilterSpecs {
        public MkFilterType filterType;
        public MkFilterMode passMode;
        public FilterWindowMode windowingMode;
        /// <summary>
        /// Prototype order for CMkFilter, or the number of taps minus one for FIRfilter.
        /// </summary>
        public int order;
        /// <summary>
        /// In the same unit as the corners; both designs divide the corners by it.
        /// </summary>
        public double sampleRate;
        public double corner1;
        public double corner2;
        public double extraZero;
        /// <summary>
        /// Chebyshev ripple in dB; CMkFilter accepts only a negative value.
        /// </summary>
        public double chebrip;
        /// <summary>
        /// Kaiser window parameter, read by FIRfilter only for that window.
        /// </summary>
        public double beta;
        /// <summary>
        /// True selects the matched z-transform on raw corners, false the bilinear transform with
        /// prewarped corners.
        /// </summary>
        public bool UseMatchedZTransform;
        public const double defBeta = 3.0d;

        /// <summary>
        /// this() zeroes every field first, so extraZero starts at 0 and UseMatchedZTransform at
        /// false.
        /// </summary>
        public FilterSpecs(MkFilterType filterType, MkFilterMode passMode, int order, double corner1, double corner2 = 500.0d, double sampleRate = 2000.0d, double chebrip = -10.0d) : this() {
            this.filterType = filterType;
            this.passMode = passMode;
            this.order = order;
            this.corner1 = corner1;
            this.corner2 = corner2;
            this.sampleRate = sampleRate;
            this.chebrip = chebrip;
            windowingMode = FilterWindowMode.Rectangular;
            beta = defBeta;
        }

        /// <summary>
        /// chebrip, extraZero and UseMatchedZTransform keep the zero values set by this().
        /// </summary>
        public FilterSpecs(MkFilterType filterType, MkFilterMode passMode, FilterWindowMode windowingMode, int order, double corner1, double corner2 = 500.0d, double beta = defBeta, double sampleRate = 2000.0d) : this() {
            this.filterType = filterType;
            this.passMode = passMode;
            this.windowingMode = windowingMode;
            this.order = order;
            this.corner1 = corner1;
            this.corner2 = corner2;
            this.beta = beta;
            this.sampleRate = sampleRate;
        }

        // Serialization support

        public void LoadFrom(XmlReader reader) {
            // The reader stands on the XmlElem_Filter element; it is left past its end tag
            string endElm = reader.Name;
            // An empty element has no children, so every field keeps its current value.
            if (reader.IsEmptyElement) { reader.Read(); return; }
            reader.Read();
            // Fields whose elements are absent keep their current values; the EOF test ends the
            // loop on a truncated document.
            while (!((XmlNodeType.EndElement == reader.NodeType) && reader.Name.Equals(endElm)) && !reader.EOF) {
                // Whitespace, comments and other non-element nodes are stepped over.
                if (XmlNodeType.Element != reader.NodeType) { reader.Read(); continue; }
                switch (reader.Name) {
                    // The ReadElementContentAs calls move the reader past the element, so no Read
                    // follows a case; text that does not parse raises an exception.
                    case "filterType": filterType = (MkFilterType)ReadElementEnum(reader, typeof(MkFilterType), MkFilterType.kNoFilter); break;
                    case "passMode": passMode = (MkFilterMode)ReadElementEnum(reader, typeof(MkFilterMode), MkFilterMode.kLowPass); break;
                    case "windowingMode": windowingMode = (FilterWindowMode)ReadElementEnum(reader, typeof(FilterWindowMode), FilterWindowMode.Rectangular); break;
                    case "order": order = reader.ReadElementContentAsInt(); break;
                    case "sampleRate": sampleRate = reader.ReadElementContentAsDouble(); break;
                    case "corner1": corner1 = reader.ReadElementContentAsDouble(); break;
                    case "corner2": corner2 = reader.ReadElementContentAsDouble(); break;
                    case "extraZero": extraZero = reader.ReadElementContentAsDouble(); break;
                    case "chebrip": chebrip = reader.ReadElementContentAsDouble(); break;
                    case "beta": beta = reader.ReadElementContentAsDouble(); break;
                    case "UseMatchedZTransform": UseMatchedZTransform = reader.ReadElementContentAsBoolean(); break;
                    // Unknown children are skipped whole, so extra elements do not stop loading.
                    default: SkipElement(reader); break;
                }
            }
            // Steps past the container's closing tag.
            reader.Read();
        }

        public void PutTo(XmlWriter writer) {
            // The container name is fixed here, while LoadFrom accepts whatever element the reader
            // stands on.
            writer.WriteStartElement(XmlElem_Filter);
            WriteElement(writer, "filterType", filterType.ToString());
            WriteElement(writer, "passMode", passMode.ToString());
            WriteElement(writer, "windowingMode", windowingMode.ToString());
            WriteElement(writer, "order", order);
            WriteElement(writer, "sampleRate", sampleRate);
            WriteElement(writer, "corner1", corner1);
            WriteElement(writer, "corner2", corner2);
            WriteElement(writer, "extraZero", extraZero);
            WriteElement(writer, "chebrip", chebrip);
            WriteElement(writer, "beta", beta);
            // Enum names and these lower-case words are the forms LoadFrom reads back.
            WriteElement(writer, "UseMatchedZTransform", UseMatchedZTransform ? "true" : "false");
            writer.WriteEndElement();
        }

        public static void SkipElement(XmlReader reader) {
            // Moves past the current element and all its children
            reader.Skip();
        }

        public static object ReadElementEnum(XmlReader reader, Type enumType, object defaultValue) {
            string name = reader.ReadElementContentAsString().Trim();
            // Enum.IsDefined with a string matches member names exactly, case included, so a
            // misspelt or numeric value yields defaultValue instead of throwing.
            return Enum.IsDefined(enumType, name) ? Enum.Parse(enumType, name) : defaultValue;
        }

        public static void WriteElement(XmlWriter writer, string elementName, string value) {
            writer.WriteStartElement(elementName);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        public static void WriteElement(XmlWriter writer, string elementName, int value) {
            writer.WriteStartElement(elementName);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        public static void WriteElement(XmlWriter writer, string elementName, double value) {
            writer.WriteStartElement(elementName);
            // WriteValue writes the double in invariant XML form, which ReadElementContentAsDouble
            // reads back.
            writer.WriteValue(value);
            writer.WriteEndElement();
        }
        public const string XmlElem_Filter = "Filter"; // container element name
    }
}
