/*
 * Holds the hosting types of the module's start: a progress enum, the load exception pair, and
 * ModuleUninitializer, whose single instance subscribes to ProcessExit when first created and runs
 * the handlers added to it. ModuleLoadExceptionHandlerException keeps a second exception beside
 * the inner one.
 */
using System;
using System.Collections.Generic;

namespace Host
{
	using System;
	using System.Collections.Generic;

	internal enum Progress
	{
		NotStarted,
		Started,
		Finished
	}

	/// <summary>
	/// Starts with the slot that holds the load error text.
	/// </summary>
	internal struct LanguageSupport
	{
		private aih slot;
	}

	internal sealed class ThisModule
	{
	}

	internal class ModuleLoadException : Exception
	{
		public ModuleLoadException(string message)
			: base(message)
		{
		}

		public ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	internal sealed class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		public Exception NestedException { get; }
	}

	/// <summary>
	/// Keeps the module's unload handlers and runs them, in the reverse of their order, when the
	/// process exits.
	/// </summary>
	internal sealed class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		internal readonly List<EventHandler> handlers = new List<EventHandler>();

		private ModuleUninitializer()
		{
			AppDomain.CurrentDomain.ProcessExit += this.RunHandlers;
		}

		internal void AddHandler(EventHandler handler)
		{
			lock (this.handlers)
			{
				this.handlers.Add(handler);
			}
		}

		internal void RunHandlers(object sender, EventArgs e)
		{
			EventHandler[] handlers;
			lock (this.handlers)
			{
				// The list is copied under the lock and run outside it, so no handler runs while
				// the lock is held and a handler added during a run is not run in that pass.
				handlers = this.handlers.ToArray();
			}

			for (int i = handlers.Length - 1; i >= 0; i--)
			{
				// An exception from one handler ends the loop, so the handlers added before it do
				// not run.
				handlers[i](sender, e);
			}
		}
	}
}
