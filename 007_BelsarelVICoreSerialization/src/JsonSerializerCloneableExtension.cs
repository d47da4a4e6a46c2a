using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Serialization
{
    public static class JsonSerializerCloneableExtension
    {
        /// <summary>
        /// クローンを作成する。（複雑な派生に対してクローンメソッドを提供できないときに使用する）。
        /// </summary>
        /// <typeparam name="T">複製する型。</typeparam>
        /// <param name="self">元のインスタンス。</param>
        /// <param name="knownTypes">複製する型の派生フィールドの型。</param>
        /// <returns>複製したインスタンス。</returns>
        public static T Clone<T>(this T self, IEnumerable<Type> knownTypes = null) where T : IJsonSerializerCloneable
        {
            // A null self throws here, because ToJsonString calls GetType on it. Both sides use
            // the default date format (false), so DateTime values round-trip unchanged.
            string _Json = JsonSerializer.ToJsonString(self, knownTypes);
            // Read back as the runtime type that ToJsonString wrote, so a derived instance held as T stays derived.
            return (T)typeof(JsonSerializer).GetMethod(nameof(JsonSerializer.FromJsonString)).MakeGenericMethod(self.GetType()).Invoke(null, new object[] { _Json, knownTypes, false });
        }
    }
}
