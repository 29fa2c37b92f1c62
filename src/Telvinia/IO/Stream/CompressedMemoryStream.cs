/*
 * Holds a compressed block in memory and works like the file-based version: GetUncompressedData
 * expands the whole content from its start, and WriteCompressedData replaces the content with
 * compressed bytes.
 */
using System;
using System.IO;

namespace Telvinia.IO.Stream
{
	public class CompressedMemoryStream : MemoryStream
	{
		public CompressedMemoryStream() : base()
		{
		}

		public CompressedMemoryStream(byte[] data) : base(data)
		{
		}
		
		/// <summary>
		/// Copies the source stream from its start. Read may return fewer bytes than requested, so
		/// the loop goes on until the buffer is full or Read returns 0. Afterwards the position is
		/// just past the copied data.
		/// </summary>
		public CompressedMemoryStream(System.IO.Stream stream) : base()
		{
			Byte[] buf = new Byte[stream.Length];
			stream.Position = 0;
			int bytecount = 0;
			int n;
			while (bytecount < buf.Length && (n = stream.Read(buf, bytecount, buf.Length - bytecount)) > 0)
				bytecount += n;
			this.Write(buf, 0, bytecount);
		}
		
		public byte[] GetUncompressedData()
		{
			this.Seek(0, SeekOrigin.Begin);
			uint fromsize, tosize;

			byte[] frombuf = new byte[this.Length];
			fromsize = (uint) this.Read(frombuf, 0, (int)this.Length);

			tosize = CompressionWrappers.CalcDecompressSize(frombuf, (uint)this.Length);
			byte[] tobuf = new byte[tosize];
			
			if (!CompressionWrappers.DecompressData(frombuf, fromsize, tobuf, ref tosize))
			{
				throw new IOException("could not decompress the data");
			}
			return tobuf;
		}
		
		public void WriteCompressedData(byte[] data)
		{
			this.Seek(0, SeekOrigin.Begin);
			uint tosize = CompressionWrappers.CalcCompressSize(data, (uint)data.LongLength);
			byte[] buf = new byte[tosize];
			
			if (!CompressionWrappers.CompressData(data, (uint) data.LongLength, buf, ref tosize))
			{
				throw new IOException("could not compress the data");
			}

			// Cuts off bytes left over from a longer previous content.
			this.SetLength(tosize);
			this.Write(buf, 0, (int)tosize);
		}
	}
}
