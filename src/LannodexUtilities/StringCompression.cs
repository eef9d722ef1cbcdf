/*
 * Converts strings to gzip-compressed UTF-8 bytes and back, streaming through a 4096-byte buffer.
 */
using System;
using System.Text;
using System.IO;
using Unity.IO.Compression;

namespace QuameVio
{
	public class StringCompression
	{
		static void CopyTo(Stream src, Stream dest) 
		{
			byte[] bytes = new byte[4096];
			int cnt;
			
			// Copies until Read returns 0, writing only the count actually read.
			while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) 
			{
				dest.Write(bytes, 0, cnt);
			}
		}

		public static byte[] Zip(string str) 
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);
			
			using (var msi = new MemoryStream(bytes))
			using (var mso = new MemoryStream()) 
			{
				// The GZipStream must be disposed before ToArray so its final block and footer
				// reach the output stream.
				using (var gs = new GZipStream(mso, CompressionMode.Compress)) 
				{
					CopyTo(msi, gs);
				}
				
				return mso.ToArray();
			}
		}
		
		public static string Unzip(byte[] bytes) 
		{
			// Any failure, such as bytes that are not gzip data, is logged and yields null instead
			// of throwing.
			try
			{
				using (var msi = new MemoryStream(bytes))
				using (var mso = new MemoryStream()) 
				{
					using (var gs = new GZipStream(msi, CompressionMode.Decompress)) 
					{
						CopyTo(gs, mso);
					}
						
					return Encoding.UTF8.GetString(mso.ToArray());
				}
			}
			catch (Exception e)
			{
				LogIt.Error("Compression", "Received exception " + e + ": " + e.Message + " when trying to decompress.");
				return null;
			}
		}
		
	}
}
