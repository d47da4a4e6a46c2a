using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging
{
    [DataContract]
    public abstract class FileBaseImagingDeviceConfig : ImagingDeviceConfig
    {
        public abstract string SupportedFileTypeFilter { get; }
        
        [DataMember(Name = "deviceSettingAppFilePath")]
        private string _DeviceSettingAppFilePath;
        public string DeviceSettingAppFilePath
        {
            get
            {
                // Null or empty falls back to the default, so assigning an empty string restores
                // the default without storing it.
                if (!string.IsNullOrEmpty(_DeviceSettingAppFilePath))
                    return _DeviceSettingAppFilePath;
                return DefaultSettingConfigApplication;
            }
            set
            {
                _DeviceSettingAppFilePath = value;
            }
        }
        public abstract string DefaultSettingConfigApplication { get; }

        [DataMember(Name = "deviceConfigFileName")]
        public string DeviceConfigFileName { get; private set; }

        [DataMember(Name = "deviceConfigFile")]
        private string DeviceConfigFile { get; set; }

        public FileBaseImagingDeviceConfig()
        {
        }

        /// <summary>
        /// Lists every file recursively. Any failure ends the scan of that directory and returns
        /// what was found so far. The error is only written to the console.
        /// </summary>
        protected static IList<string> GetAllFiles(string targetDirectory)
        {
            string selectedFileType = "*";
            // result container
            List<string> files = new List<string>();

            try
            {
                // Add result of files 
                foreach (string file in Directory.GetFiles(targetDirectory, "*." + selectedFileType))
                    files.Add(file);

                // Add result of directories in recursive way
                foreach (string directory in Directory.GetDirectories(targetDirectory))
                    files.AddRange(GetAllFiles(directory));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return files;
        }

        /// <summary>
        /// Save the specified file to temporal area as byte string data so that the file can be serialized and deserialized when this configuration object is serialized as part of the other object.
        /// This method can be used for saving the device setting file in this configuration object so that users can load it whenever it is needed.
        /// </summary>
        /// <param name="deviceConfigFilePath"></param>
        public void SetDeviceConfigFile(string deviceConfigFilePath)
        {
            // A missing or null path clears both members and drops any previously embedded file.
            if (File.Exists(deviceConfigFilePath))
            {
                // Stored as Base64 so the file bytes travel as text in the data contract.
                DeviceConfigFile = Convert.ToBase64String(File.ReadAllBytes(deviceConfigFilePath));
                DeviceConfigFileName = Path.GetFileName(deviceConfigFilePath);
            }
            else
            {
                DeviceConfigFile = null;
                DeviceConfigFileName = null;
            }
        }

        public string GetDeviceConfigFilePath()
        {
            if (!string.IsNullOrEmpty(DeviceConfigFile))
            {
                try
                {
                    // create file path in temporal area
                    string fileName = Path.GetFileName(DeviceConfigFileName);
                    // GetFileName strips any directory part, which keeps the write inside the temp
                    // folder.
                    if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                        throw new InvalidDataException("Invalid device config file name: " + DeviceConfigFileName);
                    // FileMode.Create below overwrites a file with the same name, so each call
                    // rewrites the copy.
                    string filePath = Path.Combine(Path.GetTempPath(), fileName);
                    var bytes = Convert.FromBase64String(DeviceConfigFile);

                    // A File.WriteAllBytes may fail because of the lock by the restoring camera driver.
                    // Therefore, use lower level code insted.
                    using (FileStream fs = new FileStream(filePath, FileMode.Create))
                        fs.Write(bytes, 0, bytes.Length);
                    return filePath;
                }
                catch (Exception e)
                {
                    // Bad names, invalid Base64 and IO failures all end here, and the method
                    // returns null.
                    LogManager.Logger.Error("Failed writing the backed up device config file", e);
                }
            }
            return null;
        }
    }
}
