/*
 * Compresses byte arrays with Deflate and restores them with Inflate. Both methods share the
 * level, header setting and optional password, so data can only be inflated by an instance set up
 * the same way. Deflate writes through Compress into a new MemoryStream. Inflate rewinds that
 * stream and reads it through Decompress into a buffer that grows one block at a time.
 */
using ICSharpCode.SharpZipLib.Zip.Compression;
using System;
using System.IO;

namespace StreamZipCompress
{
    /// <summary>
    /// 统一的Deflate压缩，解压接口，支持口令
    /// </summary>
    public class StreamCompress
    {
        #region "构造函数 注意:口令保存问题"
        public StreamCompress()
        {
            level = 9;		//最远的压缩等级
            // With zlib false, Deflater and Inflater get true for "no zlib header", so the data is
            // raw deflate.
            zlib = false;
            BlockLen = 32000;	//传输数据的长度缓冲区大小
            PswdCode = string.Empty;	//当前串
        }
        #endregion
        #region "设置口令 注意:口令保存问题"
        private String PswdCode = String.Empty;	//设置口令
        public void SetPassword(String pswd)	//功能同InitializerPassword
        {
            PswdCode = pswd;
        }
        #endregion

        #region "压缩机制"
        /// <summary>
        /// 压缩数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public MemoryStream Deflate(Byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            Deflater def = new Deflater(level, !zlib);
            using (Compress cmp = new Compress(ms, def))
            {
                // An empty password leaves the data unencrypted, and Inflate applies the same
                // test, so both sides agree.
                if (PswdCode != String.Empty)
                {
                    cmp.SetPassword(PswdCode);
                }
                // Keeps ms open when the using block disposes cmp. The returned stream is left
                // positioned at its end, and Inflate seeks to 0 itself.
                cmp.IsStreamOwner = false;	//核心
                cmp.Write(data, 0, data.Length);
                cmp.Flush();
                // Finish writes the remaining compressed bytes and the end of the deflate stream
                // before ms is returned.
                cmp.Finish();	//Deflate
            }
            return ms;
        }
        #endregion
        #region "解压机制,支持超时检测"
        //定时器: 校核超时,超时抛出异常!
        ///<summary>
        /// overload by timeout
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="bufRecv"></param>
        public void Inflate(MemoryStream ms, ref Byte[] bufRecv)
        {
            // TimeSpan.MaxValue means no practical time limit.
            Inflate(ms, ref bufRecv, TimeSpan.MaxValue);
        }
        public void Inflate(MemoryStream ms, ref Byte[] bufRecv, TimeSpan Timeout)
        {
            ms.Seek(0, SeekOrigin.Begin);
            Inflater inf = new Inflater(!zlib);
            Decompress dcmp = new Decompress(ms, inf);
            if (PswdCode != String.Empty)
            {
                dcmp.SetPassword(PswdCode);
            }
            bufRecv = new byte[BlockLen];  //解压后，接收数据缓冲区
            int pos = 0, cnt = 0;	//写入length 数据到指定的位置
            DateTime DateTimeNow = DateTime.Now; //当前时间
            TimeSpan TimeNow = TimeSpan.MinValue;
            try
            {
                while (true)
                {
                    //计算消耗时间
                    TimeNow = DateTime.Now - DateTimeNow;
                    // The elapsed time is checked only between reads, so a single Read already in
                    // progress is not interrupted.
                    if (TimeNow > Timeout)
                    {
                        throw new TimeoutException("Timeout in StreamCompress.Inflate");
                    }
                    // The buffer always has BlockLen free bytes after pos, because it grows by
                    // BlockLen after every read. Example with BlockLen 32000: a read of 32000
                    // grows it to 64000 with pos 32000. A read of 100 grows it to 96000 with pos
                    // 32100. A read of 0 stops the loop, and the final resize trims it to 32100.
                    cnt = dcmp.Read(bufRecv, pos, BlockLen);	//按块读取
                    if (cnt <= 0) break;
                    Array.Resize(ref bufRecv, bufRecv.Length + BlockLen);
                    pos += cnt;
                }
            }
            catch (Exception e)	//各种捕获!!
            {
                // The message is written to the console, then the same exception is rethrown to
                // the caller.
                Console.WriteLine("Unexpected exception - '{0}'", e.Message);
                throw;
            }
            //及时重新调整为实际解压地长度,否则string有很多null字符!
            Array.Resize(ref bufRecv, pos);
        }
        #endregion
        #region "压缩的格式和等级"
        private int level;	//deflate级别
        private bool zlib;	//数据格式压缩
        private int BlockLen;	//传输缓冲区长度
        #endregion
    }
}
