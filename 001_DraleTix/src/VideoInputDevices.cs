using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DraleTix
{
    public partial class VideoInputDevices : IDisposable
    {
        // Vector of video source camera monikers
        protected static IntPtr[] videoInDevMonikerList = new IntPtr[8];
        protected static int videoInDevMonikerCount = 0;
        protected static StringCollection devNameList = null;
        /// <summary>
        /// Indexed in step with devNameList; IsDVDevice depends on that alignment.
        /// </summary>
        protected static Boolean[] VideoDeviceIsDV = new Boolean[8];

        public VideoInputDevices()
        {
        }

        ~VideoInputDevices()
        {
            Dispose(false);
        }

        private void Destroy()
        {
            CloseInterfaces();
        }

        private void CloseInterfaces()
        {
        }
        #region Video In Devices methods

        /// <summary>
        /// Same as the two-argument overload with the second flag set to false.
        /// </summary>
        public static StringCollection GetVideoDevices (bool rebuild)
        {
            StringCollection result = null;            

            result = GetVideoDevices( rebuild , false);
            return result;
        }

        // Change the given name to avoid duplicated ones
        public static bool AddUniqueDevName(string devName)
        {
            string candidateName = null;
            int i;
            bool result = false;

            if (devNameList != null)
            {
                candidateName = string.Copy(devName);
                i = 1;
                while (devNameList.Contains(candidateName))
                {
                    candidateName = devName + "#" + i;
                    i++;
                }

                devNameList.Add(candidateName);            

                result =  true;
            }
            return result;
        }

        /// <summary>
        /// devNameList must be built first; IndexOf on a null list throws. An unknown name gives
        /// false.
        /// </summary>
        public static bool IsDVDevice( string captureDeviceName)
        {
            int index;
 
            bool result = false;
            index = devNameList.IndexOf(captureDeviceName);
            if (index >= 0)
            {
                result = VideoDeviceIsDV[index];
            }

            return result;
        }

        #endregion Video In Devices methods
        
        #region Interface and Destructors

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                CloseInterfaces();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Interface and Destructors
    }
}
