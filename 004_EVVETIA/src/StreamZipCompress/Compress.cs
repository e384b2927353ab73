/*
 * A DeflaterOutputStream that makes the base class's protected InitializePassword callable, so
 * data written afterwards is encrypted by the base stream.
 */
using ICSharpCode.SharpZipLib.Encryption;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System;
using System.IO;


namespace StreamZipCompress
{
	public class Compress : DeflaterOutputStream
	{
		public Compress(Stream baseOutputStream, Deflater deflater)
			: base(baseOutputStream, deflater)
		{
		}
		#region "注意"
		/// <summary>
		/// 通过InitializePassword设置口令.
		/// 通过继承类，简化了口令设置!
		/// </summary>
		/// <param name="PswdCode"></param>
		#endregion
		public void SetPassword(String PswdCode)
		{
			// Call this before the first Write so that all output is encrypted.
			this.InitializePassword(PswdCode);
		}
	}
}
