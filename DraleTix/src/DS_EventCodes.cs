/*
 * Graph event codes with explicit integer values, so codes received as numbers can be cast
 * straight to a member. Members without a value count on by one from the previous member.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleTix
{
    public enum DS_EventCodes
    {
        NO_EVENT,
        COMPLETE,
        USERABORT,
        ERRORABORT,
        TIME,
        REPAINT = 5,
        STREAM_ERROR_STOPPED,
        STREAM_ERROR_STILLPLAYING,
        ERROR_STILLPLAYING,
        PALETTE_CHANGED,
        VIDEO_SIZE_CHANGED,
        QUALITY_CHANGE,
        SHUTTING_DOWN,
        CLOCK_CHANGED,
        PAUSED = 14,
        /// <summary>
        /// No member has value 15: PAUSED is 14 and OPENING_FILE starts at 16, so the following
        /// members run 17 upward.
        /// </summary>
        OPENING_FILE = 16,
        BUFFERING_DATA,
        FULLSCREEN_LOST,
        ACTIVATE,
        NEED_RESTART,
        WINDOW_DESTROYED,
        DISPLAY_CHANGED,
        STARVATION,
        OLE_EVENT,
        NOTIFY_WINDOW,
        STREAM_CONTROL_STOPPED,
        STREAM_CONTROL_STARTED,
        END_OF_SEGMENT,
        SEGMENT_STARTED,
        LENGTH_CHANGED,
        DEVICE_LOST,
        SAMPLE_NEEDED,
        PROCESSING_LATENCY,
        SAMPLE_LATENCY,
        SCRUB_TIME,
        STEP_COMPLETE,
        /// <summary>
        /// STEP_COMPLETE ends the run at 36, so 37 to 47 map to no member here.
        /// </summary>
        TIMECODE_AVAILABLE = 48,
        EXTDEVICE_MODE_CHANGE,
        STATE_CHANGE = 50,
        GRAPH_CHANGED = 80,
        CLOCK_UNSET = 81,
        VMR_RENDERDEVICE_SET = 83
    }
}
