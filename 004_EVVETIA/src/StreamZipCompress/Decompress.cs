/*
 * An InflaterInputStream over a MemoryStream that can decrypt PKZIP-classic-encrypted deflate data
 * before inflating it.
 */
using ICSharpCode.SharpZipLib.Encryption;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Diagnostics;//用于在调试方式，输出字符串的信息到输出流中来显示!

namespace StreamZipCompress
{
	public class Decompress : InflaterInputStream
	{
		public Decompress(MemoryStream baseOutputStream, Inflater inflater)
			: base(baseOutputStream, inflater)
		{
		}
		#region "注意"
		/// <summary>
		/// 这里注意inputBuffer是InflaterInputBuffer类型，不是byte[]类型!
		/// 继承的来自父类中的InflaterInputBuffer inputBuffer成员才行!
		/// 扩展的实现机制:
		/// 同样的功能和机制，但这里必须是需要设定的，兼容原有机制，添加设置功能的方法.
		/// </summary>
		/// <param name="PswdCode"></param>
		#endregion
		public void SetPassword(String PswdCode)
		{
			ICSharpCode.SharpZipLib.Encryption.PkzipClassicManaged pk = new PkzipClassicManaged();
			// Derives the PKZIP classic keys from the password string, converted to bytes by
			// ZipConstants.
			byte[] key = ICSharpCode.SharpZipLib.Encryption.PkzipClassic.GenerateKeys(ZipConstants.ConvertToArray(PswdCode));
			// Installs the decryptor on the inherited input buffer, so it must be set before the
			// first Read. The password must match the one given to Compress.
			this.inputBuffer.CryptoTransform = pk.CreateDecryptor(key, null);
		}
	}
}
