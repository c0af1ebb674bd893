/*
 * Defines seeking capability flags as static uint fields, each a distinct power of two from 1 to
 * 256, so they combine with OR and test with AND.
 */
namespace DraleTix;

using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Windows.Forms;

public unsafe class AM_SEEKING
{
	public static uint CanSeekAbsolute = 1;
	public static uint CanSeekForwards = 2;
	public static uint CanSeekBackwards = 4;
	public static uint CanGetCurrentPos = 8;
	public static uint CanGetStopPos = 16;
	public static uint CanGetDuration = 32;
	public static uint CanPlayBackwards = 64;
	public static uint CanDoSegments = 128;
	public static uint Source = 256;
}
