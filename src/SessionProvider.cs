/*
 * Hands out cipher engines that all share one lazily created session cache. Lazy creation happens
 * under a lock on the type, so concurrent first calls build only one cache. The stream field is
 * per-thread, so GetStream returns whatever the calling thread set, or null on a thread that set
 * nothing.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

internal static class SessionProvider
	{
		private static SessionCache cache;

		[ThreadStatic] private static Stream stream;

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static CipherEngine GetConnection()
		{
			if (cache == null)
			{
				cache = new SessionCache();
			}

			return new CipherEngine(cache);
		}
		
		public static Stream GetStream()
		{
			return stream;
		}

		public static string GetTitle()
		{
			return ResourceStrings.Get(-2135197680);
		}
		
	}
