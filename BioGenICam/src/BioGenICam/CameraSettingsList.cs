/*
 * Holds the per-camera settings records together with settings shared by the whole camera group
 * (frame rate, trigger options, master camera index, compressor type), and stores them either as
 * XML or as a binary stream. Each format has a writer and a reader that walk the same fields in
 * the same order, with the camera records placed after the shared fields. The file-level writers
 * write a temporary file that replaces the target only once writing completes. File-level readers
 * and writers catch failures instead of throwing them.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using DraleTix;

namespace BioGenICam
{
    public class CameraSettingsList : List<CameraSettings>
    {
        /// <summary>
        /// Returns the index of the first record whose cameraInfo equals the argument, using
        /// CameraInfo.Equals, or -1 for a null argument or no match.
        /// </summary>
        public virtual int FindMatch (
            CameraInfo cameraInfo)
        {
            int   index;

            if (cameraInfo == null)
                return -1;

            for (index = 0; index < Count; index ++)
            {
                if (this[index].cameraInfo.Equals (cameraInfo))
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Swaps the positions of two records identified by their CameraInfo and returns false,
        /// leaving the list unchanged, if either one is not found. Passing the same info twice
        /// swaps an element with itself and still returns true.
        /// </summary>
        public virtual bool Exchange (
            CameraInfo cameraInfo1,
            CameraInfo cameraInfo2)
        {
            int             idx1;
            int             idx2;

            idx1 = FindMatch (cameraInfo1);
            idx2 = FindMatch (cameraInfo2);
            if ((idx1 >= 0) && (idx2 >= 0))
            {
                CameraSettings      tmp;

                tmp = this[idx1];
                this[idx1] = this[idx2];
                this[idx2] = tmp;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Scans the file for a GenICameraSettingsList element, builds the list from its children
        /// and skips any other top-level elements. Returns null if no such element is found.
        /// Exceptions are swallowed, so a failure after the element was reached returns the list as
        /// filled so far, and a second list element in the file replaces the first.
        /// </summary>
        public static CameraSettingsList CreateFromXml (string                        fileName,
                                                        CreateCameraSettingsFromDlg   createCameraSettingsFromDlg)
        {
            XmlReader                 reader;
            CameraSettingsList        settings;

            // Buffer for Element name
            string                    endElmStr = null;
            XmlReaderSettings         settings1;

            CameraSettings            cam = null;
            reader = null;
            settings = null;
            try
            {
                settings1 = new XmlReaderSettings();
                settings1.IgnoreComments = true;
                settings1.IgnoreWhitespace = true;
                reader = XmlReader.Create(fileName, settings1);
                while (reader.Read())
                {
                    if (XmlNodeType.Element == reader.NodeType &&
                        reader.Name.Equals(XmlElm_GenICameraSettingsList))
                    {
                        settings = new CameraSettingsList();

                        // The element name is kept so the inner loop stops at its matching end
                        // tag.
                        endElmStr = reader.Name;
                        // Steps past the start tag onto the first child.
                        reader.Read();
                        while (!((XmlNodeType.EndElement == reader.NodeType) &&
                                 reader.Name.Equals(endElmStr)))
                        {
                            // The typed reads consume the whole element and move past its end tag,
                            // and Skip jumps over unknown elements. Non-element nodes are passed
                            // over with Read.
                            if (XmlNodeType.Element == reader.NodeType)
                            {
                                if (reader.Name.Equals(XmlElm_FrameRate))
                                {
                                    reader.MoveToContent();
                                    settings.FrameRate = reader.ReadElementContentAsFloat();
                                }
                                else if (reader.Name.Equals(XmlElm_ExternalTrigger))
                                {
                                    reader.MoveToContent();
                                    settings.ExternalTrigger = reader.ReadElementContentAsBoolean();
                                }
                                else if (reader.Name.Equals(XmlElm_EdgeMode))
                                {
                                    reader.MoveToContent();
                                    // Enums are stored as their integer values, matching
                                    // Save(XmlWriter).
                                    settings.EdgeMode = (TriggerActivations)reader.ReadElementContentAsInt();
                                }
                                else if (reader.Name.Equals(XmlElm_MasterCameraIdx))
                                {
                                    reader.MoveToContent();
                                    settings.MasterCameraIdx = reader.ReadElementContentAsInt();
                                }
                                else if (reader.Name.Equals(XmlElm_UseExternTrigger4Live))
                                {
                                    reader.MoveToContent();
                                    settings.UseExternTrigger4Live = reader.ReadElementContentAsBoolean();
                                }
                                else if (reader.Name.Equals(XmlElm_UseBaslerColorConverter))
                                {
                                    reader.MoveToContent();
                                    settings.UseBaslerColorConverter = reader.ReadElementContentAsBoolean();
                                }
                                else if (reader.Name.Equals(XmlElm_RTCompressorType))
                                {
                                    reader.MoveToContent();
                                    settings.RTCompressorType = (BayerCompressors)reader.ReadElementContentAsInt();
                                }
                                else if (reader.Name.Equals(CameraSettings.XmlElm_GenICameraSettings))
                                {
                                    // A caller-supplied factory takes precedence over
                                    // CameraSettings.CreateFrom. Either one receives the reader
                                    // positioned on the camera element, and a null result is
                                    // dropped instead of added.
                                    if (createCameraSettingsFromDlg != null)
                                        cam = createCameraSettingsFromDlg(reader);
                                    else
                                        cam = CameraSettings.CreateFrom(reader);
                                    if (cam != null)
                                        settings.Add(cam);
                                }
                                else
                                    reader.Skip();
                            }
                            else
                                reader.Read();
                        }
                    }
                    else if (XmlNodeType.Element == reader.NodeType)
                        Utilities.SkipElement(reader);
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return settings;
        }

        public static CameraSettingsList CreateFromXml (string fileName)
        {
            return CameraSettingsList.CreateFromXml(fileName, null);
        }

        public void SaveXml (string fileName)
        {
            XmlWriter         writer = null;
            string            fileTmpName;

            // Writes to fileName + ".tmp" first and only then deletes the old file and moves the
            // temporary one into place, so an error while writing leaves the previous file intact.
            // On error, the writer is closed, the temporary file is deleted and the exception is
            // swallowed, so the caller gets no sign of failure.
            fileTmpName = fileName + ".tmp";
            try
            {
                if (File.Exists(fileTmpName))
                    File.Delete(fileTmpName);

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                writer = XmlWriter.Create (fileTmpName, settings);
                
                this.Save (writer);
                writer.Flush();
                writer.Close();
                // Clearing the reference keeps the finally block from closing the writer a second
                // time.
                writer = null;

                if (File.Exists(fileName))
                    File.Delete(fileName);
                File.Move(fileTmpName, fileName);
            }
            catch (Exception )
            {
                if (writer != null)
                    writer.Close();
                if (File.Exists (fileTmpName))
                    File.Delete (fileTmpName);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// The binary layout is, in order: version int32, FrameRate float, ExternalTrigger bool,
        /// EdgeMode int32, MasterCameraIdx int32, UseExternTrigger4Live bool,
        /// UseBaslerColorConverter bool, RTCompressorType int32, record count int32, then each
        /// record. ReadFrom reads in exactly this order, so a field added here must be added there
        /// at the same position. Exceptions reach the caller.
        /// </summary>
        public void Save (BinaryWriter writer)
        {
            int    i;

            Exception         ex = null;
            try
            {
                writer.Write(kSettingsVersion);
                writer.Write(FrameRate);
                writer.Write(ExternalTrigger);
                writer.Write((int)EdgeMode);
                writer.Write(MasterCameraIdx);
                writer.Write(UseExternTrigger4Live);
                writer.Write(UseBaslerColorConverter);
                writer.Write((int)RTCompressorType);
                // For example, with two cameras the count 2 is followed by two records written by
                // CameraSettings.Save.
                writer.Write(Count);
                for (i = 0; i < Count; i ++)
                {
                    this[i].Save(writer);
                }

            }
            catch (Exception e)
            {
                ex = e;
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same temporary-file replacement as SaveXml, for the binary format, and swallows
        /// failures in the same way.
        /// </summary>
        public void Save (string fileName)
        {
            string         fileTmpName;
            BinaryWriter   writer = null;

            fileTmpName = fileName + ".tmp";
            try
            {
                if (File.Exists(fileTmpName))
                    File.Delete(fileTmpName);
                
                writer = new BinaryWriter(File.Create(fileTmpName));
                
                this.Save(writer);
                writer.Close();
                writer = null;

                if (File.Exists(fileName))
                    File.Delete(fileName);
                File.Move(fileTmpName, fileName);
            }
            catch (Exception )
            {
                if (writer != null)
                    writer.Close();
                if (File.Exists (fileTmpName))
                    File.Delete (fileTmpName);
            }
        }

        /// <summary>
        /// Writes an XML comment and then one GenICameraSettingsList element, holding the shared
        /// fields followed by each camera's own element. This is the shape CreateFromXml expects.
        /// Exceptions reach the caller.
        /// </summary>
        public void Save (XmlWriter writer)
        {
            int    i;
            Exception         ex = null;

            try
            {
                writer.WriteComment("GenICamera settings used by BioGenICam application");
                writer.WriteStartElement(XmlElm_GenICameraSettingsList);
                {
                    Utilities.WriteElement (writer, XmlElm_FrameRate, FrameRate);
                    Utilities.WriteElement (writer, XmlElm_ExternalTrigger, ExternalTrigger);
                    Utilities.WriteElement (writer, XmlElm_EdgeMode, (int)EdgeMode);
                    Utilities.WriteElement (writer, XmlElm_MasterCameraIdx, MasterCameraIdx);
                    Utilities.WriteElement (writer, XmlElm_UseExternTrigger4Live, UseExternTrigger4Live);
                    Utilities.WriteElement (writer, XmlElm_UseBaslerColorConverter, UseBaslerColorConverter);
                    Utilities.WriteElement (writer, XmlElm_RTCompressorType, (int)RTCompressorType);
                    for (i = 0; i < Count; i ++)
                    {
                        this[i].Save(writer);
                    }
                }
                writer.WriteEndElement();
            }
            catch (Exception e)
            {
                ex = e;
                throw ex;
            }
        }

        /// <summary>
        /// Returns null on any read failure and discards the partly read list.
        /// </summary>
        public static CameraSettingsList CreateFrom(BinaryReader reader)
        {
            CameraSettingsList     list1;

            try
            {
                list1 = new CameraSettingsList();
                list1.ReadFrom(reader);
                return list1;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read. The stream is closed on both
        /// the success and the failure path.
        /// </summary>
        public static CameraSettingsList CreateFrom (string fileName)
        {
            BinaryReader        reader = null;

            try
            {
                if (File.Exists(fileName))
                {
                    reader = new BinaryReader(File.OpenRead(fileName));
                    CameraSettingsList      settings1 = CameraSettingsList.CreateFrom(reader);
                    reader.Close();
                    return settings1;
                }
            }
            catch (Exception )
            {
                if (reader != null)
                    reader.Close();
            }
            return null;
        }

        /// <summary>
        /// Appends to the existing records instead of replacing them, and overwrites the shared
        /// fields. The version read first is passed to each CameraSettings.CreateFrom call, while
        /// the shared fields are read the same way for any version. Records returned as null are
        /// skipped, so the list can end up shorter than the stored count.
        /// </summary>
        public void ReadFrom (BinaryReader reader)
        {
            try
            {
                int     i;
                CameraSettings              cam;
                int                         size;
                int                         version;

                version = reader.ReadInt32();
                FrameRate = reader.ReadSingle();
                ExternalTrigger = reader.ReadBoolean();
                EdgeMode = (TriggerActivations)reader.ReadInt32();
                MasterCameraIdx = reader.ReadInt32();
                UseExternTrigger4Live = reader.ReadBoolean();
                UseBaslerColorConverter = reader.ReadBoolean();
                RTCompressorType = (BayerCompressors)reader.ReadInt32();
                size = reader.ReadInt32();
                for (i = 0; i < size; i ++)
                {
                    cam = CameraSettings.CreateFrom(reader, version);
                    if (cam != null)
                        this.Add(cam);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Written as the first value of every binary stream.
        /// </summary>
        public static int kSettingsVersion = 1;
        /// <summary>
        /// These element names are shared by the XML writer and reader. Renaming one means existing
        /// files lose that field on reading, or, for the list element, the whole list.
        /// </summary>
        public static string XmlElm_GenICameraSettingsList = "GenICameraSettingsList";
        private static string XmlElm_FrameRate = "FrameRate";
        private static string XmlElm_ExternalTrigger = "ExternalTrigger";
        private static string XmlElm_EdgeMode = "EdgeMode";
        private static string XmlElm_MasterCameraIdx = "MasterCameraIdx";
        private static string XmlElm_UseExternTrigger4Live = "UseExternTrigger4Live";
        private static string XmlElm_UseBaslerColorConverter = "UseBaslerColorConverter";
        private static string XmlElm_RTCompressorType = "RTCompressorType";

        /// <summary>
        /// Shared settings for the camera group, written by every Save and read back by ReadFrom
        /// and CreateFromXml.
        /// </summary>
        public float FrameRate;
        public TriggerActivations EdgeMode;
        public int MasterCameraIdx;
        public bool ExternalTrigger;
        public bool UseExternTrigger4Live;
        public bool UseBaslerColorConverter;
        public BayerCompressors RTCompressorType;
    }
}
