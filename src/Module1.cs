/*
 * Bridges managed and native code for a loaded module: it copies .NET strings into native string
 * blocks, frees native allocations, turns negative result codes into EkaException or KasException,
 * and drives module load and unload. LoadModule stores an error text in a GCHandle slot through
 * SetManagedError, raises the shared counter ejr, then calls hfm. If that throws, the counter is
 * dropped again and the slot's text becomes the ModuleLoadException message. OnDomainUnload is
 * registered through RegisterUnloadHandler, and unloadGuard limits its work to one run until
 * ResetUnloadGuard clears it. A separate counter, initCount, tracks nested IncrementInitCount and
 * DecrementInitCount calls around the object returned by hgd.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Enterprise.Eka.Interfaces;
using Exchange.Scanning.Antispam.Interfaces;

internal partial class Module1
{
	/// <summary>
	/// Set to 1 by the first OnDomainUnload that passes its check, so later unload events skip the
	/// teardown.
	/// </summary>
	internal static int unloadGuard;

	internal static Host.Progress startupProgress;

	internal static Host.Progress shutdownProgress;

	/// <summary>
	/// OnDomainUnload does nothing while this is 0; ResetStartupState clears it.
	/// </summary>
	internal static int unloadRegistered;

	internal static bool isInitialized;

	internal static Host.Progress threadProgress;

	internal static Host.Progress domainProgress;

	/// <summary>
	/// Raw GCHandle value read by GetManagedHandleValue; null means no handle, and
	/// SetManagedHandleValue nulls it before calling hgc.
	/// </summary>
	internal static unsafe void* managedHandle;

	/// <summary>
	/// Nesting depth of IncrementInitCount calls; it is reset to 0 when a new handle object is
	/// created, and hge runs when it drops back to 0.
	/// </summary>
	internal static int initCount;

	/// <summary>
	/// Frees a block that NewBlock allocated; the size is that of the allocation.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void delete(void* p0, ulong p1)
	{
		// The size argument p1 is not read; freeing depends on the pointer alone.
		NativeMemory.Free(p0);
	}

	internal static unsafe void ReleaseWideString(Native.types.NativeBlock48* ptr)
	{
		// Null is accepted and does nothing; otherwise epv runs on the block while it is still
		// allocated, and only then are its 48 bytes freed.
		if (ptr != null)
		{
			epv(ptr);
			delete(ptr, 48ul);
		}
	}

	internal static unsafe void ReleaseKasEngineLoadParams(kas_engine.loader.KasEngineLoadParams* ptr)
	{
		delete(ptr, 16ul);
	}

	internal static unsafe void ReleaseKasEngineCompilerLoadParams(kas_engine.loader.KasEngineCompilerLoadParams* ptr)
	{
		delete(ptr, 16ul);
	}

	internal static unsafe ulong GetTraceBufferSize(Native.detail.TraceBufferHolder* holder)
	{
		// Returns a fixed 512; the holder argument is not read.
		return 512ul;
	}

	internal static bool EKA_SUCCEEDED(int res)
	{
		// Only the sign decides: zero and positive codes succeed and negatives fail, the same test
		// check_succeeded_eka uses.
		return res >= 0;
	}

	internal static bool EKA_FAILED(int res)
	{
		return res < 0;
	}

	internal static int EKA_GET_RESULT_FACILITY(int res)
	{
		// Takes bits 16 to 30: for 0x80123456 the arithmetic shift gives 0xFFFF8012, and masking
		// with 0x7FFF leaves 0x0012.
		return res >> 16 & 32767;
	}

	internal static void NoOpInitializer()
	{
	}

	internal static unsafe void NoOpReleaser(Native.types.NativeBlock4801* value)
	{
	}

	internal static unsafe void CopyToNativeWideString(string value, Native.types.NativeBlock48* outputString)
	{
		// A null string is sent as empty, so the native side receives a zero-length copy.
		string text = value ?? string.Empty;
		char* buffer = (char*)Marshal.StringToHGlobalUni(text).ToPointer();
		// The length is counted in UTF-16 chars without the terminator; the temporary buffer is
		// freed right after esa returns, so nothing may keep this pointer.
		esa(outputString, buffer, (ulong)text.Length);
		Marshal.FreeHGlobal(new IntPtr(buffer));
	}

	internal static unsafe void CopyToNativeAnsiString(string value, Native.types.NativeBlock4801* outputString)
	{
		string text = value ?? string.Empty;
		// Length is taken from the encoded buffer, so it counts the bytes of the ANSI encoding,
		// not characters; the temporary buffer is freed as soon as the call returns.
		sbyte* buffer = (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();
		ewd(outputString, buffer, (ulong)MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)buffer).Length);
		Marshal.FreeHGlobal(new IntPtr(buffer));
	}

	internal static unsafe char* AllocWideString(string value)
	{
		// The caller owns the buffer and must release it with Marshal.FreeHGlobal; a null value
		// yields a null pointer.
		return (char*)Marshal.StringToHGlobalUni(value).ToPointer();
	}

	internal static unsafe sbyte* AllocAnsiString(string value)
	{
		return (sbyte*)Marshal.StringToHGlobalAnsi(value).ToPointer();
	}

	internal static unsafe char* ToWideChars(IntPtr pointer)
	{
		return (char*)pointer.ToPointer();
	}

	internal static unsafe sbyte* ToAnsiChars(IntPtr pointer)
	{
		return (sbyte*)pointer.ToPointer();
	}

	internal static unsafe void check_succeeded_eka(int ekaErrorCode, sbyte* message)
	{
		// Only negative codes throw; the code is reinterpreted as unsigned for the exception, so
		// -1 is reported as 4294967295.
		if (ekaErrorCode < 0)
		{
			throw new EkaException(new string(message), (uint)ekaErrorCode);
		}
	}

	internal static unsafe void check_succeeded(int someResult, sbyte* message)
	{
		if (someResult < 0)
		{
			// The KasErrorCode keeps only the low 16 bits, so -65535 (0xFFFF0001) gives code 1,
			// while the full value is passed along as unsigned.
			ushort code = (ushort)someResult;
			throw new KasException(new string(message), (KasErrorCode)code, (uint)someResult);
		}
	}

	internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
	{
		throw new Host.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new Host.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new Host.ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterUnloadHandler(EventHandler handler)
	{
		Host.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	internal static bool __scrt_is_safe_for_managed_code()
	{
		// True only when the reason is above 1; reasons 0 and 1 give false.
		return __scrt_native_dllmain_reason > 1u;
	}

	[SecuritySafeCritical]
	internal static unsafe int KeepAliveCookie(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	internal static bool ShouldRunInitializers()
	{
		// Initializers run when heu holds and ejq is unset, or when hev holds, ejw is unset and
		// native startup is still uninitialized.
		return (heu() && !ejq) || (hev() && !ejw && __scrt_current_native_startup_state == __scrt_native_startup_state.__uninitialized);
	}

	internal static bool IsLoaderLocked()
	{
		return ejo;
	}

	internal static void ResetStartupState()
	{
		unloadRegistered = 0;
	}

	internal static void ResetUnloadGuard()
	{
		unloadGuard = 0;
	}

	internal static void ResetInitialized()
	{
		isInitialized = false;
	}

	internal static void ResetThreadProgress()
	{
		threadProgress = Host.Progress.NotStarted;
	}

	internal static void ResetStartupProgress()
	{
		startupProgress = Host.Progress.NotStarted;
	}

	internal static void ResetDomainProgress()
	{
		domainProgress = Host.Progress.NotStarted;
	}

	internal static void ResetShutdownProgress()
	{
		shutdownProgress = Host.Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal static unsafe void InitializeDefaultAppDomain(Host.LanguageSupport* support)
	{
		SetManagedError((aih*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		hey();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void RegisterUnloadEvents(Host.LanguageSupport* support)
	{
		SetManagedError((aih*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(new EventHandler(OnDomainUnload));
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal static unsafe int OnProcessExit(void* cookie)
	{
		// The exit callback runs first. _cexit and the reset of the startup state happen only when
		// ejt was set, and clearing ejt makes a repeated call skip them.
		_exit_callback();
		ejq = false;
		if (ejt)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__uninitialized;
			ejt = false;
		}
		ejw = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[PrePrepareMethod]
	internal static void OnDomainUnload(object sender, EventArgs e)
	{
		// Exchange returns the old value, so only the caller that flips the guard from 0 to 1
		// continues; repeated or concurrent unload events fall through.
		if (unloadRegistered != 0 && Interlocked.Exchange(ref unloadGuard, 1) == 0)
		{
			// The counter drops before the exit callback, and hfp runs only when this was the last
			// count, that is, when ejr went from 1 to 0.
			bool lastReference = Interlocked.Decrement(ref ejr) == 0;
			RunAppExitCallback();
			if (lastReference)
			{
				hfp();
			}
		}
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal static unsafe void HandleUnloadFailure(Host.LanguageSupport* support, Exception innerException)
	{
		try
		{
			// Same teardown as OnDomainUnload but without the guard; an exception thrown here is
			// wrapped together with the original load failure.
			bool lastReference = Interlocked.Decrement(ref ejr) == 0;
			RunAppExitCallback();
			if (lastReference)
			{
				hfp();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedLoadException(innerException, nestedException);
		}
	}

	[SecurityCritical]
	internal static unsafe Host.LanguageSupport* AllocManagedHandle(Host.LanguageSupport* support)
	{
		AllocManagedHandleSlot((aih*)support);
		return support;
	}

	[SecurityCritical]
	internal static unsafe void FreeManagedHandleSlot(Host.LanguageSupport* support)
	{
		FreeManagedHandle((aih*)support);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void LoadModule(Host.LanguageSupport* support)
	{
		// Records whether ejr was raised, so the failure path undoes only an increment that really
		// happened.
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The text in the slot at the moment of failure becomes the exception message;
			// InitializeDefaultAppDomain and RegisterUnloadEvents overwrite it to name their own
			// stage.
			SetManagedError((aih*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment sits in the finally of a constrained region, so an asynchronous
				// abort cannot fall between the increment and setting counted.
				Interlocked.Increment(ref ejr);
				counted = true;
			}
			hfm(support);
		}
		catch (Exception ex)
		{
			if (counted)
			{
				HandleUnloadFailure(support, ex);
			}
			// The original exception becomes the inner exception, and the message is read back
			// from the slot.
			ThrowModuleLoadException(GetManagedError((aih*)support), ex);
		}
	}

	[SecuritySafeCritical]
	internal static unsafe string GetManagedError(aih* slot)
	{
		// The slot holds a GCHandle as a raw IntPtr; it must have been filled by
		// AllocManagedHandleSlot and not yet freed, or FromIntPtr throws.
		GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)slot);
		return (string)handle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe aih* SetManagedError(aih* slot, string text)
	{
		GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)slot);
		handle.Target = text;
		return slot;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeManagedHandle(aih* slot)
	{
		GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)slot);
		handle.Free();
		*(IntPtr*)slot = IntPtr.Zero;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe aih* AllocManagedHandleSlot(aih* slot)
	{
		*(IntPtr*)slot = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		return slot;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe ValueType GetManagedHandleValue()
	{
		if (managedHandle != null)
		{
			// The GCHandle is returned boxed as a ValueType, or null when no handle is stored.
			return GCHandle.FromIntPtr(new IntPtr(managedHandle));
		}
		return null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void SetManagedHandleValue(object value)
	{
		managedHandle = null;
		hgc(value);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static bool HasManagedHandle()
	{
		return hgd() != null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void IncrementInitCount()
	{
		// The first call, made while no handle exists, creates a fresh lock object and restarts
		// the count, so after three calls initCount is 3.
		if (!HasManagedHandle())
		{
			SetManagedHandleValue(new object());
			initCount = 0;
		}
		initCount++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void DecrementInitCount()
	{
		initCount--;
		// After two increments, two decrements reach 0 and run hge; an unmatched decrement takes
		// the count below 0 and skips hge.
		if (initCount == 0)
		{
			hge();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void LockManagedHandle()
	{
		// Locks the object returned by hgd; each call must be paired with UnlockManagedHandle on
		// the same thread.
		Monitor.Enter(hgd());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void UnlockManagedHandle()
	{
		Monitor.Exit(hgd());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static bool TryLockManagedHandle()
	{
		bool locked = false;
		// Returns false without locking when no handle exists, so callers should unlock only after
		// this returned true.
		if (HasManagedHandle())
		{
			LockManagedHandle();
			locked = true;
		}
		return locked;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static bool TryUnlockManagedHandle()
	{
		bool unlocked = false;
		if (HasManagedHandle())
		{
			UnlockManagedHandle();
			unlocked = true;
		}
		return unlocked;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static bool EnsureInitialized()
	{
		IncrementInitCount();
		// The increment comes first, so the result reports whether hgd now returns an object; each
		// call needs a matching ExitInitScope.
		return HasManagedHandle();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitInitScope()
	{
		DecrementInitCount();
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(Host.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle module = GetThisModuleHandle();
		// The pointer's value is cut to an int, used as a metadata token of this module, and
		// resolved to the method's callable address.
		RuntimeMethodHandle method = module.ResolveMethodHandle((int)(long)(void*)methodToken);
		return (delegate*<void*>)method.GetFunctionPointer().ToPointer();
	}
}
