/*
 * Tests two imaging helpers. DeviceEnvironment.MergeEnvironmentPath rewrites the process PATH. A
 * file-based device configuration must carry the contents of its device settings file through a
 * JSON round trip and write them back to disk. Each test undoes what it changes: PATH is put back
 * in a finally block, and the temporary directory is deleted recursively.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Serialization;
using Xunit;

namespace Belsarel.VI.Core.Tests.Imaging
{
    public class ImagingTests
    {
        /// <summary>
        /// A minimal concrete subclass, so the file-based configuration can be built and
        /// serialized; Name is stored under the JSON key "name".
        /// </summary>
        [DataContract]
        public class FileConfig : FileBaseImagingDeviceConfig
        {
            [DataMember(Name = "name")]
            public override string Name { get; set; }
            public override string SupportedFileTypeFilter => "*.ini";
            public override string DefaultSettingConfigApplication => "setup";
        }

        [Fact]
        public void MergeEnvironmentPathOrdersUnsharedThenShared()
        {
            // PATH is process-wide, so it is saved here and restored in finally; otherwise later
            // tests in the same process would see the merged value.
            string old = Environment.GetEnvironmentVariable("PATH");
            try
            {
                DeviceEnvironment.MergeEnvironmentPath("A;B;C", "B;D");
                // Trace: the lists "A;B;C" and "B;D" share B, so the expected order is the
                // unshared A, C and D followed by the shared B, each ending with a separator.
                Assert.Equal("A;C;D;B;", Environment.GetEnvironmentVariable("PATH"));
                DeviceEnvironment.MergeEnvironmentPath("X", "X");
                // Merging a single shared entry "X" is expected to leave PATH unchanged.
                Assert.Equal("A;C;D;B;", Environment.GetEnvironmentVariable("PATH"));
            }
            finally { Environment.SetEnvironmentVariable("PATH", old); }
        }

        [Fact]
        public void FileBaseConfigEmbedsDeviceSettingsAndWritesThemBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string settings = Path.Combine(dir, "device-" + Guid.NewGuid().ToString("N") + ".ini");
                File.WriteAllText(settings, "[camera]\ngain=3\n");
                var config = new FileConfig { Name = "cam" };
                config.SetDeviceConfigFile(settings);
                // Setting the device file is expected to fill DeviceSettingAppFilePath from
                // DefaultSettingConfigApplication.
                Assert.Equal("setup", config.DeviceSettingAppFilePath);

                string saved = Path.Combine(dir, "config.json");
                JsonSerializer.Serialize(config, saved);
                var loaded = JsonSerializer.Deserialize<FileConfig>(saved);
                // Timeout is never set, so 5000 is the value expected after a round trip.
                Assert.Equal(5000, loaded.Timeout);
                // The source file is deleted, so the assertions below pass only if its contents
                // travelled inside the saved JSON.
                File.Delete(settings);

                string restored = loaded.GetDeviceConfigFilePath();
                Assert.Equal(Path.GetFileName(settings), Path.GetFileName(restored));
                Assert.Equal("[camera]\ngain=3\n", File.ReadAllText(restored));
                File.Delete(restored);

                loaded.SetDeviceConfigFile(Path.Combine(dir, "missing.ini"));
                // A settings path that does not exist leaves nothing to embed, so asking for the
                // path afterwards yields null.
                Assert.Null(loaded.GetDeviceConfigFilePath());
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
