/*
 * Tests KasLoader against the engine library in the test output folder, and AntispamInfrastructure
 * over the KSN stub. The loader tests read private handles by reflection to see what disposal
 * leaves and check the engine's error on a missing folder; the infrastructure tests vary which
 * configured paths exist to show the order of validation, subscription, and cleanup when the
 * constructor fails.
 */
using System;
using System.IO;
using System.Reflection;
using Enterprise.AI.Interfaces;
using Enterprise.AI.Interop;
using Enterprise.Eka.Interfaces;
using Exchange.Scanning.Antispam.Interfaces;
using Exchange.Scanning.Antispam.Interop;
using Xunit;

namespace Interop.Tests
{
	public unsafe class KasLoaderTests
	{
		private static readonly string Engine = Path.Combine(AppContext.BaseDirectory, "libkasengine.so");

		private static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		[Fact]
		public void LoaderIsReleasedOnceBeforeTheLibraryIsFreedAndEveryHandleAfterIt()
		{
			string temp = Path.GetTempPath();
			KasLoader loader = new KasLoader(Engine, temp, temp, Path.Combine(temp, "compiled.bin"));
			// The engine's loader is read out of the private handle and viewed as a stub engine
			// object so its release count can be checked.
			Native.EngineObject* engineLoader = (Native.EngineObject*)((KasLoaderHandle)Field(loader, "m_kasLoader")).op_MemberSelection();
			Assert.True(engineLoader != null);
			loader.Dispose();
			Assert.Equal(1, engineLoader->ReleaseCount);
			Assert.Equal(1, ((int*)engineLoader)[4]);
			// After disposal the load parameters handle and the temp folder handle hold null.
			Assert.True(((EngineLoadParamsHandle)Field(loader, "m_engineLoadParams")).Unwrap() == null);
			Assert.True(((GiHandle)Field(loader, "m_tempFolder")).Unwrap() == null);
		}

		[Fact]
		public void MissingBasesFolderGivesTheEnginesCode()
		{
			string temp = Path.GetTempPath();
			// The bases folder is a fresh GUID path under temp, so it does not exist; both the raw
			// result and its code reach KasException.
			KasException thrown = Assert.Throws<KasException>(() => new KasLoader(Engine, temp, Path.Combine(temp, Guid.NewGuid().ToString()), "compiled.bin"));
			Assert.Equal((KasErrorCode)2, thrown.ErrorCode);
			Assert.Equal(0x80040002u, thrown.RawResult);
		}
	}

	public class AntispamInfrastructureTests
	{
		private sealed class Handler : IKsnStateChangeHandler
		{
		}

		private static InfrastructureConfig Config(bool ossl, bool ksn)
		{
			string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// An existing path is the stub assembly's own file for OSSL and the test output folder
			// for KSN; a missing one is a fresh GUID path under temp.
			return new InfrastructureConfig { OsslModulePath = ossl ? typeof(KsnInfrastructure).Assembly.Location : missing, KsnComponentsFolder = ksn ? AppContext.BaseDirectory : missing };
		}

		[Fact]
		public void ValidationOffBuildsWithoutCheckingAndSixArgumentsSubscribe()
		{
			Handler handler = new Handler();
			// Six arguments with validation off: nothing is checked, and the handler stays
			// subscribed until dispose.
			using (new AntispamInfrastructure(null, Config(false, false), null, handler, null, false))
			{
				Assert.Contains(handler, KsnInfrastructure.subscribers);
			}

			Assert.DoesNotContain(handler, KsnInfrastructure.subscribers);
			// A seventh argument of false leaves the handler unsubscribed; validation passes
			// because both paths exist.
			using (new AntispamInfrastructure(null, Config(true, true), null, handler, null, true, false))
			{
				Assert.DoesNotContain(handler, KsnInfrastructure.subscribers);
			}
		}

		[Fact]
		public void ValidationChecksOsslFirstAndDisposesOnFailure()
		{
			Handler handler = new Handler();
			// With both paths missing the OSSL error comes out, so OSSL is checked first, and the
			// handler is gone afterwards, so a failed constructor undoes its subscription.
			EkaException ossl = Assert.Throws<EkaException>(() => new AntispamInfrastructure(null, Config(false, false), null, handler, null, true));
			Assert.Contains("OSSL", ossl.Message);
			Assert.DoesNotContain(handler, KsnInfrastructure.subscribers);
			EkaException ksn = Assert.Throws<EkaException>(() => new AntispamInfrastructure(null, Config(true, false), null, handler, null, true));
			Assert.Contains("KSN", ksn.Message);
		}
	}
}
