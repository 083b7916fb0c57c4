/*
 * Clipboard copy and paste entry points that throw NotSupportedException on every call.
 */
using System;

namespace Unity.Utils
{
	public static class IPhoneUtils
	{
		public static string CopyFromClipboard ()
		{
			throw new NotSupportedException ();
		}

		public static void CopyToClipboard (string exportData)
		{
			throw new NotSupportedException ();
		}
	}
}
