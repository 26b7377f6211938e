/*
 * Tests Module1's start and teardown, the wrapping of load failures, the scope-counted managed
 * handle and error translation, all on the module's static state. The module initializer has run
 * before any test starts, and tests put back what they change.
 */
using System;
using Enterprise.Eka.Interfaces;
using Exchange.Scanning.Antispam.Interfaces;
using Xunit;

namespace Interop.Tests
{
	public unsafe class ModuleTests
	{
		[Fact]
		public void LoadRunsAtStartAndUnloadRunsOnceThenTheModuleStartsAgain()
		{
			// These values come from the Start run when the assembly loaded.
			Assert.Equal(1, Module1.unloadRegistered);
			Assert.True(Module1.isInitialized);
			Assert.Equal(Host.Progress.Finished, Module1.startupProgress);
			Module1.OnDomainUnload(null, EventArgs.Empty);
			// A second unload must change nothing: the count stays at 0, and the progress values
			// and flags below show one full teardown.
			Module1.OnDomainUnload(null, EventArgs.Empty);
			Assert.Equal(0, Module1.ejr);
			Assert.Equal(Host.Progress.Finished, Module1.domainProgress);
			Assert.Equal(Host.Progress.Finished, Module1.shutdownProgress);
			Assert.False(Module1.isInitialized);
			Assert.False(Module1.ejq);
			Module1.Start();
			Assert.Equal(1, Module1.ejr);
			Assert.True(Module1.isInitialized);
			Assert.True(Module1.ejq);
		}

		[Fact]
		public void FailingStageGivesItsTextAndFailingRollbackGivesBoth()
		{
			InvalidOperationException stage = new InvalidOperationException("stage");
			InvalidOperationException rollback = new InvalidOperationException("rollback");
			// The initializer added last throws, so the default domain's start fails and
			// LoadModule must wrap that exception.
			Module1.initializers.Add(() => throw stage);
			Host.LanguageSupport* support = (Host.LanguageSupport*)Module1.NewBlock(8UL);
			Module1.AllocManagedHandle(support);
			nint slot = (nint)support;
			try
			{
				Module1.ejq = false;
				Host.ModuleLoadException failed = Assert.Throws<Host.ModuleLoadException>(() => Module1.LoadModule((Host.LanguageSupport*)slot));
				Assert.Equal("The C++ module failed to load while attempting to initialize the default appdomain.\n", failed.Message);
				Assert.Same(stage, failed.InnerException);
				// A throwing exit callback makes the rollback after the failed start fail too; the
				// stage exception stays the inner one and the rollback's becomes NestedException.
				Module1.exitCallbacks.Add(() => throw rollback);
				Host.ModuleLoadExceptionHandlerException nested = Assert.Throws<Host.ModuleLoadExceptionHandlerException>(() => Module1.LoadModule((Host.LanguageSupport*)slot));
				Assert.Same(stage, nested.InnerException);
				Assert.Same(rollback, nested.NestedException);
			}
			finally
			{
				// The lists and ejq are put back so later tests see the module as started.
				Module1.initializers.RemoveAt(Module1.initializers.Count - 1);
				Module1.exitCallbacks.Clear();
				Module1.ejq = true;
				Module1.FreeManagedHandleSlot(support);
				Module1.delete(support, 8UL);
			}
		}

		[Fact]
		public void LockHelpersKeepTheObjectUntilTheLastScopeExits()
		{
			Assert.True(Module1.EnsureInitialized());
			Assert.True(Module1.EnsureInitialized());
			Assert.Equal(2, Module1.initCount);
			Assert.True(Module1.TryLockManagedHandle());
			Assert.True(Module1.TryUnlockManagedHandle());
			// Two EnsureInitialized calls need two ExitInitScope calls: the handle survives the
			// first and is gone after the second, when locking fails.
			Module1.ExitInitScope();
			Assert.True(Module1.HasManagedHandle());
			Module1.ExitInitScope();
			Assert.False(Module1.HasManagedHandle());
			Assert.False(Module1.TryLockManagedHandle());
		}

		[Fact]
		public void ErrorTranslation()
		{
			fixed (byte* pinned = "failed"u8)
			{
				// A fixed local cannot be used inside a lambda, so its address travels as an nint.
				nint message = (nint)pinned;
				// Zero and a positive result count as success and throw nothing.
				Module1.check_succeeded(0, (sbyte*)message);
				Module1.check_succeeded_eka(1, (sbyte*)message);
				KasException kas = Assert.Throws<KasException>(() => Module1.check_succeeded(unchecked((int)0x80040005u), (sbyte*)message));
				Assert.Equal((KasErrorCode)5, kas.ErrorCode);
				Assert.Equal(0x80040005u, kas.RawResult);
				Assert.Equal("failed", kas.Message);
				EkaException eka = Assert.Throws<EkaException>(() => Module1.check_succeeded_eka(-2, (sbyte*)message));
				// -2 comes back as its unsigned bit pattern, 0xFFFFFFFE.
				Assert.Equal(unchecked((uint)-2), eka.ErrorCode);
			}
		}

		[Fact]
		public void ResolvedMethodPointerCanBeCalled()
		{
			int token = typeof(Native.EngineObject).GetMethod("Create").MetadataToken;
			// The method's metadata token, cast to a function pointer type, is resolved to a
			// pointer that calls EngineObject.Create.
			delegate*<void*> create = Module1.ResolveMethodPointer((delegate*<void*>)token);
			Native.EngineObject* engineObject = (Native.EngineObject*)create();
			Module1.ReleaseObject(engineObject);
			Assert.Equal(1, engineObject->ReleaseCount);
		}
	}
}
