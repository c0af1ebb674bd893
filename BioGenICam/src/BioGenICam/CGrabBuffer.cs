/*
 * Owns a block of unmanaged memory sized for one image and exposes it both as an IntPtr and as a
 * byte pointer, plus an opaque handle that a caller may attach. Clean frees the block, and Dispose
 * and the finalizer both go through it.
 */
using System;
using System.Runtime.InteropServices;

namespace BioGenICam
{
    public class CGrabBuffer : IDisposable
    {

        /**
         * Construction / destruction.
	 */
        unsafe public CGrabBuffer(UInt64 ImageSize)
        {
            try
            {
                // The size is narrowed to int for the allocation. If allocation throws, both
                // pointers are left null or zero, so callers should check GetBufferPointer before
                // use.
                imBuffer = Marshal.AllocHGlobal((int)ImageSize);
                m_pBuffer = (byte*)imBuffer.ToPointer();
            }
            catch (Exception)
            {
                m_pBuffer = null;
                imBuffer = IntPtr.Zero;
            }
        }

        unsafe ~CGrabBuffer()
        {
            if (m_pBuffer != null)
            {
                Clean();
            }
        }
        /**
         * Attributes.
         */
        protected IntPtr imBuffer;
        unsafe protected byte* m_pBuffer;
        /// <summary>
        /// This class only stores and clears this handle; Clean does not release it.
        /// </summary>
        unsafe protected void* m_hBuffer;


        unsafe public void Clean()
        {
            if (imBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(imBuffer);
                // Zeroing the pointer lets Clean run more than once without freeing the same block
                // a second time.
                imBuffer = IntPtr.Zero;
            }
            m_pBuffer = null;
            m_hBuffer = null;
        }


        public IntPtr GetBufferIntPtr()
        {
            return imBuffer;
        }

        unsafe public byte* GetBufferPointer()
        {
            return m_pBuffer;
        }
        unsafe public void* GetBufferHandle()
        {
            return m_hBuffer;
        }
        unsafe public void SetBufferHandle(void* hBuffer)
        {
            m_hBuffer = hBuffer;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                this.Clean();
            }
            else
            {
                this.Clean();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    };
}
