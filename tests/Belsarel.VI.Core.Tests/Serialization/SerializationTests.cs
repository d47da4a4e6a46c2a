/*
 * Round-trips objects through the JSON serializer by file, by string and by cloning, and through
 * the binary serializer by file. Sample holds a Derived instance in a property typed Base, so
 * every JSON path must restore the derived type. The known types are passed explicitly as well as
 * declared with KnownType.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Serialization;
using Xunit;

namespace Belsarel.VI.Core.Tests.Serialization
{
    public class SerializationTests
    {
        [DataContract]
        [KnownType(typeof(Derived))]
        public class Sample : IJsonSerializerCloneable
        {
            [DataMember] public string Name { get; set; }
            [DataMember] public int[] Values { get; set; }
            [DataMember] public Base Part { get; set; }
        }

        [DataContract] public class Base : IJsonSerializerCloneable { [DataMember] public int A { get; set; } }
        [DataContract] public class Derived : Base { [DataMember] public string B { get; set; } }

        /// <summary>
        /// Plain uses public fields and Serializable rather than DataContract, for the binary
        /// serializer.
        /// </summary>
        [Serializable]
        public class Plain { public string Text; public double Number; }

        /// <summary>
        /// Non-ASCII text in Name checks that characters beyond ASCII survive each round trip.
        /// </summary>
        static Sample MakeSample() => new Sample { Name = "名前", Values = new[] { 1, 2, 3 }, Part = new Derived { A = 5, B = "x" } };

        static void AssertSame(Sample expected, Sample actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.Values, actual.Values);
            // IsType fails on a plain Base, so this catches a round trip that drops the derived
            // type.
            var part = Assert.IsType<Derived>(actual.Part);
            Assert.Equal(5, part.A);
            Assert.Equal("x", part.B);
        }

        [Fact]
        public void JsonRoundTripsThroughFileStringAndClone()
        {
            // GetTempFileName creates the empty file, so both serializations overwrite an existing
            // file.
            string path = Path.GetTempFileName();
            try
            {
                var known = new[] { typeof(Derived) };
                JsonSerializer.Serialize(MakeSample(), path, known);
                AssertSame(MakeSample(), JsonSerializer.Deserialize<Sample>(path, known));
                // The write-through variant writes to the same path and is read back the same way.
                JsonSerializer.SerializeWithWriteThrough(MakeSample(), path, known);
                AssertSame(MakeSample(), JsonSerializer.Deserialize<Sample>(path, known));
            }
            finally { File.Delete(path); }

            string json = JsonSerializer.ToJsonString(MakeSample(), new[] { typeof(Derived) });
            AssertSame(MakeSample(), JsonSerializer.FromJsonString<Sample>(json, new[] { typeof(Derived) }));

            var original = MakeSample();
            var clone = original.Clone(new[] { typeof(Derived) });
            // NotSame shows the clone is a new object with equal contents, not the original
            // reference.
            Assert.NotSame(original, clone);
            AssertSame(original, clone);
            // A derived instance cloned through its base type stays derived.
            var part = Assert.IsType<Derived>(original.Part.Clone());
            Assert.Equal((5, "x"), (part.A, part.B));
        }

        [Fact]
        public void FromJsonStringRejectsEmptyText()
        {
            // Empty text is rejected with ArgumentNullException rather than a parse error.
            Assert.Throws<ArgumentNullException>(() => JsonSerializer.FromJsonString<Sample>(""));
        }

        [Fact]
        public void BinaryRoundTrips()
        {
            string path = Path.GetTempFileName();
            try
            {
                BinarySerializer.Serialize(new Plain { Text = "abc", Number = 2.5 }, path);
                var back = BinarySerializer.Deserialize<Plain>(path);
                Assert.Equal("abc", back.Text);
                Assert.Equal(2.5, back.Number);
            }
            finally { File.Delete(path); }
        }
    }
}
