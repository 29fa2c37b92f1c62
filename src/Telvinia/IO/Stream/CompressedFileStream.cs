/*
 * A FileStream whose entire content is one compressed block. GetUncompressedData reads every byte
 * from the start and expands it through CompressionWrappers, and WriteCompressedData compresses an
 * array and replaces the content with it. Both seek to the beginning first, so the caller's
 * position does not matter.
 */
using System.IO;

namespace Telvinia.IO.Stream
{
	public class CompressedFileStream : FileStream
	{
		public CompressedFileStream(string path, FileMode mode) : base(path, mode)
		{
		}
		public CompressedFileStream(string path, FileMode mode, FileAccess access) : base(path, mode, access)
		{
		}
		public CompressedFileStream(string path, FileMode mode, FileAccess access, FileShare share) : base(path, mode, access, share)
		{
		}

		public byte[] GetUncompressedData()
		{
			this.Seek(0, SeekOrigin.Begin);
			uint fromsize, tosize;

			byte[] frombuf = new byte[this.Length];
			fromsize = (uint) this.Read(frombuf, 0, (int)this.Length);

			// The output buffer is sized from the compressed bytes before DecompressData fills it,
			// and a false result becomes an IOException.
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

			// Truncating first means no tail of a longer earlier content is left after the new
			// compressed bytes.
			this.SetLength(tosize);
			this.Write(buf, 0, (int)tosize);
		}
	}

}
