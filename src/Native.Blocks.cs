using System;
using System.Runtime.InteropServices;

/// <summary>
/// The first 8 bytes hold a GCHandle, stored as an IntPtr, to the module's load error text.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct aih
{
	private long storage;
}

namespace Native
{
	using System;
	using System.Runtime.InteropServices;

	// Each block holds an engine object's pointer in its first 8 bytes.
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct NativeBlock11
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct NativeBlock14
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct NativeBlock15
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct NativeBlock16
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct NativeBlock17
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct NativeBlock19
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct NativeBlock20
	{
		private long storage;
	}
}
namespace Native.types
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// An ANSI string block: the characters' pointer, then their length.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	internal struct NativeBlock4801
	{
		private long storage;
	}
}
namespace Native.detail
{
	using System;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	internal struct TraceBufferHolder
	{
		private long storage;
	}
}
