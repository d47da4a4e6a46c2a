/*
 * Unpacks a stream framed as an encrypted flag, a compressed flag, a UInt16 header length, the
 * header bytes, and a 4-byte XOR mask for that header. The unmasked header yields an AES IV and
 * key. Depending on the flags, the rest of the input is then AES-decrypted, handed to g.w, passed
 * through both, or copied unchanged. The result is a MemoryStream rewound to position 0.
 */
using System;
using System.IO;
using System.Security.Cryptography;


internal class ResourceDecryptor
{
    public static MemoryStream Decrypt(Stream input)
    {
        MemoryStream output;
        int index;
        MemoryStream decompressed;
        BinaryReader reader = new BinaryReader(input);
        Aes aes = Aes.Create();
        var isEncrypted = reader.ReadBoolean();
        var isCompressed = reader.ReadBoolean();
        // ReadUInt16 caps the header at 65,535 bytes.
        int headerLength = reader.ReadUInt16();
        byte[] header = new byte[headerLength];
        reader.Read(header, 0, headerLength);
        byte[] xorKey = new byte[4];
        reader.Read(xorKey, 0, 4);
        // The mask repeats every four bytes, so header byte 6 is XORed with xorKey[2].
        for (index = 0; index < headerLength; index++)
        {
            header[index] = (byte)(header[index] ^ xorKey[index % 4]);
        }
        BinaryReader headerReader = new BinaryReader(new MemoryStream(header, false));
        // A string and a bool are read and discarded to reach the IV length.
        headerReader.ReadString();
        headerReader.ReadBoolean();
        int ivLength = headerReader.ReadByte();
        byte[] iv = new byte[ivLength];
        headerReader.Read(iv, 0, ivLength);
        // The Aes IV and Key setters throw on lengths the algorithm rejects, before any payload is
        // read.
        aes.IV = iv;
        int keyLength = headerReader.ReadByte();
        byte[] key = new byte[keyLength];
        headerReader.Read(key, 0, keyLength);
        aes.Key = key;
        // The IV and key are read even when the payload is not encrypted, because they sit in the
        // header either way.
        output = new MemoryStream();
        if (isEncrypted)
        {
            CryptoStream cryptoStream = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read);
            try
            {
                CopyStream(cryptoStream, output);
            }
            finally
            {
                if (cryptoStream != null)
                {
                    ((IDisposable)cryptoStream).Dispose();
                }
            }
            // CopyStream leaves output at its end, so it is rewound before g.w reads it.
            if (isCompressed)
            {
                output.Position = 0L;
                decompressed = new MemoryStream();
                g.w(output, decompressed);
                output = decompressed;
            }
        }
        else if (isCompressed)
        {
            g.w(input, output);
        }
        else
        {
            CopyStream(input, output);
        }
        // Rewinding here lets the caller read from the start whichever branch ran.
        output.Position = 0L;
        return output;
    }

    private static void CopyStream(Stream source, Stream destination)
    {
        // Copies in 4096-byte chunks until Read returns zero or less.
        byte[] buffer = new byte[4096];
        while (true)
        {
            int count = source.Read(buffer, 0, buffer.Length);
            if (count <= 0)
            {
                return;
            }
            destination.Write(buffer, 0, count);
        }
    }
}
