/*
 * Keeps one process-wide stack of EventHandler delegates, built by the static constructor, which
 * hooks the current AppDomain's DomainUnload and ProcessExit events. AddHandler pushes handlers
 * under a shared lock, and either event runs every stored handler under that same lock, newest
 * first, since Stack enumerates from the top.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
	/// <summary>
	/// This class is used to run the registered handlers when the appdomain is unloaded or the process exits.
	/// </summary>
	internal class ModuleUninitializer : Stack
	{
		[SecurityCritical]
		static ModuleUninitializer()
		{
			@lock = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler value = SingletonDomainUnload;
			AppDomain.CurrentDomain.DomainUnload += value;
			AppDomain.CurrentDomain.ProcessExit += value;
		}
		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			// lockTaken lets the finally release the monitor only when Enter really acquired it,
			// even if an exception interrupts the acquisition.
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				// Prepares the handler for a constrained execution region at registration, so the
				// unload path need not prepare it.
				RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				foreach (EventHandler handler in this)
				{
					handler(source, arguments);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;
	}
}
