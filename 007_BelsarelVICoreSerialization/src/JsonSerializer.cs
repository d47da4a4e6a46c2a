/*
 * Converts objects to and from JSON with DataContractJsonSerializer, either through files or
 * through in-memory strings. Every method builds fresh settings with SerializeReadOnlyTypes on and
 * the caller's known types. Derived types held in base-typed fields must be listed there to
 * round-trip. The file writers indent with two spaces and flush to disk. The string methods can
 * switch to an ISO-style date pattern, so the same flag must be given in both directions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.Xml;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Serialization
{
    public static class JsonSerializer
    {

        /// <summary>
        /// Jsonファイルから選択したクラスを取得する（intコンバータやclassの派生フィールドに対応する）。
        /// </summary>
        public static TargetClass Deserialize<TargetClass>(string filePath, IEnumerable<Type> knownTypes = null)
        {

            DataContractJsonSerializerSettings SerializerSettings = new DataContractJsonSerializerSettings()
            {
                SerializeReadOnlyTypes = true,
                KnownTypes = knownTypes
            };

            // The root contract is TargetClass, so the file's top-level object must match it or
            // one of the known types.
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(TargetClass), SerializerSettings);


            //jsonを読み込む
            using (FileStream FileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // FileShare.ReadWrite lets the read proceed while another handle has the file open
                // for writing.
                return (TargetClass)Serializer.ReadObject(FileStream);
            }
        }

        /// <summary>
        /// Jsonファイルのクラス形式に変換する（intコンバータやclassの派生フィールドに対応する）。
        /// </summary>
        public static void Serialize<TargetClass>(TargetClass target, string filePath, IEnumerable<Type> knownTypes = null)
        {
            //シリアライザの作成。
            DataContractJsonSerializerSettings SerializerSettings = new DataContractJsonSerializerSettings()
            {
                SerializeReadOnlyTypes = true,
                KnownTypes = knownTypes
            };
            // The contract is the static type. If target's runtime type is derived, that type must
            // be in knownTypes or WriteObject fails.
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(TargetClass), SerializerSettings);

            //書き込みを行う。
            using (FileStream FileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // ownsStream is false, so the writer leaves the FileStream open and the outer
                // using closes it.
                using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(FileStream, Encoding.UTF8, false, true, "  "))
                {
                    Serializer.WriteObject(writer, target);
                    // Flush(true) also asks the operating system to push its cached file data to
                    // disk.
                    FileStream.Flush(true);
                }
            }
        }

        /// <summary>
        /// Jsonファイルのクラス形式に変換し、ライトスルーで書き込む（intコンバータやclassの派生フィールドに対応する）。
        /// </summary>
        public static void SerializeWithWriteThrough<TargetClass>(TargetClass target, string filePath, IEnumerable<Type> knownTypes = null)
        {
            //シリアライザの作成。
            DataContractJsonSerializerSettings SerializerSettings = new DataContractJsonSerializerSettings()
            {
                SerializeReadOnlyTypes = true,
                KnownTypes = knownTypes
            };
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(TargetClass), SerializerSettings);

            // WriteThrough opens the file so writes go through system caching to the disk, using a
            // 4096-byte buffer.
            using (FileStream _FileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
            {
                using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(_FileStream, Encoding.UTF8, false, true, "  "))
                {
                    Serializer.WriteObject(writer, target);
                    _FileStream.Flush(true);
                }
            }
        }

        /// <summary>
        /// クラスのインスタンスを指定してJSON文字列に変換する。
        /// </summary>
        public static string ToJsonString(object targetObject, IEnumerable<Type> knownTypes = null, bool isIsoDateTime = false)
        {
            //シリアライザの作成。
            DataContractJsonSerializerSettings SerializerSettings = new DataContractJsonSerializerSettings()
            {
                SerializeReadOnlyTypes = true, //SerializeReadOnlyTypesを指定しないとプロパティのgetterの中にTimeSpanがあるとき例外になる。
                KnownTypes = knownTypes
            };

            // Without this flag, dates use the serializer's default format. F digits drop trailing
            // zeros, so half a second writes as .5, and K appends the offset or Z.
            if (isIsoDateTime)
            {
                SerializerSettings.DateTimeFormat = new DateTimeFormat("yyyy-MM-ddTHH:mm:ss.FFFFFFFK");
            }

            // This uses the runtime type rather than a generic one, so a derived instance writes
            // its own members. A null targetObject throws here.
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(targetObject.GetType(), SerializerSettings);

            //書き込む。
            using (MemoryStream MemoryStream = new MemoryStream())
            {
                Serializer.WriteObject(MemoryStream, targetObject);
                return System.Text.Encoding.UTF8.GetString(MemoryStream.ToArray());
            }


        }

        /// <summary>
        /// JSON文字列を指定してクラスのインスタンスを返す。
        /// </summary>
        public static TargetClass FromJsonString<TargetClass>(string json, IEnumerable<Type> knownTypes = null, bool isIsoDateTime = false)
        {
            // Both null and "" are rejected with ArgumentNullException before any parsing.
            if (String.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException(nameof(json));
            }

            //シリアライザの作成。
            DataContractJsonSerializerSettings SerializerSettings = new DataContractJsonSerializerSettings()
            {
                SerializeReadOnlyTypes = true, //SerializeReadOnlyTypesを指定しないとプロパティのgetterの中にTimeSpanがあるとき例外になる。
                KnownTypes = knownTypes
            };
            if (isIsoDateTime)
            {
                SerializerSettings.DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-ddTHH:mm:ss.FFFFFFFK");
            }
            // TargetClass is the root contract, so JSON from ToJsonString of a derived object must
            // be read with that derived type.
            DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(TargetClass), SerializerSettings);


            //置き換え
            using (MemoryStream MemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (TargetClass)Serializer.ReadObject(MemoryStream);
            }

        }

    }
}
