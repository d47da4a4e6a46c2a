/*
 * Reads a stream that starts with two flag bytes and a length-prefixed header masked by a
 * four-byte key. It unmasks the header to get an AES IV and key. It then copies the rest of the
 * stream into a new memory stream, decrypting it and/or passing it through StreamUtil.bl as the
 * flags require. The returned stream is rewound to its start.
 */
using System.IO;
using System.Security.Cryptography;

internal class StreamDecryptor
{
    public static MemoryStream DecryptStream(Stream stream)
    {
        BinaryReader reader = new BinaryReader(stream);
        Aes aes = Aes.Create();
        bool encrypted = reader.ReadBoolean();
        bool compressed = reader.ReadBoolean();
        ushort headerLength = reader.ReadUInt16();
        byte[] encryptedHeader = new byte[headerLength];
        _ = reader.Read(encryptedHeader, 0, headerLength);
        byte[] profileEntityKey = new byte[4];
        _ = reader.Read(profileEntityKey, 0, 4);
        for (int index = 0; index < headerLength; index++)
        {
            // The four key bytes repeat across the header, so header byte 5 is XORed with key byte
            // 5 % 4 = 1.
            encryptedHeader[index] = (byte)(encryptedHeader[index] ^ profileEntityKey[index % 4]);
        }
        BinaryReader reader2 = new BinaryReader(new MemoryStream(encryptedHeader, writable: false));
        // The unmasked header's leading string and flag are read only to move past them.
        _ = reader2.ReadString();
        _ = reader2.ReadBoolean();
        int ivLength = reader2.ReadByte();
        byte[] iv = new byte[ivLength];
        _ = reader2.Read(iv, 0, ivLength);
        aes.IV = iv;
        int keyLength = reader2.ReadByte();
        byte[] key = new byte[keyLength];
        _ = reader2.Read(key, 0, keyLength);
        aes.Key = key;
        MemoryStream result = new MemoryStream();
        if (encrypted)
        {
            using (CryptoStream stream2 = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read))
            {
                if (compressed)
                {
                    StreamUtil.bl(stream2, result);
                }
                else
                {
                    CopyStream(stream2, result);
                }
            }
        }
        else if (compressed)
        {
            StreamUtil.bl(stream, result);
        }
        else
        {
            CopyStream(stream, result);
        }
        // Rewound so the caller reads from the first byte without seeking.
        result.Position = 0L;
        return result;
    }

    private static void CopyStream(Stream stream, Stream last)
    {
        byte[] buffer = new byte[4096];
        int length;
        while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            last.Write(buffer, 0, length);
        }
    }
}
