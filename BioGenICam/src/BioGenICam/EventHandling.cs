/*
 * Event argument types: one carries the names of written files in a StringCollection, which the
 * constructor creates empty and a caller may replace. The other carries a single frame-rate value.
 */
using System;
using System.Collections.Specialized ;

namespace BioGenICam
{
    public class EndWriteFilesEventArgs: EventArgs
    {
        private StringCollection m_FileNames;
        public EndWriteFilesEventArgs()
        {
            m_FileNames = new StringCollection();
        }

        public StringCollection FileNames
        {
            get
            {
                return m_FileNames;
            }
            set
            {
                m_FileNames = value;
            }
        }


    }

    public class FrameRateEventArgs : System.EventArgs
    {
        public float FrameRate;
        public FrameRateEventArgs(float frameRate)
        {
            FrameRate = frameRate;
        }
    }
}
