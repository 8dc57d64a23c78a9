/*
 * Exposes one numeric value that implementing stages make readable.
 */
namespace Prinonia.Polygraph.Inputs
{
	public interface IValueProvider
	{
		double Value { get; }
	}
}
