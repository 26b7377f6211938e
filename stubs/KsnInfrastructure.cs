// Stand-in for the maker's KSN infrastructure (Enterprise.AI.Interop.KsnInfrastructure), which no
// registry serves. It checks what InfrastructureConfig names, and keeps the state change handler
// subscribed until it is disposed.
using System;
using System.Collections.Generic;
using System.IO;
using Enterprise.AI.Interfaces;
using Enterprise.Eka.Interfaces;

namespace Enterprise.AI.Interop
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Enterprise.AI.Interfaces;
	using Enterprise.Eka.Interfaces;

	public class KsnInfrastructure : IDisposable
	{
		private const uint NotFound = 0x80000002u;

		/// <summary>
		/// The handlers told of KSN state changes.
		/// </summary>
		internal static readonly List<IKsnStateChangeHandler> subscribers = new List<IKsnStateChangeHandler>();

		private readonly InfrastructureConfig m_config;
		private IKsnStateChangeHandler m_subscribedHandler;

		public KsnInfrastructure(IEkaTracer tracer, InfrastructureConfig config, IEkaEnvironment environment, IKsnStateChangeHandler ksnStateChangeHandler, IKsnStatisticsPermissionChecker ksnStatisticsPermissionChecker, bool subscribeToKsnStateChanges, bool isNativeInfrastructure)
		{
			this.m_config = config;
			if (subscribeToKsnStateChanges)
			{
				lock (subscribers)
				{
					subscribers.Add(ksnStateChangeHandler);
				}

				this.m_subscribedHandler = ksnStateChangeHandler;
			}
		}

		protected void ValidateOsslModule()
		{
			if (!File.Exists(this.m_config.OsslModulePath))
			{
				throw new EkaException("The OSSL module is missing: " + this.m_config.OsslModulePath, NotFound);
			}
		}

		protected void ValidateKsnComponents()
		{
			if (!Directory.Exists(this.m_config.KsnComponentsFolder))
			{
				throw new EkaException("The KSN components are missing: " + this.m_config.KsnComponentsFolder, NotFound);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this.m_subscribedHandler != null)
			{
				lock (subscribers)
				{
					subscribers.Remove(this.m_subscribedHandler);
				}

				this.m_subscribedHandler = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
