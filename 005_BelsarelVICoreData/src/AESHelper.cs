/*
 * Unpacks a framed input stream into a MemoryStream positioned at its start. ReceiveStream reads
 * two flag bytes, a 16-bit header length, the header and a 4-byte mask from one reader. It unmasks
 * the header with XOR and takes an AES IV and key from it. The rest of the input is then
 * AES-decrypted and decompressed through StreamHelper as the flags direct, or copied as is with
 * CopyStream.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Belsarel.VI.Core.Data
{
    internal class AESHelper
    {
        public static MemoryStream ReceiveStream(Stream stream)
        {
            MemoryStream rms = null;

            BinaryReader br = new BinaryReader(stream);

            Aes cryptoTransform = Aes.Create();

            #region Load Header
            // The frame order is fixed: encrypted flag, compressed flag, UInt16 header length,
            // header bytes, then four mask bytes, with the payload directly after.
            bool encrypted = br.ReadBoolean();

            bool compressed = br.ReadBoolean();

            // ヘッダー部分のブロック

            int headerLength = br.ReadUInt16();
            byte[] headerData = new byte[headerLength];
            br.Read(headerData, 0, headerLength);

            // iv復号用キー

            byte[] ivKeyData = new byte[4];
            br.Read(ivKeyData, 0, 4);


            // 通信データ内の
            // ヘッダー+ivキー暗号化部分
            // の復号
            for (int i = 0; i < headerLength; i++)
            {
                // The 4-byte mask repeats across the header, so header byte 5 is XORed with
                // ivKeyData[1], since 5 % 4 = 1.
                headerData[i] =
                    (Byte)(headerData[i] ^ ivKeyData[i % 4]);
            }

            // The unmasked header holds a length-prefixed string, a flag, then the IV and key,
            // each preceded by a one-byte length.
            BinaryReader brh = new BinaryReader(
                new MemoryStream(headerData, false));

            // ヘッダーに格納されたデータを復元して、
            // 元のデータをデコードする。
            string streamName = brh.ReadString();
            
            bool hasKey = brh.ReadBoolean();

            // IV
            byte ivLength = brh.ReadByte();
            byte[] ivData = new byte[ivLength];
            brh.Read(ivData, 0, ivLength);
            cryptoTransform.IV = ivData;

            // KEY
            byte keyLength = brh.ReadByte();
            byte[] keyData = new byte[keyLength];
            brh.Read(keyData, 0, keyLength);

            #endregion

            #region Decode Data Block

            // The key and IV are assigned before the encrypted flag is checked, so lengths that
            // Aes rejects throw even for unencrypted payloads.
            cryptoTransform.Key = keyData;
            rms = new MemoryStream();

            // 暗号化の有無によってストリームを作成
            if (encrypted)
            {
                // 通信内容を複合するストリーム
                Stream vs = stream;

                #region Decrypte

                // Decryption reads from wherever the header reads stopped, so the whole header
                // must be consumed before this point.
                using (CryptoStream codec = new CryptoStream(
                            vs,
                            cryptoTransform.CreateDecryptor(),
                            CryptoStreamMode.Read))
                {
                    if (compressed)
                        StreamHelper.CopyToStream_AllDecompress(codec, rms);
                    else
                        CopyStream(codec, rms);
                }

                #endregion
            }
            else
            {
                if (compressed)
                    StreamHelper.CopyToStream_AllDecompress(
                            stream, rms);
                else
                    CopyStream(stream, rms);

            }

            #endregion

            // The stream is rewound so callers read the decoded data from its first byte.
            rms.Position = 0;

            return rms;
        }

        /// <summary>
        /// ストリームコピー
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        static void CopyStream(Stream input, Stream output)
        {
            // Copies in 4096-byte blocks until Read returns zero at the end of the input.
            byte[] block = new byte[4096];
            while (true)
            {
                int length = input.Read(block, 0, block.Length);
                if (length <= 0)
                    break;

                output.Write(block, 0, length);
            }
        }
    }
}
