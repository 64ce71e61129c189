/*
 * Reads and writes Windows INI files through the kernel32 profile functions and offers two
 * DES-based string ciphers. A single lazily created instance holds a default file path used by the
 * Ini read and write methods, while GetValue, SetValue and the listing and removal methods take a
 * path on each call. The Md5 Ini methods chain the hex-output DES cipher with the instance key:
 * writes encrypt and then store, reads load and then decrypt. Values pass through the profile API
 * as ANSI bytes decoded with Encoding.Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
namespace ValdeTec.Tools
{
    
    /// <summary>
    /// Create a New INI file to store or read data values in key pairs
    /// </summary>
    public class WriteIniFile
    {
        //声明INI文件的读操作函数 GetPrivateProfileString

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string sectionName, string key, string defaultValue, byte[] returnBuffer, int size, string filePath);

        //声明INI文件的写操作函数 WritePrivateProfileString()		
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string sectionName, string key, string value, string filePath);


       
        /// <summary>
        /// Lazy gives thread-safe, one-time construction on the first read of Instance, and the
        /// private constructor makes this the only instance.
        /// </summary>
        private static readonly Lazy<WriteIniFile> lazy = new Lazy<WriteIniFile>(() => new WriteIniFile());

       
        public static WriteIniFile Instance { get { return lazy.Value; } }


        /// <summary>
        /// Key and IV pair used only by DES_Encrypt and DES_Decrypt; DES needs both to stay 8 bytes
        /// long.
        /// </summary>
        private byte[] key_8 = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };   //密钥

        private byte[] IV_8 = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };    //初始化向量

        /// <summary>
        /// Default INI path for IniReadValue, IniMd5ReadValue, IniWriteValue and IniMd5WriteValue;
        /// it is public and writable, so callers can point those methods at another file.
        /// </summary>
        public string strinipath;


        /// <summary>
        /// Passed as both the DES key and the IV by the Md5 Ini methods, so its ASCII bytes must
        /// number exactly 8; changing it makes values written earlier unreadable.
        /// </summary>
        private string strKey = "CHANGEME";

        private WriteIniFile()                // 类的构造函数（设置INI文件路径）
        {
         
              // Plain concatenation adds no separator, so the file sits inside the app folder only
              // if AppPath ends with one.
              strinipath = PublicVar.AppPath + "help";

        }

        /// <summary>
        ///  检测文件是否存在（输入正确的索引的路径，判断该路径下是否存在指定的文件）
        /// </summary>
        /// <param name="strinipath"></param>
        /// <returns></returns>
        public bool ExistINIFile(string strinipath)           // 判断文件是否存在的布尔函数
        {
            return System.IO.File.Exists(strinipath);

        }

        /// <summary>
        /// 验证是否这个section
        /// </summary>
        /// <param name="strinipath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool isSameSectionName(string strinipath, string name)
        {
            // Section names are read before the existence check, and the check below still makes a
            // missing file return false.
            List<string> names = GetSectionNames(strinipath);
            if (ExistINIFile(strinipath))
            {
                foreach (string item in names)
                {
                    // The comparison is ordinal and case sensitive, so "Main" does not match a
                    // section written as "main", even though the profile API itself looks up
                    // section names without regard to case.
                    if (item == name)
                    {
                        return true;
                    }
                }


            }
            return false;
        }
        #region DES
        /// <summary>
        /// (this session use key_8 and IV_8)
        /// </summary>
        /// <param name="encryptString"></param>
        /// <returns></returns>
        public string DES_Encrypt(string encryptString)
        {
            try
            {
                // UTF-8 bytes of the plaintext are written through the encryptor into the memory
                // stream.
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();

                MemoryStream mStream = new MemoryStream();

                // CBC mode with PKCS7 padding are the provider defaults, so the output is the
                // input rounded up to the next multiple of 8 bytes: 5 bytes give 8, and 8 bytes
                // give 16.
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(key_8, IV_8), CryptoStreamMode.Write);

                cStream.Write(rgbKey, 0, rgbKey.Length);

                // Writes the padded last block; without it a trailing partial block would never
                // reach the stream.
                cStream.FlushFinalBlock();

                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                // Any failure hands back the plaintext unchanged, and callers receive it as an
                // ordinary string.
                return encryptString;
            }

        }
        public string DES_Decrypt(string decryptString)
        {
            try
            {
                // Input that is not Base64, or whose decrypted padding is invalid, throws into the
                // catch and comes back unchanged.
                byte[] rgbKey = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();

                MemoryStream mStream = new MemoryStream();

                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(key_8, IV_8), CryptoStreamMode.Write);

                cStream.Write(rgbKey, 0, rgbKey.Length);

                cStream.FlushFinalBlock();

                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return decryptString;
            }
        }
        /// <summary>
        /// To enctypt data 
        /// using DES SymmetricAlgorithm(custom definition) 
        /// </summary>
        /// <param name="spToEncrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public string MD5Encrypt(string spToEncrypt, string sKey)
        {
            // The cipher here is DES rather than a hash: the same sKey bytes serve as key and IV,
            // and MD5Decrypt reverses the result.
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();

            // Encoding.Default must be the same when MD5Decrypt runs, or non-ASCII text comes back
            // different.
            byte[] inputByteArray = System.Text.Encoding.Default.GetBytes(spToEncrypt);

            // sKey must be exactly 8 ASCII characters; any other length makes the Key setter
            // throw, and nothing in this method catches it.
            DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);

            DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            MemoryStream ms = new MemoryStream();

            CryptoStream cs = new CryptoStream(ms, DES.CreateEncryptor(), CryptoStreamMode.Write);

            cs.Write(inputByteArray, 0, inputByteArray.Length);

            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // Each byte becomes two uppercase hex digits, for example 0x0A becomes "0A", so 8
                // cipher bytes give a 16-character string.
                ret.AppendFormat("{0:X2}", b);
            }

            return ret.ToString();
        }

        /// <summary>
        /// To decrypt data 
        /// using DES SymmetricAlgorithm(custom definition) 
        /// </summary>
        /// <param name="spToDecrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public string MD5Decrypt(string spToDecrypt, string sKey)
        {
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();

            // The hex length is halved with integer division, so an odd trailing digit is dropped;
            // "0A1F" gives bytes 10 and 31.
            byte[] inputByteArray = new Byte[spToDecrypt.Length / 2];

            for (int x = 0; x < spToDecrypt.Length / 2; x++)
            {
                // Base-16 conversion throws FormatException on a non-hex pair, and nothing here
                // catches it.
                int i = (Convert.ToInt32((spToDecrypt.Substring(x * 2, 2)), 16));

                inputByteArray[x] = (byte)i;

            }

            DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);

            DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);

            MemoryStream ms = new MemoryStream();

            CryptoStream cs = new CryptoStream(ms, DES.CreateDecryptor(), CryptoStreamMode.Write);

            cs.Write(inputByteArray, 0, inputByteArray.Length);

            cs.FlushFinalBlock();

            return System.Text.Encoding.Default.GetString(ms.ToArray());
        }
        #endregion
        #region Ini
        /// <summary>
        /// 根据key读取某值
        /// </summary>
        /// <param name="StrProjcetName"></param>
        /// <param name="skey"></param>
        /// <returns></returns>
        public string IniReadValue(string StrProjcetName, string skey)
        {
            // The API is told the buffer holds 500 characters, so longer values come back cut to
            // 499.
            byte[] temp = new byte[2048];

            // Returns the count of characters copied, without the terminating null; a missing key
            // yields the empty default and a length of 0.
            int length = GetPrivateProfileString(StrProjcetName, skey, "", temp, 500, strinipath);

            // The import uses the default ANSI charset, hence the byte buffer and the
            // Encoding.Default decoding.
            string strtemp = System.Text.Encoding.Default.GetString(temp, 0, length);

            return strtemp;
        }

        /// <summary>
        /// 读取DES加密后的某值
        /// </summary>
        /// <param name="StrProjcetName"></param>
        /// <param name="skey"></param>
        /// <returns></returns>
        public string IniMd5ReadValue(string StrProjcetName, string skey = "CHANGEME")
        {
            byte[] temp = new byte[2048];

            int length = GetPrivateProfileString(StrProjcetName, skey, "", temp, 500, strinipath);

            string strtemp = System.Text.Encoding.Default.GetString(temp, 0, length);


            // The stored text must be the hex that MD5Encrypt produced with strKey; bad hex or
            // padding throws here, unlike DES_Decrypt.
            return MD5Decrypt(strtemp, strKey);

        }

        /// <summary>
        /// 写入值 
        /// </summary>
        /// <param name="StrProjcetName"></param>
        /// <param name="skey"></param>
        /// <param name="StrValue"></param>
        public void IniWriteValue(string StrProjcetName, string skey, string StrValue)
        {

            // Creates the file and the section when needed; the API's success result is discarded.
            WritePrivateProfileString(StrProjcetName, skey, StrValue, strinipath);

        }

        /// <summary>
        /// 写入的值 用DES 加密
        /// </summary>
        /// <param name="StrProjcetName"></param>
        /// <param name="skey"></param>
        /// <param name="StrValue"></param>
        public bool IniMd5WriteValue(string StrProjcetName, string skey, string StrValue)
        {
            // The value is stored as the uppercase hex of its DES ciphertext, so only
            // IniMd5ReadValue with the same strKey reads it back.
            string str = MD5Encrypt(StrValue, strKey);
            return WritePrivateProfileString(StrProjcetName, skey, str, strinipath) > 0;
        }

        /// <summary>
        /// 取得键值
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="key">键</param>
        /// <param name="filePath">带扩展名的文件路径</param>
        /// <returns></returns>
        public string GetValue(string sectionName, string key, string filePath)
        {
            byte[] buffer = new byte[2048];
            // When the section or key is absent, the API copies the default text passed here, so
            // callers get that text instead of an empty string; values are cut at 998 characters.
            int length = GetPrivateProfileString(sectionName, key, "发生错误", buffer, 999, filePath);
            string xx = Encoding.Default.GetString(buffer, 0, length);
            return xx;

           
        }


        /// <summary>
        /// 查询指定INI文件中所有的节点名称
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public List<string> GetSectionNames(string filePath)
        {
            byte[] buffer = new byte[2048];
            // A null section makes the API list every section name, each ending in a null with an
            // extra null at the end; splitting and dropping empties turns "A\0B\0\0" into A and B.
            int length = GetPrivateProfileString(null, "", "", buffer, 999, filePath);
            return Encoding.Default.GetString(buffer, 0, length).Split(new string[] { "\0" }, StringSplitOptions.RemoveEmptyEntries).ToList();


        }

        /// <summary>
        /// 读取某节点的所有键
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="filePath">带扩展名的文件路径</param>
        /// <returns></returns>
        public static List<string> GetKeys(string sectionName, string filePath)
        {
            byte[] buffer = new byte[2048];
            // A null key makes the API list every key name of the section in the same
            // null-separated form.
            int length = GetPrivateProfileString(sectionName, null, "", buffer, 999, filePath);
            return Encoding.Default.GetString(buffer, 0, length).Split(new string[] { "\0" }, StringSplitOptions.RemoveEmptyEntries).ToList();


        }


        /// <summary>
        /// 修改/添加 键值
        /// </summary>
        /// <param name="sectionName">节点名称[如[TypeName]，则这儿的节点名称为TypeName]</param>
        /// <param name="key">键</param>
        /// <param name="value">要修改的现值</param>
        /// <returns>true：修改成功, false：修改失败</returns>
        public bool SetValue(string sectionName, string key, string value, string filePath)
        {
            // Nonzero from the API means success; missing sections and keys are created, and an
            // existing value is overwritten.
            return (int)WritePrivateProfileString(sectionName, key, value, filePath) > 0;
        }


        /// <summary>
        /// 删除整个节点
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="filePath">带扩展名的文件路径</param>
        /// <returns></returns>
        public bool RemoveSection(string sectionName, string filePath)
        {
            // A null key tells the API to delete the whole section together with all its keys.
            return (int)WritePrivateProfileString(sectionName, null, "", filePath) > 0;
        }


        /// <summary>
        /// 删除某节点的键值对
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="key">要删除的键</param>
        /// <param name="filePath">带扩展名的文件路径</param>
        /// <returns></returns>
        public bool Removekey(string sectionName, string key, string filePath)
        {
            // A null value tells the API to delete only that key.
            return (int)WritePrivateProfileString(sectionName, key, null, filePath) > 0;
        }

        /// <summary>
        /// 分割byte[]
        /// </summary>
        /// <param name="originbyte"></param>
        /// <param name="oringinstartindex"></param>
        /// <param name="destbytelength"></param>
        /// <param name="destbytestartindex"></param>
        /// <returns></returns>
        public static byte[] SplitByteArray(byte[] originbyte, int oringinstartindex, int destbytelength, int destbytestartindex = 0)
        {
            byte[] destbyte = new byte[destbytelength];
            // Copies destbytelength bytes starting at oringinstartindex; for example {1,2,3,4,5}
            // with start 1 and length 3 gives {2,3,4}. Array.Copy throws if the source range runs
            // past the end.
            Array.Copy(originbyte, oringinstartindex, destbyte, destbytestartindex, destbytelength);
            return destbyte;
        }

        #endregion
    }
}
