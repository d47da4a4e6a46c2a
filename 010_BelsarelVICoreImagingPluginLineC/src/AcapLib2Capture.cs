/*
 * Drives one channel of a frame-grabber board through AcapLib2 to capture line-camera images.
 * After a successful CameraOpen, SetCallback registers the board callback and CamConfig sets the
 * row split. CaptureImage then starts grabbing, GetCallBackCapture assembles one image for each
 * completed buffer, and GrabStop and CloseCam end the session. The board grabs ImageHeight minus
 * the overlap rows per buffer, and each returned image starts with the last overlap rows of the
 * previous one, so consecutive images share a band of rows. _previousFrame carries that band from
 * one call to the next and is cleared on every reconfiguration or restart.
 */
using System;
using Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host.Camera;
using Belsarel.VI.Core.Logging;
using Midalor;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Jai.Host.Camera
{
    /// <summary>
    /// AcapLib2（Midalor.AcapLib2）でフレームグラバーからラインカメラの画像を取り込みます。
    /// 1 枚の画像は、前の画像の最後のオーバーラップ行と、ボードが取り込んだ (画像高さ - オーバーラップ) 行からなります。
    /// </summary>
    public class AcapLib2Capture
    {
        /// <summary>
        /// ボードから呼ばれるコールバック（イベントは Midalor.CallBackEvents）
        /// </summary>
        public delegate void AcapCallBackProc(int nCH, uint ulEvent, int nFrame, int nIndex);

        private const int ReadFile = 0;
        /// <summary>
        /// The flags are combined with a bitwise OR, so a single registration covers all four
        /// events.
        /// </summary>
        private const uint CallbackEvents = (uint)(CallBackEvents.GRABSTART | CallBackEvents.GRABEND | CallBackEvents.GRABEND_LOADSTOP | CallBackEvents.TIMEOUT);

        /// <summary>
        /// Zero means not open; IsOpen also treats -1 as an invalid handle.
        /// </summary>
        private IntPtr _hDev = IntPtr.Zero;
        private int _ch;
        /// <summary>
        /// Defaults to 8 until CameraOpen reads the board's bit depth.
        /// </summary>
        private int _bit = 8;
        private int _overlap;
        /// <summary>
        /// The last assembled image; its final overlap rows begin the next image.
        /// </summary>
        private byte[] _previousFrame;

        public bool IsOpen => _hDev != IntPtr.Zero && _hDev != new IntPtr(-1);

        public long Width { get; private set; }

        public long Height { get; private set; }

        /// <summary>
        /// Rounds bits up to whole bytes: 8 bits give 1 byte, and 10, 12 or 16 bits give 2 bytes.
        /// </summary>
        private int BytesPerPixel => (_bit + 7) / 8;

        /// <summary>
        /// 指定したボードのチャンネルを開き、設定ファイルを読み込みます。失敗した場合は IsOpen が false のままです。
        /// </summary>
        public void CameraOpen(string iniPath, int boardNo, int ch)
        {
            try
            {
                // The board list array is sized before the call so the library has entries to fill
                // in.
                var boardInfo = new AcapLib2.ACAPBOARDINFOEX { stBoardIndex = new AcapLib2.ACAPBOARDINFOEX.BOARDINDEX[8] };
                // A return value of 0 means failure, and boardNo must be below the number of
                // boards found.
                if (AcapLib2.AcapGetBoardInfoEx(ref boardInfo) == 0 || boardInfo.nBoardNum <= boardNo)
                {
                    LogManager.Logger.Error($"ボードが見つかりません。ボード番号：{boardNo}");
                    return;
                }

                var board = boardInfo.stBoardIndex[boardNo];
                _hDev = AcapLib2.hAcapOpen(board.pBoardName, board.nBoardID, ch);
                if (!IsOpen)
                {
                    LogManager.Logger.Error($"ボードのオープンに失敗しました。ボード：{board.pBoardName}");
                    // A failed open may return -1, so the handle is reset to zero to keep CloseCam
                    // from closing it.
                    _hDev = IntPtr.Zero;
                    return;
                }
                _ch = ch;

                int width = 0, height = 0, bit = 0;
                // The || operator stops at the first failed call, and Width, Height and _bit are
                // assigned only if every call succeeds. On failure the channel is closed again.
                if (AcapLib2.AcapSelectFile(_hDev, _ch, iniPath, ReadFile) == 0
                    || AcapLib2.AcapGetInfo(_hDev, _ch, (uint)INFO_ID_COMMON.ACL_X_SIZE, 0, ref width) == 0
                    || AcapLib2.AcapGetInfo(_hDev, _ch, (uint)INFO_ID_COMMON.ACL_Y_SIZE, 0, ref height) == 0
                    || AcapLib2.AcapGetInfo(_hDev, _ch, (uint)INFO_ID_COMMON.ACL_BOARD_BIT, 0, ref bit) == 0)
                {
                    LogManager.Logger.Error($"カメラ設定ファイルの読み込みに失敗しました。ファイル：{iniPath}");
                    CloseCam();
                    return;
                }
                Width = width;
                Height = height;
                _bit = bit;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("ボードのオープンに失敗しました。", ex);
                // Errors are logged and the handle released, so a failed open leaves IsOpen false
                // instead of throwing.
                CloseCam();
            }
        }

        /// <summary>
        /// 撮像開始、撮像完了、最終画像の撮像完了、タイムアウトで呼ばれる関数を登録します。
        /// </summary>
        public void SetCallback(IntPtr callback)
        {
            // Unlike CameraOpen, a failure here throws.
            if (AcapLib2.AcapRegistCallback(_hDev, _ch, CallbackEvents, callback) == 0)
            {
                throw new Exception("コールバックの登録に失敗しました。");
            }
        }

        public void CloseCam()
        {
            // Clearing the handle makes a second call do nothing.
            if (_hDev != IntPtr.Zero)
            {
                AcapLib2.AcapClose(_hDev, _ch);
                _hDev = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 画像高さとオーバーラップをボードに設定します。
        /// </summary>
        public void CamConfig(LineCameraCaptureConfig config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            // For example, ImageHeight 1000 with overlap 100 makes the board grab 900 lines. An
            // overlap equal to or larger than the height is rejected.
            var lines = config.ImageHeight - config.OverlapImageHeight;
            if (lines <= 0
                || AcapLib2.AcapSetInfo(_hDev, _ch, (uint)INFO_ID_COMMON.ACL_Y_SIZE, 0, lines) == 0
                || AcapLib2.AcapReflectParam(_hDev, _ch) == 0)
            {
                throw new Exception($"カメラ設定に失敗しました。画像高さ：{config.ImageHeight} オーバーラップ：{config.OverlapImageHeight}");
            }
            // Height becomes the full output height, not the board's Y size; GetCallBackCapture
            // subtracts _overlap again to get the rows to copy.
            Height = config.ImageHeight;
            _overlap = config.OverlapImageHeight;
            // Cleared so the first image after reconfiguring is not joined to rows from the old
            // geometry.
            _previousFrame = null;
        }

        /// <summary>
        /// 撮像を開始します（captureCount 0 は停止まで連続）。開始に失敗した場合は 0 を返します。
        /// </summary>
        public int CaptureImage(int captureCount)
        {
            // Cleared so the first image of a new capture has zeroed overlap rows.
            _previousFrame = null;
            return AcapLib2.AcapGrabStart(_hDev, _ch, captureCount);
        }

        public void GrabStop()
        {
            AcapLib2.AcapGrabStop(_hDev, _ch);
        }

        /// <summary>
        /// 撮像完了したバッファの画像を取り出します。取り出せない場合は null を返します。
        /// </summary>
        public ImageEventArgs GetCallBackCapture(int nCH, int nIndex, int nFrame)
        {
            // The parameter order differs from AcapCallBackProc, where nFrame comes before nIndex.
            // For example, a width of 4096 at 12 bits gives 8192 bytes per line.
            var lineBytes = (int)Width * BytesPerPixel;
            var lines = (int)Height - _overlap;
            var grabbed = new byte[lineBytes * lines];
            // Copies the grabbed rows from buffer nIndex of channel nCH. On failure this returns
            // null and leaves _previousFrame unchanged, so the next image still overlaps the last
            // good one.
            if (!AcapLib2.AcapMemCopy(_hDev, nCH, nIndex, (int)Width, lines, _bit, grabbed))
            {
                return null;
            }

            // The overlap lines repeat the end of the previous image (zero before the first one).
            var data = new byte[lineBytes * Height];
            if (_overlap > 0 && _previousFrame != null)
            {
                // Copies the last overlap rows of the previous image to the top. With Height 1000
                // and overlap 100, rows 900 to 999 become rows 0 to 99.
                Buffer.BlockCopy(_previousFrame, _previousFrame.Length - lineBytes * _overlap, data, 0, lineBytes * _overlap);
            }
            // The newly grabbed rows follow directly after the overlap rows.
            Buffer.BlockCopy(grabbed, 0, data, lineBytes * _overlap, grabbed.Length);
            // The same array is handed out as Data below, so a consumer that changes it also
            // changes the overlap rows of the next image.
            _previousFrame = data;

            // Depth is given in bytes per pixel, and Channels is 1 because the data is a
            // single-channel image.
            return new ImageEventArgs
            {
                FrameID = nFrame,
                Data = data,
                Width = (int)Width,
                Height = (int)Height,
                Channels = 1,
                Depth = BytesPerPixel,
                ErrorCode = 0,
            };
        }
    }
}
