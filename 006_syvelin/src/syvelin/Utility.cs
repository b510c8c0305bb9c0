/*
 * Collects stateless helpers: parsing numbers from text with trailing units, byte-pattern search,
 * serializing objects to bytes, file operations, MD5 hex digests of strings and files, and a
 * reversible pair of string maskers. Most helpers catch exceptions, print them and return a
 * fallback (false, null, an empty string or a fixed zero digest), so the returned value is the
 * only sign of a failure. CryptString and EncryptString are inverses: the first puts the MD5 of
 * the text in front of the masked bytes and base64-encodes the result, and the second reads that
 * prefix back to remove the mask.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace syvelin
{
    public static class Utility
    {
        //—-FUNCTIONS-——//
        public static bool StringToDouble(string strValue, out double val)
        {
            val = 0;
            bool bReturn = false;
            string strTrimbed = strValue.Trim(new char[] { ' ' });
            int iSpacePos = strTrimbed.IndexOf(" ");
            if (iSpacePos != -1)
                strTrimbed = strTrimbed.Substring(0, iSpacePos);
            if (Double.TryParse(strTrimbed, out val))
                bReturn = true;
            return bReturn;
        }
        public static string SynthesizeException(Exception e)
        {
            // Only trailing newline characters are removed; other trailing whitespace stays.
            return e.Message.TrimEnd(new char[] { '\n' });
        }
        /// <summary>
        /// Searches array from startIndex over sourceLength bytes for needle and returns the
        /// absolute index of the first match, or -1. needle must be non-empty, because needle[0] is
        /// read.
        /// </summary>
        public static int Find(byte[] array, byte[] needle, int startIndex, int sourceLength)
        {
            int findLen = needle.Length;
            while (sourceLength >= findLen)
            {
                // The count sourceLength-findLen+1 limits candidates to start positions where the
                // whole needle still fits. With startIndex 0, sourceLength 10 and a 3-byte needle,
                // positions 0 to 7 are tried.
                int pos = Array.IndexOf(array, needle[0], startIndex, sourceLength - findLen + 1);
                if (pos == -1)
                {
                    //array does not contain needle[0] any more
                    return -1;
                }
                int i;
                int j;
                for (i = 0, j = pos; i < findLen; ++i, ++j)
                {
                    if (array[j] != needle[i])
                        break;
                }
                if (i == findLen)
                {
                    //found needle
                    return pos;
                }
                // After a failed candidate at pos, the window restarts at pos+1 and shrinks by the
                // same amount, so its end stays fixed: start 0 and length 10 with pos 4 become
                // start 5 and length 5.
                sourceLength -= (pos - startIndex) + 1;
                startIndex = pos + 1;
            }
            return -1;
        }
        public static byte[] BinaryFormatter(object obj)
        {
            byte[] B = null;
            try
            {
                // A byte[] is passed back as the same array, not a copy. Any other object goes
                // through BinaryFormatter, which needs a serializable type; otherwise the error is
                // printed and null is returned.
                if (obj is byte[]) { B = (byte[])obj; } else
                {
                    MemoryStream ms = new MemoryStream();
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, obj);
                    B = ms.ToArray();
                }
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
            return B;
        }
        public static bool FileExists(string strFile)
        {
            bool bExists = true;
            try
            {
                bExists = File.Exists(strFile);
            }
            catch (Exception)
            {
                bExists = false;
            }
            return bExists;
        }
        public static void FileDelete(string strFile)
        {
            try
            {
                File.Delete(strFile);
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
        }
        public static void FileMove(string strSourceFile, string strDestinationFile)
        {
            try
            {
                File.Move(strSourceFile, strDestinationFile);
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
        }
        public static string GetMD5String(string str)
        {
            string HashString = "00000000000000000000000000000000";
            try
            {
                using (MD5 md5Creator = MD5.Create())
                {
                    // BitConverter's dashed hex is joined and lower-cased, giving 32 hex
                    // characters. The text is turned into bytes with Globals.encoding, so the
                    // digest depends on that encoding.
                    HashString = BitConverter.ToString(md5Creator.ComputeHash(Globals.encoding.GetBytes(str))).Replace("-", "").ToLower();
                }
            }
            catch (Exception E) { HashString = "00000000000000000000000000000000"; Console.WriteLine(E); } finally { }
            return HashString;
        }
        public static string GetMD5File(string strFile)
        {
            // Returned when the file cannot be opened or read; it has the same length as a real
            // digest.
            string HashString = "00000000000000000000000000000000";
            try
            {
                using (MD5 md5Creator = MD5.Create())
                {
                    using (var fs = File.OpenRead(strFile))
                    {
                        HashString = BitConverter.ToString(md5Creator.ComputeHash(fs)).Replace("-", "").ToLower();
                        fs.Close();
                        fs.Dispose();
                    }
                }
            }
            catch (Exception E) { HashString = "00000000000000000000000000000000"; Console.WriteLine(E); } finally { }
            return HashString;
        }
        public static string GetFileContent(string strFile)
        {
            // An empty file and a failed read both give an empty string.
            string strContent = "";
            try
            {
                strContent = File.ReadAllText(strFile);
            }
            catch (Exception E)
            {
                strContent = "";
                Console.WriteLine(E);
            }
            finally
            {
            }
            return strContent;
        }
        public static bool SaveFileContent(string strFile, string strContent)
        {
            // True only when WriteAllText completes; an existing file is overwritten.
            bool bResult = false;
            try
            {
                File.WriteAllText(strFile, strContent);
                bResult = true;
            }
            catch (Exception E)
            {
                bResult = false;
                Console.WriteLine(E);
            }
            finally
            {
            }
            return bResult;
        }
        public static string CryptString(string strData)
        {
            string strCrypt = "";
            try
            {
                //Se convierta a bytes la cadena de entrada
                byte[] bufferClear = Globals.encoding.GetBytes(strData);
                //Obtenemos el hashmd5 para encriptar los datos
                byte[] bufferHashMD5 = MD5.Create().ComputeHash(bufferClear);
                //Encriptamos los datos
                for (int i = 0; i < bufferClear.Length; i++)
                {
                    // XOR is associative, so these sixteen passes equal a single XOR with the XOR
                    // of all sixteen hash bytes; every byte of the text gets that same mask.
                    for (int j = 0; j < 16; j++)
                    {
                        // The XOR of two bytes stays within 0 to 255, so Convert.ToByte cannot
                        // overflow here.
                        bufferClear[i] = Convert.ToByte(bufferClear[i] ^ bufferHashMD5[j]);
                    }
                }
                //Construimos los datos a transmitir HASHMD5+buffer
                byte[] bufferTransmit = new byte[bufferHashMD5.Length + bufferClear.Length];
                //Copiamos el hashMD5
                Buffer.BlockCopy(bufferHashMD5, 0, bufferTransmit, 0, 16);
                //Copiamos los datos
                Buffer.BlockCopy(bufferClear, 0, bufferTransmit, 16, bufferClear.Length);
                //convertimos los datos a base 64
                strCrypt = Convert.ToBase64String(bufferTransmit);
                //Eliminamos datos que no necesitamos
                bufferClear = null;
                bufferHashMD5 = null;
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
            return strCrypt;
        }
        public static string EncryptString(string strData)
        {
            string strEncrypt = "";
            try
            {
                //De una cadena de base64 se convierta a bytes
                byte[] bufferTransmit = Convert.FromBase64String(strData);
                // Starts at 16 to skip the hash prefix and XORs each payload byte with the same
                // sixteen prefix bytes CryptString used, which removes the mask. Input that is not
                // valid base64, or decodes to fewer than 16 bytes (GetString then gets a negative
                // count), throws and yields an empty string.
                for (int i = 16; i < bufferTransmit.Length; i++)
                {
                    for (int j = 0; j < 16; j++)
                    {
                        bufferTransmit[i] = Convert.ToByte(bufferTransmit[i] ^ bufferTransmit[j]);
                    }
                }
                strEncrypt = Globals.encoding.GetString(bufferTransmit, 16, bufferTransmit.Length - 16);
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
            return strEncrypt;
        }
    }
}
