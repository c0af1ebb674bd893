using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Globalization;

namespace IxlaLix
{
	/// <summary>
	/// Text box for decimal numbers; Value parses with '.' as the separator and no grouping,
	/// whatever the culture.
	/// </summary>
	[ToolboxBitmap(typeof(FloatTextBox), "FloatTextBox.ico")]
	public class FloatTextBox : TextBox
	{
		////
		// Declarations
		////
		
		// Container
		private System.ComponentModel.Container components;

		// Number format used to parse the value
		private NumberFormatInfo numberFormat;
		
		
		public FloatTextBox(System.ComponentModel.IContainer container)
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			container.Add(this);

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			numberFormat = new NumberFormatInfo();
			// A fixed format makes both "1.5" and "1,5" parse as 1.5, since Value first turns
			// commas into dots.
			numberFormat.CurrencyDecimalSeparator = numberFormat.NumberDecimalSeparator = ".";
			numberFormat.CurrencyGroupSeparator = numberFormat.NumberGroupSeparator = "";

		}
		//CTOR
		public FloatTextBox() : base()
		{
			InitializeComponent();
			numberFormat = new NumberFormatInfo();
			numberFormat.CurrencyDecimalSeparator = numberFormat.NumberDecimalSeparator = ".";
			numberFormat.CurrencyGroupSeparator = numberFormat.NumberGroupSeparator = "";

		}
		
		/// <summary>
		/// This IS the delegate for the InvalidUserEntry Event
		/// KeyPressEventArgs contains KeyPress event data.
		/// You get such an object when intercepting the InvalidUserEntry event
		/// </summary>
		public delegate void InvalidUserEntryEvent(object sender, System.Windows.Forms.KeyPressEventArgs e);
		public event InvalidUserEntryEvent InvalidUserEntry;			 

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		
		/// <summary>
		/// Lets through digits 0-9 (ASCII 48-57), backspace (8), '-', '.' and ','. Any other key is
		/// swallowed and InvalidUserEntry is raised with the same args.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{					
			//eat those digits
			int c = System.Convert.ToInt32(e.KeyChar);
			if ((c >= 48) && (c <= 57))
			{
				//its a number key ok
				e.Handled = false;
				return;
			}
			if ((c==8) || (e.KeyChar=='-') || (e.KeyChar=='.') || (e.KeyChar==','))
			{
				//its a back space, dash or separator
				e.Handled = false;
				return;
			}
			// not a valid ascii value for a float entry
			e.Handled = true;

			if (InvalidUserEntry != null)
				InvalidUserEntry(this, e);
		}

		public double Value
		{
			get
			{
				try
				{
					// Text that does not parse, an empty one included, reads as 0.
					return System.Convert.ToDouble(this.Text.Replace(',', '.'), this.numberFormat);
				}
				catch
				{
					return 0;
				}
			}
			set
			{
				try
				{
					this.Text = value.ToString();
				}
				catch{}
			}
		}
		public override string Text
		{
			get
			{
				return base.Text;
			}
			// A value that double.Parse rejects under the current culture is dropped and the old
			// text stays; null is still passed to the base.
			set
			{
				try
				{
					double x = double.Parse(value);
					base.Text = value;
				}
				catch
				{
					if (value == null)
					{
						base.Text = value;
					}
				}
			}
		}
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
		}
	}
}
