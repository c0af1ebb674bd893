using System;
using System.Collections.Generic;

namespace BioGenICam
{
    /// <summary>
    /// What identifies a camera: its model and its serial number.
    /// </summary>
    public class CameraInfo
    {
        public CameraModels Model;
        public string SerialNumber;

        public CameraInfo(CameraModels model, string serialNumber)
        {
            Model = model;
            SerialNumber = serialNumber;
        }

        public override bool Equals(object obj)
        {
            CameraInfo other = obj as CameraInfo;
            return other != null && other.Model == Model && other.SerialNumber == SerialNumber;
        }

        public override int GetHashCode()
        {
            return ((int)Model * 397) ^ (SerialNumber ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return Model + " " + SerialNumber;
        }
    }

    /// <summary>
    /// The cameras the controller lists, in its order.
    /// </summary>
    public class CameraInfoList : List<CameraInfo>
    {
        /// <summary>
        /// Index of the first equal entry, or -1.
        /// </summary>
        public int FindMatch(CameraInfo cameraInfo)
        {
            return FindIndex(info => info.Equals(cameraInfo));
        }

        /// <summary>
        /// Index of the first entry of the same model, or -1.
        /// </summary>
        public int FindSameModel(CameraInfo cameraInfo)
        {
            return cameraInfo == null ? -1 : FindIndex(info => info.Model == cameraInfo.Model);
        }

        /// <summary>
        /// Swaps the two entries; false, and no change, unless both are listed.
        /// </summary>
        public bool Exchange(CameraInfo cameraInfo1, CameraInfo cameraInfo2)
        {
            int idx1 = FindMatch(cameraInfo1);
            int idx2 = FindMatch(cameraInfo2);
            if (idx1 < 0 || idx2 < 0)
                return false;
            CameraInfo tmp = this[idx1];
            this[idx1] = this[idx2];
            this[idx2] = tmp;
            return true;
        }
    }
}
