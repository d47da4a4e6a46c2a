using System;
using System.Text;

namespace Midalor
{
    /// <summary>
    /// Values in 0xF1xx name a failed operation. Values in 0xF2nn name which argument was rejected,
    /// counted from 1, for example 0xF20A = 10th parameter. Every value is explicit, so reordering
    /// members does not change them.
    /// </summary>
    public enum CommonErrors : int
    {
        /// <summary> board is not found </summary>
        ACL_BOARD_NOT_FOUND_ERROR = 0xF101,
        /// <summary> board name is invalid </summary>
        ACL_BOARD_NAME_ERROR = 0xF102,
        /// <summary> invalid board number </summary>
        ACL_BOARD_NUMBER_ERROR = 0xF103,
        /// <summary> specified the same board no. used </summary>
        ACL_SAME_BOARDNO_ERROR = 0xF104,
        /// <summary> specified an invalid handle. </summary>
        ACL_INVALID_HANDLE_ERROR = 0xF105,
        /// <summary> invalid channel no. specified </summary>
        ACL_SELECT_CHANNEL_ERROR = 0xF106,
        /// <summary> memory allocation failed. </summary>
        ACL_MEM_ALLOCATE_ERROR = 0xF107,
        /// <summary> mutex handle is invalid </summary>
        ACL_INVALID_MUTEX_ERROR = 0xF108,
        /// <summary> specified mutex handle is busy </summary>
        ACL_MUTEX_LOCKED_ERROR = 0xF109,
        /// <summary> specified datafile not found </summary>
        ACL_FILE_NOT_FOUND_ERROR = 0xF10A,
        /// <summary> specified event handle is busy </summary>
        ACL_EVENT_TIMEOUT_ERROR = 0xF10B,
        /// <summary> specified function is called already </summary>
        ACL_OPEN_ERROR = 0xF10C,
        /// <summary> unable to close </summary>
        ACL_CLOSE_ERROR = 0xF10D,
        /// <summary> unable to initialize variables </summary>
        ACL_INITIALIZE_ERROR = 0xF10E,
        /// <summary> unable to resolve the parameters specified </summary>
        ACL_REFLECT_PARAM_ERROR = 0xF10F,
        /// <summary> unable to perform image acquisition specified </summary>
        ACL_SNAP_ERROR = 0xF110,
        /// <summary> unable to wait for acquisition end </summary>
        ACL_SNAP_WAIT_ERROR = 0xF111,
        /// <summary> unable to begin image acquisition </summary>
        ACL_GRAB_START_ERROR = 0xF112,
        /// <summary> unable to stop continuous image acquisition </summary>
        ACL_GRAB_STOP_ERROR = 0xF113,
        /// <summary> unable to abort continuous image acquisition </summary>
        ACL_GRAB_ABORT_ERROR = 0xF114,
        /// <summary> unable to retrieve frame number </summary>
        ACL_GET_FRAMENO_ERROR = 0xF115,
        /// <summary> unable to set event </summary>
        ACL_SET_EVENT_ERROR = 0xF116,
        /// <summary> unable to wait for event </summary>
        ACL_WAIT_EVENT_ERROR = 0xF117,
        /// <summary> unable to register callback functions </summary>
        ACL_REGIST_CALLBACK_ERROR = 0xF118,
        /// <summary> unable to set encoder counter </summary>
        ACL_SET_ENCODER_ERROR = 0xF119,
        /// <summary> unable to retrieve encoder counter </summary>
        ACL_GET_ENCODER_ERROR = 0xF11A,
        /// <summary> unable to set shutter trigger signal </summary>
        ACL_SET_SHUTTER_TRIGGER_ERROR = 0xF11B,
        /// <summary> unable to set line trigger signal </summary>
        ACL_SET_LINE_TRIGGER_ERROR = 0xF11C,
        /// <summary> unable to set external trigger signal </summary>
        ACL_SET_EXTERNAL_TRIGGER_ERROR = 0xF11D,
        /// <summary> an error has occurred in ACL_IO_Input_Trigger_Wait </summary>
        ACL_ABORT_EXTERNAL_WAIT = 0xF11E,
        /// <summary> an error has occurred in ACL_BD_StrobeControl </summary>
        ACL_SET_STROBE_ERROR = 0xF11F,
        /// <summary> an error has occurred in ACL_IO_Output_Data </summary>
        ACL_SET_GPIO_ERROR = 0xF120,
        /// <summary> unable to convert the image </summary>
        ACL_IMAGE_CONVERT_ERROR = 0xF121,
        /// <summary> unable to set CameraLink </summary>
        ACL_SET_CAMERALINK_ERROR = 0xF122,
        /// <summary> DMA contraller error </summary>
        ACL_SET_DMA_ERROR = 0xF123,
        /// <summary> an error has occurred in ACL_SERIAL_Open_Access </summary>
        ACL_SERIAL_OPEN_ERROR = 0xF124,
        /// <summary> an error has occurred in ACL_SERIAL_Close_Access </summary>
        ACL_SERIAL_CLOSE_ERROR = 0xF125,
        /// <summary> an error has occurred in ACL_SERIAL_Write_Port </summary>
        ACL_SERIAL_WRITE_ERROR = 0xF126,
        /// <summary> an error has occurred in ACL_SERIAL_Read_Port </summary>
        ACL_SERIAL_READ_ERROR = 0xF127,
        /// <summary> an error has occurred in ACL_SERIAL_Set_Parameters </summary>
        ACL_SERIAL_SET_PARAM_ERROR = 0xF128,
        /// <summary> an error has occurred in ACL_SERIAL_Get_Parameters </summary>
        ACL_SERIAL_GET_PARAM_ERROR = 0xF129,
        /// <summary> specified invalid handle </summary>
        ACL_SERIAL_HANDLE_ERROR = 0xF12A,
        /// <summary> specified invalid port no </summary>
        ACL_SERIAL_SELECT_PORT_ERROR = 0xF12B,
        /// <summary> no buffer found </summary>
        ACL_SET_BUFFER_ADRS_ERROR = 0xF12C,
        /// <summary> specified buffer was not allocated </summary>
        ACL_GET_BUFFER_ADRS_ERROR = 0xF12D,
        /// <summary> an error has occurred in ACL_DEV_SetCameraLink_Ex </summary>
        ACL_SET_CAMERALINK_EX_ERROR = 0xF12E,
        /// <summary> an error has occurred in ACL_WaitEvent_Abort </summary>
        ACL_ABORT_EVENT_WAIT = 0xF12F,
        /// <summary> an error has occurred in ACL_GetBoardInfo </summary>
        ACL_GET_BOARDINFO_ERROR = 0xF130,
        /// <summary>
        /// This run continues the operation codes without gaps up to 0xF140.
        /// </summary>
        ACL_SET_INFO_ERROR = 0xF131,
        ACL_GET_INFO_ERROR = 0xF132,
        ACL_SELECT_FILE_ERROR = 0xF133,
        ACL_GET_FILE_VERSION_ERROR = 0xF134,
        /// <summary> an error has occurred in ACL_IO_Regist_Callback_Ex </summary>
        ACL_REGIST_CALLBACK_EX_ERROR = 0xF135,
        ACL_ROI_CONVERT_ERRPR = 0xF136,
        ACL_GET_CAMERALINK_ERROR = 0xF137,
        ACL_GET_DMA_ERROR = 0xF138,
        ACL_GET_LINE_TRIGGER_ERROR = 0xF139,
        ACL_SET_EXTERNAL_TRIGGER2_ERROR = 0xF13A,
        ACL_SET_DMA_OPTION_EX_ERROR = 0xF13B,
        ACL_GET_DMA_OPTION_EX_ERROR = 0xF13C,
        ACL_GET_GPOUT_ERROR = 0xF13D,
        ACL_GET_CAMERALINK_EX_ERROR = 0xF13E,
        ACL_CAMERA_ACCESS_ERROR = 0xF13F,
        ACL_NOT_SUPPORT_ERROR = 0xF140,

        /// <summary> 1 st parameter </summary>
        ACL_PARAM_1_ERROR = 0xF201,
        /// <summary> 2 nd parameter </summary>
        ACL_PARAM_2_ERROR = 0xF202,
        /// <summary> 3 rd parameter </summary>
        ACL_PARAM_3_ERROR = 0xF203,
        /// <summary> 4 th parameter </summary>
        ACL_PARAM_4_ERROR = 0xF204,
        /// <summary> 5 th parameter </summary>
        ACL_PARAM_5_ERROR = 0xF205,
        /// <summary> 6 th parameter </summary>
        ACL_PARAM_6_ERROR = 0xF206,
        /// <summary> 7 th parameter </summary>
        ACL_PARAM_7_ERROR = 0xF207,
        /// <summary> 8 th parameter </summary>
        ACL_PARAM_8_ERROR = 0xF208,
        /// <summary> 9 th parameter </summary>
        ACL_PARAM_9_ERROR = 0xF209,
        /// <summary> 10 th parameter </summary>
        ACL_PARAM_10_ERROR = 0xF20A,
        /// <summary> 11th parameter </summary>
        ACL_PARAM_11_ERROR = 0xF20B
    }

    /// <summary>
    /// Every buffer error is negative and explicit, from -1 down to -19. A non-negative result is
    /// therefore never one of these, and zero has no member.
    /// </summary>
    public enum ExtendsBuffErrors : int
    {
        /// <summary> invalid buffer info </summary>
        ACL_BUFFINFO_ERR_NUMOFMEM = -1,
        /// <summary> buffer memory  failed </summary>
        ACL_BUFFINFO_ERR_ALLOCATE = -2,
        /// <summary> does not exist </summary>
        ACL_BUFFINFO_ERR_EXIST = -3,
        /// <summary> invalid X Size </summary>
        ACL_BUFFINFO_ERR_XSIZE = -4,
        /// <summary> invalid Y Size </summary>
        ACL_BUFFINFO_ERR_YSIZE = -5,
        /// <summary> invalid bit width </summary>
        ACL_BUFFINFO_ERR_BITWIDTH = -6,
        /// <summary> invalid pointer </summary>
        ACL_BUFFINFO_ERR_PTRNULL = -7,
        /// <summary> no specified buffer </summary>
        ACL_BUFFINFO_ERR_NO_BUFFER = -8,
        /// <summary> invalid region buffer size </summary>
        ACL_BUFFINFO_ERR_REGION_SIZE = -9,
        /// <summary> invalid region buffer ptr </summary>
        ACL_BUFFINFO_ERR_REGION_PTRNULL = -10,
        /// <summary> invalid region buffer num </summary>
        ACL_BUFFINFO_ERR_REGION_NUM = -11,
        /// <summary> DMA initialize error </summary>
        ACL_BUFFINFO_ERR_INITDMA = -12,
        /// <summary> SetBuffer error </summary>
        ACL_BUFFINFO_ERR_SETBUFFER = -13,
        /// <summary> various size error </summary>
        ACL_BUFFINFO_ERR_SIZEOF = -14,
        /// <summary> Mutex error </summary>
        ACL_BUFFINFO_ERR_MUTEX = -15,
        /// <summary> Set working set size error </summary>
        ACL_BUFFINFO_ERR_INCREASE_WORKINGSETSIZE = -16,
        /// <summary> Return working set size error </summary>
        ACL_BUFFINFO_ERR_DECREASE_WORKINGSETSIZE = -17,
        /// <summary> VirtualLock(or LockPages) error </summary>
        ACL_BUFFINFO_ERR_VIRTUAL_LOCK = -18,
        /// <summary> Alloc kernel buffer </summary>
        ACL_BUFFINFO_ERR_ALLOCATE_KNLBUFF = -19
    }

    /// <summary>
    /// Several names here share one value: 0x1111 (LINK_SPEED/BITRATE), 0x1241 (ACQUISITION_STOP,
    /// CXP_ACQUISITION_CONTROL, GIGE_ACQUISITION_CONTROL) and 0x1243 (CONNECTION_NUM,
    /// CXP_CONNECTION_NUM). Two of those names cannot both be case labels in one switch, and
    /// Enum.ToString or GetName may return either alias. Gaps exist at 0x103B and 0x1A16 to 0x1A17.
    /// </summary>
    public enum INFO_ID_COMMON : uint
    {
        /// <summary> X size on frame buffer,valid only for ACL_INFO_FRAMES series(R/W) </summary>
        ACL_X_SIZE = 0x1001,
        /// <summary>; Y size on frame buffer,valid only for ACL_INFO_FRAMES series(R/W) </summary>
        ACL_Y_SIZE = 0x1002,
        ///<summary> X-axis delay(R/W) </summary>
        ACL_X_DELAY = 0x1003,
        /// <summary> Y-axis delay(R/W) </summary>
        ACL_Y_DELAY = 0x1004,
        /// <summary> Y-axis total size(R/W) </summary>
        ACL_Y_TOTAL = 0x1005,
        /// <summary> camera bit(R/W) </summary>
        ACL_CAM_BIT = 0x1006,
        /// <summary> board pixel bit(R/O) </summary>
        ACL_BOARD_BIT = 0x1007,
        /// <summary> bit shift(R/W) </summary>
        ACL_PIX_SHIFT = 0x1008,
        /// <summary> time-out value(R/W) </summary>
        ACL_TIME_OUT = 0x1009,
        /// <summary> frame buffer numbers used(R/W) </summary>
        ACL_MEM_NUM = 0x100A,
        /// <summary> exposure unit(R/W) </summary>
        ACL_EXP_UNIT = 0x100B,
        /// <summary> exposure polarity(R/W) </summary>
        ACL_EXP_POL = 0x100C,
        /// <summary> shutter cycle(R/W) </summary>
        ACL_EXP_CYCLE = 0x100D,
        /// <summary> exposure time(R/W) </summary>
        ACL_EXPOSURE = 0x100E,
        /// <summary> CC signal's output channel for exposure(R/W) </summary>
        ACL_EXP_CC_OUT = 0x100F,
        /// <summary> Pseudo rolling shutter(R/W) </summary>
        ACL_ROLLING_SHUTTER = 0x1010,
        /// <summary> External trigger signal(R/W) </summary>
        ACL_EXT_EN = 0x1011,
        /// <summary> External trigger mode(R/W) </summary>
        ACL_EXT_MODE = 0x1012,
        /// <summary> External trigger chattering detect time(R/W) </summary>
        ACL_EXT_CHATTER = 0x1013,
        /// <summary> External trigger delay(R/W) </summary>
        ACL_EXT_DELAY = 0x1014,
        /// <summary> Encoder enable(R/W) </summary>
        ACL_ENC_EN = 0x1015,
        /// <summary> Encoder start position(R/W) </summary>
        ACL_ENC_START = 0x1016,
        /// <summary> Encoder mode(R/W) </summary>
        ACL_ENC_MODE = 0x1017,
        /// <summary> Encoder phase(R/W) </summary>
        ACL_ENC_PHASE = 0x1018,
        /// <summary> Encoder direction(R/W) </summary>
        ACL_ENC_DIRECTION = 0x1019,
        /// <summary> Use of encoder z phase(R/W) </summary>
        ACL_ENC_ZPHASE_EN = 0x101A,
        /// <summary> Encoder compare1(R/W) </summary>
        ACL_ENC_COMPARE_1 = 0x101B,
        /// <summary> Encoder compare2(R/W) </summary>
        ACL_ENC_COMPARE_2 = 0x101C,
        /// <summary> Strobe signal(R/W) </summary>
        ACL_STROBE_EN = 0x101D,
        /// <summary> Strobe delay(R/W) </summary>
        ACL_STROBE_DELAY = 0x101E,
        /// <summary> Strobe time(R/W) </summary>
        ACL_STROBE_TIME = 0x101F,
        /// <summary> Use of the camera link's CC1 signal(R/W) </summary>
        ACL_CC1_LEVEL = 0x1020,
        /// <summary> Use of the camera link's CC2 signal(R/W) </summary>
        ACL_CC2_LEVEL = 0x1021,
        /// <summary> Use of the camera link's CC3 signal(R/W) </summary>
        ACL_CC3_LEVEL = 0x1022,
        /// <summary> Use of the camera link's CC4 signal(R/W) </summary>
        ACL_CC4_LEVEL = 0x1023,
        /// <summary> Scan system(R/W) </summary>
        ACL_SCAN_SYSTEM = 0x1024,
        /// <summary> Reverse transfer(R/W) </summary>
        ACL_REVERSE_DMA = 0x1025,
        /// <summary> DVAL signal use(R/W) </summary>
        ACL_DVAL_EN = 0x1026,
        /// <summary> TAP number(R/W) </summary>
        ACL_TAP_NUM = 0x1027,
        /// <summary>;TAP sequence(R/W) </summary>
        ACL_TAP_ARRANGE = 0x1028,
        /// <summary> System syn signal(R/W) </summary>
        ACL_SYNC_LT = 0x1029,
        /// <summary> GPOUT signal selection(R/W) </summary>
        ACL_GPOUT_SEL = 0x102A,
        /// <summary> Polarity selection(R/W) </summary>
        ACL_GPOUT_POL = 0x102B,
        /// <summary> ACL_INT_LINE_WAIT interrupt V-line position(R/W) </summary>
        ACL_INTR_LINE = 0x102C,
        /// <summary> channel designating serial communication function(R/W) </summary>
        ACL_SERIAL_CHANNEL = 0x102D,
        /// <summary> serial port designating serial communication function(R/W) </summary>
        ACL_SERIAL_PORT = 0x102E,
        /// <summary> Exposure signal(R/W) </summary>
        ACL_EXP_EN = 0x102F,
        ACL_ENC_ABS_START = 0x1030,
        ACL_ENC_ABS_COUNT = 0x1031,
        ACL_DATA_MASK_LOWER = 0x1032,
        ACL_DATA_MASK_UPPER = 0x1033,
        ACL_ENC_RLT_COUNT = 0x1034,
        ACL_ENC_RLT_ALL_COUNT = 0x1035,
        ACL_ENC_AGR_COUNT = 0x1036,
        ACL_EXT_CHATTER_SEPARATE = 0x1037,
        /// <summary>
        /// Referencing this member produces a compiler warning through Obsolete. The value 0x1038
        /// stays reserved.
        /// </summary>
        [Obsolete("It will not be able to use.")]
        ACL_EXT_PIN_SEL = 0x1038,
        /// <summary>
        /// For a bit mask of GpinPinSels values, see that enum below.
        /// </summary>
        ACL_GPIN_PIN_SEL = 0x1039,
        /// <summary> System channel(R/W)</summary>
        ACL_SYNC_CH = 0x103A,
        ACL_BAYER_GRID = 0x103C,
        ACL_BAYER_LUT_EDIT = 0x103D,
        ACL_BAYER_LUT_DATA = 0x103E,
        ACL_POWER_SUPPLY = 0x103F,
        ACL_POWER_STATE = 0x1040,
        ACL_STROBE_POL = 0x1041,
        ACL_VIRT_REMAP = 0x1042,
        ACL_CC_DELAY = 0x1043,
        /// <summary>
        /// Referencing this member gives an Obsolete warning, and 0x1044 stays reserved.
        /// </summary>
        [Obsolete("It will not be able to use.")]
        ACL_HIGH_CLIP = 0x1044,
        ACL_EXPRESS_LINK = 0x1045,
        ACL_FPGA_VERSION = 0x1046,
        ACL_TAP_DIRECTION = 0x1047,
        ACL_ARRANGE_XSIZE = 0x1048,
        ACL_LVAL_DELAY = 0x1049,
        /// <summary>Reverse the vertical direction of Camera Link(R/O)</summary>
        ACL_LINE_REVERSE = 0x104A,
        /// <summary>Acquisition state from camera (0: Stopped, 1: Capturing)(R)</summary>
        ACL_CAMERA_STATE = 0x104B,
        /// <summary>Polarity of GPIN signal(R/W)</summary>
        ACL_GPIN_POL = 0x104C,
        /// <summary>Board Error Status(R/O)</summary>
        ACL_BOARD_ERROR = 0x104D,
        /// <summary>Start frame number(R)</summary>
        ACL_START_FRAME_NO = 0x104E,
        /// <summary>Cancel rule of initializing process for camera(R/O)</summary>
        ACL_CANCEL_INITIALIZE = 0x104F,
        /// <summary>Exposure period with CXP-12 spec.(R/W)</summary>
        ACL_EXP_CYCLE_EX = 0x1050,
        /// <summary>Exposure time with CXP-12 spec.(R/W)</summary>
        ACL_EXPOSURE_EX = 0x1051,
        /// <summary>Driver file name(R/O)</summary>
        ACL_DRIVER_NAME = 0x1052,
        /// <summary>The protection function of abnormal signal level(R/W)</summary>
        ACL_HW_PROTECT = 0x1053,
        ACL_BAYER_ENABLE = 0x1054,
        ACL_BAYER_INPUT_BIT = 0x1055,
        ACL_BAYER_OUTPUT_BIT = 0x1056,
        /// <summary>Enable zero padding of frame buffer.(R/W)</summary>
        ACL_BUFFER_ZERO_FILL = 0x1057,
        /// <summary>Output2 polarity of CCx signal.(R/W)</summary>
        ACL_CC_STOP = 0x1058,
        /// <summary>Address of the buffer that transferred image data(R)</summary>
        ACL_IMAGE_PTR = 0x10A0,
        /// <summary>CXP communication state(R)</summary>
        ACL_CXP_STATE = 0x1101,
        /// <summary>CXP Link reset(R/W)</summary>
        ACL_CXP_LINK_RESET = 0x1110,
        /// <summary>CXP communication speed(obsolete)</summary>
        [Obsolete("Please use the ACL_CXP_BITRATE")]
        ACL_CXP_LINK_SPEED = 0x1111,
        /// <summary>CXP communication speed(R/W)</summary>
        ACL_CXP_BITRATE = 0x1111,
        /// <summary>Register address of AcquisitionStart(R/W)</summary>
        ACL_CXP_ACQ_START_ADR = 0x1112,
        /// <summary>Register address of PixelFormat(R/W)</summary>
        ACL_CXP_PIX_FORMAT_ADR = 0x1113,
        /// <summary>Register value of AcquisitionStart(R/W)</summary>
        ACL_CXP_ACQ_START_VALUE = 0x1114,
        /// <summary>Register address of AcquisitionStop(R/W)</summary>
        ACL_CXP_ACQ_STOP_ADR = 0x1115,
        /// <summary>Register value of AcquisitionStop(R/W)</summary>
        ACL_CXP_ACQ_STOP_VALUE = 0x1116,
        /// <summary>Value of PixelFormat(R/W)</summary>
        ACL_CXP_PIX_FORMAT = 0x1117,
        /// <summary>TapGeometry enabled(R/W)</summary>
        ACL_CXP_TAPGEOMETRY = 0x1118,
        /// <summary>CXP3.0 Link reset(R/W)</summary>
        ACL_OPT_LINK_RESET = 0x1120,
        /// <summary>Link-timeout period in cameralink mode[ms](R/W)</summary>
        ACL_CXP_CAMLINK_TIMEOUT = 0x1121,
        /// <summary>Link-timeout period in screamer mode[ms](R/W)</summary>
        ACL_CXP_BDLINK_TIMEOUT = 0x1122,
        /// <summary>The clock division for SerTc(Tau) on LVDS with SerDes(R/W)</summary>
        ACL_LVDS_CCLK_SEL = 0x1201,
        /// <summary>The phase selection for SerTc(Tau) on LVDS with SerDes(R/W)</summary>
        ACL_LVDS_PHASE_SEL = 0x1202,
        /// <summary>Synch-SYNC selection in LVDS with SerDes(R/W)</summary>
        ACL_LVDS_SYNCLT_SEL = 0x1203,
        ACL_COUNT_RESET = 0x1210,
        ACL_COUNT_CC = 0x1211,
        ACL_COUNT_FVAL = 0x1212,
        ACL_COUNT_LVAL = 0x1213,
        ACL_COUNT_EXTTRIG = 0x1214,
        ACL_INTERVAL_EXTTRIG_1 = 0x1215,
        ACL_INTERVAL_EXTTRIG_2 = 0x1216,
        ACL_INTERVAL_EXTTRIG_3 = 0x1217,
        ACL_INTERVAL_EXTTRIG_4 = 0x1218,
        ACL_VIRTUAL_COMPORT = 0x1219,
        ACL_ENC_ABS_MODE = 0x1220,
        ACL_ENC_ABS_MP_COUNT = 0x1221,
        ACL_POCL_LITE_ENABLE = 0x1222,
        ACL_RGB_SWAP_ENABLE = 0x1223,
        ACL_NARROW10BIT_ENABLE = 0x1224,
        /// <summary>CXP Acquisition information(R)</summary>
        ACL_CAPTURE_FLAG = 0x1225,
        ACL_PORT_A_ASSIGN = 0x1230,
        ACL_PORT_B_ASSIGN = 0x1231,
        ACL_PORT_C_ASSIGN = 0x1232,
        ACL_PORT_D_ASSIGN = 0x1233,
        ACL_PORT_E_ASSIGN = 0x1234,
        ACL_PORT_F_ASSIGN = 0x1235,
        ACL_PORT_G_ASSIGN = 0x1236,
        ACL_PORT_H_ASSIGN = 0x1237,
        ACL_PORT_I_ASSIGN = 0x1238,
        ACL_PORT_J_ASSIGN = 0x1239,
        ACL_DATA_MASK_EX = 0x1240,
        ///<summary>Stop of CXP acquisition (R/W)</summary>
        [Obsolete("Please use the ACL_CXP_ACQUISITION_CONTROL")]
        ACL_ACQUISITION_STOP = 0x1241,
        ///<summary>Control of CXP acquisition(R/W)</summary>
        ACL_CXP_ACQUISITION_CONTROL = 0x1241,
        /// <summary>External trigger polarity(R/W)</summary>
        ACL_EXT_POL = 0x1242,
        /// <summary>Number of captured camera(R/O)</summary>
        [Obsolete("Please use the ACL_CXP_CONNECTION_NUM")]
        ACL_CONNECTION_NUM = 0x1243,
        ///<summary>Number of captured camera(R/O)</summary>
        ACL_CXP_CONNECTION_NUM = 0x1243,
        /// <summary>Encoder A CW/CCW</summary>
        ACL_A_CW_CCW = 0x1A01,
        /// <summary>Encoder B CW/CCW</summary>
        ACL_B_CW_CCW = 0x1A02,
        /// <summary>Frequency of EA signal [Hz]</summary>
        ACL_FREQ_A = 0x1A03,
        /// <summary>Frequency of EB signal [Hz]</summary>
        ACL_FREQ_B = 0x1A04,
        /// <summary>Frequency of EZ signal [Hz]</summary>
        ACL_FREQ_Z = 0x1A05,
        /// <summary>Frequency of SIO_CLK1 signal [Hz]</summary>
        ACL_FREQ_D = 0x1A18,
        /// <summary>Frequency of SIO_CLK2 signal [Hz]</summary>
        ACL_FREQ_E = 0x1A1E,
        /// <summary>Frequency of SIO_CLK3 signal [Hz]</summary>
        ACL_FREQ_F = 0x1A1F,
        /// <summary>Frequency of LVal signal [Hz]</summary>
        ACL_FREQ_LVAL = 0x1A06,
        /// <summary>Frequency of FVal signal [Hz]</summary>
        ACL_FREQ_FVAL = 0x1A07,
        /// <summary>Frequency of TTL1 signal [Hz]</summary>
        ACL_FREQ_TTL1 = 0x1A08,
        /// <summary>Frequency of TTL2 signal [Hz]</summary>
        ACL_FREQ_TTL2 = 0x1A09,
        /// <summary>Frequency of TTL3 signal [Hz]</summary>
        ACL_FREQ_TTL3 = 0x1A0A,
        /// <summary>Frequency of TTL4 signal [Hz]</summary>
        ACL_FREQ_TTL4 = 0x1A0B,
        /// <summary>Frequency of TTL5 signal [Hz]</summary>
        ACL_FREQ_TTL5 = 0x1A0C,
        /// <summary>Frequency of TTL6 signal [Hz]</summary>
        ACL_FREQ_TTL6 = 0x1A0D,
        /// <summary>Frequency of TTL7 signal [Hz]</summary>
        ACL_FREQ_TTL7 = 0x1A0E,
        /// <summary>Frequency of TTL8 signal [Hz]</summary>
        ACL_FREQ_TTL8 = 0x1A0F,
        /// <summary>Frequency of OPTICAL1 signal [Hz]</summary>
        ACL_FREQ_OPT1 = 0x1A10,
        /// <summary>Frequency of OPTICAL2 signal [Hz]</summary>
        ACL_FREQ_OPT2 = 0x1A11,
        /// <summary>Frequency of OPTICAL3 signal [Hz]</summary>
        ACL_FREQ_OPT3 = 0x1A12,
        /// <summary>Frequency of OPTICAL4 signal [Hz]</summary>
        ACL_FREQ_OPT4 = 0x1A13,
        /// <summary>Frequency of OPTICAL5 signal [Hz]</summary>
        ACL_FREQ_OPT5 = 0x1A14,
        /// <summary>Frequency of OPTICAL6 signal [Hz]</summary>
        ACL_FREQ_OPT6 = 0x1A15,
        /// <summary>
        /// These IDs fill the slots 0x1A19 to 0x1A1D, between FREQ_D and FREQ_E.
        /// </summary>
        ACL_FIFO_FULL = 0x1A19,
        ACL_BOARD_TEMP = 0x1A1A,
        ACL_FPGA_TEMP = 0x1A1B,
        ACL_INFRARED_ENABLE = 0x1A1C,
        ACL_FAN_RPM = 0x1A1D,
        /// <summary>Alarm status from camera(R/O)</summary>
        ACL_ALARM_STATUS = 0x1A22,
        /// <summary>CXP error count in all captured cameras(R/O)</summary>
        ACL_CXP_PHY_ERROR_COUNT = 0x1A23,
        ACL_FRAME_NO = 0x1A24,
        ACL_LINE_NO = 0x1A25,
        /// <summary>IP address of host machine(R)</summary>
        ACL_GIGE_HOST_IP = 0x1A26,
        /// <summary>Subnet mask of host machine(R)</summary>
        ACL_GIGE_HOST_SUBNETMASK = 0x1A27,
        /// <summary>Default gateway of host machine(R)</summary>
        ACL_GIGE_HOST_GATEWAY = 0x1A28,
        /// <summary>IP address of the connected camera(R)</summary>
        ACL_GIGE_CAM_IP = 0x1A30,
        /// <summary>Subnet mask of the connected camera</summary>
        ACL_GIGE_CAM_SUBNETMASK = 0x1A31,
        /// <summary>Default gateway of the connected camera(R)</summary>
        ACL_GIGE_CAM_GATEWAY = 0x1A32,
        /// <summary>
        /// Third name for 0x1241. Whichever of these names is passed, the same ID is sent.
        /// </summary>
        ACL_GIGE_ACQUISITION_CONTROL = 0x1241
    }
    /// <summary>
    /// Each input occupies one bit in groups of four: bits 0-3 TTL 1-4, 4-7 RS422 1-4, 8-11 OPT
    /// 1-4, 12-15 TTL 5-8, 16-19 RS422 5-8 and 20-23 OPT 5-8. For example, TTL_1 | OPT_2 = 0x201.
    /// </summary>
    [Flags]
    public enum GpinPinSels : uint
    {
        /// <summary>
        /// Zero means no input selected. HasFlag(ACL_EXTRG_DISABLE) is therefore true for every
        /// value, and selection should be tested with == instead.
        /// </summary>
        ACL_EXTRG_DISABLE = 0x000,
        ACL_EXTRG_TTL_1 = 0x001,
        ACL_EXTRG_TTL_2 = 0x002,
        ACL_EXTRG_TTL_3 = 0x004,
        ACL_EXTRG_TTL_4 = 0x008,
        ACL_EXTRG_RS422_1 = 0x010,
        ACL_EXTRG_RS422_2 = 0x020,
        ACL_EXTRG_RS422_3 = 0x040,
        ACL_EXTRG_RS422_4 = 0x080,
        ACL_EXTRG_OPT_1 = 0x100,
        ACL_EXTRG_OPT_2 = 0x200,
        ACL_EXTRG_OPT_3 = 0x400,
        ACL_EXTRG_OPT_4 = 0x800,
        /// <summary>
        /// This mask covers only the first four inputs of each kind (bits 0-11). Masking with it
        /// drops TTL 5-8, RS422 5-8 and OPT 5-8.
        /// </summary>
        ACL_EXTRG_MASK = 0xFFF,
        ACL_EXTRG_TTL_5 = 0x1000,
        ACL_EXTRG_TTL_6 = 0x2000,
        ACL_EXTRG_TTL_7 = 0x4000,
        ACL_EXTRG_TTL_8 = 0x8000,
        ACL_EXTRG_RS422_5 = 0x010000,
        ACL_EXTRG_RS422_6 = 0x020000,
        ACL_EXTRG_RS422_7 = 0x040000,
        ACL_EXTRG_RS422_8 = 0x080000,
        ACL_EXTRG_OPT_5 = 0x100000,
        ACL_EXTRG_OPT_6 = 0x200000,
        ACL_EXTRG_OPT_7 = 0x400000,
        ACL_EXTRG_OPT_8 = 0x800000,
        /// <summary>
        /// This mask covers all 24 input bits. Because it is a member, ToString on a value with all
        /// 24 bits set prints this name rather than the individual inputs.
        /// </summary>
        ACL_EXTRG_MASK_EX = 0xFFFFFF
    }
}
