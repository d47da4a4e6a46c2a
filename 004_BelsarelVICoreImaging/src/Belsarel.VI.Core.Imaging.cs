using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging;

// Obfuscated copies of DeviceEnvironment.cs and ImageType.cs (they call the obfuscator's StringTable):
// kept out of the build; only ImagingDeviceConfig below is compiled.
#if OBFUSCATED_COPIES
public static class DeviceEnvironment
{
	private static class NativeMethods
	{
		[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "AddDllDirectory", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
		public static extern nint AddDllDirectory(string path);
	}

	public static void AddDllSearchPath(string path)
	{
		if (path == null)
		{
			throw new ArgumentNullException(StringTable.Lookup(28245));
		}
		NativeMethods.AddDllDirectory(path);
	}

	public static void MergeEnvironmentPath(string pathBefore, string pathAfter)
	{
		if (pathBefore == pathAfter)
		{
			LogManager.Logger.Debug(StringTable.Lookup(28323));
			return;
		}
		LogManager.Logger.Debug(StringTable.Lookup(28290));
		// Text holds the entries found in both values, in pathBefore's order; text2 holds the
		// entries only in pathBefore.
		var (text, text2) = SplitPaths(pathBefore, pathAfter);
		// Item2 is the entries found only in pathAfter; its shared half repeats text and is
		// dropped.
		string text3 = SplitPaths(pathAfter, pathBefore).Item2;
		// Order is pathBefore-only, then pathAfter-only, then shared. For example, before "A;B"
		// and after "B;C" give A, C, B, each followed by the separator from key 28352.
		string value = text2 + text3 + text;
		// The change applies to this process only, so it reaches later native loads and child
		// processes, not the machine or user environment.
		Environment.SetEnvironmentVariable(StringTable.Lookup(28357), value, EnvironmentVariableTarget.Process);
	}

	/// <summary>
	/// The split is on ';', but every kept entry is followed by the key 28352 string, so both
	/// results end with that separator when they are not empty.
	/// </summary>
	private static (string DuplicatedPath, string NewPath) SplitPaths(string baseTarget, string checkTarget)
	{
		string duplicated = "";
		string text = "";
		string[] array = baseTarget.Split(';');
		string[] array2 = checkTarget.Split(';');
		foreach (string text2 in array)
		{
			// Empty segments from doubled or trailing ';' are dropped, so they never reach the
			// merged value.
			if (string.IsNullOrEmpty(text2))
			{
				continue;
			}
			bool flag = false;
			string[] array3 = array2;
			foreach (string text3 in array3)
			{
				// The comparison is ordinal and case-sensitive, so "C:\X" and "c:\x" count as
				// different entries. Repeats inside baseTarget are each kept.
				if (text2.Equals(text3))
				{
					flag = true;
					duplicated += text2 + StringTable.Lookup(28352);
					break;
				}
			}
			if (!flag)
			{
				text += text2 + StringTable.Lookup(28352);
			}
		}
		return (DuplicatedPath: duplicated, NewPath: text);
	}
}
[DataContract]
public class ImageType : IImageType
{
	public const string DefaultValue = "Default";

	/// <summary>
	/// Id and Name both start from the same table string.
	/// </summary>
	private string id = StringTable.Lookup(28240);

	private string name = StringTable.Lookup(28240);

	[DataMember(Name = "id")]
	public string Id
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	[DataMember(Name = "name")]
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}
}
#endif
[DataContract]
public abstract class ImagingDeviceConfig : IImagingDeviceConfig
{
	private const int DefaultTimeout = 5000;

	private string friendlyName;

	private int timeout;

	private bool useAutoFocus;

	private int? autoFocusMinimumTime;

	private int? autoFocusWaitTime;

	private bool useExposureSetting;

	private bool? exposureAuto;

	private int? exposure;

	private bool useIrisSetting;

	private bool? irisAuto;

	private int? iris;

	private bool useGainSetting;

	private bool? gainAuto;

	private int? gain;

	[DataMember(Name = "name")]
	public abstract string Name { get; set; }

	[DataMember(Name = "friendlyName")]
	public string FriendlyName
	{
		get
		{
			return friendlyName;
		}
		set
		{
			friendlyName = value;
		}
	}

	[DataMember(Name = "timeout")]
	public int Timeout
	{
		get
		{
			return timeout;
		}
		set
		{
			timeout = value;
		}
	}

	[DataMember(Name = "useAutoFocus", IsRequired = false)]
	public virtual bool UseAutoFocus
	{
		get
		{
			return useAutoFocus;
		}
		set
		{
			useAutoFocus = value;
		}
	}

	[DataMember(Name = "autoFocusMinimumTime", IsRequired = false)]
	public int? AutoFocusMinimumTime
	{
		get
		{
			return autoFocusMinimumTime;
		}
		set
		{
			autoFocusMinimumTime = value;
		}
	}

	[DataMember(Name = "autoFocusWaitTime", IsRequired = false)]
	public int? AutoFocusWaitTime
	{
		get
		{
			return autoFocusWaitTime;
		}
		set
		{
			autoFocusWaitTime = value;
		}
	}

	[DataMember(Name = "useExposureSetting", IsRequired = false)]
	public virtual bool UseExposureSetting
	{
		get
		{
			return useExposureSetting;
		}
		set
		{
			useExposureSetting = value;
		}
	}

	[DataMember(Name = "exposureAuto", IsRequired = false)]
	public virtual bool? ExposureAuto
	{
		get
		{
			return exposureAuto;
		}
		set
		{
			exposureAuto = value;
		}
	}

	[DataMember(Name = "exposure", IsRequired = false)]
	public virtual int? Exposure
	{
		get
		{
			return exposure;
		}
		set
		{
			exposure = value;
		}
	}

	[DataMember(Name = "useIrisSetting", IsRequired = false)]
	public virtual bool UseIrisSetting
	{
		get
		{
			return useIrisSetting;
		}
		set
		{
			useIrisSetting = value;
		}
	}

	[DataMember(Name = "irisAuto", IsRequired = false)]
	public virtual bool? IrisAuto
	{
		get
		{
			return irisAuto;
		}
		set
		{
			irisAuto = value;
		}
	}

	[DataMember(Name = "iris", IsRequired = false)]
	public virtual int? Iris
	{
		get
		{
			return iris;
		}
		set
		{
			iris = value;
		}
	}

	[DataMember(Name = "useGainSetting", IsRequired = false)]
	public virtual bool UseGainSetting
	{
		get
		{
			return useGainSetting;
		}
		set
		{
			useGainSetting = value;
		}
	}

	[DataMember(Name = "gainAuto", IsRequired = false)]
	public virtual bool? GainAuto
	{
		get
		{
			return gainAuto;
		}
		set
		{
			gainAuto = value;
		}
	}

	[DataMember(Name = "gain", IsRequired = false)]
	public virtual int? Gain
	{
		get
		{
			return gain;
		}
		set
		{
			gain = value;
		}
	}

	/// <summary>
	/// The default argument matches DefaultTimeout; keep the two equal.
	/// </summary>
	protected ImagingDeviceConfig(int timeout = 5000)
	{
		Timeout = timeout;
	}

	/// <summary>
	/// DataContract deserialization skips constructors, so without this a payload with no "timeout"
	/// member would leave Timeout at 0 instead of 5000.
	/// </summary>
	[OnDeserializing]
	private void OnDeserializing(StreamingContext context)
	{
		Timeout = DefaultTimeout;
	}
}
