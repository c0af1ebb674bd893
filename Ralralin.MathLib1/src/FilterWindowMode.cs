/*
 * Six window shapes a filter can be configured with, one member each.
 */
using System.Security;

namespace Ralralin.MathLib1
{
	public enum FilterWindowMode
	{
		Rectangular,
		Bartelett,
		Hann,
		Hamming,
		Blackman,
		Kaiser
	}
}
