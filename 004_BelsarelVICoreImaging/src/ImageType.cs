using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Imaging
{
    /// <summary>
    /// This class is for identifying images to be captured by an imgaging device.
    /// Validity of an image depends on devices on which the image type is identified.
    /// Users of this class should check the validity of the image type beforehand.
    /// </summary>
    [DataContract]
    public class ImageType : IImageType
    {
        /// <summary>
        /// ID of this type instance.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; } = "";

        /// <summary>
        /// Name of this type instance.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; } = "";

        /// <summary>
        /// Member initializers do not run under DataContractSerializer, so a deserialized instance
        /// missing id or name holds null, not an empty string.
        /// </summary>
        public ImageType()
        {

        }
    }
}
