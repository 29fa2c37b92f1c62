/*
 * Declares four stdcall entry points of a native compression library: two that compute a size from
 * a byte buffer, and two that compress or decompress one buffer into another and report success as
 * a Win32 BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace Telvinia.IO.Stream
{
	public sealed class CompressionWrappers
	{
		/// <summary>
		/// SizeParamIndex=1 makes the marshaller take the element count of buf from the size
		/// argument.
		/// </summary>
		[DllImport("Telvinia.IO.Compression.dll", CallingConvention = CallingConvention.StdCall)]
		[return : MarshalAs(UnmanagedType.U4)]
		public extern static UInt32 CalcCompressSize([In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] byte[] buf, UInt32 size);

		[DllImport("Telvinia.IO.Compression.dll", CallingConvention = CallingConvention.StdCall)]
		[return : MarshalAs(UnmanagedType.U4)]
		public extern static UInt32 CalcDecompressSize([In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] byte[] buf, UInt32 size);

		/// <summary>
		/// outsize is passed by reference, so the value set by the native call comes back to the
		/// caller.
		/// </summary>
		[DllImport("Telvinia.IO.Compression.dll", CallingConvention = CallingConvention.StdCall)]
		[return : MarshalAs(UnmanagedType.Bool)]
		public extern static bool CompressData([In, Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] byte[] inbuf, UInt32 insize, 
			[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] outbuf, ref UInt32 outsize);

		[DllImport("Telvinia.IO.Compression.dll", CallingConvention = CallingConvention.StdCall)]
		[return : MarshalAs(UnmanagedType.Bool)]
		public extern static bool DecompressData([In, Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] byte[] inbuf, UInt32 insize, 
			[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] outbuf, ref UInt32 outsize);
	}
}
