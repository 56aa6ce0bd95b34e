/*
 * Writes a byte list to a file encrypted with AES under a password-derived key, and reads such a
 * file back into a list; a small configuration record and a thread signal class sit alongside.
 * EncryptFile writes a fresh random salt in the clear at the start of the file, followed by the
 * ciphertext. DecryptFile reads that salt first and derives the same key and IV from the password
 * and salt, so both sides must use the same password and the same 32-byte salt length. The record
 * and signal types share no state with the encryptor.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace TALDAREN.Writer
{
    public class McuConfigNameInfo
    {
        public string McuCfgSeries { get; set; }//批次名
        public int McuCfgId { get; set; }//McuCfg序号
        public int McuBaseInfoId { get; set; }//MCU BaseInfo序号
        public int McuMaskDatasId { get; set;}//Mask序号

        public McuConfigNameInfo()
        {
        }

    }
}


namespace TALDAREN.Writer.WaferBinData
{
    /// <summary>
    /// 扩展的AutoResetEvent
    /// AutoResetEvent的Set()调用后，如果没有线程在调用WaitOne()则Set的状态会丢失
    /// </summary>
    public class AutoResetEventEx
    {
        /// <summary>
        /// Signal flag; nothing in this class sets it back to false, so after the first Set every
        /// WaitOne returns at once.
        /// </summary>
        private bool initialState;
        private object objLock = new object();

        public AutoResetEventEx(bool initialState)
        {
            this.initialState = initialState;
        }

        /// <summary>
        /// 阻塞当前线程，直到收到信号
        /// </summary>
        public void WaitOne()
        {
            lock (objLock)
            {
                if (!initialState)
                {
                    // Wait releases objLock while blocked and takes it again when pulsed, which
                    // lets Set acquire the lock in the meantime.
                    System.Threading.Monitor.Wait(objLock);
                }
            }
        }

        /// <summary>
        /// 设置信号为激活，解除等待此信号的所有阻塞线程
        /// </summary>
        public void Set()
        {
            lock (objLock)
            {
                if (!initialState)
                {
                    initialState = true;
                    // PulseAll wakes every waiting thread, not only one; a Set with no waiters
                    // still leaves the flag true, so later callers of WaitOne do not block.
                    System.Threading.Monitor.PulseAll(objLock);
                }
            }
        }
    }
}

namespace TALDAREN.Writer.WaferBinData
{
    public class WaferBinFileEncryptor
    {
        public const string Password = "PASSWORD_PLACEHOLDER";

        /// <summary>
        /// 将数据写入加密文件
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="password"></param>
        /// <param name="outputFile"></param>
        public static void EncryptFile(List<byte> datas, string outputFile, string password)
        {
            //生成随机盐
            byte[] salt = GenerateRandomSalt();

            //创建AES算法实例
            using (Aes aes = Aes.Create())
            {
                // PBKDF2 with the library's default iteration count; the same password and salt
                // always yield the same byte sequence.
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, salt);

                //设置加密参数
                aes.Key = key.GetBytes(aes.KeySize / 8);
                // Key and IV are taken from one derivation stream in this order: with the default
                // 256-bit key and 128-bit block, the first 32 bytes become the key and the next 16
                // the IV. DecryptFile must draw them in the same order.
                aes.IV = key.GetBytes(aes.BlockSize / 8);

                //创建文件流
                using (FileStream fsOutput = new FileStream(outputFile, FileMode.Create))
                {
                    //写入盐
                    fsOutput.Write(salt, 0, salt.Length);

                    //创建加密流
                    using (CryptoStream cs = new CryptoStream(fsOutput, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        foreach (byte data in datas)
                        {
                            // Disposing the CryptoStream at the end of this block writes the final
                            // padded block, so the file is incomplete until then.
                            cs.WriteByte(data);
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// 生成随机盐
        /// </summary>
        /// <returns></returns>
        private static byte[] GenerateRandomSalt()
        {
            // Must match the 32-byte buffer DecryptFile fills from the start of the file.
            byte[] salt = new byte[32];
            using (RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider())
            {
                rand.GetBytes(salt);
            }
            return salt;
        }

        /// <summary>
        /// 获取加密文件中的数据
        /// </summary>
        /// <param name="inputFile"></param>        
        /// <param name="datas"></param>
        /// <param name="password"></param>
        public static void DecryptFile(string inputFile, List<byte> datas, string password)
        {
            // Same length as GenerateRandomSalt produces; the first 32 bytes of the file are taken
            // as the salt.
            byte[] salt = new byte[32];
            //创建文件流
            using (FileStream fsInput = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                //读取盐
                fsInput.Read(salt, 0, salt.Length);
                
                //创建AES算法实例
                using (Aes aes = Aes.Create())
                {
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, salt);

                    //设置加密参数
                    aes.Key = key.GetBytes(aes.KeySize / 8);
                    aes.IV = key.GetBytes(aes.BlockSize / 8);

                    // Reading continues from the stream position just after the salt, so only the
                    // ciphertext passes through the decryptor.
                    using (CryptoStream cs = new CryptoStream(fsInput, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        // Decrypts in 1 MiB chunks and appends each byte to the caller's list,
                        // which is not cleared first, so any existing contents stay ahead of the
                        // new data.
                        const int BUFF_SIZE = 1048576;
                        byte[] buffer = new byte[BUFF_SIZE];
                        int readBytes = 0;
                        while ((readBytes = cs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            for (int i = 0; i < readBytes; ++i)
                            {
                                datas.Add(buffer[i]);
                            }
                        }
                    }
                }
            }            
        }
    }
}
