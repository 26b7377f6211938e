/*
 * Wraps native antispam engine objects in managed disposable classes. Small handle classes each
 * own one native pointer and release it through a fixed Module1 routine when disposed. The adapter
 * base classes hold a native object and the tracer taken from a service locator, hand both out
 * only after a destroyed check, and release them in nested finally blocks. KasLoader loads the
 * engine library, copies three paths into native wide strings, builds two load-parameter blocks
 * that point at those strings, and asks the library's kas_create_loader export for a loader. The
 * managed session and database adapters own an adapter and an allocator, plus seven list handles
 * for the session, and dispose them in reverse construction order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Exchange.Scanning.Antispam.Interop
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;
	using Enterprise.AI.Interfaces;
	using Enterprise.Eka.Interfaces;

	/// <summary>
	/// Adds optional checks of the OSSL module and the KSN components on top of the base
	/// infrastructure; two constructors let the caller choose whether to subscribe to KSN state
	/// changes.
	/// </summary>
	public sealed class AntispamInfrastructure : Enterprise.AI.Interop.KsnInfrastructure
	{
		/// <summary>
		/// Chains to the full constructor with subscribeToKsnStateChanges set to true, so callers
		/// of this overload always subscribe.
		/// </summary>
		public AntispamInfrastructure(IEkaTracer tracer, InfrastructureConfig config, IEkaEnvironment environment, IKsnStateChangeHandler ksnStateChangeHandler, IKsnStatisticsPermissionChecker ksnStatisticsPermissionChecker, [MarshalAs(UnmanagedType.U1)] bool isBasesValidationEnabled)
		  : this(tracer, config, environment, ksnStateChangeHandler, ksnStatisticsPermissionChecker, isBasesValidationEnabled, true)
		{
		}

		/// <summary>
		/// Passes subscribeToKsnStateChanges and a fixed true to the base; when
		/// isBasesValidationEnabled is false no check runs, and the object is ready as soon as the
		/// base constructor returns.
		/// </summary>
		public AntispamInfrastructure(IEkaTracer tracer, InfrastructureConfig config, IEkaEnvironment environment, IKsnStateChangeHandler ksnStateChangeHandler, IKsnStatisticsPermissionChecker ksnStatisticsPermissionChecker, [MarshalAs(UnmanagedType.U1)] bool isBasesValidationEnabled, [MarshalAs(UnmanagedType.U1)] bool subscribeToKsnStateChanges)
		  : base(tracer, config, environment, ksnStateChangeHandler, ksnStatisticsPermissionChecker, subscribeToKsnStateChanges, true)
		{
			// Becomes true only after every validation step has returned; if either validation
			// call throws, the flag is still false when the finally block runs.
			bool constructed = false;
			try
			{
				// ValidateOsslModule runs before ValidateKsnComponents, so a throw from the first
				// skips the second.
				if (isBasesValidationEnabled)
				{
					this.ValidateOsslModule();
					this.ValidateKsnComponents();
				}

				constructed = true;
			}
			finally
			{
				// Disposes the partly built object before the exception leaves, because the caller
				// never gets a reference it could dispose; the finally block does not catch, so
				// the original exception still reaches the caller.
				if (!constructed)
				{
					this.Dispose(true);
				}
			}
		}

	}
}
namespace Native.types
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The layout size pads this struct to 32 bytes although only one 8-byte field is declared, so
	/// managed code can hold it by pointer while native routines reach its contents.
	/// </summary>
	[NativeCppClass()]
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct NativeBlock32
	{
		/// <summary>
		/// Names only the first 8 of the 32 bytes; the remaining bytes exist only through the
		/// layout size.
		/// </summary>
		private long storage;

		/// <summary>
		/// Copies source into target by passing both pointers to Module1.few, not by a managed
		/// field copy.
		/// </summary>
		[SpecialName()]
		public static unsafe void CopyFrom(NativeBlock32* target, NativeBlock32* source)
		{
			Module1.few(target, source);
		}

		/// <summary>
		/// Hands the block to Module1.fev; the pointer itself stays with the caller.
		/// </summary>
		[SpecialName()]
		public static unsafe void Release(NativeBlock32* block)
		{
			Module1.fev(block);
		}
	}
}

/// <summary>
/// Owns one NativeBlock11 pointer and releases it with Module1.eog; the adapter base classes keep
/// the service locator's tracer in one of these.
/// </summary>
public class GfHandle : System.IDisposable
{
	/// <summary>
	/// Set to null by every release path, so Get returns null once the handle has been disposed.
	/// </summary>
	private unsafe Native.NativeBlock11* m_ptr;
	private unsafe void ReleaseOnDispose()
	{
		Module1.eog(this.m_ptr);
		this.m_ptr = null;
	}

	private unsafe void ReleaseOnFinalize()
	{
		Module1.eog(this.m_ptr);
		this.m_ptr = null;
	}

	/// <summary>
	/// Returns the raw pointer with no disposed check; the adapter GetTracer methods do their own
	/// check before calling it.
	/// </summary>
	public unsafe Native.NativeBlock11* Get()
	{
		return this.m_ptr;
	}

	/// <summary>
	/// Both branches pass m_ptr to Module1.eog and then clear the field, so the release is the same
	/// whether disposing is true or false.
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Module1.eog(this.m_ptr);
			this.m_ptr = null;
		}
		else
		{
			Module1.eog(this.m_ptr);
			this.m_ptr = null;
		}
	}

	/// <summary>
	/// Releases through Dispose(true), then suppresses finalization so the GC does not run a
	/// finalizer for an already released handle.
	/// </summary>
	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Takes ownership of ptr; the adapter base classes pass the block returned by
	/// Module1.HoldObject.
	/// </summary>
	public unsafe GfHandle(Native.NativeBlock11* ptr)
	{
		this.m_ptr = ptr;
	}
}

/// <summary>
/// Follows the same ownership pattern as GfHandle for a NativeBlock20 pointer, released with
/// Module1.eoh; LoaderAdapterBase keeps its adaptee in one.
/// </summary>
public class GgHandle : System.IDisposable
{
	private unsafe Native.NativeBlock20* m_ptr;
	private unsafe void ReleaseOnDispose()
	{
		Module1.eoh(this.m_ptr);
		this.m_ptr = null;
	}

	private unsafe void ReleaseOnFinalize()
	{
		Module1.eoh(this.m_ptr);
		this.m_ptr = null;
	}

	public unsafe Native.NativeBlock20* Get()
	{
		return this.m_ptr;
	}

	/// <summary>
	/// Either branch passes m_ptr to Module1.eoh and then clears it.
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Module1.eoh(this.m_ptr);
			this.m_ptr = null;
		}
		else
		{
			Module1.eoh(this.m_ptr);
			this.m_ptr = null;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Takes ownership of ptr, which LoaderAdapterBase gets from Module1.HoldObject.
	/// </summary>
	public unsafe GgHandle(Native.NativeBlock20* ptr)
	{
		this.m_ptr = ptr;
	}
}
namespace Enterprise.AI.Interop
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Holds an engine loader object and the locator's tracer for managed callers; every accessor
	/// except the constructor throws ObjectDisposedException once Dispose(true) has run.
	/// </summary>
	public class LoaderAdapterBase : System.IDisposable
	{
		private readonly GgHandle m_adaptee;
		private readonly GfHandle m_tracer;
		/// <summary>
		/// Stored as given and never released by Dispose; the locator stays owned by the code that
		/// passed it in.
		/// </summary>
		private unsafe Native.IServiceLocator* m_serviceLocator;
		/// <summary>
		/// Set by Dispose(true) before either handle is released, so the accessors throw instead of
		/// reading a released block.
		/// </summary>
		private bool m_isDestroyed;
		/// <summary>
		/// The adaptee and the tracer that the service locator hands out are each held in a new
		/// native block, whose first 8 bytes are the object's pointer.
		/// </summary>
		public unsafe LoaderAdapterBase(kas_engine.loader.gh* adaptee, Native.IServiceLocator* serviceLocator)
		{
			this.m_serviceLocator = serviceLocator;
			this.m_adaptee = new GgHandle((Native.NativeBlock20*)Module1.HoldObject(adaptee));
			// serviceLocator must be non-null, since GetTracer is called through it before
			// anything else uses it.
			this.m_tracer = new GfHandle((Native.NativeBlock11*)Module1.HoldObject(serviceLocator->GetTracer()));
		}

		private void MarkDestroyed()
		{
			this.m_isDestroyed = true;
		}

		/// <summary>
		/// Throws an Exception whose message includes ToString; Dispose(false) calls it, so the
		/// non-disposing path is treated as an error rather than a cleanup.
		/// </summary>
		private void ReportUndisposed()
		{
			throw new Exception("Resource was not disposed " + this.ToString());
		}

		public unsafe kas_engine.loader.gh* Adaptee()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}

			// Reads the first 8 bytes of the held block as a 64-bit address and casts it back; a
			// block whose first 8 bytes hold 0x1000 yields a loader pointer to 0x1000.
			return (kas_engine.loader.gh*)(*((long *)(this.m_adaptee.Get())));
		}

		public unsafe Native.ITracer* GetTracer()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}

			// Applies the same 8-byte read to the tracer's block.
			return (Native.ITracer*)(*(long *)(this.m_tracer.Get()));
		}

		/// <summary>
		/// Lets derived classes such as LoaderAdapter run the destroyed check before they read the
		/// adaptee.
		/// </summary>
		public void CheckNotDestroyed()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}
		}

		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// m_isDestroyed is set before either release, and the nested finally blocks make the
			// adaptee release run even when the tracer release throws.
			if (disposing)
			{
				try
				{
					this.m_isDestroyed = true;
				}
				finally
				{
					try
					{
						// The tracer is released before the adaptee, the reverse of the order in
						// which the constructor created them.
						this.m_tracer.Dispose();
					}
					finally
					{
						this.m_adaptee.Dispose();
					}
				}
			}
			else
			{
				// With disposing false nothing is released; the call throws instead.
				this.ReportUndisposed();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
/// <summary>
/// Publishes the loader adaptee's address to IKasObject consumers.
/// </summary>
public class LoaderAdapter : Enterprise.AI.Interop.LoaderAdapterBase, Exchange.Scanning.Antispam.Interfaces.IKasObject
{
	public virtual unsafe nint NativeObjectPointer
	{
		get
		{
			this.CheckNotDestroyed();
			// The address is read on each get, after the destroyed check, so a disposed adapter
			// throws ObjectDisposedException rather than returning a stale address.
			return new System.IntPtr(this.Adaptee());
		}
	}

	/// <summary>
	/// Forwards both pointers to LoaderAdapterBase, which holds the adaptee and the locator's
	/// tracer.
	/// </summary>
	public unsafe LoaderAdapter(kas_engine.loader.gh* adaptee, Native.IServiceLocator* serviceLocator)
		: base(adaptee, serviceLocator)
	{
	}
}

/// <summary>
/// Owns one 48-byte native string block that KasLoader creates with Module1.NewBlock(48) and fills
/// with Module1.CopyToNativeWideString; disposal passes it to Module1.ReleaseWideString.
/// </summary>
public class GiHandle : System.IDisposable
{
	private unsafe Native.types.NativeBlock48* m_ptr;
	private unsafe void ReleaseOnDispose()
	{
		Module1.ReleaseWideString(this.m_ptr);
		this.m_ptr = null;
	}

	private unsafe void ReleaseOnFinalize()
	{
		Module1.ReleaseWideString(this.m_ptr);
		this.m_ptr = null;
	}

	/// <summary>
	/// Releases through Module1.ReleaseWideString in either branch and clears the field.
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Module1.ReleaseWideString(this.m_ptr);
			this.m_ptr = null;
		}
		else
		{
			Module1.ReleaseWideString(this.m_ptr);
			this.m_ptr = null;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	public unsafe GiHandle(Native.types.NativeBlock48* ptr)
	{
		this.m_ptr = ptr;
	}

	/// <summary>
	/// op_MemberSelection and Unwrap return the same raw pointer with no disposed check; after
	/// Dispose both return null.
	/// </summary>
	[SpecialName()]
	public unsafe Native.types.NativeBlock48* op_MemberSelection()
	{
		return this.m_ptr;
	}

	public unsafe Native.types.NativeBlock48* Unwrap()
	{
		return this.m_ptr;
	}
}

public partial class EngineLoadParamsHandle : System.IDisposable
{
	/// <summary>
	/// Null until op_Assign sets it; holds a 16-byte block whose fields point at KasLoader's string
	/// blocks rather than at copies of the strings.
	/// </summary>
	private unsafe kas_engine.loader.KasEngineLoadParams* m_ptr;
	private void ReleaseOnDispose()
	{
		this.DeletePointer();
	}

	/// <summary>
	/// Passes the pointer with size 16 to Module1.delete, matching the Module1.NewBlock(16)
	/// allocation in KasLoader, then clears the field.
	/// </summary>
	private unsafe void DeletePointer()
	{
		Module1.delete(this.m_ptr, 16UL);
		this.m_ptr = null;
	}

	/// <summary>
	/// Both branches delete the block, so the release is the same whichever way Dispose is called.
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.DeletePointer();
		}
		else
		{
			this.DeletePointer();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Starts empty so KasLoader can create the handle before any step can throw and still dispose
	/// it on failure.
	/// </summary>
	public unsafe EngineLoadParamsHandle()
	{
		this.m_ptr = null;
	}

	/// <summary>
	/// Passes ptr to Reset and returns this handle, which lets KasLoader take ownership and chain
	/// Unwrap in one expression.
	/// </summary>
	[SpecialName()]
	public unsafe EngineLoadParamsHandle op_Assign(kas_engine.loader.KasEngineLoadParams* ptr)
	{
		this.Reset(ptr);
		return this;
	}

	[SpecialName()]
	public unsafe kas_engine.loader.KasEngineLoadParams* op_MemberSelection()
	{
		return this.m_ptr;
	}

	public unsafe kas_engine.loader.KasEngineLoadParams* Unwrap()
	{
		return this.m_ptr;
	}
}

public partial class CompilerLoadParamsHandle : System.IDisposable
{
	/// <summary>
	/// Holds the compiler-parameter block that KasLoader allocates with 16 bytes; its fields point
	/// at the temp-folder and compiled-bases string blocks.
	/// </summary>
	private unsafe kas_engine.loader.KasEngineCompilerLoadParams* m_ptr;
	private void ReleaseOnDispose()
	{
		this.DeletePointer();
	}

	/// <summary>
	/// Deletes with size 16, the same size KasLoader allocates, then clears the field.
	/// </summary>
	private unsafe void DeletePointer()
	{
		Module1.delete(this.m_ptr, 16UL);
		this.m_ptr = null;
	}

	[HandleProcessCorruptedStateExceptions()]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.DeletePointer();
		}
		else
		{
			this.DeletePointer();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	public unsafe CompilerLoadParamsHandle()
	{
		this.m_ptr = null;
	}

	/// <summary>
	/// Passes ptr to Reset and returns this handle, so KasLoader can chain Unwrap.
	/// </summary>
	[SpecialName()]
	public unsafe CompilerLoadParamsHandle op_Assign(kas_engine.loader.KasEngineCompilerLoadParams* ptr)
	{
		this.Reset(ptr);
		return this;
	}

	[SpecialName()]
	public unsafe kas_engine.loader.KasEngineCompilerLoadParams* op_MemberSelection()
	{
		return this.m_ptr;
	}

	public unsafe kas_engine.loader.KasEngineCompilerLoadParams* Unwrap()
	{
		return this.m_ptr;
	}
}

public partial class KasLoaderHandle : System.IDisposable
{
	/// <summary>
	/// Null until op_Assign; every release path calls Reset(null).
	/// </summary>
	private unsafe kas_engine.loader.IKasLoaderV2* m_ptr;
	private unsafe void ReleaseOnDispose()
	{
		this.Reset(null);
	}

	private unsafe void ReleaseOnFinalize()
	{
		this.Reset(null);
	}

	/// <summary>
	/// Drops the loader by calling Reset(null); KasLoader.ReleaseOnDispose calls it so the loader
	/// goes before the library is freed.
	/// </summary>
	public unsafe void Reset()
	{
		this.Reset(null);
	}

	/// <summary>
	/// Both branches call Reset(null).
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.Reset(null);
		}
		else
		{
			this.Reset(null);
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	public unsafe KasLoaderHandle()
	{
		this.m_ptr = null;
	}

	/// <summary>
	/// Reads the first 8 bytes of the NativeBlock19 that kas_create_loader filled as the loader's
	/// address and passes it to Reset; the block itself is a local in KasLoader's constructor and
	/// is not kept.
	/// </summary>
	[SpecialName()]
	public unsafe void op_Assign(Native.NativeBlock19* ptr)
	{
		this.Reset((kas_engine.loader.IKasLoaderV2*)(*(long *)ptr));
	}

	[SpecialName()]
	public unsafe kas_engine.loader.IKasLoaderV2* op_MemberSelection()
	{
		return this.m_ptr;
	}
}
namespace Exchange.Scanning.Antispam.Interop
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Owns the engine library module, three path strings, both parameter blocks and the loader;
	/// Dispose releases the loader and frees the module before the blocks the parameters point at.
	/// </summary>
	public class KasLoader : System.IDisposable
	{
		/// <summary>
		/// Null until LoadLibrary returns; ReleaseOnDispose clears it after FreeLibrary.
		/// </summary>
		private unsafe HINSTANCE__* m_hModule;
		/// <summary>
		/// These three string blocks back the pointers stored in the parameter blocks, so they must
		/// stay alive as long as those blocks are used.
		/// </summary>
		private readonly GiHandle m_tempFolder;
		private readonly GiHandle m_basesFolder;
		private readonly GiHandle m_compiledBasesFilePath;
		private readonly EngineLoadParamsHandle m_engineLoadParams;
		private readonly CompilerLoadParamsHandle m_compilerLoadParams;
		private readonly KasLoaderHandle m_kasLoader;
		/// <summary>
		/// Loads the engine library, hands it the three paths through the load parameters and
		/// keeps the loader it creates. A failing result from the engine gives KasException, and
		/// whatever was taken by then is released before it reaches the caller.
		/// </summary>
		public unsafe KasLoader(string engineLibraryPath, string tempFolder, string basesFolder, string compiledBasesFilePath)
		{
			// All six handles are created before the try block, so Dispose(true) in the finally
			// can run on each of them even if the first step inside the try throws.
			this.m_tempFolder = new GiHandle((Native.types.NativeBlock48*)Module1.NewBlock(48UL));
			this.m_basesFolder = new GiHandle((Native.types.NativeBlock48*)Module1.NewBlock(48UL));
			this.m_compiledBasesFilePath = new GiHandle((Native.types.NativeBlock48*)Module1.NewBlock(48UL));
			this.m_engineLoadParams = new EngineLoadParamsHandle();
			this.m_compilerLoadParams = new CompilerLoadParamsHandle();
			this.m_kasLoader = new KasLoaderHandle();
			bool constructed = false;
			try
			{
				// The library is loaded first because GetProcAddress below needs m_hModule.
				this.m_hModule = Module1.LoadLibrary(engineLibraryPath);
				// Each managed path is copied into its own 48-byte block, which KasLoader owns
				// through its handle.
				Module1.CopyToNativeWideString(tempFolder, this.m_tempFolder.Unwrap());
				Module1.CopyToNativeWideString(basesFolder, this.m_basesFolder.Unwrap());
				Module1.CopyToNativeWideString(compiledBasesFilePath, this.m_compiledBasesFilePath.Unwrap());
				// Allocates 16 bytes, passes ownership to m_engineLoadParams through op_Assign,
				// and takes the raw pointer back with Unwrap; the two pointer fields set below
				// fill the 16 bytes at 8 bytes each.
				kas_engine.loader.KasEngineLoadParams* engineParams = this.m_engineLoadParams.op_Assign((kas_engine.loader.KasEngineLoadParams*)Module1.NewBlock(16UL)).Unwrap();
				// Points at the string block itself, not a copy; both parameter blocks share this
				// one temp-folder block.
				engineParams->tempFolder = this.m_tempFolder.Unwrap();
				engineParams->basesFolder = this.m_basesFolder.Unwrap();
				// The compiler parameters get the temp folder and the compiled bases path; the
				// bases folder goes only to the engine parameters.
				kas_engine.loader.KasEngineCompilerLoadParams* compilerParams = this.m_compilerLoadParams.op_Assign((kas_engine.loader.KasEngineCompilerLoadParams*)Module1.NewBlock(16UL)).Unwrap();
				compilerParams->tempFolder = this.m_tempFolder.Unwrap();
				compilerParams->compiledBasesFilePath = this.m_compiledBasesFilePath.Unwrap();
				// Zero-initialized so the output block holds a defined value before the native
				// call writes it.
				Native.NativeBlock19 loader = default;
				// Looks up the kas_create_loader export and casts it to an unmanaged function
				// pointer that takes both parameter blocks and an output NativeBlock19 and returns
				// an int result code.
				delegate* unmanaged<kas_engine.loader.KasEngineLoadParams*, kas_engine.loader.KasEngineCompilerLoadParams*, Native.NativeBlock19*, int> createLoader = (delegate* unmanaged<kas_engine.loader.KasEngineLoadParams*, kas_engine.loader.KasEngineCompilerLoadParams*, Native.NativeBlock19*, int>)Module1.GetProcAddress(this.m_hModule, "kas_create_loader");
				int result = createLoader(engineParams, compilerParams, &loader);
				// The UTF-8 literal is pinned with fixed so check_succeeded receives a stable byte
				// pointer; a failing result throws from there and leaves constructed false.
				fixed (byte* message = "The KAS engine failed to create its loader."u8)
				{
					Module1.check_succeeded(result, (sbyte*)message);
				}

				// The loader moves into m_kasLoader only after the result check passes.
				this.m_kasLoader.op_Assign(&loader);
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					this.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Frees only the module; no handle is touched on this path.
		/// </summary>
		private unsafe void ReleaseOnFinalize()
		{
			Module1.FreeLibrary(this.m_hModule);
		}

		/// <summary>
		/// Resetting the loader before FreeLibrary releases it while the library that created it is
		/// still loaded; the module field is then cleared.
		/// </summary>
		private unsafe void ReleaseOnDispose()
		{
			this.m_kasLoader.Reset();
			Module1.FreeLibrary(this.m_hModule);
			this.m_hModule = null;
		}

		/// <summary>
		/// Runs ReleaseOnDispose, then disposes the loader handle, both parameter blocks, and the
		/// three strings in reverse creation order, each in a finally so a throw does not skip
		/// later releases.
		/// </summary>
		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.ReleaseOnDispose();
				}
				finally
				{
					try
					{
						this.m_kasLoader.Dispose();
					}
					finally
					{
						try
						{
							this.m_compilerLoadParams.Dispose();
						}
						finally
						{
							try
							{
								this.m_engineLoadParams.Dispose();
							}
							finally
							{
								try
								{
									this.m_compiledBasesFilePath.Dispose();
								}
								finally
								{
									try
									{
										this.m_basesFolder.Dispose();
									}
									finally
									{
										this.m_tempFolder.Dispose();
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// With disposing false only the library is freed.
				this.ReleaseOnFinalize();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
namespace Native.types
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The layout pads this struct to 48 bytes around one declared long; GiHandle owns blocks of
	/// this type, copied through Module1.esj and released through Module1.epv.
	/// </summary>
	[NativeCppClass()]
	[UnsafeValueType()]
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	public struct NativeBlock48
	{
		private long storage;

		[SpecialName()]
		public static unsafe void CopyFrom(NativeBlock48* target, NativeBlock48* source)
		{
			Module1.esj(target, source);
		}

		[SpecialName()]
		public static unsafe void Release(NativeBlock48* block)
		{
			Module1.epv(block);
		}
	}
}

/// <summary>
/// Owns one NativeBlock15 pointer released with Module1.ets; it holds the weight-list adaptee and
/// the session's DNS and spam URL blocklists.
/// </summary>
public class BlocklistHandle : System.IDisposable
{
	private unsafe Native.NativeBlock15* m_ptr;
	public unsafe BlocklistHandle(Native.NativeBlock15* ptr)
	{
		this.m_ptr = ptr;
	}

	private unsafe void ReleaseOnDispose()
	{
		Module1.ets(this.m_ptr);
		this.m_ptr = null;
	}

	private unsafe void ReleaseOnFinalize()
	{
		Module1.ets(this.m_ptr);
		this.m_ptr = null;
	}

	public unsafe Native.NativeBlock15* Get()
	{
		return this.m_ptr;
	}

	/// <summary>
	/// Both branches pass m_ptr to Module1.ets and then clear it.
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Module1.ets(this.m_ptr);
			this.m_ptr = null;
		}
		else
		{
			Module1.ets(this.m_ptr);
			this.m_ptr = null;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	[SpecialName()]
	public unsafe Native.NativeBlock15* op_MemberSelection()
	{
		return this.m_ptr;
	}
}
namespace Enterprise.AI.Interop
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Applies LoaderAdapterBase's pattern to an IWeightBasedKASList adaptee, adding IsDestroyed
	/// for callers that must test the state without catching an exception.
	/// </summary>
	public class WeightListAdapterBase : System.IDisposable
	{
		private readonly BlocklistHandle m_adaptee;
		private readonly GfHandle m_tracer;
		private unsafe Native.IServiceLocator* m_serviceLocator;
		private bool m_isDestroyed;
		/// <summary>
		/// The adaptee and the tracer that the service locator hands out are each held in a new
		/// native block, whose first 8 bytes are the object's pointer.
		/// </summary>
		public unsafe WeightListAdapterBase(kas_engine.IWeightBasedKASList* adaptee, Native.IServiceLocator* serviceLocator)
		{
			this.m_serviceLocator = serviceLocator;
			// The adaptee is held through Module1.HoldObject in a BlocklistHandle, and the tracer
			// comes from serviceLocator, which must be non-null.
			this.m_adaptee = new BlocklistHandle((Native.NativeBlock15*)Module1.HoldObject(adaptee));
			this.m_tracer = new GfHandle((Native.NativeBlock11*)Module1.HoldObject(serviceLocator->GetTracer()));
		}

		private void MarkDestroyed()
		{
			this.m_isDestroyed = true;
		}

		private void ReportUndisposed()
		{
			throw new Exception("Resource was not disposed " + this.ToString());
		}

		public unsafe kas_engine.IWeightBasedKASList* Adaptee()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}

			// Reads the first 8 bytes of the held block as the list's address, after the destroyed
			// check.
			return (kas_engine.IWeightBasedKASList*)(*((long *)(this.m_adaptee.Get())));
		}

		public unsafe Native.ITracer* GetTracer()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}

			return (Native.ITracer*)(*(long *)(this.m_tracer.Get()));
		}

		public void CheckNotDestroyed()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}
		}

		/// <summary>
		/// Returns the flag without throwing; the return is marshalled as one byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsDestroyed()
		{
			return this.m_isDestroyed;
		}

		/// <summary>
		/// Sets the flag, then releases the tracer and the adaptee; disposing false throws through
		/// ReportUndisposed.
		/// </summary>
		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.m_isDestroyed = true;
				}
				finally
				{
					try
					{
						this.m_tracer.Dispose();
					}
					finally
					{
						this.m_adaptee.Dispose();
					}
				}
			}
			else
			{
				this.ReportUndisposed();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
/// <summary>
/// Exposes the weight list's address to IKasObject consumers after a destroyed check.
/// </summary>
public class WeightListAdapter : Enterprise.AI.Interop.WeightListAdapterBase, Exchange.Scanning.Antispam.Interfaces.IKasObject
{
	public unsafe WeightListAdapter(kas_engine.IWeightBasedKASList* adaptee, Native.IServiceLocator* serviceLocator)
		: base(adaptee, serviceLocator)
	{
	}

	public virtual unsafe nint NativeObjectPointer
	{
		get
		{
			this.CheckNotDestroyed();
			return new System.IntPtr(this.Adaptee());
		}
	}
}
internal partial class KasWeightBasedListManagedAdapter : WeightListAdapter, Exchange.Scanning.Antispam.Interfaces.IWeightBasedKasList
{
	/// <summary>
	/// Runs hoe before the base releases the tracer and the adaptee; the finally makes
	/// base.Dispose(true) run even if hoe throws.
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.hoe();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			// Passing false to the base reaches ReportUndisposed, which throws.
			base.Dispose(false);
		}
	}
}

/// <summary>
/// Owns the std.hy pointer passed in and releases it with Module1.ett in every release path.
/// </summary>
public class AllocatorHandle : System.IDisposable
{
	private unsafe std.hy* m_ptr;
	public unsafe AllocatorHandle(std.hy* ptr)
	{
		this.m_ptr = ptr;
	}

	private unsafe void ReleaseOnDispose()
	{
		Module1.ett(this.m_ptr);
		this.m_ptr = null;
	}

	private unsafe void ReleaseOnFinalize()
	{
		Module1.ett(this.m_ptr);
		this.m_ptr = null;
	}

	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Module1.ett(this.m_ptr);
			this.m_ptr = null;
		}
		else
		{
			Module1.ett(this.m_ptr);
			this.m_ptr = null;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}
}

/// <summary>
/// Owns one NativeBlock17 pointer released with Module1.etu; KasSessionAdapterBase keeps its
/// session adaptee in one.
/// </summary>
public class NativeSessionHandle : System.IDisposable
{
	private unsafe Native.NativeBlock17* m_ptr;
	private unsafe void ReleaseOnDispose()
	{
		Module1.etu(this.m_ptr);
		this.m_ptr = null;
	}

	private unsafe void ReleaseOnFinalize()
	{
		Module1.etu(this.m_ptr);
		this.m_ptr = null;
	}

	public unsafe Native.NativeBlock17* Get()
	{
		return this.m_ptr;
	}

	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Module1.etu(this.m_ptr);
			this.m_ptr = null;
		}
		else
		{
			Module1.etu(this.m_ptr);
			this.m_ptr = null;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	public unsafe NativeSessionHandle(Native.NativeBlock17* ptr)
	{
		this.m_ptr = ptr;
	}
}
namespace Enterprise.AI.Interop
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Applies the same adapter pattern to an IKASSession adaptee held in a NativeSessionHandle.
	/// </summary>
	public class KasSessionAdapterBase : System.IDisposable
	{
		private readonly NativeSessionHandle m_adaptee;
		private readonly GfHandle m_tracer;
		private unsafe Native.IServiceLocator* m_serviceLocator;
		private bool m_isDestroyed;
		/// <summary>
		/// The adaptee and the tracer that the service locator hands out are each held in a new
		/// native block, whose first 8 bytes are the object's pointer.
		/// </summary>
		public unsafe KasSessionAdapterBase(kas_engine.kas_engine550.IKASSession* adaptee, Native.IServiceLocator* serviceLocator)
		{
			this.m_serviceLocator = serviceLocator;
			this.m_adaptee = new NativeSessionHandle((Native.NativeBlock17*)Module1.HoldObject(adaptee));
			this.m_tracer = new GfHandle((Native.NativeBlock11*)Module1.HoldObject(serviceLocator->GetTracer()));
		}

		private void MarkDestroyed()
		{
			this.m_isDestroyed = true;
		}

		private void ReportUndisposed()
		{
			throw new Exception("Resource was not disposed " + this.ToString());
		}

		/// <summary>
		/// Reads the session's address from the first 8 bytes of the held block, after the
		/// destroyed check.
		/// </summary>
		public unsafe kas_engine.kas_engine550.IKASSession* Adaptee()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}

			return (kas_engine.kas_engine550.IKASSession*)(*((long *)(this.m_adaptee.Get())));
		}

		public unsafe Native.ITracer* GetTracer()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}

			return (Native.ITracer*)(*(long *)(this.m_tracer.Get()));
		}

		public void CheckNotDestroyed()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}
		}

		/// <summary>
		/// Sets the flag first, then releases the tracer and the session handle in nested finally
		/// blocks; disposing false throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.m_isDestroyed = true;
				}
				finally
				{
					try
					{
						this.m_tracer.Dispose();
					}
					finally
					{
						this.m_adaptee.Dispose();
					}
				}
			}
			else
			{
				this.ReportUndisposed();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
/// <summary>
/// Exposes the session's address to IKasObject consumers after a destroyed check.
/// </summary>
public class KasSessionAdapter : Enterprise.AI.Interop.KasSessionAdapterBase, Exchange.Scanning.Antispam.Interfaces.IKasObject
{
	public virtual unsafe nint NativeObjectPointer
	{
		get
		{
			this.CheckNotDestroyed();
			return new System.IntPtr(this.Adaptee());
		}
	}

	public unsafe KasSessionAdapter(kas_engine.kas_engine550.IKASSession* adaptee, Native.IServiceLocator* serviceLocator)
		: base(adaptee, serviceLocator)
	{
	}
}

/// <summary>
/// Owns a kas_engine.BWListsEKA pointer and deletes it through Module1.delete with size 64 in
/// either dispose branch.
/// </summary>
public class BwListsHandle : System.IDisposable
{
	private unsafe kas_engine.BWListsEKA* m_ptr;
	private void ReleaseOnDispose()
	{
		this.DeletePointer();
	}

	private unsafe void DeletePointer()
	{
		Module1.delete(this.m_ptr, 64UL);
		this.m_ptr = null;
	}

	[HandleProcessCorruptedStateExceptions()]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.DeletePointer();
		}
		else
		{
			this.DeletePointer();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	public unsafe BwListsHandle(kas_engine.BWListsEKA* ptr)
	{
		this.m_ptr = ptr;
	}

	[SpecialName()]
	public unsafe kas_engine.BWListsEKA* op_MemberSelection()
	{
		return this.m_ptr;
	}

	public unsafe kas_engine.BWListsEKA* Get()
	{
		return this.m_ptr;
	}
}

/// <summary>
/// Owns one NativeBlock14 pointer released with Module1.etw; the session adapter holds four of
/// these for email and IP lists.
/// </summary>
public class AddressListHandle : System.IDisposable
{
	private unsafe Native.NativeBlock14* m_ptr;
	private unsafe void ReleaseOnDispose()
	{
		Module1.etw(this.m_ptr);
		this.m_ptr = null;
	}

	private unsafe void ReleaseOnFinalize()
	{
		Module1.etw(this.m_ptr);
		this.m_ptr = null;
	}

	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Module1.etw(this.m_ptr);
			this.m_ptr = null;
		}
		else
		{
			Module1.etw(this.m_ptr);
			this.m_ptr = null;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	public unsafe AddressListHandle(Native.NativeBlock14* ptr)
	{
		this.m_ptr = ptr;
	}

	[SpecialName()]
	public unsafe Native.NativeBlock14* op_MemberSelection()
	{
		return this.m_ptr;
	}

	public unsafe Native.NativeBlock14* Get()
	{
		return this.m_ptr;
	}
}
/// <summary>
/// Takes ownership of nine native pointers and keeps no destroyed flag of its own;
/// NativeObjectPointer and GetTracer forward to the session adapter, which throws once disposed.
/// </summary>
internal class KasSessionManagedAdapter : Exchange.Scanning.Antispam.Interfaces.IKasSession
{
	private readonly AllocatorHandle m_allocator;
	private readonly KasSessionAdapter m_adapterBase;
	private readonly BwListsHandle m_blackWhiteLists;
	private readonly BlocklistHandle m_dnsBlacklist;
	private readonly BlocklistHandle m_spamUrlRealtimeBlocklist;
	private readonly AddressListHandle m_emailBlackList;
	private readonly AddressListHandle m_emailWhiteList;
	private readonly AddressListHandle m_ipBlacklist;
	private readonly AddressListHandle m_ipWhitelist;
	/// <summary>
	/// Each list argument is the native block that its handle wraps; the session and the service
	/// locator go to the session adapter.
	/// </summary>
	public unsafe KasSessionManagedAdapter(kas_engine.kas_engine550.IKASSession* session, Native.IServiceLocator* serviceLocator, std.hy* allocator, kas_engine.BWListsEKA* blackWhiteLists, Native.NativeBlock15* dnsBlacklist, Native.NativeBlock15* spamUrlRealtimeBlocklist, Native.NativeBlock14* emailBlackList, Native.NativeBlock14* emailWhiteList, Native.NativeBlock14* ipBlacklist, Native.NativeBlock14* ipWhitelist)
	{
		// The allocator handle is created first and disposed last, so every other member is
		// released while it still exists.
		this.m_allocator = new AllocatorHandle(allocator);
		this.m_adapterBase = new KasSessionAdapter(session, serviceLocator);
		this.m_blackWhiteLists = new BwListsHandle(blackWhiteLists);
		this.m_dnsBlacklist = new BlocklistHandle(dnsBlacklist);
		this.m_spamUrlRealtimeBlocklist = new BlocklistHandle(spamUrlRealtimeBlocklist);
		this.m_emailBlackList = new AddressListHandle(emailBlackList);
		this.m_emailWhiteList = new AddressListHandle(emailWhiteList);
		this.m_ipBlacklist = new AddressListHandle(ipBlacklist);
		this.m_ipWhitelist = new AddressListHandle(ipWhitelist);
	}

	/// <summary>
	/// Forwards to the session adapter, which throws ObjectDisposedException after disposal.
	/// </summary>
	public virtual nint NativeObjectPointer
	{
		get
		{
			return this.m_adapterBase.NativeObjectPointer;
		}
	}

	public unsafe Native.ITracer* GetTracer()
	{
		return this.m_adapterBase.GetTracer();
	}

	public void Noop()
	{
	}

	/// <summary>
	/// Disposes the nine members in the reverse of construction order, each in a finally so one
	/// failing release does not skip the rest; with disposing false nothing is released and nothing
	/// throws.
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.m_ipWhitelist.Dispose();
			}
			finally
			{
				try
				{
					this.m_ipBlacklist.Dispose();
				}
				finally
				{
					try
					{
						this.m_emailWhiteList.Dispose();
					}
					finally
					{
						try
						{
							this.m_emailBlackList.Dispose();
						}
						finally
						{
							try
							{
								this.m_spamUrlRealtimeBlocklist.Dispose();
							}
							finally
							{
								try
								{
									this.m_dnsBlacklist.Dispose();
								}
								finally
								{
									try
									{
										this.m_blackWhiteLists.Dispose();
									}
									finally
									{
										try
										{
											this.m_adapterBase.Dispose();
										}
										finally
										{
											this.m_allocator.Dispose();
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}
}

/// <summary>
/// Owns one NativeBlock16 pointer released with Module1.ety; KasDatabaseAdapterBase keeps its
/// database adaptee in one.
/// </summary>
public class DatabaseHandle : System.IDisposable
{
	private unsafe Native.NativeBlock16* m_ptr;
	public unsafe DatabaseHandle(Native.NativeBlock16* ptr)
	{
		this.m_ptr = ptr;
	}

	private unsafe void ReleaseOnDispose()
	{
		Module1.ety(this.m_ptr);
		this.m_ptr = null;
	}

	private unsafe void ReleaseOnFinalize()
	{
		Module1.ety(this.m_ptr);
		this.m_ptr = null;
	}

	public unsafe Native.NativeBlock16* Get()
	{
		return this.m_ptr;
	}

	[HandleProcessCorruptedStateExceptions()]
	protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Module1.ety(this.m_ptr);
			this.m_ptr = null;
		}
		else
		{
			Module1.ety(this.m_ptr);
			this.m_ptr = null;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}
}
namespace Enterprise.AI.Interop
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Applies the same adapter pattern to an IKASDataBase adaptee and also returns the service
	/// locator it was built with.
	/// </summary>
	public class KasDatabaseAdapterBase : System.IDisposable
	{
		private readonly DatabaseHandle m_adaptee;
		private readonly GfHandle m_tracer;
		private unsafe Native.IServiceLocator* m_serviceLocator;
		private bool m_isDestroyed;
		/// <summary>
		/// The adaptee and the tracer that the service locator hands out are each held in a new
		/// native block, whose first 8 bytes are the object's pointer.
		/// </summary>
		public unsafe KasDatabaseAdapterBase(kas_engine.kas_engine550.IKASDataBase* adaptee, Native.IServiceLocator* serviceLocator)
		{
			this.m_serviceLocator = serviceLocator;
			this.m_adaptee = new DatabaseHandle((Native.NativeBlock16*)Module1.HoldObject(adaptee));
			this.m_tracer = new GfHandle((Native.NativeBlock11*)Module1.HoldObject(serviceLocator->GetTracer()));
		}

		private void MarkDestroyed()
		{
			this.m_isDestroyed = true;
		}

		private void ReportUndisposed()
		{
			throw new Exception("Resource was not disposed " + this.ToString());
		}

		public unsafe kas_engine.kas_engine550.IKASDataBase* Adaptee()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}

			return (kas_engine.kas_engine550.IKASDataBase*)(*((long *)(this.m_adaptee.Get())));
		}

		public unsafe Native.ITracer* GetTracer()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}

			return (Native.ITracer*)(*(long *)(this.m_tracer.Get()));
		}

		public void CheckNotDestroyed()
		{
			if (this.m_isDestroyed)
			{
				throw new ObjectDisposedException("Object is disposed");
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsDestroyed()
		{
			return this.m_isDestroyed;
		}

		/// <summary>
		/// Returns the stored locator with no destroyed check, so it stays available after Dispose.
		/// </summary>
		public unsafe Native.IServiceLocator* GetServiceLocator()
		{
			return this.m_serviceLocator;
		}

		/// <summary>
		/// Sets the flag first, then releases the tracer and the database handle in nested finally
		/// blocks; disposing false throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.m_isDestroyed = true;
				}
				finally
				{
					try
					{
						this.m_tracer.Dispose();
					}
					finally
					{
						this.m_adaptee.Dispose();
					}
				}
			}
			else
			{
				this.ReportUndisposed();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
/// <summary>
/// Exposes the database's address to IKasObject consumers after a destroyed check.
/// </summary>
public class KasDatabaseAdapter : Enterprise.AI.Interop.KasDatabaseAdapterBase, Exchange.Scanning.Antispam.Interfaces.IKasObject
{
	public unsafe KasDatabaseAdapter(kas_engine.kas_engine550.IKASDataBase* adaptee, Native.IServiceLocator* serviceLocator)
		: base(adaptee, serviceLocator)
	{
	}

	public virtual unsafe nint NativeObjectPointer
	{
		get
		{
			this.CheckNotDestroyed();
			return new System.IntPtr(this.Adaptee());
		}
	}
}
internal partial class KasDataBaseManagedAdapter : Exchange.Scanning.Antispam.Interfaces.IKasDatabase
{
	private unsafe IEkaAllocatorFactoryNative* m_allocatorFactory;
	private readonly AllocatorHandle m_allocator;
	private readonly KasDatabaseAdapter m_adapterBase;
	public virtual nint NativeObjectPointer
	{
		get
		{
			return this.m_adapterBase.NativeObjectPointer;
		}
	}

	public unsafe Native.ITracer* GetTracer()
	{
		return this.m_adapterBase.GetTracer();
	}

	/// <summary>
	/// Runs hou first, then disposes the database adapter and finally the allocator, each in a
	/// finally so later steps run if an earlier one throws; disposing false releases nothing.
	/// </summary>
	[HandleProcessCorruptedStateExceptions()]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.hou();
			}
			finally
			{
				try
				{
					this.m_adapterBase.Dispose();
				}
				finally
				{
					this.m_allocator.Dispose();
				}
			}
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}
}
