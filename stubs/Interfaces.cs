// Stand-in for the interfaces and exceptions of the maker's other libraries (Enterprise.Eka.Interfaces,
// Enterprise.AI.Interfaces, Exchange.Scanning.Antispam.Interfaces), which no registry serves. Only
// the members that this library uses, and the exceptions' codes for their callers.
using System;

namespace Enterprise.Eka.Interfaces
{
	using System;

	public interface IEkaTracer
	{
	}

	public interface IEkaEnvironment
	{
	}

	public class EkaException : Exception
	{
		public EkaException(string message, uint errorCode)
			: base(message)
		{
			this.ErrorCode = errorCode;
		}

		public uint ErrorCode { get; }
	}
}
namespace Enterprise.AI.Interfaces
{
	using System;

	/// <summary>
	/// What the KSN infrastructure checks before it is used.
	/// </summary>
	public class InfrastructureConfig
	{
		public string OsslModulePath { get; set; }

		public string KsnComponentsFolder { get; set; }
	}

	public interface IKsnStateChangeHandler
	{
	}

	public interface IKsnStatisticsPermissionChecker
	{
	}
}
namespace Exchange.Scanning.Antispam.Interfaces
{
	using System;

	public interface IKasObject : IDisposable
	{
		nint NativeObjectPointer { get; }
	}

	public interface IKasSession : IKasObject
	{
	}

	public interface IKasDatabase : IKasObject
	{
	}

	public interface IWeightBasedKasList : IKasObject
	{
	}

	public enum KasErrorCode : ushort
	{
	}

	public class KasException : Exception
	{
		public KasException(string message, KasErrorCode errorCode, uint rawResult)
			: base(message)
		{
			this.ErrorCode = errorCode;
			this.RawResult = rawResult;
		}

		public KasErrorCode ErrorCode { get; }

		public uint RawResult { get; }
	}
}
