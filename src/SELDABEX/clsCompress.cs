/*
 * Converts byte arrays and GB2312-encoded text to and from GZip form. The string and Base64
 * helpers encode text to bytes, pass them through the byte-level Compress or Decompress, then
 * decode or Base64-wrap the result. Every member is static, and no state is shared between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace SELDABEX
{
    /// <summary>
    /// Gzip压缩
    /// </summary>
  public    class clsCompress
    {
        #region 方法

        #region 数据压缩
        /// <summary>
        /// 数据压缩
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Compress(byte[] data)
        {

            
            try
            {

                // A null input skips compression and is returned unchanged as null.
                if (data != null)
                {
                    MemoryStream ms = new MemoryStream();


                    // leaveOpen is true so closing the GZip stream flushes its final block and
                    // trailer without disposing ms, which must still be read below.
                    GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Compress, true);

                    compressedzipStream.Write(data, 0, data.Length);
                    compressedzipStream.Close();

                    // Rewinds to the start so the compressed bytes written so far can be copied
                    // out in full.
                    ms.Position = 0;

                    byte[] buffer = new byte[ms.Length];
                    ms.Read(buffer, 0, buffer.Length);

                    ms.Close();

                    data = buffer;


                }
                return data; 
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message.
                throw new Exception(ex.Message);

 
            }

        }
        #endregion

        #region 数据解压
        /// <summary>
        /// 数据解压
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Decompress(byte[] data)
        {
            GZipStream decompressedzipStream=null;
            MemoryStream ms=null;
            MemoryStream outms=null;
            byte[] byteArray;
            try
            {


                ms = new MemoryStream(data);

                decompressedzipStream = new GZipStream(ms, CompressionMode.Decompress, true);

                outms = new MemoryStream();

                byte[] block = new byte[4096];

                // Pulls decompressed output in 4096-byte blocks until Read returns zero, so output
                // of any size is collected without knowing its length in advance.
                while (true)
                {
                    int bytesRead = decompressedzipStream.Read(block, 0, block.Length);
                    bool badgrd = bytesRead <= 0;
                    if (badgrd)
                    {
                        break;
                    }
                    outms.Write(block, 0, bytesRead);
                }

                decompressedzipStream.Close();
                ms.Close();

                outms.Position = 0;
                byteArray = outms.ToArray();
                outms.Close();


            }
            catch (Exception ex)
            {
                // When decompression fails on non-null input, the original bytes are returned as
                // they are, so data that is not GZip passes through. A null input makes the
                // MemoryStream constructor throw, and that error is rethrown instead.
                bool badgrd = data == null;

                if (badgrd)
                {
                    throw new Exception(ex.Message);

                }
                return data;

                   
            }
            return byteArray;


        }
        #endregion

        #region 字符串压缩
        /// <summary>
        /// 字符串压缩
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] Compress(string str)
        {
            // Characters that GB2312 cannot represent are replaced during encoding, so they do not
            // survive a round trip.
            byte[] data = Encoding.GetEncoding("gb2312").GetBytes(str);

            byte[] _data = Compress(data);

            byte[] newdata = _data;

           return newdata;
            
        }
        #endregion

        #region 字符串解压
        /// <summary>
        /// 字符串解压
        /// </summary>
        /// <param name="bts"></param>
        /// <returns></returns>
        public static string DeCompress(byte[] bts)
        {

           byte[] data = Decompress(bts);

           // Must use the same GB2312 encoding as the compressing side to rebuild the original
           // text.
           string _str= Encoding.GetEncoding("gb2312").GetString(data);

           string str = _str;


           return str;

          
        }
        #endregion

        #region CompressString

        public static string CompressString(string str)

        {

            byte[] data = Encoding.GetEncoding("gb2312").GetBytes(str);

            byte[] bytefile = Compress(data);

            // Base64 turns the binary GZip output into plain text that can be stored or sent as a
            // string.
            string filestring = Convert.ToBase64String(bytefile);

            string newfilestring = filestring;


            return newfilestring;

      
        }
        #endregion

        #region DecompressString()解压缩字符串
        /// <summary>
        /// 解压缩字符串
        /// </summary>
        /// <param name="str">原始字符串</param>
        /// <returns>解压缩后的字符串</returns>
        public static string DecompressString(string str)
        {
            // Invalid Base64 throws here, before the pass-through fallback in Decompress can
            // apply.
            byte[] bytefile = Convert.FromBase64String(str);

            byte[] _bytefile = Decompress(bytefile);

            string _filestring = Encoding.GetEncoding("gb2312").GetString(_bytefile);

            string filestring=_filestring;

             return filestring;



            
        }
        #endregion

        public clsCompress()
        {
        }


        #endregion

       
    }
}
