/*
 * Describes a plugin imaging device for data-contract serialization. Only the name, executable
 * path and capture-mode config are persisted, and the known types list the capture-mode classes
 * that may appear in the last of these. Everything else is worked out when read: camera details
 * come from a CameraConfig loaded from the executable's directory, and the two derived names add
 * fixed suffixes to Name.
 */
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode;
using System.IO;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.Plugin
{
	[DataContract]
    [KnownType(typeof(PluginLineCaptureAreaModeConfig))]
    [KnownType(typeof(PluginLineFiniteCaptureModeConfig))]
	[KnownType(typeof(PluginLineInfinityCaptureModeConfig))]
	public class PluginImagingDeviceConfig : ImagingDeviceConfig
	{
		#region Private Constants

		private const string _commPostfix = "Communication";
		private const string _imgPostfix = "Image";

		#endregion Private Constants

		#region Public Constants

		public const string AppFileExtension = ".exe";

		#endregion Public Constants

		#region Private Fields

		private string _name;

		private string _applicationPath;

        private IPluginLineCaptureModeConfig _captureModeConfig;

        #endregion Private Fields

        #region Public Properties

        [IgnoreDataMember]
		public CameraConfig CameraConfig => CameraConfig.Load(Path.GetDirectoryName(ApplicationPath));

        [DataMember(Name = "name")]
		public sealed override string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[DataMember(Name = "applicationPath")]
		public string ApplicationPath
		{
			get { return _applicationPath; }
			set { _applicationPath = value; }
		}

        [DataMember(Name ="captureModeConfig")]
        public IPluginLineCaptureModeConfig CaptureModeConfig
        {
            get { return _captureModeConfig; }
            set { _captureModeConfig = value; }
        }

        [IgnoreDataMember]
		public bool HasCameraConfig => CameraConfig != null;

		[IgnoreDataMember]
		public string CommunicationName => Name + _commPostfix;

		[IgnoreDataMember]
		public string ImageName => Name + _imgPostfix;

		[IgnoreDataMember]
		public static string SupportedFileTypeFilter => "*.exe";

		[IgnoreDataMember]
		public bool IsLineCamera => CameraConfig?.IsLineCamera ?? false;

		[IgnoreDataMember]
		public bool IsValidInfiniteLengthCamera => CameraConfig?.IsValidInfiniteLength ?? false;

        /// <summary>
        /// False for a null or empty path as well as a missing file, which turns every
        /// PluginImagingDevice operation into a no-op.
        /// </summary>
        [IgnoreDataMember]
        public bool IsExistsApplicationPath => File.Exists(ApplicationPath);

        #endregion Public Properties

        #region Constructor

        private PluginImagingDeviceConfig() : base(5000)
		{
			Name = "";
            ApplicationPath = "";
            CaptureModeConfig = null;
        }

        /// <summary>
        /// Leaves ApplicationPath and CaptureModeConfig unset, so they stay null until assigned.
        /// </summary>
        public PluginImagingDeviceConfig(string name) : base(5000)
		{
			Name = name;
		}

        #endregion Constructor
    }
}
