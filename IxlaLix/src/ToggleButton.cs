using System;
using System.ComponentModel;
using System.Drawing;

namespace IxlaLix
{
	/// <summary>
	/// An image button with two logical states: a click flips <see cref="LogicalState"/> before
	/// the Click handlers run, and the button shows <see cref="AltImage"/> while the state is
	/// <c>true</c> and <see cref="Image"/> otherwise.
	/// </summary>
	public class ToggleButton : ImagButton
	{
		private Image image;
		private Image altImage;
		private bool logicalState = false;

		/// <summary>
		/// The image shown while <see cref="LogicalState"/> is <c>false</c>
		/// </summary>
		[Category("Appearance")]
		public new Image Image
		{
			get { return image; }
			set { image = value; ShowStateImage(); }
		}

		/// <summary>
		/// The image shown while <see cref="LogicalState"/> is <c>true</c>
		/// </summary>
		[Category("Appearance")]
		public Image AltImage
		{
			get { return altImage; }
			set { altImage = value; ShowStateImage(); }
		}

		[DefaultValue(false)]
		public bool LogicalState
		{
			get { return logicalState; }
			set { logicalState = value; ShowStateImage(); }
		}

		protected override void OnClick(EventArgs e)
		{
			LogicalState = !logicalState;
			base.OnClick(e);
		}

		private void ShowStateImage()
		{
			base.Image = logicalState ? altImage : image;
		}
	}
}
