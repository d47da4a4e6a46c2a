namespace Midalor
{
    /// <summary>
    /// Each board ID keeps its low byte at zero, so a value below 0x100 can be ORed in without
    /// touching the board byte. The IDs use high bytes 0x01 to 0x09, 0xF0 and 0xF9 to 0xFF.
    /// CommonErrors uses 0xF1 and 0xF2, so the two sets share no high byte.
    /// </summary>
    public enum BoardIDCode : uint
    {
        /// <summary> Board ID ACL_3302 </summary>
        ACL_3302_ERROR_ID = 0xF900,
        /// <summary> Board ID ACL_3323 </summary>
        ACL_3323_ERROR_ID = 0xFA00,
        /// <summary> Board ID ACL_3324 </summary>
        ACL_3324_ERROR_ID = 0xFB00,
        /// <summary> Board ID ACL_3326 </summary>
        ACL_3326_ERROR_ID = 0xFC00,
        /// <summary> Board ID ACL_3800 </summary>
        ACL_3800_ERROR_ID = 0xFD00,
        /// <summary> Board ID ACL_3841 </summary>
        ACL_3841_ERROR_ID = 0xFE00,
        /// <summary> Board ID ACL_3881 </summary>
        ACL_3881_ERROR_ID = 0xFF00,
        /// <summary> Board ID ACL_3634 </summary>
        ACL_3634_ERROR_ID = 0x0100,
        /// <summary> Board ID ACL_3636 </summary>
        ACL_3636_ERROR_ID = 0x0200,
        /// <summary> Board ID ACL_3664 </summary>
        ACL_3664_ERROR_ID = 0x0300,
        /// <summary> Board ID ACL_3661 </summary>
        ACL_3661_ERROR_ID = 0x0400,
        /// <summary> Board ID ACL_3334 </summary>
        ACL_3334_ERROR_ID = 0x0500,
        /// <summary> Board ID ACL_3400 </summary>
        ACL_3400_ERROR_ID = 0x0600,
        /// <summary> Board ID ACL_36124 </summary>
        ACL_36124_ERROR_ID = 0x0700,
        /// <summary> Board ID ACL_3666 </summary>
        ACL_3666_ERROR_ID = 0x0800,
        /// <summary> Board ID ACL_36121 </summary>
        ACL_36121_ERROR_ID = 0x0900,
        /// <summary> Board ID ACL_GIGE </summary>
        ACL_GIGE_ERROR_ID = 0xF000
    }



    /// <summary>
    /// Bit flags that can be combined with |, for example GRABSTART | FRAMEEND = 0x3. The bits are
    /// not contiguous. CXP_POWER_ERR is 0x00100000 (bit 20) and CXP_FIFO_ERR is 0x1000 (bit 12),
    /// even though they appear out of order here. There is no zero member, so "no events" is just
    /// default(CallBackEvents), and HasFlag with a combined value is true only when every bit is
    /// set.
    /// </summary>
    [System.Flags]
    public enum CallBackEvents : uint
    {
        /// <summary> Capture Start </summary>
        ACL_INT_GRABSTART = 0x00000001,
        /// <summary> Frame End </summary>
        ACL_INT_FRAMEEND = 0x00000002,
        /// <summary> Capture End </summary>
        ACL_INT_GRABEND = 0x00000004,
        /// <summary> GPIN OUT </summary>
        ACL_INT_GPIN = 0x00000100,
        /// <summary> FIFO Overflow </summary>
        ACL_INT_OVERFLOW = 0x00000400,
        /// <summary> Time Out </summary>
        ACL_INT_TIMEOUT = 0x00000800,
        /// <summary> Interrupt abort </summary>
        ACL_INT_ABORT = 0x00008000,
        /// <summary> CXP Link Detect </summary>
        ACL_INT_CXP_LINK_DETECT = 0x00010000,
        /// <summary> CXP Link Undetect </summary>
        ACL_INT_CXP_LINK_UNDETECT = 0x00020000,
        /// <summary> CXP Power Supply Error </summary>
        ACL_INT_CXP_POWER_ERR = 0x100000,
        /// <summary> CXP Fifo Error </summary>
        ACL_INT_CXP_FIFO_ERR = 0x00001000,
        /// <summary> Device Alarm Error </summary>
        ACL_INT_DEVICE_ALM = 0x10000000,
        /// <summary> Capture End of the last frame of a counted capture (bit 3; this value is assumed) </summary>
        ACL_INT_GRABEND_LOADSTOP = 0x00000008,
        /// <summary> Short names of the events above </summary>
        GRABSTART = ACL_INT_GRABSTART,
        GRABEND = ACL_INT_GRABEND,
        TIMEOUT = ACL_INT_TIMEOUT,
        GRABEND_LOADSTOP = ACL_INT_GRABEND_LOADSTOP,
    }
}
