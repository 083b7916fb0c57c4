using System.Collections.Generic;

namespace BelriNex.Model.Config {
	/// <summary>
	/// Looks up a description by name through the collection's indexer; a null result throws
	/// KeyNotFoundException when mandatory is true and is returned as is otherwise.
	/// </summary>
	public static class DescriptionsUtils {
		public static TDescription DescriptionByName<TDescription>(this IDescriptions<TDescription> descriptions, string name, bool mandatory) where TDescription : class {
			var result = descriptions[name];
			if(mandatory && result == null)
				throw new KeyNotFoundException(string.Format("Description not found: {0}", name));
			return result;
		}
	}
}
