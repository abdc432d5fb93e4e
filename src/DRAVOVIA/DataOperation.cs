/*
 * Static, stateless helpers that deflate-compress byte arrays or UTF-8 strings and inflate them
 * back. The string variants only add UTF-8 encoding or decoding around Compress and Decompress. As
 * a result, DecompressToStr expects a raw Deflate stream such as CompressFromStr produces, with no
 * gzip or zlib header.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DRAVOVIA
{
    public static class DataOperation
    {
        /// <summary>
        /// 文字列圧縮
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static byte[] CompressFromStr(string message)
        {
            return Compress(Encoding.UTF8.GetBytes(message));
        }

        /// <summary>
        /// バイナリー圧縮
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static byte[] Compress(byte[] src)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // 書き込む際に圧縮作業もやってくれるみたい
                using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
                {
                    // The DeflateStream was opened with leaveOpen true, so disposing it at the end
                    // of this block flushes the last compressed data into ms without closing ms,
                    // which is read back next.
                    ds.Write(src, 0, src.Length);
                }

                //Streamの位置をリセットしておく
                ms.Position = 0;
                // After rewinding, ms.Length is the whole compressed size, so a single Read into
                // an array of that length copies all of it.
                byte[] result = new byte[ms.Length];
                ms.Read(result, 0, result.Length);

                return result;
            }
        }

        /// <summary>
        /// 文字列解凍
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static string DecompressToStr(byte[] src)
        {
            return Encoding.UTF8.GetString(Decompress(src));
        }

        /// <summary>
        /// バイナリー解凍
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static byte[] Decompress(byte[] src)
        {
            using (MemoryStream ms = new MemoryStream(src))
            {
                using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
                {
                    using (MemoryStream decompressMs = new MemoryStream())
                    {
                        // The whole output is inflated into a growable stream first because the
                        // decompressed size is not known in advance.
                        ds.CopyTo(decompressMs);
                        //Streamの位置をリセットしておく
                        decompressMs.Position = 0;
                        byte[] result = new byte[decompressMs.Length];
                        decompressMs.Read(result, 0, result.Length);

                        return result;
                    }
                }
            }
        }
    }
}
