/*
 * Writes an object graph to a file with BinaryFormatter and reads it back. Each call opens and
 * closes its own stream.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Belsarel.VI.Core.Serialization
{
    public static class BinarySerializer
    {
        public static void Serialize(object obj, string filePath)
        {
            BinaryFormatter _BinaryFormatter = new BinaryFormatter();
            // FileMode.Create replaces any existing file at filePath.
            using (var _FileStream = new FileStream(filePath, FileMode.Create))
            {
                _BinaryFormatter.Serialize(_FileStream, obj);
            }
        }

        public static TargetType Deserialize<TargetType>(string filePath) where TargetType : class
        {
            BinaryFormatter _BinaryFormatter = new BinaryFormatter();
            using (var _FileStream = new FileStream(filePath, FileMode.Open))
            {
                // The `as` cast yields null instead of throwing when the stored object is not a
                // TargetType.
                return _BinaryFormatter.Deserialize(_FileStream) as TargetType;
            }
        }
    }
}
