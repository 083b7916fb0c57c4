using System;

namespace WELVALIO.Extensions {
	public static class ArrayExtension {
		public static T[] ArrayOfCopies<T>(this T value, int count) {
			var arr = new T[count];
			for (int i = 0; i < count; i++) {
				arr[i] = value;
			}
			return arr;
		}

		/// <summary>
		/// Returns a new array; the source array is left as it is.
		/// </summary>
		public static T[] Modified<T>(this T[] array, Func<T, T> modify) {
			return ConvertType(array, modify);
		}

		public static TResult[] ConvertType<T, TResult>(this T[] array, Func<T, TResult> convert) {
			var arr = new TResult[array.Length];
			for (int i = 0; i < array.Length; i++) {
				arr[i] = convert(array[i]);
			}
			return arr;
		}
	}
}
