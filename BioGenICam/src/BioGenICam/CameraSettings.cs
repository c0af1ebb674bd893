/*
 * Holds one camera's identity, area of interest and exposure, and moves them to and from two
 * forms. The XML form is a GenICameraSettings element with Model, SerialNumber, AOI and Exposure
 * children, written by Save(XmlWriter) and read back by CreateFrom(XmlReader). The binary form
 * writes the same values in a fixed order, which CreateFrom(BinaryReader) must read in that same
 * order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using DraleTix;

namespace BioGenICam
{
    /// <summary>
    /// One camera's own settings: its area of interest and its exposure. The options shared by
    /// the group stay in CameraSettingsList.
    /// </summary>
    public class CameraSettings
    {
        /// <summary>
        /// Both Save methods read Model and SerialNumber from this, so it must be set before
        /// saving.
        /// </summary>
        public CameraInfo cameraInfo;
        public Rectangle AOI;
        public float Exposure;

        public static string XmlElm_GenICameraSettings = "GenICameraSettings";
        private static string XmlElm_Model = "Model";
        private static string XmlElm_SerialNumber = "SerialNumber";
        private static string XmlElm_AOI = "AOI";
        private static string XmlElm_Exposure = "Exposure";

        public CameraSettings(CameraInfo cameraInfo)
        {
            this.cameraInfo = cameraInfo;
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElm_GenICameraSettings);
            Utilities.WriteElement(writer, XmlElm_Model, cameraInfo.Model.ToString());
            Utilities.WriteElement(writer, XmlElm_SerialNumber, cameraInfo.SerialNumber);
            Utilities.WriteElement(writer, XmlElm_AOI, AOI);
            Utilities.WriteElement(writer, XmlElm_Exposure, Exposure);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the GenICameraSettings element the reader stands on, and leaves the reader past
        /// it; unknown children are skipped. Null when the camera is not identified.
        /// </summary>
        public static CameraSettings CreateFrom(XmlReader reader)
        {
            // Stays unknown only when no Model child is present; if Enum.TryParse fails, it sets
            // model to the enum's zero value instead.
            CameraModels model = CameraModels.unknown;
            string serial = null;
            CameraSettings settings = new CameraSettings(null);
            string endElm = reader.Name;

            // An empty element has no children and no end tag, so the loop below would never find
            // its end; one Read moves past it, and with no serial there is nothing to return.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return null;
            }
            reader.Read();
            while (!((XmlNodeType.EndElement == reader.NodeType) && reader.Name.Equals(endElm)))
            {
                // Whitespace, text and comments are passed one node at a time;
                // ReadElementContentAsString and ReadElementContentAsFloat consume the whole child
                // and already leave the reader on the next node.
                if (XmlNodeType.Element != reader.NodeType)
                    reader.Read();
                else if (reader.Name.Equals(XmlElm_Model))
                    Enum.TryParse(reader.ReadElementContentAsString(), out model);
                else if (reader.Name.Equals(XmlElm_SerialNumber))
                    serial = reader.ReadElementContentAsString();
                else if (reader.Name.Equals(XmlElm_AOI))
                    settings.AOI = Utilities.ReadElementRectangle(reader);
                else if (reader.Name.Equals(XmlElm_Exposure))
                    settings.Exposure = reader.ReadElementContentAsFloat();
                else
                    Utilities.SkipElement(reader);
            }
            // Steps past the closing tag, so the caller continues from the following node.
            reader.Read();
            // Only a missing serial rejects the entry: a serial without a Model child still gives
            // settings whose model is unknown.
            if (serial == null)
                return null;
            settings.cameraInfo = new CameraInfo(model, serial);
            return settings;
        }

        /// <summary>
        /// BinaryWriter.Write(string) writes a length prefix before the text and throws on a null
        /// serial.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write((int)cameraInfo.Model);
            writer.Write(cameraInfo.SerialNumber);
            writer.Write(AOI.X);
            writer.Write(AOI.Y);
            writer.Write(AOI.Width);
            writer.Write(AOI.Height);
            writer.Write(Exposure);
        }

        /// <summary>
        /// Reads what Save(BinaryWriter) wrote; version 1 is the only layout so far.
        /// </summary>
        public static CameraSettings CreateFrom(BinaryReader reader, int version)
        {
            CameraSettings settings = new CameraSettings(new CameraInfo((CameraModels)reader.ReadInt32(), reader.ReadString()));
            settings.AOI = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            settings.Exposure = reader.ReadSingle();
            return settings;
        }
    }
}
