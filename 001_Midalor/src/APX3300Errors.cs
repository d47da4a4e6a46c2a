/*
 * Declares the numbered error codes of the 3300 series as one unsigned enum, arranged in blocks
 * with gaps between them.
 */
namespace Midalor
{
    public enum APX3300Errors : uint
    {
        /// <summary>
        /// Numbering starts at 1, so 0 has no name; each following member adds one, reaching 24 at
        /// INTERNAL_LIBRARY_ERROR.
        /// </summary>
        ACL_3300_DRIVER_ERROR = 1,
        ACL_3300_INVALID_PARAM,
        ACL_3300_NO_DEVICE,
        ACL_3300_EVENT_ERROR,
        ACL_3300_INVALID_HANDLE,
        ACL_3300_INVALID_CAPTURE,
        ACL_3300_CAPTURE_RUNNING,
        ACL_3300_TIME_OUT,
        ACL_3300_INSUFFICIENT_CONFIG,
        ACL_3300_NOT_CONNECTED_CAMERA,
        ACL_3300_NULL_POINTER_ERROR,
        ACL_3300_X_SIZE_ERROR,
        ACL_3300_Y_SIZE_ERROR,
        ACL_3300_BITSHIFT_ERROR,
        ACL_3300_TAPNUM_ERROR,
        ACL_3300_SET_BUFFER_ERROR,
        ACL_3300_CAMERA_KIND_ERROR,
        ACL_3300_GRAB_ABORT,
        ACL_3300_CH_NOT_OPENED,
        ACL_3300_FIFO_ERROR,
        ACL_3300_DMA_ERROR,
        ACL_3300_GET_REGISTRY_KEY_ERROR,
        ACL_3300_DLL_DRIVER_ERROR,
        ACL_3300_INTERNAL_LIBRARY_ERROR,
        /// <summary>
        /// The explicit 25 matches the running count and pins it if members above change.
        /// </summary>
        ACL_3300_UNKNOWN_ERROR = 25,
        /// <summary>
        /// Jumps to 32, leaving 26 to 31 unnamed.
        /// </summary>
        ACL_3300_INVALID_CAMBIT = 32,
        ACL_3300_OPEN_ALREADY,
        /// <summary>
        /// Restarts at 36, skipping 34 and 35; the run ends at 51.
        /// </summary>
        ACL_3300_INVALID_EVENT = 36,
        ACL_3300_SETEVENT_ALREADY,
        ACL_3300_CREATEEVENT_FAILED,
        ACL_3300_WAITEVENT_ALREADY,
        ACL_3300_EVENT_NOT_IDLE,
        ACL_3300_CALLBACK_ALREADY,
        ACL_3300_INVALID_CC,
        ACL_3300_INVALID_BUFFER,
        ACL_3300_INVALID_XDELAY,
        ACL_3300_INVALID_YDELAY,
        ACL_3300_INVALID_POWER_STATE,
        ACL_3300_POWER_STATE_ERROR,
        ACL_3300_POWER_ON_TIMEOUT,
        ACL_3300_POWER_OFF_TIMEOUT,
        ACL_3300_TAP_SEL_ERROR,
        ACL_3300_ARRANGE_X_ERROR,
        /// <summary>
        /// CXP codes occupy 64 and 65.
        /// </summary>
        ACL_3300_CXP_ACK_ERROR = 64,
        ACL_3300_CXP_EMPTY_ERROR,
        ACL_3300_OPT_RD_REQ_ERROR = 80,
        ACL_3300_INTERNAL_GEN_LIBRARY_ERROR,
        /// <summary>
        /// 0xff is 255, the largest value here.
        /// </summary>
        ACL_3300_NOT_SUPPORT = 0xff
    }
}
