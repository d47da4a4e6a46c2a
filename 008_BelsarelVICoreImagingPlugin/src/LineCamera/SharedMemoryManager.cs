/*
 * Creates or opens the named memory-mapped areas that carry requests, responses, error codes,
 * capture settings and image data between the camera manager and the capture program. Every name
 * is one base name plus a fixed suffix, and the image header and image data areas come as three
 * numbered slots each. CreateNew passes a size for each area while Open passes none; otherwise
 * both build the same set under the same names. Assigning any accessor property disposes the
 * accessor it replaces, and Dispose releases them all.
 */
using System;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    /// <summary>
    /// Inter Process Communicationのクラスです。
    /// </summary>
    public class SharedMemoryManager : IDisposable
    {
        /// <summary>
        /// メモリを格納する配列のサイズです。
        /// </summary>
        public const int MemoryArrayCount = 3;

        /// <summary>
        /// リクエストパラメータの長さを表します。
        /// </summary>
        public const int RequestLength = 10;

        /// <summary>
        /// プロセス通信を行うメモリのアクセスオブジェクト。
        /// </summary>
        MemoryMappedFileAccessor _requestIdMemory;

        /// <summary>
        /// レスポンスパラメータの長さを表します。
        /// </summary>
        public const int ResponseLength = 1;

        /// <summary>
        /// プロセス通信を行うメモリのアクセスオブジェクト。
        /// </summary>
        MemoryMappedFileAccessor _responseIdMemory;

        /// <summary>
        /// エラーコードの長さを表します。
        /// </summary>
        public const int ErrorCodeLength = 1;

        /// <summary>
        /// プロセス通信を行うメモリのアクセスオブジェクト。
        /// </summary>
        MemoryMappedFileAccessor _errorCodeMemory;

        /// <summary>
        /// カメラのキャプチャパラメータの長さを表します。
        /// </summary>
        public const int CameraCaptureConfigLength = 6;

        /// <summary>
        /// プロセス通信を行うメモリのアクセスオブジェクト。
        /// </summary>
        MemoryMappedFileAccessor _cameraCaptureConfigMemory;

        /// <summary>
        /// プロセス通信を行うメモリのアクセスオブジェクト。
        /// </summary>
        MemoryMappedFileAccessor[] _imagePropertyMemories;

        /// <summary>
        /// 画像の共有メモリのパラメータの長さを表します。
        /// </summary>
        public const int ImagePropertyLength = 4;

        /// <summary>
        /// 画像のデータ用共有メモリのバイトサイズを表します。
        /// </summary>
        const int InspectionAreaFrequencyWorkspaceByteSize = 1024 * 1024 * 1024;

        /// <summary>
        /// プロセス通信を行うメモリのアクセスオブジェクト。
        /// </summary>
        MemoryMappedFileAccessor[] _imageByteMemories;

        /// <summary>
        /// 共有メモリの名前を表します。
        /// </summary>
        private string _name;

        /// <summary>
        /// リクエスト用共有メモリのアクセスオブジェクトへのプロパティ。
        /// </summary>
        public MemoryMappedFileAccessor RequestIdMemory
        {
            get { return _requestIdMemory; }
            set
            {
                // The accessor being replaced is disposed first, so assigning over this property,
                // even with null, disposes the earlier one. The other single accessor properties
                // follow the same rule.
                _requestIdMemory?.Dispose();
                _requestIdMemory = value;
            }
        }

        /// <summary>
        /// レスポンス用共有メモリのアクセスオブジェクトへのプロパティ。
        /// </summary>
        public MemoryMappedFileAccessor ResponseIdMemory
        {
            get { return _responseIdMemory; }
            set
            {
                _responseIdMemory?.Dispose();
                _responseIdMemory = value;
            }
        }

        /// <summary>
        /// エラーコードの用共有メモリのアクセスオブジェクトへのプロパティ。
        /// </summary>
        public MemoryMappedFileAccessor ErrorCodeMemory
        {
            get { return _errorCodeMemory; }
            set
            {
                _errorCodeMemory?.Dispose();
                _errorCodeMemory = value;
            }
        }

        /// <summary>
        /// カメラのキャプチャパラメータ用共有メモリのアクセスオブジェクトへのプロパティ。
        /// </summary>
        public MemoryMappedFileAccessor CameraCaptureConfigMemory
        {
            get { return _cameraCaptureConfigMemory; }
            set
            {
                _cameraCaptureConfigMemory?.Dispose();
                _cameraCaptureConfigMemory = value;
            }
        }

        /// <summary>
        /// 画像の幅、高さ、色のチャネル数、ビットの深さ用共有メモリのアクセスオブジェクトへのプロパティ。
        /// </summary>
        public MemoryMappedFileAccessor[] ImagePropertyMemories
        {
            get { return _imagePropertyMemories; }
            set
            {
                // Every element of the previous array is disposed before the new array is stored;
                // each element gets Dispose called directly, with no null check.
                if (_imagePropertyMemories != null)
                {
                    foreach (var memory in _imagePropertyMemories)
                    {
                        memory.Dispose();
                    }
                }

                _imagePropertyMemories = value;
            }
        }

        /// <summary>
        /// 画像のデータ用共有メモリのアクセスオブジェクトへのプロパティ。
        /// </summary>
        public MemoryMappedFileAccessor[] ImageByteMemories
        {
            get { return _imageByteMemories; }
            set
            {
                // Same rule as ImagePropertyMemories: every old element is disposed before the new
                // array is kept.
                if (_imageByteMemories != null)
                {
                    foreach (var memory in _imageByteMemories)
                    {
                        memory.Dispose();
                    }
                }

                _imageByteMemories = value;
            }
        }

        /// <summary>
        /// 共有メモリの名前のプロパティ。
        /// </summary>
        public string Name
        {
            // Set only by CreateNew or Open; every derived area name reads it at the moment it is
            // requested.
            get { return _name; }
            private set { _name = value; }
        }

        /// <summary>
        /// リクエスト用共有メモリの名前を指定します。
        /// </summary>
        private const string RequestIdMemoryName = "Request";

        /// <summary>
        /// レスポンス用共有メモリの名前を指定します。
        /// </summary>
        private const string ResponseIdMemoryName = "Response";

        /// <summary>
        /// 指定した名前で共有メモリの名前のプロパティ。
        /// </summary>
        public string RequestName => Name + RequestIdMemoryName;

        /// <summary>
        /// 指定した名前で共有メモリの名前のプロパティ。
        /// </summary>
        public string ResponseName => Name + ResponseIdMemoryName;

        /// <summary>
        /// エラーコード用共有メモリの名前を指定します。
        /// </summary>
        private const string ErrorCodeMemoryName = "ErrorCode";

        /// <summary>
        /// 指定した名前で共有メモリの名前のプロパティ。
        /// </summary>
        public string ErrorCodeName => Name + ErrorCodeMemoryName;

        /// <summary>
        /// オブジェクト用共有メモリの名前を指定します。
        /// </summary>
        private const string CameraCaptureConfigName = "CaptureParameter";

        /// <summary>
        /// 指定した名前で共有メモリの名前のプロパティ。
        /// </summary>
        public string CaptureParameterName => Name + CameraCaptureConfigName;

        /// <summary>
        /// 画像の幅、高さ、色のチャネル数、ビットの深さ用共有メモリの名前を指定します。
        /// </summary>
        private const string ImagePropertyMemoryName = "ImageProperty";

        /// <summary>
        /// 指定した名前で共有メモリの名前のプロパティ。
        /// </summary>
        public string ImagePropertyName => Name + ImagePropertyMemoryName;

        /// <summary>
        /// 画像のデータ用共有メモリの名前を指定します。
        /// </summary>
        private const string ImageByteMemoryName = "ImageByte";

        /// <summary>
        /// 指定した名前で共有メモリの名前のプロパティ。
        /// </summary>
        public string ImageByteName => Name + ImageByteMemoryName;

        /// <summary>
        /// 共有メモリのデフォルトのタイムアウト。
        /// </summary>
        const int DefaultTimeOut = 10000;

        /// <summary>
        /// IPC用共有メモリを作成する。
        /// </summary>
        /// <param name="name">共有メモリの命名する名前。</param>
        /// <param name="timeOut">通信に使用する共有メモリのタイムアウト。</param>
        /// <exception cref="ArgumentNullException">Nameがnullの時に発生。</exception>
        public void CreateNew(string name, int timeOut = DefaultTimeOut)
        {
            // Rejects a null name before anything is built; an empty name is accepted.
            _ = name ?? throw new ArgumentNullException(@"nameがnullでした。");
            // Name must be set before any accessor is built, because RequestName and the other
            // derived names read it.
            Name = name;

            // 共有メモリを作成
            RequestIdMemory = new MemoryMappedFileAccessor(RequestName, RequestLength, timeOut);
            // Each length matches the int array the camera manager writes or reads: 10 for
            // requests, 1 for responses and error codes, and 6 for capture settings.
            ResponseIdMemory = new MemoryMappedFileAccessor(ResponseName, ResponseLength, timeOut);
            ErrorCodeMemory = new MemoryMappedFileAccessor(ErrorCodeName, ErrorCodeLength, timeOut);
            CameraCaptureConfigMemory = new MemoryMappedFileAccessor(CaptureParameterName, CameraCaptureConfigLength, timeOut);

            // 画像用共有メモリを作成
            var imagePropertyAccessors = new MemoryMappedFileAccessor[MemoryArrayCount];
            for (int i = 0; i < MemoryArrayCount; i++)
            {
                // Header areas get the slot number appended; for example, a base name "Cam" gives
                // "CamImageProperty0" through "CamImageProperty2". Each header holds 4 ints.
                imagePropertyAccessors[i] = new MemoryMappedFileAccessor(ImagePropertyName + i, ImagePropertyLength, timeOut);
            }

            // The array is assigned only after all three accessors exist, so the setter swaps out
            // the previous set in one step.
            ImagePropertyMemories = imagePropertyAccessors;

            var imageByteAccessors = new MemoryMappedFileAccessor[MemoryArrayCount];
            for (int i = 0; i < MemoryArrayCount; i++)
            {
                // Each of the three data areas gets the size 1024 × 1024 × 1024 = 1,073,741,824,
                // the same for every slot whatever the frame size.
                imageByteAccessors[i] = new MemoryMappedFileAccessor(ImageByteName + i, InspectionAreaFrequencyWorkspaceByteSize, timeOut);
            }

            ImageByteMemories = imageByteAccessors;
        }

        /// <summary>
        /// IPC用共有メモリを開く。
        /// </summary>
        /// <param name="name">共有メモリの命名する名前。</param>
        /// <param name="timeOut">通信に使用する共有メモリのタイムアウト。</param>
        /// <exception cref="ArgumentNullException">Nameがnullの時に発生。</exception>
        public void Open(string name, int timeOut = DefaultTimeOut)
        {
            _ = name ?? throw new ArgumentNullException(@"nameがnullでした。");
            Name = name;

            // 共有メモリを開く
            RequestIdMemory = new MemoryMappedFileAccessor(RequestName, timeOut);
            // Unlike CreateNew, Open passes no sizes. The names are built exactly as in CreateNew,
            // so both sides agree on them.
            ResponseIdMemory = new MemoryMappedFileAccessor(ResponseName, timeOut);
            ErrorCodeMemory = new MemoryMappedFileAccessor(ErrorCodeName, timeOut);
            CameraCaptureConfigMemory = new MemoryMappedFileAccessor(CaptureParameterName, timeOut);

            // 画像用共有メモリを開く
            var imagePropertyAccessors = new MemoryMappedFileAccessor[MemoryArrayCount];
            for (int i = 0; i < MemoryArrayCount; i++)
            {
                // Slot numbering matches CreateNew, so slot i is opened under the same name it was
                // created with.
                imagePropertyAccessors[i] = new MemoryMappedFileAccessor(ImagePropertyName + i, timeOut);
            }

            ImagePropertyMemories = imagePropertyAccessors;

            var imageByteAccessors = new MemoryMappedFileAccessor[MemoryArrayCount];
            for (int i = 0; i < MemoryArrayCount; i++)
            {
                imageByteAccessors[i] = new MemoryMappedFileAccessor(ImageByteName + i, timeOut);
            }

            ImageByteMemories = imageByteAccessors;
        }

        #region Destructor

        /// <summary>
        /// 使用したリソースの破棄。
        /// </summary>
        public void Dispose()
        {
            // The four single areas are released first, then both slot arrays. Afterwards every
            // accessor property is null, so a second Dispose call finds nothing left to release.
            RequestIdMemory?.Dispose();
            RequestIdMemory = null;
            ResponseIdMemory?.Dispose();
            ResponseIdMemory = null;
            ErrorCodeMemory?.Dispose();
            ErrorCodeMemory = null;
            CameraCaptureConfigMemory?.Dispose();
            CameraCaptureConfigMemory = null;
            // The array loops run only when the arrays exist, so disposing an instance on which
            // CreateNew or Open was never called skips them.
            if (ImagePropertyMemories != null)
            {
                foreach (var memory in ImagePropertyMemories)
                {
                    memory.Dispose();
                }

                ImagePropertyMemories = null;
            }

            if (ImageByteMemories != null)
            {
                foreach (var memory in ImageByteMemories)
                {
                    memory.Dispose();
                }

                ImageByteMemories = null;
            }
        }

        #endregion
    }
}
