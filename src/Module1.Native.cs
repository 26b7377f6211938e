using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal enum __scrt_native_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}

/// <summary>
/// The module's native state, its start and teardown, the lock object, and the native blocks that
/// hold strings and engine objects.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// Set while the managed initializers of the default domain have run; cleared at process exit.
	/// </summary>
	internal static bool ejq;

	/// <summary>
	/// Set while the native startup of this process has run; cleared at process exit.
	/// </summary>
	internal static bool ejw;

	/// <summary>
	/// Set while the native runtime is started and needs its exit work (_cexit).
	/// </summary>
	internal static bool ejt;

	/// <summary>
	/// The runtime holds no loader lock while managed code runs here.
	/// </summary>
	internal static bool ejo;

	/// <summary>
	/// The number of loads that share this module; the last one to unload tears it down.
	/// </summary>
	internal static int ejr;

	/// <summary>
	/// The reason of a native DllMain call that is running; none is running (uint.MaxValue).
	/// </summary>
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	/// <summary>
	/// Run in order by the default domain's start.
	/// </summary>
	internal static readonly List<Action> initializers = new List<Action> { NoOpInitializer };

	/// <summary>
	/// Run in reverse order when the domain unloads.
	/// </summary>
	internal static readonly List<Action> exitCallbacks = new List<Action>();

	/// <summary>
	/// Starts the module when the assembly loads.
	/// </summary>
	[ModuleInitializer]
	internal static unsafe void Start()
	{
		Host.LanguageSupport support = default;
		try
		{
			LoadModule(AllocManagedHandle(&support));
		}
		finally
		{
			FreeManagedHandleSlot(&support);
		}
	}

	internal static unsafe void hfm(Host.LanguageSupport* support)
	{
		InitializeDefaultAppDomain(support);
		RegisterUnloadEvents(support);
		unloadRegistered = 1;
		isInitialized = true;
	}

	internal static bool heu()
	{
		return AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	internal static bool hev()
	{
		return __scrt_is_safe_for_managed_code();
	}

	internal static void hey()
	{
		if (ShouldRunInitializers())
		{
			startupProgress = Host.Progress.Started;
			__scrt_current_native_startup_state = __scrt_native_startup_state.__initializing;
			foreach (Action initializer in initializers)
			{
				initializer();
			}

			__scrt_current_native_startup_state = __scrt_native_startup_state.__initialized;
			ejt = true;
			ejw = true;
			ejq = true;
			startupProgress = Host.Progress.Finished;
		}
	}

	/// <summary>
	/// The final teardown: the process exit work, then the start state is cleared so the module can
	/// start again.
	/// </summary>
	internal static unsafe void hfp()
	{
		OnProcessExit(null);
		ResetStartupState();
		ResetUnloadGuard();
		ResetInitialized();
		ResetStartupProgress();
	}

	internal static void _app_exit_callback()
	{
		domainProgress = Host.Progress.Started;
		for (int i = exitCallbacks.Count - 1; i >= 0; i--)
		{
			exitCallbacks[i]();
		}

		domainProgress = Host.Progress.Finished;
	}

	internal static void _exit_callback()
	{
		shutdownProgress = Host.Progress.Started;
	}

	internal static void _cexit()
	{
		shutdownProgress = Host.Progress.Finished;
	}

	internal static unsafe void hgc(object value)
	{
		managedHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	internal static object hgd()
	{
		ValueType handle = GetManagedHandleValue();
		return handle == null ? null : ((GCHandle)handle).Target;
	}

	internal static unsafe void hge()
	{
		ValueType handle = GetManagedHandleValue();
		if (handle != null)
		{
			((GCHandle)handle).Free();
			managedHandle = null;
		}
	}

	internal static unsafe void* NewBlock(ulong size)
	{
		return NativeMemory.AllocZeroed((nuint)size);
	}

	/// <summary>
	/// Returns a new 8-byte block that holds the object's pointer.
	/// </summary>
	internal static unsafe void* HoldObject(void* target)
	{
		void* block = NewBlock(8UL);
		*(void**)block = target;
		return block;
	}

	/// <summary>
	/// An engine object starts with the function that releases it.
	/// </summary>
	internal static unsafe void ReleaseObject(void* target)
	{
		if (target != null)
		{
			((delegate* unmanaged<void*, void>)(*(void**)target))(target);
		}
	}

	private static unsafe void ReleaseHeld(void* block)
	{
		if (block != null)
		{
			try
			{
				ReleaseObject(*(void**)block);
			}
			finally
			{
				delete(block, 8UL);
			}
		}
	}

	internal static unsafe void eog(Native.NativeBlock11* block)
	{
		ReleaseHeld(block);
	}

	internal static unsafe void eoh(Native.NativeBlock20* block)
	{
		ReleaseHeld(block);
	}

	internal static unsafe void ets(Native.NativeBlock15* block)
	{
		ReleaseHeld(block);
	}

	internal static unsafe void etu(Native.NativeBlock17* block)
	{
		ReleaseHeld(block);
	}

	internal static unsafe void ety(Native.NativeBlock16* block)
	{
		ReleaseHeld(block);
	}

	internal static unsafe void etw(Native.NativeBlock14* block)
	{
		ReleaseHeld(block);
	}

	internal static unsafe void ett(std.hy* block)
	{
		ReleaseHeld(block);
	}

	/// <summary>
	/// A string block holds its characters' pointer in the first 8 bytes and their length in the
	/// next 8; the characters end with a zero.
	/// </summary>
	private static unsafe void StoreChars(void* block, void* chars, ulong length, ulong unit)
	{
		void* copy = NewBlock((length + 1UL) * unit);
		Buffer.MemoryCopy(chars, copy, length * unit, length * unit);
		ReleaseChars(block);
		*(void**)block = copy;
		*((ulong*)block + 1) = length;
	}

	private static unsafe void ReleaseChars(void* block)
	{
		NativeMemory.Free(*(void**)block);
		*(void**)block = null;
		*((ulong*)block + 1) = 0UL;
	}

	internal static unsafe void esa(Native.types.NativeBlock48* block, char* chars, ulong length)
	{
		StoreChars(block, chars, length, 2UL);
	}

	internal static unsafe void ewd(Native.types.NativeBlock4801* block, sbyte* chars, ulong length)
	{
		StoreChars(block, chars, length, 1UL);
	}

	internal static unsafe void esj(Native.types.NativeBlock48* target, Native.types.NativeBlock48* source)
	{
		StoreChars(target, *(void**)source, *((ulong*)source + 1), 2UL);
	}

	internal static unsafe void few(Native.types.NativeBlock32* target, Native.types.NativeBlock32* source)
	{
		StoreChars(target, *(void**)source, *((ulong*)source + 1), 1UL);
	}

	internal static unsafe void epv(Native.types.NativeBlock48* block)
	{
		ReleaseChars(block);
	}

	internal static unsafe void fev(Native.types.NativeBlock32* block)
	{
		ReleaseChars(block);
	}

	internal static unsafe HINSTANCE__* LoadLibrary(string path)
	{
		return (HINSTANCE__*)NativeLibrary.Load(path);
	}

	internal static unsafe void FreeLibrary(HINSTANCE__* module)
	{
		NativeLibrary.Free((IntPtr)module);
	}

	internal static unsafe void* GetProcAddress(HINSTANCE__* module, string name)
	{
		return NativeLibrary.GetExport((IntPtr)module, name).ToPointer();
	}
}
