/*
 * Defines the exceptions raised when a module fails to load, plus a single stack of callbacks that
 * run at shutdown. ModuleLoadExceptionHandlerException carries a second exception alongside
 * InnerException, saves and restores it through serialization, and prints both in ToString.
 * ModuleUninitializer's static constructor creates the one instance, which hooks DomainUnload and
 * ProcessExit. AddHandler pushes callbacks and the unload method runs them, both under one shared
 * lock.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class Exception : System.Exception
	{
		protected Exception( SerializationInfo info, StreamingContext context) :
			base ( info, context )
		{
		}

		public Exception(string message, System.Exception innerException) :
			base ( message, innerException )
		{
		}

		public Exception( string message )
			: base( message )
		{
		}
	}

	[Serializable]
	internal class ModuleLoadException : System.Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException( SerializationInfo info, StreamingContext context) :
			base ( info, context )
		{
		}

		public ModuleLoadException(string message, System.Exception innerException) :
			base ( message, innerException )
		{
		}


		public ModuleLoadException( string message )
			: base( message )
		{
		}
	}


	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// {0} gets the type, {1} the message, {2} the inner (primary) exception text and {3} the
		/// nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n" +
			"--- Start of primary exception ---\n" +
			"{2}\n" +
			"--- End of primary exception ---\n\n" +
			"--- Start of nested exception ---\n" +
			"{3}\n" +
			"--- End of nested exception ---\n";
		private System.Exception _nestedException;

		protected ModuleLoadExceptionHandlerException( SerializationInfo info, StreamingContext context) :
			base ( info, context )
		{
			// The key must match the one GetObjectData writes, since SerializationInfo.GetValue
			// throws when the name is missing.
			this.NestedException = (System.Exception) info.GetValue( "NestedException", typeof(System.Exception) );
		}

		public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) :
			base ( message, innerException )
		{
			this.NestedException = nestedException;
		}

		public System.Exception NestedException 
		{
			get
			{
				return _nestedException;
			}

			set
			{
				_nestedException = value;
			}
		}

		public override string ToString()
		{
			object[] args = new object[ 4 ];
			// GetType()'s return value can't be null (because we obviously
			// have an instance of this type)
			args[0] = GetType();
			// A null inner or nested exception becomes an empty string, so both marker blocks
			// still print with empty bodies.
			if ( InnerException != null )
				args[2] = InnerException.ToString();
			else
				args[2] = string.Empty;
			if ( NestedException != null )
				args[3] = NestedException.ToString();
			else
				args[3] = string.Empty;
			args[1] = Message != null ? Message : string.Empty;

			return string.Format( formatString, args );
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData( info, context );
			info.AddValue( "NestedException", this.NestedException, typeof(System.Exception) );
		}
	};

	// This class is intended to be a Singleton
	// a) Add an event handler that will be called on singleton destruction (ie AppDomain unload)
	// b) Push event handlers during the app domain life-cycle 
	internal class ModuleUninitializer : Stack
	{
		/// <summary>
		/// Shared by AddHandler and SingletonDomainUnload, so a push cannot change the stack while
		/// the handlers are being enumerated.
		/// </summary>
		private static object _lockObject;

		internal static ModuleUninitializer _ModuleUninitializer;

		//Push via a lock
		[SecuritySafeCritical]
		internal void AddHandler( EventHandler handler )
		{
			bool lockTaken = false;
			// Makes the following try a constrained region, so the finally that releases the lock
			// is prepared ahead of time.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				// lockTaken becomes true only once the lock is held, so finally never exits a lock
				// it did not acquire.
				Monitor.Enter( _lockObject, ref lockTaken );
				RuntimeHelpers.PrepareDelegate(handler);
				this.Push( handler );
			}
			finally
			{
				if ( lockTaken )
					Monitor.Exit(_lockObject);
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			_lockObject = new object();
			// A static constructor runs once, so there is a single instance and the event
			// subscription happens once.
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{            
			EventHandler handler = new EventHandler(SingletonDomainUnload);
			// No need to add to the stack, as we can't allow removal/addition of singleton shutdown event handler
			AppDomain.CurrentDomain.DomainUnload += handler; 
			AppDomain.CurrentDomain.ProcessExit += handler; 
		}

		[PrePrepareMethod]
		[SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{            
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter( _lockObject, ref lockTaken );
				// Stack enumerates from the top, so handlers run newest first: if A is added and
				// then B, B runs before A. An exception from a handler skips the rest.
				foreach (EventHandler handler in this)
				{
					handler(source, arguments);                     
				}
			}
			finally
			{
				if ( lockTaken )
					Monitor.Exit(_lockObject);
			}
		}
	};
}
