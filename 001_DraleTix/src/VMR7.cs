namespace DraleTix;

using System.Drawing.Imaging;


// This is a wrapper for the Video Mixing Renderer 7 filter.
//
// This derives from DSFilter base class which defines a protected pointer to the
// DS filter.
//
public unsafe partial class VMR7 : DSFilter
{
	private IQualProp *pIQualProp;
	private IVMRFilterConfig *pIVMRFilterConfig;
	private IVMRMixerControl *pIVMRMixerControl;

	//*************************************************
	// Function name    : DraleTix.VMR7.DisposeManaged
	// Description      : 
	// Return type      : void 
	//*************************************************
	private void DisposeManaged()
	{
		ReleaseUnmanaged();
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.Dispose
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

	//*************************************************
	// Function name    : DraleTix.VMR7.HasDeinterlaceCapabilities
	// Description      : 
	// Return type      : virtual bool 
	//*************************************************
	public override bool HasDeinterlaceCapabilities()
	{
		// The VMR7 wrapper always reports deinterlace support.
		bool result = true;
		return result;
	}
}
