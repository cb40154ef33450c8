/*
 * Encrypts and decrypts UTF-8 text with Rijndael and writes the cipher bytes as a string of
 * three-digit decimal groups. The constructor builds one encryptor and one decryptor from the Key
 * and Vector fields, and every Encrypt and Decrypt call on the instance reuses them.
 * EncryptToString and DecryptString pair ByteArrToString with StrToByteArray, so a string
 * round-trips through the digit form. The static generators and CheckSum do not touch the
 * instance's cipher state.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;


namespace ZalreVo
{
    public class SimpleUseAES
    {
        private ICryptoTransform EncryptorTransform;
        private ICryptoTransform DecryptorTransform;
        private UTF8Encoding UTFEncoder;

        private byte[] Key = new byte[32];

        private byte[] Vector = new byte[16];

        public SimpleUseAES()
        {

            // RijndaelManaged defaults to a 128-bit block with PKCS7 padding, which sets the
            // output sizes seen in Encrypt.
            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            EncryptorTransform = RijndaelCipher.CreateEncryptor(Key, Vector);

            DecryptorTransform = RijndaelCipher.CreateDecryptor(Key, Vector);

            UTFEncoder = new System.Text.UTF8Encoding();

        }

        /// <summary>
        /// Returns a fresh random key at RijndaelManaged's default size of 256 bits, which is 32
        /// bytes like the Key field.
        /// </summary>
        public static byte[] GenerateEncryptionKey()
        {

            //Generate a Key.

            RijndaelManaged RijndaelCipher = new RijndaelManaged();



            RijndaelCipher.GenerateKey();

            return RijndaelCipher.Key;

        }

        /// <summary>
        /// Returns a random 16-byte IV, matching the block size and the Vector field.
        /// </summary>
        public static byte[] GenerateEncryptionVector()
        {

            //Generate a Vector

            RijndaelManaged RijndaelCipher = new RijndaelManaged();



            RijndaelCipher.GenerateIV();

            return RijndaelCipher.IV;

        }

        public string EncryptToString(string TextValue)
        {

            return ByteArrToString(Encrypt(TextValue));

        }

        public Byte[] Encrypt(string TextValue)
        {

            //Translates our text value into a byte array.

            Byte[] bytes = UTFEncoder.GetBytes(TextValue);



            //Used to stream the data in and out of the CryptoStream.

            MemoryStream memoryStream = new MemoryStream();



            /*

             * We will have to write the unencrypted bytes to the stream,

             * then read the encrypted result back from the stream.

             */

            #region Write the encrypted value to the stream

            CryptoStream cs = new CryptoStream(memoryStream, EncryptorTransform, CryptoStreamMode.Write);

            // Writing in Write mode pushes the plaintext through the encryptor into memoryStream.
            cs.Write(bytes, 0, bytes.Length);

            // FlushFinalBlock pads and emits the last block, so 5 bytes of text become 16 bytes of
            // cipher, and 16 bytes become 32.
            cs.FlushFinalBlock();

            #endregion

            #region Read encrypted value back out of the stream

            // The stream is rewound so the whole cipher text can be copied out from the start.
            memoryStream.Position = 0;

            byte[] encrypted = new byte[memoryStream.Length];

            memoryStream.Read(encrypted, 0, encrypted.Length);

            #endregion
            //Clean up.

            cs.Close();

            memoryStream.Close();
            return encrypted;

        }

        /// <summary>
        /// Adds the character codes into a single byte that wraps at 256. "AB" gives 65+66=131 and
        /// returns "131".
        /// </summary>
        public string CheckSum(string data)
        {

            byte sum = 0;

            char c;

            foreach (char d in data)
            {

                c = d;

                // Convert.ToByte throws OverflowException for any character above 255, so only
                // Latin-1 text can be summed.
                sum += System.Convert.ToByte(c);

            }
            // The "000" format pads to three digits, so a sum of 7 becomes "007".
            return sum.ToString("000");

        }

        public string DecryptString(string EncryptedString)
        {

            //First we must convert from the digit string to binary.



            return Decrypt(StrToByteArray(EncryptedString));



        }

        /// <summary>
        /// Expects bytes produced by Encrypt with the same Key and Vector. Bad padding makes
        /// FlushFinalBlock throw CryptographicException.
        /// </summary>
        public string Decrypt(Byte[] EncryptedValue)
        {

            //Write the encrypted value to the decryption stream.

            MemoryStream encryptedStream = new MemoryStream();


            CryptoStream decryptStream = new CryptoStream(encryptedStream, DecryptorTransform, CryptoStreamMode.Write);


            decryptStream.Write(EncryptedValue, 0, EncryptedValue.Length);


            // Flushing strips the PKCS7 padding, so the memory stream then holds only the original
            // UTF-8 bytes.
            decryptStream.FlushFinalBlock();

            //Read the decrypted value from the stream.

            encryptedStream.Position = 0;

            Byte[] decryptedBytes = new Byte[encryptedStream.Length];


            encryptedStream.Read(decryptedBytes, 0, decryptedBytes.Length);



            encryptedStream.Close();

            //Return the unencrypted value.

            return UTFEncoder.GetString(decryptedBytes);

        }



        /// <summary>
        /// Reverses ByteArrToString by reading three characters per byte. "005042200" gives {5, 42,
        /// 200}.
        /// </summary>
        public byte[] StrToByteArray(string str)
        {

            // An empty string is rejected here, because the do-while below would otherwise call
            // Substring on an empty string.
            if (str.Length == 0) throw new System.Exception("Invalid string value in StrToByteArray");



            System.Byte intVal;

            // The length is assumed to be a multiple of three. With 4 characters, the second
            // Substring(3,3) runs past the end and throws.
            System.Byte[] byteArr = new byte[str.Length / 3];

            int i = 0;

            int j = 0;

            do
            {

                // A group above 255, such as "300", makes byte.Parse throw OverflowException.
                intVal = byte.Parse(str.Substring(i, 3));

                byteArr[j++] = intVal;


                i += 3;

            }

            while (i < str.Length);

            return byteArr;

        }



        /// <summary>
        /// Writes each byte as exactly three decimal digits with leading zeros, so {5, 42, 200}
        /// becomes "005042200". Output is three times the input length.
        /// </summary>
        public string ByteArrToString(byte[] byteArr)
        {

            byte val;

            string tempStr = "";

            for (int i = 0; i <= byteArr.GetUpperBound(0); i++)
            {

                val = byteArr[i];

                if (val < (byte)10)

                    tempStr += "00" + val.ToString();

                else if (val < (byte)100)

                    tempStr += "0" + val.ToString();

                else

                    tempStr += val.ToString();

            }

            return tempStr;

        }



    }
}
