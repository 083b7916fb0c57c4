/*
 * Covariant in TDescription, so a source of a derived description type can stand in where a base
 * one is expected; lookup is by int id or by string name.
 */
namespace BelriNex.Model.Config {
	public interface IDescriptions<out TDescription> {
		TDescription this[int id] { get; }
		TDescription this[string name] { get; }
	}
}
