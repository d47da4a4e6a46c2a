using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.Plugin.Test.Host.IPro;

/// <summary>
/// being an IPro host configuration.
/// </summary>
[DataContract]
public class AppConfig
{
    /// <summary>
    /// Gets the runtime name.
    /// </summary>
    public static string RuntimeName => Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location);

    /// <summary>
    /// Gets the configuration directory name.
    /// </summary>
    public static string ConfigDirectoryName { get; } = "Config";

    /// <summary>
    /// Gets the configuration extension name.
    /// </summary>
    public static string ConfigFileExtension { get; } = ".appconfig";

    /// <summary>
    /// Gets the configuration filename.
    /// </summary>
    public static string FileName => RuntimeName + ConfigFileExtension;

    /// <summary>
    /// Gets or sets the target device IP address.
    /// </summary>
    [DataMember(Name = "ipAddress")]
    public string IpAddress { get; set; } = "";

    /// <summary>
    /// Gets or sets the user name.
    /// </summary>
    [DataMember(Name = "userName")]
    public string UserName { get; set; } = "";

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    [DataMember(Name = "password")]
    public string Password { get; set; } = "";
}
