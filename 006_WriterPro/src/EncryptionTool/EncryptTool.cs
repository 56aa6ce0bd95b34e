/*
 * Encodes text to a file by XORing every UTF-8 byte with one fixed key, and decodes it back.
 * Encrypt asks for a path through a save dialog when none is given. Decrypt applies the same XOR
 * and strips a leading header string when the decoded text starts with it.
 */
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace EncryptionTool
{
    /// <summary>
    /// 数据加密工具
    /// </summary>
    public class EncryptTool
    {
        /// <summary>
        /// XOR with the same value undoes itself, so one key serves both directions: 0x41 ^ 0x11 =
        /// 0x50, and 0x50 ^ 0x11 = 0x41.
        /// </summary>
        private static readonly byte EncryptValue = 0x11;
        //头的字符串
        private static readonly string ENCODE_HEADER = "cmsencodebyxxx";

        /// <summary>
        /// Must equal the header's character count, 14, because Decrypt uses it both to compare and
        /// to cut.
        /// </summary>
        private static readonly int ENCODE_HEADER_LEN = 14;
        public static void Encrypt(string content, string destFile)
        {
            // Null or empty content writes nothing and leaves any existing file untouched.
            if (string.IsNullOrEmpty(content))
                return;

            if (string.IsNullOrEmpty(destFile))
            {
                SaveFileDialog sfd = new SaveFileDialog();

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    destFile = sfd.FileName;
                }
            }
            // Still empty when the dialog was cancelled, so nothing is written.
            if (string.IsNullOrEmpty(destFile))
                return;

            byte[] srcBytes = Encoding.UTF8.GetBytes(content);
            // FileMode.Create replaces the contents of an existing file.
            using (FileStream fs = new FileStream(destFile, FileMode.Create, FileAccess.Write))
            {
                for (int i = 0; i < srcBytes.Length; i++)
                {
                    srcBytes[i] = (byte)(srcBytes[i] ^ EncryptValue);
                }

                BinaryWriter binWriter = new BinaryWriter(fs);

                try
                {
                    binWriter.Write(srcBytes, 0, srcBytes.Length);
                }
                catch (EndOfStreamException)
                {
                }
                finally
                {
                    binWriter.Close();
                }
            }

        }
        public static string Decrypt(string filePath)
        {
            byte[] srcBytes = File.ReadAllBytes(filePath);
            
            for (int i = 0; i < srcBytes.Length; i++)
            {
                srcBytes[i] = (byte)(srcBytes[i] ^ EncryptValue);
            }

            string content =  Encoding.UTF8.GetString(srcBytes);
            // The check runs on decoded characters, and text without the header is returned whole.
            if (content.Length >= ENCODE_HEADER_LEN && content.Substring(0, ENCODE_HEADER_LEN) == ENCODE_HEADER)
            {
                content = content.Substring(ENCODE_HEADER_LEN);
            }

            return content;
        }
    }

}
