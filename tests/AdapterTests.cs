/*
 * Tests the engine object adapters against stub engine objects that count their releases and
 * record a release order shared by all of them. One theory takes each of the five adapter kinds
 * through its pointer and tracer accessors, a finalizer-path dispose and two disposes; two facts
 * check that the session and database managed adapters release every object they were given once,
 * with the allocator last, even when one release throws.
 */
using System;
using System.Reflection;
using Enterprise.AI.Interop;
using Exchange.Scanning.Antispam.Interfaces;
using Native;
using Xunit;

namespace Interop.Tests
{
	public unsafe class AdapterTests
	{
		/// <summary>
		/// Each name picks a constructor in Create; any name not matched there, here only
		/// "database", builds a KasDatabaseAdapter.
		/// </summary>
		public static TheoryData<string> Kinds => new TheoryData<string> { "loader", "weightList", "weightListManaged", "session", "database" };

		private static IKasObject Create(string kind, EngineObject* adaptee, IServiceLocator* locator)
		{
			return kind switch
			{
				"loader" => new LoaderAdapter((kas_engine.loader.gh*)adaptee, locator),
				"weightList" => new WeightListAdapter((kas_engine.IWeightBasedKASList*)adaptee, locator),
				"weightListManaged" => new KasWeightBasedListManagedAdapter((kas_engine.IWeightBasedKASList*)adaptee, locator),
				"session" => new KasSessionAdapter((kas_engine.kas_engine550.IKASSession*)adaptee, locator),
				_ => new KasDatabaseAdapter((kas_engine.kas_engine550.IKASDataBase*)adaptee, locator),
			};
		}

		private static ITracer* TracerOf(IKasObject adapter)
		{
			return adapter switch
			{
				LoaderAdapterBase loader => loader.GetTracer(),
				WeightListAdapterBase list => list.GetTracer(),
				KasSessionAdapterBase session => session.GetTracer(),
				_ => ((KasDatabaseAdapterBase)adapter).GetTracer(),
			};
		}

		/// <summary>
		/// Dispose(bool) is not public, so it is found by reflection; passing false takes the path
		/// a finalizer takes on an undisposed adapter, and reflection wraps what it throws in
		/// TargetInvocationException.
		/// </summary>
		private static void DisposeOnFinalizerPath(object adapter)
		{
			MethodInfo dispose = adapter.GetType().GetMethod("Dispose", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(bool) });
			TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => dispose.Invoke(adapter, new object[] { false }));
			Assert.StartsWith("Resource was not disposed", thrown.InnerException.Message);
		}

		[Theory]
		[MemberData(nameof(Kinds))]
		public void AdapterHandsOutItsObjectAndTracerAndReleasesEachOnce(string kind)
		{
			EngineObject* adaptee = EngineObject.Create();
			EngineObject* tracer = EngineObject.Create();
			IKasObject adapter = Create(kind, adaptee, IServiceLocator.Create((ITracer*)tracer));
			Assert.Equal((nint)adaptee, adapter.NativeObjectPointer);
			Assert.True(TracerOf(adapter) == (ITracer*)tracer);
			// The finalizer-path call comes first; with the two disposes after it, the counts at
			// the end must still be 1, so none of the three may release an object twice.
			DisposeOnFinalizerPath(adapter);
			adapter.Dispose();
			adapter.Dispose();
			Assert.Throws<ObjectDisposedException>(() => adapter.NativeObjectPointer);
			Assert.Throws<ObjectDisposedException>(() => (nint)TracerOf(adapter));
			// Each line passes for kinds outside that base type and, for those inside it, requires
			// IsDestroyed to report true.
			Assert.True(adapter is not WeightListAdapterBase list || list.IsDestroyed());
			Assert.True(adapter is not KasDatabaseAdapterBase database || database.IsDestroyed());
			Assert.Equal(1, adaptee->ReleaseCount);
			Assert.Equal(1, tracer->ReleaseCount);
		}

		private sealed class ThrowingAddressListHandle : AddressListHandle
		{
			public ThrowingAddressListHandle(NativeBlock14* ptr)
				: base(ptr)
			{
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				throw new InvalidOperationException("release failed");
			}
		}

		[Fact]
		public void SessionReleasesEveryObjectOnceAllocatorLastEvenWhenAReleaseThrows()
		{
			// Roles by index: 0 session, 1 tracer, 2 allocator, 3 and 4 the NativeBlock15 holders,
			// 5 to 8 the NativeBlock14 holders; the BWLists block is a zeroed 64 bytes holding no
			// engine object.
			EngineObject*[] objects = new EngineObject*[9];
			for (int i = 0; i < objects.Length; i++)
			{
				objects[i] = EngineObject.Create();
			}

			KasSessionManagedAdapter adapter = new KasSessionManagedAdapter((kas_engine.kas_engine550.IKASSession*)objects[0], IServiceLocator.Create((ITracer*)objects[1]), (std.hy*)Module1.HoldObject(objects[2]), (kas_engine.BWListsEKA*)Module1.NewBlock(64UL), (NativeBlock15*)Module1.HoldObject(objects[3]), (NativeBlock15*)Module1.HoldObject(objects[4]), (NativeBlock14*)Module1.HoldObject(objects[5]), (NativeBlock14*)Module1.HoldObject(objects[6]), (NativeBlock14*)Module1.HoldObject(objects[7]), (NativeBlock14*)Module1.HoldObject(objects[8]));
			Assert.Equal((nint)objects[0], adapter.NativeObjectPointer);
			Assert.True(adapter.GetTracer() == (ITracer*)objects[1]);
			FieldInfo ipWhitelist = typeof(KasSessionManagedAdapter).GetField("m_ipWhitelist", BindingFlags.NonPublic | BindingFlags.Instance);
			// Swaps the IP whitelist handle for one over the same pointer whose Dispose releases
			// through the base and then throws, so the adapter's Dispose fails partway.
			ipWhitelist.SetValue(adapter, new ThrowingAddressListHandle(((AddressListHandle)ipWhitelist.GetValue(adapter)).Get()));
			Assert.Throws<InvalidOperationException>(() => adapter.Dispose());
			for (int i = 0; i < objects.Length; i++)
			{
				Assert.Equal(1, objects[i]->ReleaseCount);
				// A smaller ReleaseOrder means an earlier release, so every object but the
				// allocator, index 2, must be released before it.
				Assert.True(i == 2 || objects[i]->ReleaseOrder < objects[2]->ReleaseOrder);
			}
		}

		[Fact]
		public void DatabaseReleasesFactoryAdapterThenAllocatorOnce()
		{
			EngineObject* database = EngineObject.Create();
			EngineObject* tracer = EngineObject.Create();
			EngineObject* factory = EngineObject.Create();
			EngineObject* allocator = EngineObject.Create();
			KasDataBaseManagedAdapter adapter = new KasDataBaseManagedAdapter((kas_engine.kas_engine550.IKASDataBase*)database, IServiceLocator.Create((ITracer*)tracer), (IEkaAllocatorFactoryNative*)factory, (std.hy*)Module1.HoldObject(allocator));
			Assert.Equal((nint)database, adapter.NativeObjectPointer);
			Assert.True(adapter.GetTracer() == (ITracer*)tracer);
			adapter.Dispose();
			adapter.Dispose();
			Assert.Throws<ObjectDisposedException>(() => adapter.NativeObjectPointer);
			Assert.Equal(1, factory->ReleaseCount);
			Assert.Equal(1, database->ReleaseCount);
			Assert.Equal(1, allocator->ReleaseCount);
			// Strict order: the factory, then the database, then the allocator, each released once
			// over the two disposes.
			Assert.True(factory->ReleaseOrder < database->ReleaseOrder && database->ReleaseOrder < allocator->ReleaseOrder);
		}
	}
}
