/*
 * Declares P/Invoke bindings to the native AcapLib2.dll capture library, together with the structs
 * and constant tables those calls exchange. The open call returns a device handle, and that handle
 * is then passed with a channel number (hDev, nCh) into most of the other calls: setting and
 * reading parameters, supplying or locating frame buffers, grabbing, events and callbacks, serial
 * I/O, registers and camera features. Most entry points are declared twice, once with an IntPtr
 * handle and once, marked Obsolete, with an int handle; C# picks between them by the static type
 * of the handle argument. Two managed helpers add real logic: one stages the camera property list
 * in unmanaged memory for the native call, and one copies a captured frame out of the library's
 * buffer into a byte array.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Midalor
{
  /// <summary>
  /// Holds only static members and nested types, so it is never instantiated for its data; the
  /// protected AcapGetCameraPropertyList overload is reachable from a derived class, while the raw
  /// extern it wraps stays private.
  /// </summary>
  public class AcapLib2
  {
    /// <summary>
    /// Fills the older board table, whose stBoardIndex has 16 entries of a BOARDINDEX carrying only
    /// a name and an ID; the Obsolete attribute turns every call into a compile-time warning.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetBoardInfo")]
    [Obsolete]
    public static extern int AcapGetBoardInfo(ref AcapLib2.ACAPBOARDINFO pAcapBoardInfo);

    /// <summary>
    /// Needs no handle, so it can run before any channel is open; the struct goes by reference and
    /// the library writes nBoardNum and the board entries into it. Allocate stBoardIndex with 8
    /// elements first, because the marshaller copies a fixed SizeConst count.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetBoardInfoEx")]
    public static extern int AcapGetBoardInfoEx(ref AcapLib2.ACAPBOARDINFOEX pAcapBoardInfoEx);

    /// <summary>
    /// Binds the native AcapOpen under the C# name hAcapOpen because the int-returning AcapOpen
    /// further down has the same parameter list, and C# cannot overload on return type alone.
    /// cpBoardName is marshalled as an ANSI string, the DllImport default; the returned IntPtr is
    /// the hDev the per-channel calls take.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapOpen")]
    public static extern IntPtr hAcapOpen(string cpBoardName, int nBoardNo, int nCh);

    /// <summary>
    /// Takes the same (hDev, nCh) pair the channel was opened with; the int result is a status
    /// code, not an exception, so failures show only through the return value and the last-error
    /// calls.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapClose")]
    public static extern int AcapClose(IntPtr hDev, int nCh);

    /// <summary>
    /// ulType selects the parameter from the ids in COMMON, for example ACL_X_SIZE 4097; nValue is
    /// always passed as a 32-bit int whatever the parameter, and nMemNum is passed through
    /// unchanged.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetInfo")]
    public static extern int AcapSetInfo(IntPtr hDev, int nCh, uint ulType, int nMemNum, int nValue);

    /// <summary>
    /// npValue is by reference, so the library writes straight into the caller's int; its previous
    /// content is sent in as well, since ref marshals both ways.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetInfo")]
    public static extern int AcapGetInfo(IntPtr hDev, int nCh, uint ulType, int nMemNum, ref int npValue);

    /// <summary>
    /// pAddress is a raw pointer with no GC tracking, so if it refers to a managed array that array
    /// has to stay pinned for as long as the library can write into it.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetBufferAddress")]
    public static extern int AcapSetBufferAddress(IntPtr hDev, int nCh, uint ulType, int nMemNum, IntPtr pAddress);

    /// <summary>
    /// AcapMemCopy calls this with ulType 4256, the value of ACL_IMAGE_PTR, to find the memory
    /// behind slot nMemNum; the address comes back through the ref IntPtr.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetBufferAddress")]
    public static extern int AcapGetBufferAddress(IntPtr hDev, int nCh, uint ulType, int nMemNum, ref IntPtr pAddress);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapReflectParam")]
    public static extern int AcapReflectParam(IntPtr hDev, int nCh);

    /// <summary>
    /// nInputNum is passed through as a plain int; GrabStop and GrabAbort below take only the
    /// (hDev, nCh) pair.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGrabStart")]
    public static extern int AcapGrabStart(IntPtr hDev, int nCh, int nInputNum);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGrabStop")]
    public static extern int AcapGrabStop(IntPtr hDev, int nCh);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGrabAbort")]
    public static extern int AcapGrabAbort(IntPtr hDev, int nCh);

    /// <summary>
    /// cpFileName is marshalled as ANSI; the FILE constants hold 0 (read) and 1 (write) for
    /// nReadWriteFlag.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSelectFile")]
    public static extern int AcapSelectFile(IntPtr hDev, int nCh, string cpFileName, int nReadWriteFlag);

    /// <summary>
    /// Cycle and exposure are unsigned 32-bit, the other three settings are ints; the getter below
    /// returns the same five values in the same order through ref parameters.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetShutterTrigger")]
    public static extern int AcapSetShutterTrigger(IntPtr hDev, int nCh, uint ulExpCycle, uint ulExposure, int nExpPol, int nExpUnit, int nCCSel);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetShutterTrigger")]
    public static extern int AcapGetShutterTrigger(IntPtr hDev, int nCh, ref uint ulpExpCycle, ref uint ulpExposure, ref int npExpPol, ref int npExpUnit, ref int npCCSel);

    /// <summary>
    /// Carries a subset of the shutter-trigger arguments: cycle, exposure and polarity, with no
    /// unit or CC selection.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetLineTrigger")]
    public static extern int AcapSetLineTrigger(IntPtr hDev, int nCh, uint ulExpCycle, uint ulExposure, int nExpPol);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetLineTrigger")]
    public static extern int AcapGetLineTrigger(IntPtr hDev, int nCh, ref uint ulpExpCycle, ref uint ulpExposure, ref int npExpPol);

    /// <summary>
    /// nExtTrgEn pairs with the EXT_EN values 1 to 4; ulTimeout is the only unsigned argument.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetExternalTrigger")]
    public static extern int AcapSetExternalTrigger(IntPtr hDev, int nCh, int nExtTrgEn, int nExtTrgMode, int nExtTrgDly, int nExtTrgChatter, uint ulTimeout);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetExternalTrigger")]
    public static extern int AcapGetExternalTrigger(IntPtr hDev, int nCh, ref int npExtTrgEn, ref int npExtTrgMode, ref int npExtTrgDly, ref int npExtTrgChatter, ref uint ulpTimeout);

    /// <summary>
    /// Strobe delay and time are 16-bit ushort, so the largest expressible value is 65535 and an
    /// int source needs an explicit cast.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetStrobe")]
    public static extern int AcapSetStrobe(IntPtr hDev, int nCh, int nStrobeEn, ushort wStrobeDelay, ushort wStrobeTime);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetStrobe")]
    public static extern int AcapGetStrobe(IntPtr hDev, int nCh, ref int npStrobeEn, ref ushort wpStrobeDelay, ref ushort wpStrobeTime);

    /// <summary>
    /// Takes eight settings; the matching getter returns one more value, ulpComp2Count, which has
    /// no setter counterpart.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetEncoder")]
    public static extern int AcapSetEncoder(IntPtr hDev, int nCh, int nEncEnable, int nEncMode, int nEncStart, int nEncPhase, int nEncDirection, int nZPhaseEnable, uint ulCompare1, uint ulCompare2);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetEncoder")]
    public static extern int AcapGetEncoder(IntPtr hDev, int nCh, ref int npEncEnable, ref int npEncMode, ref int npEncStart, ref int npEncPhase, ref int npEncDirection, ref int npZPhaseEnable, ref uint ulpCompare1, ref uint ulpCompare2, ref uint ulpComp2Count);

    /// <summary>
    /// AcapSrcImage goes by value, so the marshaller sends a copy and nothing in it is written
    /// back; only pAcapDstImage, passed by ref, returns data. Both structs hold 256-element pointer
    /// arrays that must be allocated to that length.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapImageConvert")]
    public static extern int AcapImageConvert(IntPtr hDev, int nCh, AcapLib2.ACAPSRCIMAGE AcapSrcImage, int nDivUni, int nMode, ref AcapLib2.ACAPDSTIMAGE pAcapDstImage);

    /// <summary>
    /// Both ROI descriptors go by value, so neither struct is updated on return; any output can
    /// reach the caller only through memory that a pBuffer field points to.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapRoiConvert")]
    public static extern int AcapRoiConvert(IntPtr hDev, int nCh, AcapLib2.ACAPROIIMAGE AcapSrcRoiImage, AcapLib2.ACAPROIIMAGE AcapDstRoiImage);

    /// <summary>
    /// The plain form takes the camera-link bit settings as separate ints; the Ex form below moves
    /// them into BITASSIGNINFO, which adds arrays for tap direction and reserved words.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetBitAssign")]
    public static extern int AcapSetBitAssign(IntPtr hDev, int nCh, int nCameraBit, int nBitShift, int nTapNum, int nTapDir, int nCLMask);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetBitAssign")]
    public static extern int AcapGetBitAssign(IntPtr hDev, int nCh, ref int npCameraBit, ref int npBitShift, ref int npTapNum, ref int npTapDir, ref int npCLMask);

    /// <summary>
    /// BITASSIGNINFO is passed by ref; its three arrays must be allocated with 8, 2 and 12 elements
    /// before the call so the marshaller can lay out the fixed 128-byte block.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetBitAssignEx")]
    public static extern int AcapSetBitAssignEx(IntPtr hDev, int nCh, ref AcapLib2.BITASSIGNINFO pBitAssignInfo);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetBitAssignEx")]
    public static extern int AcapGetBitAssignEx(IntPtr hDev, int nCh, ref AcapLib2.BITASSIGNINFO pBitAssignInfo);

    /// <summary>
    /// Declared with out, so the three ints need no initial values and each is written by the call.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetFrameNo")]
    public static extern int AcapGetFrameNo(IntPtr hDev, int nCh, out int npFrame, out int npLine, out int npIndex);

    /// <summary>
    /// dwEvent takes the single-bit values of EVENT; bEventEnable is an int flag, not a C# bool.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetEvent")]
    public static extern int AcapSetEvent(IntPtr hDev, int nCh, uint dwEvent, int bEventEnable);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapWaitEvent")]
    public static extern int AcapWaitEvent(IntPtr hDev, int nCh, uint dwEvent, uint dwTimeout);

    /// <summary>
    /// fEventFunc is a raw function pointer, typically from Marshal.GetFunctionPointerForDelegate;
    /// the delegate must stay referenced from managed code while registered, because the garbage
    /// collector does not see the copy the native side holds.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapRegistCallback")]
    public static extern int AcapRegistCallback(IntPtr hDev, int nCh, uint dwEventMask, IntPtr fEventFunc);

    /// <summary>
    /// Same as AcapRegistCallback with one more opaque pointer, pParam, handed to the library
    /// alongside the callback.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapRegistCallbackEx")]
    public static extern int AcapRegistCallbackEx(IntPtr hDev, int nCh, uint dwEventMask, IntPtr fEventFunc, IntPtr pParam);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialOpen")]
    public static extern int AcapSerialOpen(IntPtr hDev, int nCh);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialClose")]
    public static extern int AcapSerialClose(IntPtr hDev, int nCh);

    /// <summary>
    /// bAscii is an int flag; the command and the start and end strings are all marshalled as ANSI
    /// strings.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialWrite")]
    public static extern int AcapSerialWrite(IntPtr hDev, int nCh, int bAscii, string cpWriteCommand, string cpStartStr, string cpEndStr);

    /// <summary>
    /// Marshalling sizes the native buffer from cpReadCommand's capacity, so give the StringBuilder
    /// at least nBufferSize capacity; npByte is by ref and receives the byte count.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialRead")]
    public static extern int AcapSerialRead(IntPtr hDev, int nCh, int bAscii, uint ulTimeout, int nBufferSize, string cpEndStr, StringBuilder cpReadCommand, ref int npByte);

    /// <summary>
    /// The data goes through a raw IntPtr, so the caller supplies unmanaged or pinned memory
    /// holding at least nBufferSize bytes.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialWriteBinary")]
    public static extern int AcapSerialWriteBinary(IntPtr hDev, int nCh, int nAddress, int nBufferSize, IntPtr cpBinaryBuffer);

    /// <summary>
    /// Its parameter order differs from the write call: ulTimeout comes before the address, and the
    /// count goes back through npByte.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialReadBinary")]
    public static extern int AcapSerialReadBinary(IntPtr hDev, int nCh, uint ulTimeout, int nAdress, int nBufferSize, IntPtr cpBinaryBuffer, ref int npByte);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialSetParameter")]
    public static extern int AcapSerialSetParameter(IntPtr hDev, int nCh, int nBaudRate, int nDataBit, int nParity, int nStopBit, int nFlow);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialGetParameter")]
    public static extern int AcapSerialGetParameter(IntPtr hDev, int nCh, ref int npBaudRate, ref int npDataBit, ref int npParity, ref int npStopBit, ref int npFlow);

    /// <summary>
    /// Takes no handle: cpFileName is an ANSI string and the version text is written into cpVerRev,
    /// whose capacity the caller sets before the call.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetFileVersion")]
    public static extern int AcapGetFileVersion(string cpFileName, StringBuilder cpVerRev);

    /// <summary>
    /// Returns nothing; the error is delivered only through the ref struct, and bErrReset is an int
    /// flag passed as is.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetLastErrorCode")]
    public static extern void AcapGetLastErrorCode(ref AcapLib2.ACAPERRORINFO pAcapErrInfo, int bErrReset);

    /// <summary>
    /// Register read and write take a register type, an unsigned address and an unsigned value; the
    /// getter returns the value through its ref parameter.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetReg")]
    public static extern int AcapSetReg(IntPtr hDev, int nCh, int nRegType, uint dwAddress, uint dwValue);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetReg")]
    public static extern int AcapGetReg(IntPtr hDev, int nCh, int nRegType, uint dwAddress, ref uint dwpValue);

    /// <summary>
    /// pAclBuffInfo is a raw pointer, so none of the ACL_BUFF_INFO structs is bound to it by type;
    /// a caller lays one out in unmanaged memory, for instance with Marshal.StructureToPtr, and
    /// keeps it alive for the call.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetDmaOptionEx")]
    public static extern int AcapSetDmaOptionEx(IntPtr hDev, int nCh, int nMemNum, IntPtr pAclBuffInfo);

    /// <summary>
    /// Both the size and the pointer come back through ref parameters; the IntPtr refers to memory
    /// on the native side.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetDmaOptionEx")]
    public static extern int AcapGetDmaOptionEx(IntPtr hDev, int nCh, int nMemNum, ref uint dwpBuffInfoSize, ref IntPtr pAclBuffInfo);

    /// <summary>
    /// The output level travels as one unsigned 32-bit value.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetGPOut")]
    public static extern int AcapSetGPOut(IntPtr hDev, int nCh, uint dwOutputLevel);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetGPOut")]
    public static extern int AcapGetGPOut(IntPtr hDev, int nCh, ref uint dwpOutputLevel);

    /// <summary>
    /// pFeatureName is an ANSI string; the result struct carries a 32-slot entry array that must be
    /// allocated to that length before the call.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetCameraFeatureInfo")]
    public static extern int AcapGetCameraFeatureInfo(IntPtr hDev, int nCh, string pFeatureName, int nOption, ref AcapLib2.ACL_CAM_FEATURE_INFO pFeatureInfo);

    /// <summary>
    /// Fills a struct of three 64-slot arrays, each of which has to be allocated with 64 elements
    /// before the call.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetCameraCategoryFeatureList")]
    public static extern int AcapGetCameraCategoryFeatureList(IntPtr hDev, int nCh, string pCategoryName, int nOption, ref AcapLib2.ACL_CAM_FEATURE_LIST pList);

    /// <summary>
    /// Private raw form that takes an IntPtr; managed callers go through the protected overload
    /// below, which allocates and reads back the ACL_CAM_PROPERTY_LIST for them.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetCameraPropertyList")]
    private static extern int AcapGetCameraPropertyList(IntPtr hDev, int nCh, string pNodeName, int nOption, IntPtr pPropList);

    /// <summary>
    /// Unlike AcapGetLastErrorCode it takes a channel but no handle and returns an int; the
    /// extended struct it fills carries the longer message field.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetLastErrorCodeEx")]
    public static extern int AcapGetLastErrorCodeEx(int nCh, ref AcapLib2.ACAPERRORINFOEX pAcapErrInfoEx, int bErrReset);

    /// <summary>
    /// Same native AcapOpen as hAcapOpen, but the handle comes back as a 32-bit int; the int-handle
    /// overloads that follow pair with this result.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapOpen")]
    [Obsolete("Please change the data type of return value to \"IntPtr\" and use AcapOpen")]
    public static extern int AcapOpen(string cpBoardName, int nBoardNo, int nCh);

    /// <summary>
    /// From here on each declaration repeats an IntPtr binding above with hDev typed as int;
    /// overload resolution chooses one of these when the handle variable is an int, and each such
    /// call raises the Obsolete warning.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapClose")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapClose(int hDev, int nCh);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetInfo")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetInfo(int hDev, int nCh, uint ulType, int nMemNum, int nValue);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetInfo")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetInfo(int hDev, int nCh, uint ulType, int nMemNum, ref int npValue);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetBufferAddress")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetBufferAddress(int hDev, int nCh, uint ulType, int nMemNum, IntPtr pAddress);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetBufferAddress")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetBufferAddress(int hDev, int nCh, uint ulType, int nMemNum, ref IntPtr pAddress);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapReflectParam")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapReflectParam(int hDev, int nCh);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGrabStart")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGrabStart(int hDev, int nCh, int nInputNum);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGrabStop")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGrabStop(int hDev, int nCh);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGrabAbort")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGrabAbort(int hDev, int nCh);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSelectFile")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSelectFile(int hDev, int nCh, string cpFileName, int nReadWriteFlag);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetShutterTrigger")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetShutterTrigger(int hDev, int nCh, uint ulExpCycle, uint ulExposure, int nExpPol, int nExpUnit, int nCCSel);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetShutterTrigger")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetShutterTrigger(int hDev, int nCh, ref uint ulpExpCycle, ref uint ulpExposure, ref int npExpPol, ref int npExpUnit, ref int npCCSel);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetLineTrigger")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetLineTrigger(int hDev, int nCh, uint ulExpCycle, uint ulExposure, int nExpPol);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetLineTrigger")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetLineTrigger(int hDev, int nCh, ref uint ulpExpCycle, ref uint ulpExposure, ref int npExpPol);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetExternalTrigger")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetExternalTrigger(int hDev, int nCh, int nExtTrgEn, int nExtTrgMode, int nExtTrgDly, int nExtTrgChatter, uint ulTimeout);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetExternalTrigger")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetExternalTrigger(int hDev, int nCh, ref int npExtTrgEn, ref int npExtTrgMode, ref int npExtTrgDly, ref int npExtTrgChatter, ref uint ulpTimeout);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetStrobe")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetStrobe(int hDev, int nCh, int nStrobeEn, ushort wStrobeDelay, ushort wStrobeTime);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetStrobe")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetStrobe(int hDev, int nCh, ref int npStrobeEn, ref ushort wpStrobeDelay, ref ushort wpStrobeTime);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetEncoder")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetEncoder(int hDev, int nCh, int nEncEnable, int nEncMode, int nEncStart, int nEncPhase, int nEncDirection, int nZPhaseEnable, uint ulCompare1, uint ulCompare2);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetEncoder")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetEncoder(int hDev, int nCh, ref int npEncEnable, ref int npEncMode, ref int npEncStart, ref int npEncPhase, ref int npEncDirection, ref int npZPhaseEnable, ref uint ulpCompare1, ref uint ulpCompare2, ref uint ulpComp2Count);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapImageConvert")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapImageConvert(int hDev, int nCh, AcapLib2.ACAPSRCIMAGE AcapSrcImage, int nDivUni, int nMode, ref AcapLib2.ACAPDSTIMAGE pAcapDstImage);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapRoiConvert")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapRoiConvert(int hDev, int nCh, AcapLib2.ACAPROIIMAGE AcapSrcRoiImage, AcapLib2.ACAPROIIMAGE AcapDstRoiImage);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetBitAssign")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetBitAssign(int hDev, int nCh, int nCameraBit, int nBitShift, int nTapNum, int nTapDir, int nCLMask);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetBitAssign")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetBitAssign(int hDev, int nCh, ref int npCameraBit, ref int npBitShift, ref int npTapNum, ref int npTapDir, ref int npCLMask);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetBitAssignEx")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetBitAssignEx(int hDev, int nCh, ref AcapLib2.BITASSIGNINFO pBitAssignInfo);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetBitAssignEx")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetBitAssignEx(int hDev, int nCh, ref AcapLib2.BITASSIGNINFO pBitAssignInfo);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetFrameNo")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetFrameNo(int hDev, int nCh, out int npFrame, out int npLine, out int npIndex);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetEvent")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetEvent(int hDev, int nCh, uint dwEvent, int bEventEnable);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapWaitEvent")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapWaitEvent(int hDev, int nCh, uint dwEvent, uint dwTimeout);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapRegistCallback")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapRegistCallback(int hDev, int nCh, uint dwEventMask, IntPtr fEventFunc);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapRegistCallbackEx")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapRegistCallbackEx(int hDev, int nCh, uint dwEventMask, IntPtr fEventFunc, IntPtr pParam);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialOpen")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSerialOpen(int hDev, int nCh);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialClose")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSerialClose(int hDev, int nCh);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialWrite")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSerialWrite(int hDev, int nCh, int bAscii, string cpWriteCommand, string cpStartStr, string cpEndStr);

    /// <summary>
    /// This int-handle AcapSerialRead receives into a byte[] rather than a StringBuilder, so the
    /// caller gets raw bytes and decodes any text itself; size the array to at least nBufferSize.
    /// </summary>
    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialRead")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSerialRead(int hDev, int nCh, int bAscii, uint ulTimeout, int nBufferSize, string cpEndStr, byte[] cpReadCommand, ref int npByte);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialSetParameter")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSerialSetParameter(int hDev, int nCh, int nBaudRate, int nDataBit, int nParity, int nStopBit, int nFlow);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSerialGetParameter")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSerialGetParameter(int hDev, int nCh, ref int npBaudRate, ref int npDataBit, ref int npParity, ref int npStopBit, ref int npFlow);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetReg")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetReg(int hDev, int nCh, int nRegType, uint dwAddress, uint dwValue);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetReg")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetReg(int hDev, int nCh, int nRegType, uint dwAddress, ref uint dwpValue);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetDmaOptionEx")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetDmaOptionEx(int hDev, int nCh, int nMemNum, IntPtr pAclBuffInfo);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetDmaOptionEx")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetDmaOptionEx(int hDev, int nCh, int nMemNum, ref uint dwpBuffInfoSize, ref IntPtr pAclBuffInfo);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapSetGPOut")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapSetGPOut(int hDev, int nCh, uint dwOutputLevel);

    [DllImport("AcapLib2.dll", EntryPoint = "AcapGetGPOut")]
    [Obsolete("Please change the data type of \"hDev\" to \"IntPtr\".")]
    public static extern int AcapGetGPOut(int hDev, int nCh, ref uint dwpOutputLevel);

    /// <summary>
    /// Stages the property list in unmanaged memory: allocate a block of the marshalled size, let
    /// the library fill it, copy it into the caller's object, free the block. With ANSI strings the
    /// size is 8 + 32×128 + 32×2048 + 32×128 = 73736 bytes. A null pPropList makes Marshal.SizeOf
    /// throw before anything is allocated.
    /// </summary>
    protected static int AcapGetCameraPropertyList(IntPtr hDev, int nCh, string pNodeName, int nOption, ref AcapLib2.ACL_CAM_PROPERTY_LIST pPropList)
    {
      // The native status is returned unchanged, and the copy into pPropList happens whatever that
      // status is, so callers check the result before trusting the fields.
      int result = 0;
      IntPtr buffer = IntPtr.Zero;
      // The size comes from the marshalled layout of the class, not its managed footprint;
      // AllocHGlobal does not clear the memory it returns.
      buffer = Marshal.AllocHGlobal(Marshal.SizeOf((object) pPropList));
      try
      {
        result = AcapLib2.AcapGetCameraPropertyList(hDev, nCh, pNodeName, nOption, buffer);
        // The PtrToStructure overload taking an object overwrites the fields of an existing
        // instance; it accepts only a class with sequential or explicit layout, which is why
        // ACL_CAM_PROPERTY_LIST is a class and not a struct.
        Marshal.PtrToStructure(buffer, (object) pPropList);
      }
      finally
      {
        // Runs even if the native call or the copy throws, so the unmanaged block is released on
        // every path.
        Marshal.FreeHGlobal(buffer);
      }
      return result;
    }

    /// <summary>
    /// Copies one frame from memory slot nMem into pImg and returns false instead of letting any
    /// exception escape. The byte count is w × h × bytes per pixel; for w 640, h 480 and bit 12
    /// that is 640 × 480 × 2 = 614400 bytes, and pImg must hold at least that many or the copy
    /// throws and the result is false.
    /// </summary>
    public static bool AcapMemCopy(IntPtr hDev, int nCh, int nMem, int w, int h, int bit, byte[] pImg)
    {
      try
      {
        IntPtr address = IntPtr.Zero;
        // Integer ceiling of bit/8: bit 8 gives 1, 10 and 16 give 2, 24 gives 3; bit 0 gives 0, so
        // nothing is copied.
        int bytesPerPixel = (bit + 7) / 8;
        // 4256U is the value of ACL_IMAGE_PTR in COMMON; address holds the buffer address on
        // return.
        AcapLib2.AcapGetBufferAddress(hDev, nCh, 4256U, nMem, ref address);
        // Only the first w × h × bytesPerPixel bytes of pImg are overwritten, starting at index 0;
        // a negative length makes Marshal.Copy throw, which ends in false.
        Marshal.Copy(address, pImg, 0, w * h * bytesPerPixel);
      }
      catch (Exception)
      {
        // Every exception type lands here, so the caller learns only that the copy failed, not
        // why.
        return false;
      }
      return true;
    }

    /// <summary>
    /// CharSet.None marshals like Ansi, so each ByValTStr slot of N characters takes N bytes; the
    /// type is a class so the property wrapper can fill an existing instance in place.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.None)]
    public class ACL_CAM_PROPERTY_LIST
    {
      /// <summary>
      /// 64-bit count at the start of the block, followed by three 32-slot arrays laid out one
      /// after another.
      /// </summary>
      public long PropertyNum;
      /// <summary>
      /// 32 slots of 128 characters each, 4096 bytes; allocate all 32 elements before marshalling.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.PROP_NAME[] PropertyArray;
      /// <summary>
      /// 32 slots of 2048 characters each, 65536 bytes, most of the 73736-byte block.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.PROP_VALUE[] PropertyValue;
      /// <summary>
      /// Another 32 slots of 128 characters, 4096 bytes, closing the layout.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.PROP_ATTR[] PropertyAttrValue;
    }

    /// <summary>
    /// Older board table with 16 entries; the Ex form below has 8 entries with more fields per
    /// board.
    /// </summary>
    [Obsolete]
    public struct ACAPBOARDINFO
    {
      public int nBoardNum;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.ACAPBOARDINFO.BOARDINDEX[] stBoardIndex;

      public struct BOARDINDEX
      {
        /// <summary>
        /// ByValTStr counts the terminating null inside SizeConst, so a name holds at most 15
        /// characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string pBoardName;
        public int nBoardID;
      }
    }

    /// <summary>
    /// Its 8 entries match MACRO_VALUE.MAX_BOARD, and each name field matches MAX_BOARD_NAME 16.
    /// </summary>
    public struct ACAPBOARDINFOEX
    {
      public int nBoardNum;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.ACAPBOARDINFOEX.BOARDINDEX[] stBoardIndex;

      public struct BOARDINDEX
      {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string pBoardName;
        public int nBoardID;
        public int nDevice;
        public int nCustom;
        public int nChannelNum;
        public int nFpgaVer;
        /// <summary>
        /// A 64-bit field; in sequential layout it aligns to 8, so each entry takes 16 + 5×4 = 36
        /// bytes, padded to 40, plus 8 = 48 bytes.
        /// </summary>
        public long nSerialNo;
      }
    }

    /// <summary>
    /// Destination of AcapImageConvert: 256 buffer pointers and four ints, passed by ref so the
    /// ints can come back filled.
    /// </summary>
    public struct ACAPDSTIMAGE
    {
      /// <summary>
      /// SysInt elements are pointer-sized, so the array is 1024 bytes in a 32-bit process and 2048
      /// in a 64-bit one, and the struct size changes with bitness.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.SysInt)]
      public IntPtr[] pDstBuff;
      public int npDstX;
      public int npDstY;
      public int npDstBit;
      public int npDstNum;
    }

    /// <summary>
    /// Filled by AcapGetLastErrorCode; the uint fields hold codes of the kinds tabled in
    /// COMMON_ERROR and the APX board tables.
    /// </summary>
    public struct ACAPERRORINFO
    {
      public int nChannel;
      public uint dwCommonErrorCode;
      public uint dwBoardErrorCode;
      public uint dwExtendErrorCode;
    }

    /// <summary>
    /// Adds three more codes, 32 reserved words and a 2048-character message; with ANSI text it is
    /// 7×4 + 32×4 + 2048 = 2204 bytes.
    /// </summary>
    public struct ACAPERRORINFOEX
    {
      public int nChannel;
      public uint dwCommonErrorCode;
      public uint dwBoardErrorCode;
      public uint dwExtendErrorCode;
      public int nGCErrorCode;
      public int nBaseErrorCode;
      public uint dwAckCode;
      /// <summary>
      /// Allocate with exactly 32 elements before passing the struct by ref, since the layout
      /// reserves that fixed count.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public uint[] reserved;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
      private string pErrMsg;
    }

    /// <summary>
    /// ROI descriptor passed by value to AcapRoiConvert: a buffer pointer, the image size and bit
    /// width, shift settings, and an inline rectangle.
    /// </summary>
    public struct ACAPROIIMAGE
    {
      public IntPtr pBuffer;
      public int nWidth;
      public int nHeight;
      public int nBitWidth;
      public int nShiftFlag;
      public int nShift;
      /// <summary>
      /// Embedded by value, so its four ints follow nShift directly in the layout rather than being
      /// referenced through a pointer.
      /// </summary>
      public AcapLib2.ROIIMAGE stRoiImage;
    }

    /// <summary>
    /// Source for AcapImageConvert: up to 256 buffer pointers, nDivideNum alongside them, then the
    /// source size and bit width.
    /// </summary>
    public struct ACAPSRCIMAGE
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.SysInt)]
      public IntPtr[] pSrcBuff;
      public int nDivideNum;
      public int nSrcX;
      public int nSrcY;
      public int nSrcBit;
    }

    /// <summary>
    /// Buffer-type values 0 to 3, uint like the DmaType and size fields of the ACL_BUFF_INFO
    /// structs.
    /// </summary>
    [Obsolete]
    public struct ACL_BUFFTYPE
    {
      public const uint ACL_BUFFTYPE_INTERNAL = 0;
      public const uint ACL_BUFFTYPE_EXTERNAL = 1;
      public const uint ACL_BUFFTYPE_KERNEL = 2;
      public const uint ACL_BUFFTYPE_KERNEL_EX = 3;
    }

    /// <summary>
    /// Divide form: the Region array has SizeConst 1, so the marshalled struct holds exactly one
    /// ACL_REGION inline whatever NumOfRegions says.
    /// </summary>
    public struct ACL_BUFF_INFO_DIVIDE
    {
      /// <summary>
      /// SizeOf is sent first with the rest; EXTEND_BUF_ERROR lists an ACL_BUFFINFO_ERR_SIZEOF
      /// result among the buffer-info codes.
      /// </summary>
      public uint SizeOf;
      public uint TransferXSize;
      public uint TransferYSize;
      public uint BitWidth;
      public uint DmaType;
      public uint NumOfRegions;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.ACL_REGION[] Region;
    }

    /// <summary>
    /// Resize form: transfer size, bit width, DMA type and a single pointer-sized buffer address.
    /// </summary>
    public struct ACL_BUFF_INFO_RESIZE
    {
      public uint SizeOf;
      public uint TransferXSize;
      public uint TransferYSize;
      public uint BitWidth;
      public uint DmaType;
      public IntPtr pBuffer;
    }

    /// <summary>
    /// ROI form: a buffer size separate from the transfer size, plus X and Y offsets into that
    /// buffer, and the buffer address last.
    /// </summary>
    public struct ACL_BUFF_INFO_ROI
    {
      public uint SizeOf;
      public uint TransferXSize;
      public uint TransferYSize;
      public uint BitWidth;
      public uint DmaType;
      public uint BufferXSize;
      public uint BufferYSize;
      public uint XOffset;
      public uint YOffset;
      public IntPtr pBuffer;
    }

    /// <summary>
    /// Fixed 32 entry slots of 128 characters plus limits as doubles; EntryArray must be allocated
    /// with 32 elements before the ref call.
    /// </summary>
    public struct ACL_CAM_FEATURE_INFO
    {
      public int nType;
      public int nEntryStrNum;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.ENTRY_STR[] EntryArray;
      /// <summary>
      /// 32 characters including the terminator, so at most 31 characters come through.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string AccessMode;
      public double ValueMax;
      public double ValueMin;
      public double ValueInc;
    }

    /// <summary>
    /// Three parallel fixed blocks of 64: category names, 64-bit values in NextCategoryNum, and
    /// feature names, with 64-bit counts before the name arrays.
    /// </summary>
    public struct ACL_CAM_FEATURE_LIST
    {
      public long CategoryNum;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.CATEGORY_NAME[] CategoryNameArray;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
      public long[] NextCategoryNum;
      public long FeatureNum;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.Struct)]
      public AcapLib2.FEATURE_NAME[] FeatureNameArray;
    }

    /// <summary>
    /// DMA type values 0 to 2, uint to match the DmaType fields.
    /// </summary>
    [Obsolete]
    public struct ACL_DMATYPE
    {
      public const uint ACL_DMATYPE_NORMAL = 0;
      public const uint ACL_DMATYPE_YREVERSE = 1;
      public const uint ACL_DMATYPE_VERT_REMAP = 2;
    }

    /// <summary>
    /// Six uints then a pointer: 28 bytes in a 32-bit process and 32 bytes in a 64-bit one.
    /// </summary>
    public struct ACL_REGION
    {
      public uint XSize;
      public uint YSize;
      public uint XOffset;
      public uint YOffset;
      public uint Size;
      public uint DmaType;
      public IntPtr pBuffer;
    }

    /// <summary>
    /// Codes for this board run from 61441 (0xF001) to NOT_SUPPORT at 61695 (0xF0FF);
    /// ACL_3300_NO_ERROR is 0.
    /// </summary>
    [Obsolete("Please use the enum APX3300Errors", false)]
    public struct APX3300_ERROR
    {
      public const uint ACL_3300_NO_ERROR = 0;
      public const uint ACL_3300_DRIVER_ERROR = 61441;
      public const uint ACL_3300_INVALID_PARAM = 61442;
      public const uint ACL_3300_NO_DEVICE = 61443;
      public const uint ACL_3300_EVENT_ERROR = 61444;
      public const uint ACL_3300_INVALID_HANDLE = 61445;
      public const uint ACL_3300_INVALID_CAPTURE = 61446;
      public const uint ACL_3300_CAPTURE_RUNNING = 61447;
      public const uint ACL_3300_TIME_OUT = 61448;
      public const uint ACL_3300_INSUFFICIENT_CONFIG = 61449;
      public const uint ACL_3300_NOT_CONNECTED_CAMERA = 61450;
      public const uint ACL_3300_NULL_POINTER_ERROR = 61451;
      public const uint ACL_3300_X_SIZE_ERROR = 61452;
      public const uint ACL_3300_Y_SIZE_ERROR = 61453;
      public const uint ACL_3300_BITSHIFT_ERROR = 61454;
      public const uint ACL_3300_TAPNUM_ERROR = 61455;
      public const uint ACL_3300_SET_BUFFER_ERROR = 61456;
      public const uint ACL_3300_CAMERA_KIND_ERROR = 61457;
      public const uint ACL_3300_GRAB_ABORT = 61458;
      public const uint ACL_3300_CH_NOT_OPENED = 61459;
      public const uint ACL_3300_FIFO_ERROR = 61460;
      public const uint ACL_3300_DMA_ERROR = 61461;
      public const uint ACL_3300_GET_REGISTRY_KEY_ERROR = 61462;
      public const uint ACL_3300_DLL_DRIVER_ERROR = 61463;
      public const uint ACL_3300_INTERNAL_LIBRARY_ERROR = 61464;
      public const uint ACL_3300_UNKNOWN_ERROR = 61465;
      public const uint ACL_3300_INVALID_CAMBIT = 61472;
      public const uint ACL_3300_OPEN_ALREADY = 61473;
      public const uint ACL_3300_INVALID_EVENT = 61476;
      public const uint ACL_3300_SETEVENT_ALREADY = 61477;
      public const uint ACL_3300_CREATEEVENT_FAILED = 61478;
      public const uint ACL_3300_WAITEVENT_ALREADY = 61479;
      public const uint ACL_3300_EVENT_NOT_IDLE = 61480;
      public const uint ACL_3300_CALLBACK_ALREADY = 61481;
      public const uint ACL_3300_INVALID_CC = 61482;
      public const uint ACL_3300_INVALID_BUFFER = 61483;
      public const uint ACL_3300_INVALID_XDELAY = 61484;
      public const uint ACL_3300_INVALID_YDELAY = 61485;
      public const uint ACL_3300_INVALID_POWER_STATE = 61486;
      public const uint ACL_3300_POWER_STATE_ERROR = 61487;
      public const uint ACL_3300_POWER_ON_TIMEOUT = 61488;
      public const uint ACL_3300_POWER_OFF_TIMEOUT = 61489;
      public const uint ACL_3300_TAP_SEL_ERROR = 61490;
      public const uint ACL_3300_ARRANGE_X_ERROR = 61491;
      public const uint ACL_3300_CXP_ACK_ERROR = 61504;
      public const uint ACL_3300_CXP_EMPTY_ERROR = 61505;
      public const uint ACL_3300_OPT_RD_REQ_ERROR = 61520;
      public const uint ACL_3300_INTERNAL_GEN_LIBRARY_ERROR = 61521;
      public const uint ACL_3300_NOT_SUPPORT = 61695;
    }

    /// <summary>
    /// Codes run from 62977 (0xF601) to NOT_SUPPORT at 63231 (0xF6FF); this table has no NO_ERROR
    /// entry.
    /// </summary>
    [Obsolete]
    public struct APX3311_ERROR
    {
      public const uint ACL_3311_DRIVER_ERROR = 62977;
      public const uint ACL_3311_INVALID_PARAM = 62978;
      public const uint ACL_3311_NO_DEVICE = 62979;
      public const uint ACL_3311_CAPTURE_RUNNING = 62983;
      public const uint ACL_3311_TIME_OUT = 62984;
      public const uint ACL_3311_NOT_CONNECTED_CAMERA = 62986;
      public const uint ACL_3311_NULL_POINTER_ERROR = 62987;
      public const uint ACL_3311_X_SIZE_ERROR = 62988;
      public const uint ACL_3311_Y_SIZE_ERROR = 62989;
      public const uint ACL_3311_SET_BUFFER_ERROR = 62990;
      public const uint ACL_3311_GRAB_ABORT = 62992;
      public const uint ACL_3311_CAMERA_KIND_ERROR = 62993;
      public const uint ACL_3311_INTERNAL_LIBRARY_ERROR = 63000;
      public const uint ACL_3311_UNKNOWN_ERROR = 63001;
      public const uint ACL_3311_INVALID_CAMBIT = 63008;
      public const uint ACL_3311_OPEN_ALREADY = 63009;
      public const uint ACL_3311_CREATE_THREAD = 63010;
      public const uint ACL_3311_KILL_THREAD = 63011;
      public const uint ACL_3311_INVALID_EVENT = 63012;
      public const uint ACL_3311_SETEVENT_ALREADY = 63013;
      public const uint ACL_3311_CREATEEVENT_FAILED = 63014;
      public const uint ACL_3311_WAITEVENT_ALREADY = 63015;
      public const uint ACL_3311_EVENT_NOT_IDLE = 63016;
      public const uint ACL_3311_CALLBACK_ALREADY = 63017;
      public const uint ACL_3311_INVALID_CC = 63018;
      public const uint ACL_3311_INVALID_BUFFER = 63019;
      public const uint ACL_3311_INVALID_XDELAY = 63020;
      public const uint ACL_3311_INVALID_YDELAY = 63021;
      public const uint ACL_3311_INVALID_POWER_STATE = 63022;
      public const uint ACL_3311_POWER_STATE_ERROR = 63023;
      public const uint ACL_3311_POWER_ON_TIMEOUT = 63024;
      public const uint ACL_3311_POWER_OFF_TIMEOUT = 63025;
      public const uint ACL_3311_LUT_NOT_EDIT = 63026;
      public const uint ACL_3311_LUT_EDIT_ALREADY = 63027;
      public const uint ACL_3311_NOT_SUPPORT = 63231;
    }

    /// <summary>
    /// Codes run from 62209 (0xF301) to NOT_SUPPORT at 62463 (0xF3FF).
    /// </summary>
    [Obsolete]
    public struct APX3312_ERROR
    {
      public const uint ACL_3312_NO_ERROR = 0;
      public const uint ACL_3312_DRIVER_ERROR = 62209;
      public const uint ACL_3312_INVALID_PARAM = 62210;
      public const uint ACL_3312_NO_DEVICE = 62211;
      public const uint ACL_3312_EVENT_ERROR = 62212;
      public const uint ACL_3312_INVALID_HANDLE = 62213;
      public const uint ACL_3312_INVALID_CAPTURE = 62214;
      public const uint ACL_3312_CAPTURE_RUNNING = 62215;
      public const uint ACL_3312_TIME_OUT = 62216;
      public const uint ACL_3312_INSUFFICIENT_CONFIG = 62217;
      public const uint ACL_3312_NOT_CONNECTED_CAMERA = 62218;
      public const uint ACL_3312_NULL_POINTER_ERROR = 62219;
      public const uint ACL_3312_X_SIZE_ERROR = 62220;
      public const uint ACL_3312_Y_SIZE_ERROR = 62221;
      public const uint ACL_3312_SET_BUFFER_ERROR = 62222;
      public const uint ACL_3312_CAMERA_KIND_ERROR = 62223;
      public const uint ACL_3312_GRAB_ABORT = 62224;
      public const uint ACL_3312_CH_NOT_OPENED = 62225;
      public const uint ACL_3312_FIFO_ERROR = 62226;
      public const uint ACL_3312_DMA_ERROR = 62227;
      public const uint ACL_3312_GET_REGISTRY_KEY_ERROR = 62228;
      public const uint ACL_3312_NOT_CONNECTED_CAM1 = 62229;
      public const uint ACL_3312_NOT_CONNECTED_CAM2 = 62230;
      public const uint ACL_3312_POCL_STATUS_ERROR = 62231;
      public const uint ACL_3312_DLL_DRIVER_ERROR = 62232;
      public const uint ACL_3312_INTERNAL_LIBRARY_ERROR = 62233;
      public const uint ACL_3312_UNKNOWN_ERROR = 62234;
      public const uint ACL_3312_NOT_USED_64BITOS = 62235;
      public const uint ACL_3312_NOT_SUPPORT = 62463;
    }

    /// <summary>
    /// Codes run from 62465 (0xF401) to NOT_SUPPORT at 62719 (0xF4FF).
    /// </summary>
    [Obsolete]
    public struct APX3313_ERROR
    {
      public const uint ACL_3313_NO_ERROR = 0;
      public const uint ACL_3313_DRIVER_ERROR = 62465;
      public const uint ACL_3313_INVALID_PARAM = 62466;
      public const uint ACL_3313_NO_DEVICE = 62467;
      public const uint ACL_3313_EVENT_ERROR = 62468;
      public const uint ACL_3313_INVALID_HANDLE = 62469;
      public const uint ACL_3313_INVALID_CAPTURE = 62470;
      public const uint ACL_3313_CAPTURE_RUNNING = 62471;
      public const uint ACL_3313_TIME_OUT = 62472;
      public const uint ACL_3313_INSUFFICIENT_CONFIG = 62473;
      public const uint ACL_3313_NOT_CONNECTED_CAMERA = 62474;
      public const uint ACL_3313_NULL_POINTER_ERROR = 62475;
      public const uint ACL_3313_X_SIZE_ERROR = 62476;
      public const uint ACL_3313_Y_SIZE_ERROR = 62477;
      public const uint ACL_3313_BITSHIFT_ERROR = 62478;
      public const uint ACL_3313_TAPNUM_ERROR = 62479;
      public const uint ACL_3313_SET_BUFFER_ERROR = 62480;
      public const uint ACL_3313_CAMERA_KIND_ERROR = 62481;
      public const uint ACL_3313_GRAB_ABORT = 62482;
      public const uint ACL_3313_CH_NOT_OPENED = 62483;
      public const uint ACL_3313_FIFO_ERROR = 62484;
      public const uint ACL_3313_DMA_ERROR = 62485;
      public const uint ACL_3313_GET_REGISTRY_KEY_ERROR = 62486;
      public const uint ACL_3313_DLL_DRIVER_ERROR = 62487;
      public const uint ACL_3313_INTERNAL_LIBRARY_ERROR = 62488;
      public const uint ACL_3313_UNKNOWN_ERROR = 62489;
      public const uint ACL_3313_NOT_USED_64BITOS = 62490;
      public const uint ACL_3313_NOT_SUPPORT = 62719;
    }

    /// <summary>
    /// Codes run from 62721 (0xF501) to NOT_SUPPORT at 62975 (0xF5FF).
    /// </summary>
    [Obsolete]
    public struct APX3318_ERROR
    {
      public const uint ACL_3318_NO_ERROR = 0;
      public const uint ACL_3318_DRIVER_ERROR = 62721;
      public const uint ACL_3318_INVALID_PARAM = 62722;
      public const uint ACL_3318_NO_DEVICE = 62723;
      public const uint ACL_3318_EVENT_ERROR = 62724;
      public const uint ACL_3318_INVALID_HANDLE = 62725;
      public const uint ACL_3318_INVALID_CAPTURE = 62726;
      public const uint ACL_3318_CAPTURE_RUNNING = 62727;
      public const uint ACL_3318_TIME_OUT = 62728;
      public const uint ACL_3318_INSUFFICIENT_CONFIG = 62729;
      public const uint ACL_3318_NOT_CONNECTED_CAMERA = 62730;
      public const uint ACL_3318_NULL_POINTER_ERROR = 62731;
      public const uint ACL_3318_X_SIZE_ERROR = 62732;
      public const uint ACL_3318_Y_SIZE_ERROR = 62733;
      public const uint ACL_3318_BITSHIFT_ERROR = 62734;
      public const uint ACL_3318_TAPNUM_ERROR = 62735;
      public const uint ACL_3318_SET_BUFFER_ERROR = 62736;
      public const uint ACL_3318_CAMERA_KIND_ERROR = 62737;
      public const uint ACL_3318_GRAB_ABORT = 62738;
      public const uint ACL_3318_CH_NOT_OPENED = 62739;
      public const uint ACL_3318_FIFO_ERROR = 62740;
      public const uint ACL_3318_DMA_ERROR = 62741;
      public const uint ACL_3318_GET_REGISTRY_KEY_ERROR = 62742;
      public const uint ACL_3318_DLL_DRIVER_ERROR = 62743;
      public const uint ACL_3318_INTERNAL_LIBRARY_ERROR = 62744;
      public const uint ACL_3318_UNKNOWN_ERROR = 62745;
      public const uint ACL_3318_NOT_USED_64BITOS = 62746;
      public const uint ACL_3318_NOT_SUPPORT = 62975;
    }

    /// <summary>
    /// Codes run from 63489 (0xF801) to NOT_SUPPORT at 63743 (0xF8FF).
    /// </summary>
    [Obsolete]
    public struct APX3662_ERROR
    {
      public const uint ACL_3662_NO_ERROR = 0;
      public const uint ACL_3662_DRIVER_ERROR = 63489;
      public const uint ACL_3662_INVALID_PARAM = 63490;
      public const uint ACL_3662_NO_DEVICE = 63491;
      public const uint ACL_3662_EVENT_ERROR = 63492;
      public const uint ACL_3662_INVALID_HANDLE = 63493;
      public const uint ACL_3662_INVALID_CAPTURE = 63494;
      public const uint ACL_3662_CAPTURE_RUNNING = 63495;
      public const uint ACL_3662_TIME_OUT = 63496;
      public const uint ACL_3662_INSUFFICIENT_CONFIG = 63497;
      public const uint ACL_3662_NOT_CONNECTED_CAMERA = 63498;
      public const uint ACL_3662_NULL_POINTER_ERROR = 63499;
      public const uint ACL_3662_X_SIZE_ERROR = 63500;
      public const uint ACL_3662_Y_SIZE_ERROR = 63501;
      public const uint ACL_3662_BITSHIFT_ERROR = 63502;
      public const uint ACL_3662_TAPNUM_ERROR = 63503;
      public const uint ACL_3662_SET_BUFFER_ERROR = 63504;
      public const uint ACL_3662_CAMERA_KIND_ERROR = 63505;
      public const uint ACL_3662_GRAB_ABORT = 63506;
      public const uint ACL_3662_CH_NOT_OPENED = 63507;
      public const uint ACL_3662_FIFO_ERROR = 63508;
      public const uint ACL_3662_DMA_ERROR = 63509;
      public const uint ACL_3662_GET_REGISTRY_KEY_ERROR = 63510;
      public const uint ACL_3662_DLL_DRIVER_ERROR = 63511;
      public const uint ACL_3662_INTERNAL_LIBRARY_ERROR = 63512;
      public const uint ACL_3662_UNKNOWN_ERROR = 63513;
      public const uint ACL_3662_INVALID_CAMBIT = 63520;
      public const uint ACL_3662_OPEN_ALREADY = 63521;
      public const uint ACL_3662_INVALID_EVENT = 63524;
      public const uint ACL_3662_SETEVENT_ALREADY = 63525;
      public const uint ACL_3662_CREATEEVENT_FAILED = 63526;
      public const uint ACL_3662_WAITEVENT_ALREADY = 63527;
      public const uint ACL_3662_EVENT_NOT_IDLE = 63528;
      public const uint ACL_3662_CALLBACK_ALREADY = 63529;
      public const uint ACL_3662_INVALID_CC = 63530;
      public const uint ACL_3662_INVALID_BUFFER = 63531;
      public const uint ACL_3662_INVALID_XDELAY = 63532;
      public const uint ACL_3662_INVALID_YDELAY = 63533;
      public const uint ACL_3662_POWER_ON_TIMEOUT = 63536;
      public const uint ACL_3662_NOT_SUPPORT = 63743;
    }

    /// <summary>
    /// Three modes: 0 disable, 1 software, 2 hardware.
    /// </summary>
    [Obsolete]
    public struct BAYER
    {
      public const uint ACL_BAYER_DISABLE = 0;
      public const uint ACL_BAYER_SOFTWARE = 1;
      public const uint ACL_BAYER_HARDWARE = 2;
    }

    /// <summary>
    /// Four grid orders numbered 0 to 3.
    /// </summary>
    [Obsolete]
    public struct BAYER_GRID
    {
      public const uint ACL_BAYERGRID_BG_GR = 0;
      public const uint ACL_BAYERGRID_RG_GB = 1;
      public const uint ACL_BAYERGRID_GB_RG = 2;
      public const uint ACL_BAYERGRID_GR_BG = 3;
    }

    /// <summary>
    /// 0 stops editing; 1, 2 and 3 select R, G and B.
    /// </summary>
    [Obsolete]
    public struct BAYER_LUT_EDIT
    {
      public const uint ACL_BAYER_EDIT_STOP = 0;
      public const uint ACL_BAYER_EDIT_R = 1;
      public const uint ACL_BAYER_EDIT_G = 2;
      public const uint ACL_BAYER_EDIT_B = 3;
    }

    /// <summary>
    /// 32 ints in all (6 scalars, 8 directions, 3 scalars, 2 directions, 1 mask, 12 reserved), so
    /// the marshalled block is 128 bytes once every array is allocated at its SizeConst.
    /// </summary>
    public struct BITASSIGNINFO
    {
      public int nArrangeMode;
      public int nCameraBit;
      public int nBitShift;
      public int nTapNum;
      public int nHighClip;
      public int nTotalXSize;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.I4)]
      public int[] nTapDirection;
      public int nLineReverse;
      public int nDataMaskLower;
      public int nDataMaskUpper;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.I4)]
      public int[] nTapDirectionEx;
      public int nDataMaskEx;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12, ArraySubType = UnmanagedType.I4)]
      public int[] nReserve;
    }

    /// <summary>
    /// Four IDs from 2304 (0x900) to 3072 (0xC00), each 256 apart.
    /// </summary>
    [Obsolete("Please use the enum BoardIDCode", false)]
    public struct BOARD_ERROR
    {
      public const uint ACL_3302_ERROR_ID = 2304;
      public const uint ACL_3323_ERROR_ID = 2560;
      public const uint ACL_3324_ERROR_ID = 2816;
      public const uint ACL_3326_ERROR_ID = 3072;
    }

    /// <summary>
    /// One 128-character name slot, 127 characters plus terminator.
    /// </summary>
    public struct CATEGORY_NAME
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string CategoryName;
    }

    /// <summary>
    /// Channel numbers start at 1, not 0.
    /// </summary>
    [Obsolete]
    public struct CH
    {
      public const int CAM1 = 1;
      public const int CAM2 = 2;
      public const int CAM3 = 3;
      public const int CAM4 = 4;
    }

    /// <summary>
    /// Parameter ids for AcapSetInfo and AcapGetInfo, running from 4097 (0x1001) to 4184 with 4155
    /// absent; ACL_IMAGE_PTR 4256 and ACL_CXP_STATE 4353 stand apart from that run.
    /// </summary>
    [Obsolete("Please use the enum INFO_ID_COMMON", false)]
    public struct COMMON
    {
      public const uint ACL_X_SIZE = 4097;
      public const uint ACL_Y_SIZE = 4098;
      public const uint ACL_X_DELAY = 4099;
      public const uint ACL_Y_DELAY = 4100;
      public const uint ACL_Y_TOTAL = 4101;
      public const uint ACL_CAM_BIT = 4102;
      public const uint ACL_BOARD_BIT = 4103;
      public const uint ACL_PIX_SHIFT = 4104;
      public const uint ACL_TIME_OUT = 4105;
      public const uint ACL_MEM_NUM = 4106;
      public const uint ACL_EXP_UNIT = 4107;
      public const uint ACL_EXP_POL = 4108;
      public const uint ACL_EXP_CYCLE = 4109;
      public const uint ACL_EXPOSURE = 4110;
      public const uint ACL_EXP_CC_OUT = 4111;
      public const uint ACL_ROLLING_SHUTTER = 4112;
      public const uint ACL_EXT_EN = 4113;
      public const uint ACL_EXT_MODE = 4114;
      public const uint ACL_EXT_CHATTER = 4115;
      public const uint ACL_EXT_DELAY = 4116;
      public const uint ACL_ENC_EN = 4117;
      public const uint ACL_ENC_START = 4118;
      public const uint ACL_ENC_MODE = 4119;
      public const uint ACL_ENC_PHASE = 4120;
      public const uint ACL_ENC_DIRECTION = 4121;
      public const uint ACL_ENC_ZPHASE_EN = 4122;
      public const uint ACL_ENC_COMPARE_1 = 4123;
      public const uint ACL_ENC_COMPARE_2 = 4124;
      public const uint ACL_STROBE_EN = 4125;
      public const uint ACL_STROBE_DELAY = 4126;
      public const uint ACL_STROBE_TIME = 4127;
      public const uint ACL_CC1_LEVEL = 4128;
      public const uint ACL_CC2_LEVEL = 4129;
      public const uint ACL_CC3_LEVEL = 4130;
      public const uint ACL_CC4_LEVEL = 4131;
      public const uint ACL_SCAN_SYSTEM = 4132;
      public const uint ACL_REVERSE_DMA = 4133;
      public const uint ACL_DVAL_EN = 4134;
      public const uint ACL_TAP_NUM = 4135;
      public const uint ACL_TAP_ARRANGE = 4136;
      public const uint ACL_SYNC_LT = 4137;
      public const uint ACL_GPOUT_SEL = 4138;
      public const uint ACL_GPOUT_POL = 4139;
      public const uint ACL_INTR_LINE = 4140;
      public const uint ACL_SERIAL_CHANNEL = 4141;
      public const uint ACL_SERIAL_PORT = 4142;
      public const uint ACL_EXP_EN = 4143;
      public const uint ACL_ENC_ABS_START = 4144;
      public const uint ACL_ENC_ABS_COUNT = 4145;
      public const uint ACL_DATA_MASK_LOWER = 4146;
      public const uint ACL_DATA_MASK_UPPER = 4147;
      public const uint ACL_ENC_RLT_COUNT = 4148;
      public const uint ACL_ENC_RLT_ALL_COUNT = 4149;
      public const uint ACL_ENC_AGR_COUNT = 4150;
      public const uint ACL_EXT_CHATTER_SEPARATE = 4151;
      public const uint ACL_EXT_PIN_SEL = 4152;
      public const uint ACL_GPIN_PIN_SEL = 4153;
      public const uint ACL_SYNC_CH = 4154;
      public const uint ACL_BAYER_GRID = 4156;
      public const uint ACL_BAYER_LUT_EDIT = 4157;
      public const uint ACL_BAYER_LUT_DATA = 4158;
      public const uint ACL_POWER_SUPPLY = 4159;
      public const uint ACL_POWER_STATE = 4160;
      public const uint ACL_STROBE_POL = 4161;
      public const uint ACL_VIRT_REMAP = 4162;
      public const uint ACL_CC_DELAY = 4163;
      public const uint ACL_HIGH_CLIP = 4164;
      public const uint ACL_EXPRESS_LINK = 4165;
      public const uint ACL_FPGA_VERSION = 4166;
      public const uint ACL_TAP_DIRECTION = 4167;
      public const uint ACL_ARRANGE_XSIZE = 4168;
      public const uint ACL_LVAL_DELAY = 4169;
      public const uint ACL_LINE_REVERSE = 4170;
      public const uint ACL_CAMERA_STATE = 4171;
      public const uint ACL_GPIN_POL = 4172;
      public const uint ACL_BOARD_ERROR = 4173;
      public const uint ACL_START_FRAME_NO = 4174;
      public const uint ACL_CANCEL_INITIALIZE = 4175;
      public const uint ACL_EXP_CYCLE_EX = 4176;
      public const uint ACL_EXPOSURE_EX = 4177;
      public const uint ACL_DRIVER_NAME = 4178;
      public const uint ACL_HW_PROTECT = 4179;
      public const uint ACL_BAYER_ENABLE = 4180;
      public const uint ACL_BAYER_INPUT_BIT = 4181;
      public const uint ACL_BAYER_OUTPUT_BIT = 4182;
      public const uint ACL_BUFFER_ZERO_FILL = 4183;
      public const uint ACL_CC_STOP = 4184;
      public const uint ACL_CXP_STATE = 4353;
      /// <summary>
      /// The ulType AcapMemCopy uses with AcapGetBufferAddress to locate a frame.
      /// </summary>
      public const uint ACL_IMAGE_PTR = 4256;
    }

    /// <summary>
    /// Common codes run from 61697 (0xF101) to 61757; the parameter codes start at 61953 (0xF201).
    /// </summary>
    [Obsolete("Please use the enum CommonErrors", false)]
    public struct COMMON_ERROR
    {
      /// <summary>
      /// ACL_RTN_OK is 1 and ACL_RTN_ERROR is 0, while ACL_NO_ERROR is also 0, so a zero reads
      /// differently depending on whether a result or an error code is being tested.
      /// </summary>
      public const uint ACL_RTN_OK = 1;
      public const uint ACL_RTN_ERROR = 0;
      public const uint ACL_NO_ERROR = 0;
      public const uint ACL_BOARD_NOT_FOUND_ERROR = 61697;
      public const uint ACL_BOARD_NAME_ERROR = 61698;
      public const uint ACL_BOARD_NUMBER_ERROR = 61699;
      public const uint ACL_SAME_BOARDNO_ERROR = 61700;
      public const uint ACL_INVALID_HANDLE_ERROR = 61701;
      public const uint ACL_SELECT_CHANNEL_ERROR = 61702;
      public const uint ACL_MEM_ALLOCATE_ERROR = 61703;
      public const uint ACL_INVALID_MUTEX_ERROR = 61704;
      public const uint ACL_MUTEX_LOCKED_ERROR = 61705;
      public const uint ACL_FILE_NOT_FOUND_ERROR = 61706;
      public const uint ACL_EVENT_TIMEOUT_ERROR = 61707;
      public const uint ACL_OPEN_ERROR = 61708;
      public const uint ACL_CLOSE_ERROR = 61709;
      public const uint ACL_INITIALIZE_ERROR = 61710;
      public const uint ACL_REFLECT_PARAM_ERROR = 61711;
      public const uint ACL_SNAP_ERROR = 61712;
      public const uint ACL_SNAP_WAIT_ERROR = 61713;
      public const uint ACL_GRAB_START_ERROR = 61714;
      public const uint ACL_GRAB_STOP_ERROR = 61715;
      public const uint ACL_GRAB_ABORT_ERROR = 61716;
      public const uint ACL_GET_FRAMENO_ERROR = 61717;
      public const uint ACL_SET_EVENT_ERROR = 61718;
      public const uint ACL_WAIT_EVENT_ERROR = 61719;
      public const uint ACL_REGIST_CALLBACK_ERROR = 61720;
      public const uint ACL_SET_ENCODER_ERROR = 61721;
      public const uint ACL_GET_ENCODER_ERROR = 61722;
      public const uint ACL_SET_SHUTTER_TRIGGER_ERROR = 61723;
      public const uint ACL_SET_LINE_TRIGGER_ERROR = 61724;
      public const uint ACL_SET_EXTERNAL_TRIGGER_ERROR = 61725;
      public const uint ACL_ABORT_EXTERNAL_WAIT = 61726;
      public const uint ACL_SET_STROBE_ERROR = 61727;
      public const uint ACL_SET_GPIO_ERROR = 61728;
      public const uint ACL_IMAGE_CONVERT_ERROR = 61729;
      public const uint ACL_SET_CAMERALINK_ERROR = 61730;
      public const uint ACL_SET_DMA_ERROR = 61731;
      public const uint ACL_SERIAL_OPEN_ERROR = 61732;
      public const uint ACL_SERIAL_CLOSE_ERROR = 61733;
      public const uint ACL_SERIAL_WRITE_ERROR = 61734;
      public const uint ACL_SERIAL_READ_ERROR = 61735;
      public const uint ACL_SERIAL_SET_PARAM_ERROR = 61736;
      public const uint ACL_SERIAL_GET_PARAM_ERROR = 61737;
      public const uint ACL_SERIAL_HANDLE_ERROR = 61738;
      public const uint ACL_SERIAL_SELECT_PORT_ERROR = 61739;
      public const uint ACL_SET_BUFFER_ADRS_ERROR = 61740;
      public const uint ACL_GET_BUFFER_ADRS_ERROR = 61741;
      public const uint ACL_SET_CAMERALINK_EX_ERROR = 61742;
      public const uint ACL_ABORT_EVENT_WAIT = 61743;
      public const uint ACL_GET_BOARDINFO_ERROR = 61744;
      public const uint ACL_SET_INFO_ERROR = 61745;
      public const uint ACL_GET_INFO_ERROR = 61746;
      public const uint ACL_SELECT_FILE_ERROR = 61747;
      public const uint ACL_GET_FILE_VERSION_ERROR = 61748;
      public const uint ACL_REGIST_CALLBACK_EX_ERROR = 61749;
      public const uint ACL_ROI_CONVERT_ERRPR = 61750;
      public const uint ACL_GET_CAMERALINK_ERROR = 61751;
      public const uint ACL_GET_DMA_ERROR = 61752;
      public const uint ACL_GET_LINE_TRIGGER_ERROR = 61753;
      public const uint ACL_SET_EXTERNAL_TRIGGER2_ERROR = 61754;
      public const uint ACL_SET_DMA_OPTION_EX_ERROR = 61755;
      public const uint ACL_GET_DMA_OPTION_EX_ERROR = 61756;
      public const uint ACL_GET_GPOUT_ERROR = 61757;
      /// <summary>
      /// ACL_PARAM_n_ERROR equals 61952 + n, from n 1 up to n 11 (61963).
      /// </summary>
      public const uint ACL_PARAM_1_ERROR = 61953;
      public const uint ACL_PARAM_2_ERROR = 61954;
      public const uint ACL_PARAM_3_ERROR = 61955;
      public const uint ACL_PARAM_4_ERROR = 61956;
      public const uint ACL_PARAM_5_ERROR = 61957;
      public const uint ACL_PARAM_6_ERROR = 61958;
      public const uint ACL_PARAM_7_ERROR = 61959;
      public const uint ACL_PARAM_8_ERROR = 61960;
      public const uint ACL_PARAM_9_ERROR = 61961;
      public const uint ACL_PARAM_10_ERROR = 61962;
      public const uint ACL_PARAM_11_ERROR = 61963;
    }

    /// <summary>
    /// One 128-character entry slot used by the 32-slot EntryArray.
    /// </summary>
    public struct ENTRY_STR
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string EntryStr;
    }

    /// <summary>
    /// Each value is a single bit, so masks combine with OR; FRAMEEND | GRABEND gives 6, and every
    /// value here is distinct.
    /// </summary>
    [Obsolete("Please use the enum CallBackEvents", false)]
    public struct EVENT
    {
      public const uint ACL_INT_GRABSTART = 1;
      public const uint ACL_INT_FRAMEEND = 2;
      public const uint ACL_INT_GRABEND = 4;
      public const uint ACL_INT_GPIN = 256;
      public const uint ACL_INT_OVERFLOW = 1024;
      public const uint ACL_INT_TIMEOUT = 2048;
      public const uint ACL_INT_ABORT = 32768;
      public const uint ACL_INT_CXP_LINK_DETECT = 65536;
      public const uint ACL_INT_CXP_LINK_UNDETECT = 131072;
      public const uint ACL_INT_CXP_POWER_ERR = 1048576;
      public const uint ACL_INT_CXP_FIFO_ERR = 4096;
    }

    /// <summary>
    /// Signed ints: 0 is success, failures run from -1 down to -19.
    /// </summary>
    [Obsolete("Please use the enum ExtendsBuffErrors", false)]
    public struct EXTEND_BUF_ERROR
    {
      public const int ACL_BUFFINFO_SUCCESS = 0;
      public const int ACL_BUFFINFO_ERR_NUMOFMEM = -1;
      public const int ACL_BUFFINFO_ERR_ALLOCATE = -2;
      public const int ACL_BUFFINFO_ERR_EXIST = -3;
      public const int ACL_BUFFINFO_ERR_XSIZE = -4;
      public const int ACL_BUFFINFO_ERR_YSIZE = -5;
      public const int ACL_BUFFINFO_ERR_BITWIDTH = -6;
      public const int ACL_BUFFINFO_ERR_PTRNULL = -7;
      public const int ACL_BUFFINFO_ERR_NO_BUFFER = -8;
      public const int ACL_BUFFINFO_ERR_REGION_SIZE = -9;
      public const int ACL_BUFFINFO_ERR_REGION_PTRNULL = -10;
      public const int ACL_BUFFINFO_ERR_REGION_NUM = -11;
      public const int ACL_BUFFINFO_ERR_INITDMA = -12;
      public const int ACL_BUFFINFO_ERR_SETBUFFER = -13;
      public const int ACL_BUFFINFO_ERR_SIZEOF = -14;
      public const int ACL_BUFFINFO_ERR_MUTEX = -15;
      public const int ACL_BUFFINFO_ERR_INCREASE_WORKINGSETSIZE = -16;
      public const int ACL_BUFFINFO_ERR_DECREASE_WORKINGSETSIZE = -17;
      public const int ACL_BUFFINFO_ERR_VIRTUAL_LOCK = -18;
      public const int ACL_BUFFINFO_ERR_ALLOCATE_KNLBUFF = -19;
    }

    /// <summary>
    /// Four values 1 to 4 named TTL, RS422, DIFF and OPT; none is 0.
    /// </summary>
    [Obsolete]
    public struct EXT_EN
    {
      public const uint ACL_EXT_EN_TTL = 1;
      public const uint ACL_EXT_EN_RS422 = 2;
      public const uint ACL_EXT_EN_DIFF = 3;
      public const uint ACL_EXT_EN_OPT = 4;
    }

    /// <summary>
    /// One bit per pin: TTL in bits 0 to 3, RS422 in bits 4 to 7, OPT in bits 8 to 11.
    /// </summary>
    [Obsolete("Please use the enum GpInPinSels", false)]
    public struct EXT_PIN_SEL
    {
      public const uint ACL_EXTRG_DISABLE = 0;
      public const uint ACL_EXTRG_TTL_1 = 1;
      public const uint ACL_EXTRG_TTL_2 = 2;
      public const uint ACL_EXTRG_TTL_3 = 4;
      public const uint ACL_EXTRG_TTL_4 = 8;
      public const uint ACL_EXTRG_RS422_1 = 16;
      public const uint ACL_EXTRG_RS422_2 = 32;
      public const uint ACL_EXTRG_RS422_3 = 64;
      public const uint ACL_EXTRG_RS422_4 = 128;
      public const uint ACL_EXTRG_OPT_1 = 256;
      public const uint ACL_EXTRG_OPT_2 = 512;
      public const uint ACL_EXTRG_OPT_3 = 1024;
      public const uint ACL_EXTRG_OPT_4 = 2048;
      /// <summary>
      /// OR of all twelve pin bits, 1 + 2 + … + 2048 = 4095 (0xFFF).
      /// </summary>
      public const uint ACL_EXTRG_MASK = 4095;
    }

    /// <summary>
    /// One 128-character feature name slot, 127 characters plus terminator.
    /// </summary>
    public struct FEATURE_NAME
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string FeatureName;
    }

    /// <summary>
    /// Values for nReadWriteFlag in AcapSelectFile.
    /// </summary>
    [Obsolete]
    public struct FILE
    {
      public const uint ACL_FILE_READ = 0;
      public const uint ACL_FILE_WRITE = 1;
    }

    /// <summary>
    /// MAX_BOARD matches the 8 entries of ACAPBOARDINFOEX; MAX_BOARD_NAME matches the 16-character
    /// board name fields.
    /// </summary>
    [Obsolete]
    public struct MACRO_VALUE
    {
      public const uint MAX_BOARD = 8;
      public const uint MAX_BOARD_NAME = 16;
    }

    /// <summary>
    /// ON is 0 and OFF is 1; the other four are separate bits from 16 to 128.
    /// </summary>
    [Obsolete]
    public struct POWER_STATE
    {
      public const uint ACL_POWER_ERR_ON = 0;
      public const uint ACL_POWER_ERR_OFF = 1;
      public const uint ACL_POWER_ERR_NO_CLK = 16;
      public const uint ACL_POWER_ERR_LOST_CLK = 32;
      public const uint ACL_POWER_ERR_CONNECT = 64;
      public const uint ACL_POWER_ERR_POCL = 128;
    }

    /// <summary>
    /// 128-character attribute slot of the property list.
    /// </summary>
    public struct PROP_ATTR
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string PropertyAttrValue;
    }

    /// <summary>
    /// 128-character name slot of the property list.
    /// </summary>
    public struct PROP_NAME
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string PropertyName;
    }

    /// <summary>
    /// 2048-character value slot; 32 of these make up most of the property list's size.
    /// </summary>
    public struct PROP_VALUE
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
      public string PropertyValue;
    }

    /// <summary>
    /// Offset and size of the ROI as four ints, embedded inline in ACAPROIIMAGE.
    /// </summary>
    public struct ROIIMAGE
    {
      public int nOffsetX;
      public int nOffsetY;
      public int nRoiX;
      public int nRoiY;
    }
  }
}
