#region Using directives

using System;

#endregion

namespace IxlaLix
{
	/// <summary>
	/// Provides data for the ImageListPopup events.
	/// </summary>
	public class ImageListPopupEventArgs : EventArgs
	{
		/// <summary>
		/// Index of the chosen item.
		/// </summary>
		public int SelectedItem;

		public ImageListPopupEventArgs(int selectedItem)
		{
			SelectedItem = selectedItem;
		}
	}
}
