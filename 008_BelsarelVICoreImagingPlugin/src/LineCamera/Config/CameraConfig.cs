/*
 * Reads and writes a small settings object holding two flags, stored as ImagingApp.config inside a
 * Config folder under a given application directory. Save needs the application directory to exist
 * already and creates the Config folder when it is missing. Load builds the same path and gives
 * back null instead of throwing.
 */
using System;
using System.IO;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config
{
    /// <summary>
    /// カメラの構成情報
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CameraConfig
    {
        /// <summary>
        /// ラインカメラであるかどうか
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "isLineCamera")]
        public bool IsLineCamera { get; set; }

        /// <summary>
        /// 指定した無限撮像の長さが有効化どうか
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "isValidInfiniteLength")]
        public bool IsValidInfiniteLength { get; set; }

        /// <summary>
        /// コンフィグディレクトリ名
        /// </summary>
        public const string DirectoryName = "Config";

        /// <summary>
        /// ファイル名
        /// </summary>
        public const string FileName = "ImagingApp";

        /// <summary>
        /// 拡張子
        /// </summary>
        public const string Extension = ".config";

        /// <summary>
        /// Raises ArgumentNullException whenever the application directory is missing, including
        /// for a null or empty path, since Directory.Exists returns false for those.
        /// </summary>
        public void Save(string appDirectoryPath)
        {
            if (!Directory.Exists(appDirectoryPath))
                throw new ArgumentNullException(nameof(appDirectoryPath));

            // Configディレクトリがない場合、作成
            var configDir = Path.Combine(appDirectoryPath, DirectoryName);
            if (!Directory.Exists(configDir))
            {
                Directory.CreateDirectory(configDir);
            }

            JsonSerializer.Serialize(this, Path.Combine(configDir, FileName + Extension));
        }

        public static CameraConfig Load(string appDirectoryPath)
        {
            if (string.IsNullOrEmpty(appDirectoryPath))
                return null;

            var configDir = Path.Combine(Path.Combine(appDirectoryPath, DirectoryName));
            var path = Path.Combine(configDir, FileName + Extension);

            // Any exception from deserialization is swallowed and returned as null, the same
            // result as an empty directory argument, so callers cannot tell the two cases apart.
            try
            {
                var result = JsonSerializer.Deserialize<CameraConfig>(path);
                return result;
            }
            catch
            {
                return null;
            }
        }
    }
}
