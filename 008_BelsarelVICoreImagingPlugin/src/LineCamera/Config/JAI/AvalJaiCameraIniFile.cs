/*
 * Supplies compile-time constants naming the camera INI configuration file.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.JAI
{
    public static class AvalJaiCameraIniFile
    {
        public const string Name = "Camera";

        public const string Extension = ".ini";

        /// <summary>
        /// Constant concatenation, so this yields "Camera.ini".
        /// </summary>
        public const string NameWithExtension = Name + Extension;
    }
}
