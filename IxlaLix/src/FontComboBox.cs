using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Resources;



namespace IxlaLix
{
	/// <summary>
	/// FontComboBox a ComboBox for selecting Fonts that renders the 
	/// Font Name in the actual Font as well as having a TT symbol to the left.
	/// </summary>
	[ToolboxBitmap(typeof(FontComboBox), "FontComboBox.ico")]
	public class FontComboBox : System.Windows.Forms.ComboBox
	{
		////
		//// Data members
		////
		
		// Container for the TextBox
		private System.ComponentModel.IContainer components;

		//current and max widths (widest font name)
		private Font nfont;
		/// <summary>
		/// Widest measured item in pixels, including the symbol space; OnDropDown sizes the list
		/// from it.
		/// </summary>
		private int maxwid = 0;
		
		// TT symbol
		private Image ttimg;

		// solid brushes (for fill)
		private SolidBrush backBrush;
		private SolidBrush textBrush;
		private SolidBrush highlightBackBrush;
		private SolidBrush highlightTextBrush;

		System.Windows.Forms.ImageList imageList1;
		
		public FontComboBox(System.ComponentModel.IContainer container)
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			container.Add(this);

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			CommonInit();
		}
		//CTOR
		public FontComboBox() : base()
		{
			InitializeComponent();
			CommonInit();

		}
		private void CommonInit()
		{
			MaxDropDownItems = 20;
			IntegralHeight=false;
			Sorted = false;
			DropDownStyle=ComboBoxStyle.DropDownList;
			DrawMode=DrawMode.OwnerDrawVariable;
			backBrush = new SolidBrush(SystemColors.Window);
			textBrush = new SolidBrush(SystemColors.WindowText);
			highlightBackBrush = new SolidBrush(SystemColors.Highlight);
			highlightTextBrush = new SolidBrush(SystemColors.HighlightText);

			Populate();
		}

		protected override void Dispose( bool disposing )
		{
			if (backBrush != null)
				backBrush.Dispose();
			if (textBrush != null)
				textBrush.Dispose();
			if (highlightBackBrush != null)
				highlightBackBrush.Dispose();
			if (highlightTextBrush != null)
				highlightTextBrush.Dispose();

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

			ResourceManager res = new ResourceManager(typeof(FontComboBox));

			this.imageList1=new System.Windows.Forms.ImageList(this.components);
			this.imageList1.ImageSize=new System.Drawing.Size(16,16);
			this.imageList1.ImageStream=((System.Windows.Forms.ImageListStreamer)(res.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor=System.Drawing.Color.Transparent;
		}

		#endregion
		
		/// <summary>
		/// Populates combo box with the font names
		/// </summary>
		public void Populate()
		{
			Items.Clear();

			// uses only Fonts that have a regular style
			foreach (FontFamily ff in FontFamily.Families)
			{
				if (ff.IsStyleAvailable(FontStyle.Regular))
				{
					Items.Add(ff.Name);
				}
			}
			// The symbol bitmap is taken from the first image in imageList1, so the list must hold
			// at least one image.
			if (Items.Count > 0) SelectedIndex = 0;

			// sets TT image
			ttimg = new Bitmap(imageList1.Images[0]);
		}
		// figures out how tall and how wide 
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{		
		    // Height comes from the name measured in its own font at size 10, capped at 20 px.
		    // Width adds two symbol widths, for example 100 + 16*2 = 132.
		    if (e.Index >= 0) 
			{
				int wid = 0;
				String fname  = Items[e.Index].ToString();
				Graphics g = CreateGraphics();
				Font font = new Font(fname,10);
				SizeF stringSize = g.MeasureString(fname,font);
				font.Dispose();
				e.ItemHeight = (int) stringSize.Height;
				wid = (int) stringSize.Width + ttimg.Width*2;
				if (wid>maxwid) maxwid = wid;
				if (e.ItemHeight>20) e.ItemHeight =20;
				g.Dispose();
			}
            base.OnMeasureItem(e);
        }


		// Drawing stuff
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// e.index is -1 if we are measuring a  empty combobox 
			if (e.Index >= 0) 
			{
				// font name 
				String fname  = Items[e.Index].ToString();

				// font style to get nice look
				nfont = new Font(fname,10);

				Font xx = new Font("Arial",10);

				// drawing if not in dropdown
				if ((e.State & DrawItemState.Focus) == 0)
				{
					// fills
					e.Graphics.FillRectangle(backBrush, e.Bounds.X+ttimg.Width, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
					// text
					e.Graphics.DrawString(fname, nfont, textBrush, e.Bounds.X + ttimg.Width*2, e.Bounds.Y);
				}
				else
				{
					// drawing if got focus (and when in dropdown
					// fills
					e.Graphics.FillRectangle(highlightBackBrush, e.Bounds.X+ttimg.Width, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
					// text
					e.Graphics.DrawString(fname, nfont, highlightTextBrush, e.Bounds.X + ttimg.Width*2, e.Bounds.Y);		
			    }

				// ttf symbol drawn always
				e.Graphics.DrawImage(ttimg, new Point(e.Bounds.X, e.Bounds.Y));
				nfont.Dispose();
				xx.Dispose();
			
			}

			base.OnDrawItem (e);		
		}
	
		//sets the width of dropdown to widest drawn font name
		protected override void OnDropDown(EventArgs e)
		{		
			// 30 px is added to the widest item; maxwid only grows as items are measured.
			DropDownWidth = maxwid + 30;
			base.OnDropDown(e);
		}
	}

}
