/*
 * Enumerates the system's video capture devices through the DirectShow system device enumerator.
 * The result is kept in static state shared by every instance: up to eight monikers, a list of
 * display names made unique, and a DV flag per name, all appended together so they share indexes.
 * GetVideoDevices fills that state and reuses it unless a rebuild is requested. AddUniqueDevName
 * appends names, and IsDVDevice looks a name up. Instances hold no interfaces of their own, so
 * disposing one leaves the static lists untouched.
 */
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
        /// <summary>
        /// Number of monikers held; each carries a reference that the next rebuild releases.
        /// </summary>
        protected static int videoInDevMonikerCount = 0;
        protected static StringCollection devNameList = null;
        /// <summary>
        /// Indexed like devNameList; its eight slots match the moniker limit, which bounds the
        /// enumeration loop and keeps writes in range.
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

        public static StringCollection GetVideoDevices (bool rebuild)
        {
            return GetVideoDevices( rebuild , false);
        }

        /// <summary>
        /// Lists the video capture devices, or only the DV ones when onlyDV is set, into
        /// devNameList, with their DV flags and monikers; the list is built again only when asked
        /// or when there is none yet.
        /// </summary>
        public static unsafe StringCollection GetVideoDevices(bool rebuild, bool onlyDV)
        {
            ICreateDevEnum* pDevEnum;
            IEnumMoniker* pEnum;
            IMoniker* pMoniker;
            IPropertyBag* pBag;
            string name, dv;

            if (!rebuild && devNameList != null)
                return devNameList;

            // A rebuild first releases the monikers kept from the previous enumeration so their
            // references are not lost.
            for (int i = 0; i < videoInDevMonikerCount; i++)
                ((IMoniker*)videoInDevMonikerList[i])->Release();
            videoInDevMonikerCount = 0;
            devNameList = new StringCollection();

            // If the enumerator cannot be created, the new empty list is returned and also becomes
            // the cached result.
            if (NativeModule.CoCreateInstance(Uuids.CLSID_SystemDeviceEnum, IntPtr.Zero, 1, &pDevEnum) < 0)
                return devNameList;
            GUID category = GUID.From(Uuids.CLSID_VideoInputDeviceCategory);
            // Only a return of 0 is accepted; with no device in the category the call returns a
            // nonzero success code and no enumerator, so the list stays empty.
            if (pDevEnum->CreateClassEnumerator(&category, &pEnum, 0) == 0)
            {
                // Stops at eight devices even if more exist.
                while (videoInDevMonikerCount < videoInDevMonikerList.Length && pEnum->Next(1, &pMoniker, null) == 0)
                {
                    bool isDV = false;
                    name = null;
                    if (pMoniker->BindToStorage(IntPtr.Zero, IntPtr.Zero, &pBag) >= 0)
                    {
                        pBag->Read("FriendlyName", out name);
                        // A device counts as DV only when it has a DV property that reads as the
                        // string "1".
                        isDV = pBag->Read("DV", out dv) >= 0 && dv == "1";
                        pBag->Release();
                    }
                    // Unnamed devices, and non-DV ones when onlyDV is set, are skipped and their
                    // moniker released at once.
                    if (name == null || (onlyDV && !isDV))
                    {
                        pMoniker->Release();
                        continue;
                    }
                    // Written before the name is added, so devNameList.Count is the index the new
                    // name is about to get.
                    VideoDeviceIsDV[devNameList.Count] = isDV;
                    AddUniqueDevName(name);
                    // The moniker keeps its reference here until the next rebuild.
                    videoInDevMonikerList[videoInDevMonikerCount++] = (IntPtr)pMoniker;
                }
                pEnum->Release();
            }
            pDevEnum->Release();
            return devNameList;
        }

        // Change the given name to avoid duplicated ones
        public static bool AddUniqueDevName(string devName)
        {
            string candidateName = null;
            int i;
            bool result = false;

            // Returns false and adds nothing while no list has been built.
            if (devNameList != null)
            {
                candidateName = string.Copy(devName);
                i = 1;
                // Example: with Cam and Cam#1 already listed, a third Cam tries Cam, then Cam#1,
                // then settles on Cam#2.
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

        public static bool IsDVDevice( string captureDeviceName)
        {
            int index;
 
            bool result = false;
            // Needs GetVideoDevices to have built devNameList. The name must match the listed
            // form, which may carry a suffix such as Cam#1; an unknown name gives false.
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
