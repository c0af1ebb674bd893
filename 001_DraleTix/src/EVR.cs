namespace DraleTix;

using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Windows.Forms;


// This is a wrapper for the Enhanced Video Renderer filter.
//
// This derives from DSFilter base class which defines a protected pointer to the
// DS filter.
//
public unsafe partial class EVR : DSFilter
{
	private IMFGetService *pIMFGetService;
	private IMFVideoMixerControl *pIMFVideoMixerControl;

	//*************************************************
	// Function name    : DraleTix.EVR.DisposeManaged
	// Description      : 
	// Return type      : void 
	//*************************************************
	private void DisposeManaged()
	{
		ReleaseUnmanaged();
	}

	//*************************************************
	// Function name    : DraleTix.EVR.Dispose
	// Description      : 
	// Return type      : virtual void 
	// Argument         : bool
	//*************************************************
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				DisposeManaged();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			try
			{
				ReleaseUnmanaged();
			}
			finally
			{
				base.Dispose(false);
			}
		}
		return;
	}
}
