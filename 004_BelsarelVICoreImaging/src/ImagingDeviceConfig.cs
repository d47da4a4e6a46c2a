using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging
{

    /// <summary>
    /// ## About Config Convention
    /// Basically config object must have copy constructor so that it can be serialised by DataContractSerializer
    /// and can be deserialized from the xml node with a method like below:
    /// <code>
    /// <![CDATA[
    /// public static FaImagingDeviceConfigBak CreateDeviceConfig(XmlNode node)
    /// ]]></code>
    /// </summary>
    [DataContract]
    public abstract class ImagingDeviceConfig : IImagingDeviceConfig
    {
        private const int DEFAULT_TIMEOUT = 5000;

        /// <summary>
        /// Device Name
        /// </summary>
        [DataMember(Name = "name")]
        public abstract string Name { get; set; }

        [DataMember(Name = "timeout")]
        public int Timeout { get; set; } = DEFAULT_TIMEOUT;

        public ImagingDeviceConfig()
        {
        }

        /// <summary>
        /// DataContractSerializer skips constructors and initializers, so without this hook a
        /// document lacking "timeout" would leave Timeout at 0 instead of 5000.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // set the default value of the Timeout member
            Timeout = DEFAULT_TIMEOUT;
        }
    }
}
