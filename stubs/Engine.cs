// Stand-in for the native anti-spam engine's object types, which are outside code that no registry
// serves. The types are opaque; every engine object starts with the function that releases it.
// EngineObject makes such objects: each counts its releases, and notes when it was released among
// all of them, so that a caller can see each one released once and in which order. The service
// locator hands out the tracer that it was made with.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Native
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Threading;

	public struct ITracer
	{
	}

	public unsafe struct IServiceLocator
	{
		private ITracer* tracer;

		public static IServiceLocator* Create(ITracer* tracer)
		{
			IServiceLocator* locator = (IServiceLocator*)NativeMemory.AllocZeroed((nuint)sizeof(IServiceLocator));
			locator->tracer = tracer;
			return locator;
		}

		public ITracer* GetTracer()
		{
			return this.tracer;
		}
	}

	public unsafe struct EngineObject
	{
		private static int releases;

		private delegate* unmanaged<EngineObject*, void> release;

		public int ReleaseCount;

		/// <summary>
		/// How many releases of any engine object had happened when this one was last released.
		/// </summary>
		public int ReleaseOrder;

		public static EngineObject* Create()
		{
			EngineObject* engineObject = (EngineObject*)NativeMemory.AllocZeroed((nuint)sizeof(EngineObject));
			engineObject->release = &Release;
			return engineObject;
		}

		[UnmanagedCallersOnly]
		private static void Release(EngineObject* engineObject)
		{
			engineObject->ReleaseCount++;
			engineObject->ReleaseOrder = Interlocked.Increment(ref releases);
		}
	}
}
namespace kas_engine.loader
{
	public unsafe struct KasEngineLoadParams
	{
		public Native.types.NativeBlock48* tempFolder;
		public Native.types.NativeBlock48* basesFolder;
	}

	public unsafe struct KasEngineCompilerLoadParams
	{
		public Native.types.NativeBlock48* tempFolder;
		public Native.types.NativeBlock48* compiledBasesFilePath;
	}

	public struct gh
	{
	}

	public struct IKasLoaderV2
	{
	}
}
namespace kas_engine
{
	public struct BWListsEKA
	{
	}

	public struct IWeightBasedKASList
	{
	}
}
namespace kas_engine.kas_engine550
{
	public struct IKASSession
	{
	}

	public struct IKASDataBase
	{
	}
}
namespace std
{
	public struct hy
	{
	}
}

internal struct IEkaAllocatorFactoryNative
{
}

internal struct HINSTANCE__
{
}
