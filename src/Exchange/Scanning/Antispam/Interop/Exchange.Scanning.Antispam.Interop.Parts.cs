using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public partial class EngineLoadParamsHandle
{
	/// <summary>
	/// Deletes the parameters held before, unless they are the new ones, then holds the new ones.
	/// </summary>
	public unsafe void Reset(kas_engine.loader.KasEngineLoadParams* ptr)
	{
		if (this.m_ptr != ptr)
		{
			Module1.ReleaseKasEngineLoadParams(this.m_ptr);
			this.m_ptr = ptr;
		}
	}
}

public partial class CompilerLoadParamsHandle
{
	public unsafe void Reset(kas_engine.loader.KasEngineCompilerLoadParams* ptr)
	{
		if (this.m_ptr != ptr)
		{
			Module1.ReleaseKasEngineCompilerLoadParams(this.m_ptr);
			this.m_ptr = ptr;
		}
	}
}

public partial class KasLoaderHandle
{
	/// <summary>
	/// Releases the loader held before through the loader itself, then holds the new one.
	/// </summary>
	public unsafe void Reset(kas_engine.loader.IKasLoaderV2* ptr)
	{
		if (this.m_ptr != ptr)
		{
			kas_engine.loader.IKasLoaderV2* old = this.m_ptr;
			this.m_ptr = ptr;
			Module1.ReleaseObject(old);
		}
	}
}

internal partial class KasWeightBasedListManagedAdapter
{
	public unsafe KasWeightBasedListManagedAdapter(kas_engine.IWeightBasedKASList* adaptee, Native.IServiceLocator* serviceLocator)
		: base(adaptee, serviceLocator)
	{
	}

	/// <summary>
	/// The class holds nothing beyond what its base releases, so nothing is released here.
	/// </summary>
	private void hoe()
	{
	}
}

internal partial class KasDataBaseManagedAdapter
{
	public unsafe KasDataBaseManagedAdapter(kas_engine.kas_engine550.IKASDataBase* database, Native.IServiceLocator* serviceLocator, IEkaAllocatorFactoryNative* allocatorFactory, std.hy* allocator)
	{
		this.m_allocatorFactory = allocatorFactory;
		this.m_allocator = new AllocatorHandle(allocator);
		this.m_adapterBase = new KasDatabaseAdapter(database, serviceLocator);
	}

	/// <summary>
	/// Releases the allocator factory through itself; no handle owns it.
	/// </summary>
	private unsafe void hou()
	{
		IEkaAllocatorFactoryNative* allocatorFactory = this.m_allocatorFactory;
		this.m_allocatorFactory = null;
		Module1.ReleaseObject(allocatorFactory);
	}
}
