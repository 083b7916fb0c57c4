/*
 * Wraps String.Format so format strings can be formatted fluently.
 */
using System;

namespace WELVALIO.Extensions {
	public static class StringExtension {
		public static string Formatted(this string s, params object[] args) {
			return String.Format(s, args);
		}
	}
}
