/*
 * Tests Module1's string blocks and the handles on zeroed native blocks: wide and ANSI strings
 * read back through their character pointer, a copy owns its characters, and handles and Reset
 * release each held object once however often they are disposed.
 */
using System;
using Native;
using Xunit;

namespace Interop.Tests
{
	public unsafe class NativeBlockTests
	{
		[Fact]
		public void StringsReadBackEqualAndACopySurvivesItsSource()
		{
			Native.types.NativeBlock48* wide = (Native.types.NativeBlock48*)Module1.NewBlock(48UL);
			Native.types.NativeBlock48* copy = (Native.types.NativeBlock48*)Module1.NewBlock(48UL);
			Native.types.NativeBlock4801* ansi = (Native.types.NativeBlock4801*)Module1.NewBlock(48UL);
			Module1.CopyToNativeWideString("bases ü", wide);
			Module1.CopyToNativeAnsiString("temp", ansi);
			Assert.Equal("temp", new string(*(sbyte**)ansi));
			// The copy is read after its source is released, so it must point at characters of its
			// own.
			Native.types.NativeBlock48.CopyFrom(copy, wide);
			Module1.ReleaseWideString(wide);
			Assert.Equal("bases ü", new string(*(char**)copy));
			Module1.CopyToNativeWideString(null, copy);
			// new string reads up to a terminating zero, so even an empty block must end with one.
			Assert.Equal(string.Empty, new string(*(char**)copy));
			Module1.ReleaseWideString(copy);
			// fev treats the ANSI block as a NativeBlock32; both begin with the character pointer
			// and then the length.
			Module1.fev((Native.types.NativeBlock32*)ansi);
			Module1.CopyToNativeAnsiString("Zürich", ansi);
			Assert.Equal("Zürich", new string(*(sbyte**)ansi));
			Module1.fev((Native.types.NativeBlock32*)ansi);
			Module1.delete(ansi, 48UL);
		}

		[Fact]
		public void HandlesReleaseOnceOverTwoDisposes()
		{
			EngineObject* tracer = EngineObject.Create();
			GfHandle holder = new GfHandle((NativeBlock11*)Module1.HoldObject(tracer));
			GiHandle buffer = new GiHandle((Native.types.NativeBlock48*)Module1.NewBlock(48UL));
			Module1.CopyToNativeWideString("path", buffer.Unwrap());
			BwListsHandle lists = new BwListsHandle((kas_engine.BWListsEKA*)Module1.NewBlock(64UL));
			// Every handle is disposed twice; the tracer's count of 1 shows the second dispose
			// releases nothing.
			foreach (IDisposable handle in new IDisposable[] { holder, buffer, lists, holder, buffer, lists })
			{
				handle.Dispose();
			}

			Assert.Equal(1, tracer->ReleaseCount);
			Assert.True(holder.Get() == null && buffer.Unwrap() == null && lists.Get() == null);
		}

		[Fact]
		public void ResetReleasesTheOldPointerBeforeHoldingTheNewOne()
		{
			EngineObject* first = EngineObject.Create();
			EngineObject* second = EngineObject.Create();
			KasLoaderHandle loader = new KasLoaderHandle();
			// op_Assign takes the address of a local holding the pointer; the same pointer twice
			// releases nothing, while a new one releases the old.
			loader.op_Assign((NativeBlock19*)&first);
			loader.op_Assign((NativeBlock19*)&first);
			Assert.Equal(0, first->ReleaseCount);
			loader.op_Assign((NativeBlock19*)&second);
			Assert.Equal(1, first->ReleaseCount);
			Assert.True(loader.op_MemberSelection() == (kas_engine.loader.IKasLoaderV2*)second);
			loader.Dispose();
			loader.Dispose();
			Assert.Equal(1, second->ReleaseCount);
			EngineLoadParamsHandle parameters = new EngineLoadParamsHandle();
			kas_engine.loader.KasEngineLoadParams* next = (kas_engine.loader.KasEngineLoadParams*)Module1.NewBlock(16UL);
			// op_Assign returns the handle, so the first params block is deleted when next
			// replaces it.
			parameters.op_Assign((kas_engine.loader.KasEngineLoadParams*)Module1.NewBlock(16UL)).op_Assign(next);
			Assert.True(parameters.Unwrap() == next);
			parameters.Dispose();
			parameters.Dispose();
			Assert.True(parameters.Unwrap() == null);
		}
	}
}
