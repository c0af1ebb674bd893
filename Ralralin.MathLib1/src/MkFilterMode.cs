/*
 * Four filter band modes stored as short; numbering starts at 1, so the default value 0 names no
 * member.
 */
namespace Ralralin.MathLib1
{
	public enum MkFilterMode : short
	{
		kLowPass = 1,
		kHighPass,
		kBandPass,
		kBandStop
	}
}
