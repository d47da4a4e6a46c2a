/*
 * Drives one Sentech GigE camera through the StApi and GenApi libraries, sharing a static API and
 * system object among all instances. The constructor initialises that shared state, then OpenCam
 * picks the device, creates its data stream, reads width, height and colour from the camera's
 * features, and registers a new-buffer callback and a device-lost callback. After StartGrab or
 * StartSnap, each delivered buffer is converted to a byte array and raised as an ImageEventArgs
 * through OnImageCaptured. Capture faults and disconnects are raised through the same event with
 * ErrorCode -3.
 */
using Belsarel.VI.Core.Logging;
using Sentech.GenApiDotNET;
using Sentech.StApiDotNET;
using System.Diagnostics;

namespace Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host.Camera
{
    /// <summary>
    /// Sentechカメラ制御
    /// </summary>
    public class GigeCamSentech : GigeCamBase
    {
        //カメラ関連変数
        private static CStApiAutoInit _api = null;
        /// <summary>
        /// Static, so every GigeCamSentech shares one API and system object; the first construction
        /// creates them and later ones reuse them.
        /// </summary>
        private static CStSystem _system = null;
        /// <summary>
        /// The opened device; set by OpenCam and disposed by CloseCam.
        /// </summary>
        private CStDevice _cam = null;
        /// <summary>
        /// Stream 0 of the device; frames arrive through it and its callback.
        /// </summary>
        private CStDataStream _dataStream = null;
        /// <summary>
        /// Node map of the camera's remote port, holding the camera's own features such as Width,
        /// Height, PixelFormat and TriggerSoftware; the Get/Set methods and SetTrigger use it.
        /// </summary>
        private INodeMap _nodeMap;
        /// <summary>
        /// Handle returned when the new-buffer callback is registered, kept so ResetCallbackCam can
        /// remove exactly that callback.
        /// </summary>
        private IntPtr _cbCam = IntPtr.Zero;
        /// <summary>
        /// TriggerSoftware command node looked up once at the end of OpenCam and executed by
        /// SetTrigger.
        /// </summary>
        private ICommand commandNode;
        /// <summary>
        /// Created lazily on the first frame in the callback and reused for every later frame; only
        /// the callback touches it.
        /// </summary>
        private CStPixelFormatConverter m_Converter = null;

        /// <summary>
        /// Restarted after each retrieved buffer, so its elapsed time counts from the last buffer.
        /// </summary>
        private Stopwatch sw = new Stopwatch();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ip">カメラのIPアドレス</param>
        public GigeCamSentech(string ip)
        {
            // The shared system must exist before OpenCam, which searches for devices through it.
            InitializeSentechApi();
            //カメラオープン
            OpenCam(ip);
        }

        /// <summary>
        /// Sentechカメラ初期化
        /// </summary>
        public static void InitializeSentechApi()
        {
            try
            {
                // ??= creates each object only once per process, so later instances reuse the same
                // API and system.
                _api ??= new CStApiAutoInit();
                _system ??= new CStSystem();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("SentechカメラAPI初期化失敗", ex);
                // Rethrown so the constructor fails and GigeCamControl.CameraOpen treats this
                // camera as not found.
                throw;
            }
        }

        /// <summary>
        /// Sentechカメラ後処理
        /// </summary>
        public static void FinalizeSentechApi()
        {
            // Disposed in reverse order of creation, and nulled so a later InitializeSentechApi
            // can create them again.
            _system?.Dispose();
            _api?.Dispose();
            _system = null;
            _api = null;
        }

        /// <summary>
        /// Sentechカメラオープン
        /// </summary>
        /// <param name="ipAdr">カメラのIPアドレス</param>
        public void OpenCam(string ipAdr)
        {
            LogManager.Logger.Information($"Sentechカメラオープン開始 IP:{ipAdr}");

            try
            {
                string tmpStr = string.Empty;
                // A null or empty address means the first device the system finds is used, with no
                // address check.
                if (string.IsNullOrEmpty(ipAdr))
                {
                    //無指定の場合は見つけたカメラでオープンする
                    _cam = _system?.CreateFirstStDevice();
                    if (_cam == null)
                    {
                        IsOpen = false;
                        throw new Exception("カメラ検出失敗。");
                    }
                    IsOpen = true;
                    LogManager.Logger.Information("最初に検出したカメラデバイス名：" + _cam?.GetIStDeviceInfo().DisplayName);
                }
                else
                {
                    //指定したIPアドレスのカメラをオープンする
                    using var deviceArray = new CStDeviceArray();
                    // Each pass takes the first device and compares its IP text with ipAdr. The
                    // loop ends only on a match (break) or when an exception is rethrown.
                    while (true)
                    {
                        try
                        {
                            _cam = _system?.CreateFirstStDevice();
                            // If no device was created, _cam is null and this line throws, which
                            // the catch below logs and rethrows.
                            INodeMap nodemap = _cam.GetLocalIStPort().GetINodeMap();
                            tmpStr = GetIPAddress(nodemap);
                            // GetIPAddress returns an empty string on failure, which never equals
                            // a non-empty ipAdr.
                            if (tmpStr == ipAdr)
                            {
                                LogManager.Logger.Information("検出したカメラデバイス名：" + _cam?.GetIStDeviceInfo().DisplayName);
                                IsOpen = true;
                                break;
                            }
                            else
                            {
                                LogManager.Logger.Warning("検出したカメラデバイスのIPアドレスが不一致：" + _cam?.GetIStDeviceInfo().DisplayName);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Logger.Error($"Sentechカメラオープン失敗 IP:{ipAdr}", ex);
                            _cam = null;
                            tmpStr = string.Empty;
                            IsOpen = false;
                            throw;
                        }
                        // Only a mismatched device is registered, because a match breaks out
                        // first, so the array holds devices to be released.
                        deviceArray.Register(_cam);
                    }
                    // Releases the mismatched devices; the matched _cam was never registered and
                    // stays open.
                    if (deviceArray.GetSize() > 0)
                    {
                        deviceArray.Dispose();
                    }
                }
                // IsOpen is true here only after a device was chosen; the failing paths above
                // already threw.
                if (IsOpen)
                {
                    // tmpStr stays empty when no address was given, so this and later log lines
                    // show an empty IP in that case.
                    LogManager.Logger.Information("Sentechカメラ接続成功 IP:" + tmpStr);
                    _dataStream = _cam.CreateStDataStream(0);
                    // The remote port map must be set before the GetIntValue calls below, which
                    // otherwise return 0 without reading the camera.
                    _nodeMap = _cam.GetRemoteIStPort().GetINodeMap();
                    INodeMap nodeMapDS = _dataStream.GetIStPort().GetINodeMap();
                    // Width and Height are taken once at open; the callback later drops frames
                    // whose height differs from this Height.
                    GetIntValue("Width", out long tmp);
                    GetIntValue("Height", out long tmp2);
                    Width = tmp;
                    Height = tmp2;
                    // The camera's PixelFormat enumeration value is cast to the StApi pixel-format
                    // enum so the library can report whether it is a colour format.
                    eStPixelFormatNamingConvention pixel_info = (eStPixelFormatNamingConvention)(int)_nodeMap.GetNode<EnumNode>("PixelFormat").IntValue;
                    IsColor = CStApiDotNet.GetIStPixelFormatInfo(pixel_info).IsColor;
                    // Frames reach OnCallbackSideCam only once acquisition is started by StartGrab
                    // or StartSnap.
                    SetCallbackCam(OnCallbackSideCam);
                    LogManager.Logger.Information($"Sentechカメラ設定成功 IP:{tmpStr} W:{Width} H:{Height} Color:{IsColor}");

                    //カメラ切断検知コールバック登録
                    object[] args = { _cam };
                    INodeMap nodeMapCam = _cam.GetLocalIStPort().GetINodeMap();
                    INode baserNode = nodeMapCam.GetNode<INode>("EventDeviceLost");
                    LogManager.Logger.Information("Sentechカメラ切断検知コールバック登録 IP:" + tmpStr);
                    // args holds _cam, which comes back as param[0] in OnNodeCallback, where the
                    // lost state is checked.
                    baserNode.RegisterCallbackMethod(OnNodeCallback, args, eCallbackType.PostOutsideLock);
                    //カメライベント通知有効
                    nodeMapCam.GetNode<IEnum>("EventSelector").StringValue = "DeviceLost";
                    LogManager.Logger.Information("Sentechカメライベント通知設定 IP:" + tmpStr);
                    nodeMapCam.GetNode<IEnum>("EventNotification").StringValue = "On";
                    // The event thread is what delivers the DeviceLost event to the registered
                    // node callback.
                    _cam?.StartEventAcquisitionThread();
                    LogManager.Logger.Information("Sentechカメライベント通知開始 IP:" + tmpStr);

                    commandNode = _nodeMap.GetNode<ICommand>("TriggerSoftware");
                    LogManager.Logger.Information("Sentechカメラオープン設定完了 IP:" + tmpStr);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("Sentechカメラオープン失敗", ex);
                throw;
            }
        }

        /// <summary>
        /// カメラクローズ
        /// </summary>
        public override bool CloseCam()
        {
            // With no device, nothing is done and true is returned.
            if (_cam != null)
            {
                try
                {
                    IsOpen = false;
                    // The callback is removed before stopping so no frame reaches handlers during
                    // shutdown; a failure in a step returns false, and the stream and device are
                    // still disposed.
                    ResetCallbackCam();
                    _cam.AcquisitionStop();
                    _dataStream?.StopAcquisition();
                    _cam?.StopEventAcquisitionThread();
                }
                catch
                {
                    return false;
                }
                finally
                {
                    _dataStream?.Dispose();
                    _cam?.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// IPアドレス取得
        /// </summary>
        /// <param name="node">オープンしているカメラのノード</param>
        /// <returns>IPアドレス</returns>
        private string GetIPAddress(INodeMap node)
        {
            // Any missing node or read failure yields an empty string rather than an exception, so
            // the caller's comparison simply fails.
            if (node != null)
            {
                string ip = string.Empty;
                try
                {
                    ip = node.GetNode<IInteger>("GevDeviceIPAddress").ToString();
                }
                catch
                {
                    ip = string.Empty;
                }

                return ip;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// カメラの画像取り込み完了コールバック
        /// </summary>
        /// <param name="callback"></param>
        private void SetCallbackCam(CallbackEventHandler callback)
        {
            // Registers only when both device and stream exist; otherwise _cbCam keeps its
            // previous value.
            if (_cam != null && _dataStream != null)
                _cbCam = _dataStream.RegisterCallbackMethod(callback);
        }

        /// <summary>
        /// カメラの画像取り込み完了コールバック解除
        /// </summary>
        private void ResetCallbackCam()
        {
            _dataStream?.DeregisterCallbackMethod(_cbCam);
        }

        /// <summary>
        /// カメラの画像取り込み完了コールバック処理
        /// </summary>
        /// <param name="paramBase"></param>
        /// <param name="param"></param>
        private void OnCallbackSideCam(IStCallbackParamBase paramBase, object[] param)
        {
            // Only new-buffer notifications are handled; every other callback type is ignored.
            if (paramBase.CallbackType == eStCallbackType.TL_DataStreamNewBuffer)
            {
                IStCallbackParamGenTLEventNewBuffer typeCasted = paramBase as IStCallbackParamGenTLEventNewBuffer;

                if (typeCasted != null)
                {
                    try
                    {
                        // Counts every buffer callback, including ones without an image; StartGrab
                        // and StartSnap reset it to 0.
                        ++Framecnt;

                        if (m_Converter == null)
                            m_Converter = new CStPixelFormatConverter();

                        using (CStStreamBuffer streamBuffer = typeCasted.GetIStDataStream().RetrieveBuffer(0))
                        {
                            // A buffer without an image raises no event, but the stopwatch is
                            // still restarted.
                            if (streamBuffer.GetIStStreamBufferInfo().IsImagePresent)
                            {
                                int nColor;
                                int nDepth = 1;

                                IStImage stImage = streamBuffer.GetIStImage();
                                bool bIsPixelFmtColor = CStApiDotNet.GetIStPixelFormatInfo(stImage.ImagePixelFormat).IsColor;
                                bool bIsConvert = false;

                                // Colour formats always give 3 channels. Only BayerGB10/12 (packed
                                // or not) become BGR16 with depth 2; every other colour format
                                // becomes BGR8 with depth 1. For example, a 1920×1080 BayerGB12
                                // frame yields 1920×1080×3×2 bytes.
                                if (bIsPixelFmtColor)
                                {
                                    if (stImage.ImagePixelFormat == eStPixelFormatNamingConvention.BayerGB10 || stImage.ImagePixelFormat == eStPixelFormatNamingConvention.BayerGB10Packed ||
                                        stImage.ImagePixelFormat == eStPixelFormatNamingConvention.BayerGB12 || stImage.ImagePixelFormat == eStPixelFormatNamingConvention.BayerGB12Packed)
                                    {
                                        m_Converter.DestinationPixelFormat = eStPixelFormatNamingConvention.BGR16;
                                        nDepth = 2;
                                    }
                                    else
                                    {
                                        m_Converter.DestinationPixelFormat = eStPixelFormatNamingConvention.BGR8;
                                    }
                                    bIsConvert = true;
                                    nColor = 3;
                                }
                                else
                                {

                                    // Packed Mono10/12 are unpacked to Mono10/12, and Mono8/10/12
                                    // pass through unchanged. Any other mono format is converted
                                    // to Mono8.
                                    if (stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono10Packed)
                                    {
                                        m_Converter.DestinationPixelFormat = eStPixelFormatNamingConvention.Mono10;
                                        bIsConvert = true;
                                    }
                                    else if (stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono12Packed)
                                    {
                                        m_Converter.DestinationPixelFormat = eStPixelFormatNamingConvention.Mono12;
                                        bIsConvert = true;
                                    }
                                    else if (stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono8 || stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono10
                                        || stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono12)
                                    {
                                        bIsConvert = false;
                                    }
                                    else
                                    {
                                        m_Converter.DestinationPixelFormat = eStPixelFormatNamingConvention.Mono8;
                                        bIsConvert = true;
                                    }

                                    // Mono10 and Mono12, packed or not, report depth 2; Mono8 and
                                    // the Mono8 conversion keep depth 1.
                                    if (stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono10Packed ||
                                        stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono12Packed ||
                                        stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono10 ||
                                        stImage.ImagePixelFormat == eStPixelFormatNamingConvention.Mono12)
                                    {
                                        nDepth = 2;
                                    }
                                    nColor = 1;
                                }

                                byte[] imageBuffer;
                                if (bIsConvert)
                                {
                                    // The conversion target is a temporary buffer disposed at the
                                    // end of this block; the byte array is taken from it before
                                    // that.
                                    using (CStImageBuffer imageBuffer1 = CStApiDotNet.CreateStImageBuffer())
                                    {
                                        m_Converter.Convert(stImage, imageBuffer1);
                                        imageBuffer = imageBuffer1.GetIStImage().GetByteArray();
                                    }
                                }
                                else
                                {
                                    imageBuffer = stImage.GetByteArray();
                                }
                                ImageEventArgs imgArg = new ImageEventArgs();
                                imgArg.FrameID = (int)streamBuffer.GetIStStreamBufferInfo().FrameID;
                                imgArg.Data = imageBuffer;
                                imgArg.Width = (int)stImage.ImageWidth;
                                imgArg.Height = (int)stImage.ImageHeight;
                                imgArg.Channels = nColor;
                                imgArg.Depth = (int)nDepth;
                                imgArg.ErrorCode = 0;
                                // Only frames whose row count equals the Height read at open are
                                // raised; others are dropped without an event. For example, with
                                // Height 1080, a 540-row buffer raises nothing. Width is not
                                // checked.
                                if ((long)stImage.ImageHeight == Height)
                                {
                                    OnImageCaptured(imgArg);
                                }
                            }
                            sw.Stop();
                            sw.Reset();
                            sw.Start();
                        }
                    }
                    catch
                    {
                        // Any failure while reading or converting a buffer is reported as an error
                        // event with ErrorCode -3. Framecnt has already been incremented for it.
                        var args = new ImageEventArgs();
                        args.ErrorCode = -3;
                        args.ErrorMsg = "カメラ取り込みエラー";
                        OnImageCaptured(args);
                    }
                }
            }
        }

        /// <summary>
        /// カメラ取り込み中切断通知
        /// </summary>
        private void OnNodeCallback(INode node, object[] param)
        {
            // param[0] is the device passed at registration; a lost device is reported with the
            // same ErrorCode -3 as capture errors and differs only in ErrorMsg.
            if (node.IsAvailable)
            {
                try
                {
                    if ((param[0] as IStDevice).IsDeviceLost)
                    {
                        ImageEventArgs imgArg = new ImageEventArgs();
                        imgArg.ErrorCode = -3;
                        imgArg.ErrorMsg = "カメラ切断";
                        OnImageCaptured(imgArg);
                    }
                }
                catch
                {
                    //catchするが無視
                }
            }
        }

        /// <summary>
        /// カメラ取り込み開始処理
        /// </summary>
        public override void StartGrab(int cnt)
        {
            // The stream is started before the camera, so buffers are ready when the first frames
            // arrive.
            Framecnt = 0;
            _dataStream?.StartAcquisition();
            _cam?.AcquisitionStart();
        }

        /// <summary>
        /// カメラ1枚取り込み開始の処理
        /// </summary>
        public override void StartSnap()
        {
            Framecnt = 0;

            _cam?.AcquisitionStart();
            // Here the camera starts before the stream, the reverse of StartGrab.
            _dataStream?.StartAcquisition(1);
        }

        /// <summary>
        /// カメラ取り込み停止処理
        /// </summary>
        public override void StopGrab()
        {
            try
            {
                // The camera is stopped before its stream. Errors are swallowed, so stopping an
                // idle or lost camera never throws.
                _cam?.AcquisitionStop();
                _dataStream?.StopAcquisition();
            }
            catch
            {
                //catchするが無視
            }
        }

        /// <summary>
        /// カメラ情報(画像の幅、高さ)の取得処理
        /// </summary>
        /// <param name="featureName">"Width"、そうじゃない場合エラー</param>
        /// <param name="value">カメラのパラメータ</param>
        /// <returns>成功、失敗</returns>
        public override bool GetIntValue(string featureName, out long value)
        {
            bool bRet = false;

            try
            {
                // With no node map, the method returns false and value is 0. An unknown feature or
                // one that is not an integer throws a wrapped exception naming the feature.
                if (_nodeMap != null)
                {
                    IInteger intValue = (IInteger)_nodeMap[featureName];
                    value = intValue.Value;
                    bRet = true;
                }
                else
                    value = 0;
            }
            catch
            {
                throw new Exception(string.Format(@"カメラパラメータ:{0} 読み出し失敗", featureName));
            }

            return bRet;
        }

        /// <summary>
        /// カメラ情報(露光、ゲイン、ガンマ)の設定処理
        /// </summary>
        /// <param name="featureName">特徴名</param>
        /// <param name="value">設定値</param>
        /// <returns>成功、失敗</returns>
        public override bool SetIntValue(string featureName, long value)
        {
            bool bRet = false;

            try
            {
                if (_nodeMap != null)
                {
                    IInteger intValue = (IInteger)_nodeMap[featureName];

                    // A non-writable feature returns false without throwing; an unknown name or
                    // wrong node type throws a wrapped exception.
                    if (intValue.IsWritable)
                    {
                        intValue.Value = value;
                        bRet = true;
                    }
                }
            }
            catch
            {
                throw new Exception(string.Format(@"カメラパラメータ:{0} 設定失敗", featureName));
            }

            return bRet;
        }

        /// <summary>
        /// カメラ情報(露光、ゲイン、ガンマ)の設定処理
        /// </summary>
        /// <param name="featureName">特徴名</param>
        /// <param name="value">設定値</param>
        /// <returns>成功、失敗</returns>
        public override bool SetFloatValue(string featureName, float value)
        {
            bool bRet = false;

            try
            {
                if (_nodeMap != null)
                {
                    IFloat floatValue = (IFloat)_nodeMap[featureName];

                    // Same rules as SetIntValue, for float features.
                    if (floatValue.IsWritable)
                    {
                        floatValue.Value = value;
                        bRet = true;
                    }
                }
            }
            catch
            {
                throw new Exception(string.Format(@"カメラパラメータ:{0} 設定失敗", featureName));
            }

            return bRet;
        }

        /// <summary>
        /// カメラ情報(露光、ゲイン、ガンマ)の設定処理
        /// </summary>
        /// <param name="featureName">特徴名</param>
        /// <param name="value">設定値</param>
        /// <returns>成功、失敗</returns>
        public override bool SetStrValue(string featureName, string value)
        {
            bool bRet = false;

            try
            {
                if (_nodeMap != null)
                {
                    // Enumeration features are set by entry name. The value is written once here
                    // and again after the writability check.
                    _nodeMap.GetNode<IEnum>(featureName).StringValue = value;
                    IEnum strValue = (IEnum)_nodeMap[featureName];
                    if (strValue.IsWritable)
                    {
                        strValue.StringValue = value;
                        bRet = true;
                    }
                }
            }
            catch
            {
                throw new Exception(string.Format(@"カメラパラメータ:{0} 設定失敗", featureName));
            }

            return bRet;
        }

        /// <summary>
        /// カメラにトリガを送る処理
        /// </summary>
        public override void SetTrigger()
        {
            try
            {
                // commandNode is assigned at the end of OpenCam; any failure executing it is
                // replaced by a generic trigger-failed exception.
                if (_nodeMap != null)
                {
                    commandNode.Execute();
                }
            }
            catch
            {
                throw new Exception(@"カメラトリガ失敗");
            }
        }
        
        /// <summary>
        /// Every frame, capture error and disconnect notice from this class passes through here to
        /// GetCameraEvent subscribers.
        /// </summary>
        protected override void OnImageCaptured(ImageEventArgs e)
        {
            base.OnImageCaptured(e);
        }

    }
}
