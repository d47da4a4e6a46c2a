/*
 * Builds a table of strings from an embedded resource on first use and returns entries by integer
 * key. The resource name comes from Decode(0), and its stream is read through
 * EncryptedStreamReader.ReadDecrypted.
 */
#nullable disable
#pragma warning disable
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringTable
{
  private delegate string StringDecoder(int key);

  private sealed class ResourceStringTable
  {
    private static readonly StringDecoder decoder;

    public static readonly ResourceStringTable Instance;

    private Dictionary<int, string> strings;

    static ResourceStringTable()
    {
      decoder = new StringDecoder(StringTable.Decode);
      // The decoder must be assigned first, because the constructor uses it to name the resource.
      Instance = new ResourceStringTable();
    }

    private ResourceStringTable()
    {
      MemoryStream memoryStream = EncryptedStreamReader.ReadDecrypted(System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(ResourceStringTable)).Assembly.GetManifestResourceStream(decoder(0)));
      long length = memoryStream.Length;
      BinaryReader binaryReader = new BinaryReader(memoryStream);
      strings = new Dictionary<int, string>();
      while (memoryStream.Position < length)
      {
        // Each key is the string's start offset plus 94, XORed with 28197, so Lookup callers must
        // pass keys computed the same way.
        strings.Add(((int)memoryStream.Position + 94) ^ 28197, binaryReader.ReadString());
      }
    }

    public string Get(int key)
    {
      // An unknown key throws KeyNotFoundException.
      return strings[key];
    }
  }

  public static string Lookup(int key)
  {
    return ResourceStringTable.Instance.Get(key);
  }

  public static string Decode(int key)
  {
    char[] array = "ðÈÉðû".ToCharArray();
    int num = array.Length;
    while ((num -= 1) >= 0)
    {
      array[num] = (char)(array[num] ^ 129 ^ key);
    }
    return new string(array);
  }
}
