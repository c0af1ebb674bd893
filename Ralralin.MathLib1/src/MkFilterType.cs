/*
 * Filter families stored as short, numbered 1 to 6, so the default 0 names no member.
 */
namespace Ralralin.MathLib1
{
	public enum MkFilterType : short
	{
		kNoFilter = 1,
		kBesselFlag,
		kButterworth,
		kChebyshev,
		Resonator,
		FIR
	}
}
