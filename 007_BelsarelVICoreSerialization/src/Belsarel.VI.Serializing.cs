/*
 * Saves objects to files and restores them, either as binary through BinaryFormatter or as JSON
 * through DataContractJsonSerializer, and also converts objects to and from JSON text in memory.
 * Every call builds its own formatter or serializer, so the methods share no state and can be
 * called in any order. All JSON methods use the same settings: read-only types are included, and
 * the caller's knownTypes list is passed through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace Belsarel.VI.Core.Serialization
{
    #region 序列化器 
    /// <summary>
    /// 二进制序列化辅助类。
    /// </summary>
    public static class BinarySerializer
    {
        /// <summary>
        /// 将指定的对象进行二进制序列化，并保存到指定的文件中。
        /// </summary>
        /// <param name="obj">需要进行二进制序列化的对象。</param>
        /// <param name="filePath">保存二进制文件的路径。</param>
        public static void Serialize(object obj, string filePath)
        {
            BinaryFormatter Formatter = new BinaryFormatter();
            // FileMode.Create overwrites an existing file and creates the file if it is missing.
            using (FileStream FS = new FileStream(filePath, FileMode.Create))
            {
                Formatter.Serialize(FS, obj);
            }
        }

        /// <summary>
        /// 将已经进行二进制序列化的文件进行反序列化。
        /// </summary>
        /// <typeparam name="TargetType">反序列化操作的目标类。</typeparam>
        /// <param name="filePath">已经进行过二进制序列化的文件，例如.bin。</param>
        /// <returns>反序列化生成的目标实例。</returns>
        public static TargetType Deserialize<TargetType>(string filePath) where TargetType : class
        {
            BinaryFormatter Formatter = new BinaryFormatter();
            using (FileStream FS = new FileStream(filePath, FileMode.Open))
            {
                // The "as" cast returns null, rather than throwing, when the stored object is not
                // a TargetType, which is why TargetType is limited to classes.
                return Formatter.Deserialize(FS) as TargetType;
            }
        }
    }

    /// <summary>
    /// JSON文件序列化辅助类。
    /// </summary>
    public static class JsonSerializer
    {
        /// <summary>
        /// 将指定路径的JSON文件读取并反序列化为指定的类。
        /// </summary>
        /// <typeparam name="TargetClass">反序列化操作的目标类。</typeparam>
        /// <param name="filePath">需要进行序列化操作的文件路径。</param>
        /// <param name="knownTypes">所有已知类型列表。</param>
        public static TargetClass Deserialize<TargetClass>(string filePath, IEnumerable<Type> knownTypes = null)
        {
            // knownTypes lists the concrete types the serializer may meet where a base type or
            // object is declared; without them, those instances cannot be read.
            DataContractJsonSerializerSettings Setting = new DataContractJsonSerializerSettings
            {
                SerializeReadOnlyTypes = true,
                KnownTypes = knownTypes
            };
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(TargetClass), Setting);
            // FileShare.ReadWrite lets the file be read even while another handle has it open for
            // writing.
            using (FileStream FS = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return (TargetClass)Serializer.ReadObject(FS);
            }
        }

        /// <summary>
        /// 将指定的对象序列化为JSON文件。
        /// </summary>
        /// <typeparam name="TargetClass">需要序列化对象的类型。</typeparam>
        /// <param name="target">需要进行序列化的对象。</param>
        /// <param name="filePath">序列化得到的JSON存储的路径。</param>
        /// <param name="knownTypes">所有已知类型列表。</param>
        public static void Serialize<TargetClass>(TargetClass target, string filePath, IEnumerable<Type> knownTypes = null)
        {
            DataContractJsonSerializerSettings Setting = new DataContractJsonSerializerSettings
            {
                SerializeReadOnlyTypes = true,
                KnownTypes = knownTypes
            };
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(TargetClass), Setting);
            // FileShare.None keeps other handles from opening the file until the write is
            // finished.
            using (FileStream FS = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The writer is created with ownsStream false, indent true and two-space
                // indentation, so the file is easy to read. It sits in the inner using, so it is
                // flushed and disposed before the FileStream closes.
                using (XmlDictionaryWriter Writer = JsonReaderWriterFactory.CreateJsonWriter(FS, Encoding.UTF8, false, true, "  "))
                {
                    Serializer.WriteObject(Writer, target);
                }
            }
        }

        /// <summary>
        /// 将指定的对象序列化为JSON文本。
        /// </summary>
        /// <param name="targetObject">需要进行JSON序列化的对象。</param>
        /// <param name="knownTypes">序列化过程中可能会遇到的类型列表。</param>
        /// <returns>序列化后产生的JSON文本。</returns>
        public static string ToJsonString(object targetObject, IEnumerable<Type> knownTypes = null)
        {
            DataContractJsonSerializerSettings Setting = new DataContractJsonSerializerSettings
            {
                SerializeReadOnlyTypes = true,
                KnownTypes = knownTypes
            };
            // The runtime type is used instead of a declared type, so a derived instance keeps all
            // its own data members. A null targetObject fails here.
            Type TargetType = targetObject.GetType();
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(TargetType, Setting);
            using (MemoryStream MS = new MemoryStream())
            {
                Serializer.WriteObject(MS, targetObject);
                // ToArray copies only the bytes that were written. This text has no indentation,
                // unlike the file written by Serialize.
                return Encoding.UTF8.GetString(MS.ToArray());
            }
        }

        /// <summary>
        /// 将JSON文本反序列化为对象。
        /// </summary>
        /// <typeparam name="TargetClass">需要反序列化的类。</typeparam>
        /// <param name="json">需要进行反序列化的JSON文本。</param>
        /// <param name="knownTypes">反序列化过程中可能会遇到的类型列表。</param>
        public static TargetClass FromJsonString<TargetClass>(string json, IEnumerable<Type> knownTypes = null)
        {
            // Null and empty text are rejected before any serializer is built.
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException("JSON文本不能为空或空值。");
            }

            DataContractJsonSerializerSettings Setting = new DataContractJsonSerializerSettings
            {
                SerializeReadOnlyTypes = true,
                KnownTypes = knownTypes
            };
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(TargetClass), Setting);
            // The text is encoded back to UTF-8, the same encoding ToJsonString decodes with, so
            // its output can be read back here.
            using (var MS = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (TargetClass)Serializer.ReadObject(MS);
            }
        }
    }
    #endregion
}
