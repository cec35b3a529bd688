/*
 * A Windows Forms progress bar that fills the left part of its client area with a vertical
 * gradient and writes a rounded percentage across the middle. Setting ProgressValue or
 * FillPosition stores the previous value and calls Optimized_Invalidate. That method reruns
 * Calculations and invalidates only the strip between the old and new fill edge plus any text
 * areas that changed. OnPaint repeats Calculations, draws the bar, and saves the "old" fields that
 * the next partial invalidation compares against. OnResize must run before anything is drawn,
 * because drawWidth and drawHeight stay zero until then.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
	/// <summary>
	/// A progress-bar control with a gradient fill and a percentage text
	/// </summary>
	
	[Description("DeviceProgress Component")]
	public class DeviceProgress : UserControl
	{
		#region Constants and Fields
		/// <summary>
		/// Inset in pixels between the control edge and the drawing area, applied on every side.
		/// </summary>
		private const int xMargin = 2;
		private const int yMargin = 2;

		private System.ComponentModel.IContainer components;

		//used to hold the paint-information and progress-percentage for the optimized Invalidate()-Function
		SizeF		sizeCenterText	= new SizeF();
		SizeF		sizeLeftText	= new SizeF();
		SizeF		sizeRightText	= new SizeF();
		SizeF		sizeOldCenterText = new SizeF();
		SizeF		sizeOldLeftText	= new SizeF();
		SizeF		sizeOldRightText= new SizeF();
		/// <summary>
		/// Set only in OnResize. While zero, Calculations gives a fillPosition of 0 and no fill is
		/// drawn.
		/// </summary>
		int			drawWidth		= 0;
		int			drawHeight		= 0;
		/// <summary>
		/// Holds the value before the latest change, so Optimized_Invalidate can skip work when
		/// nothing moved.
		/// </summary>
		float		oldValue		= -1;
		float		oldFillPosition	= 0;
		float		fPercent		= -1;
		float		fOldPercent		= -1;
		string		strCenterText	= "";
		string		strLeftText		= "";
		string		strRightText	= "";
		string		strOldCenterText= "";
		string		strOldLeftText	= "";
		string		strOldRightText	= "";
		/// <summary>
		/// Vertical text position, recomputed in Calculations to center the measured text height in
		/// the control.
		/// </summary>
		float		fTextTop		= xMargin;
		float		fOldTextTop		= xMargin;

		//used for progress-bar drawing
		Blend				blend				= null;
		/// <summary>
		/// Replaced on each paint by a vertical brush sized to the filled rectangle; only its Blend
		/// carries over from PrepareGradient.
		/// </summary>
		LinearGradientBrush	sliderGradientBrush	= null;

		/// <summary>
		/// Kept between progressMinimum and progressMaximum by the ProgressValue setter.
		/// </summary>
		float		progressValue		= 0;
		int			fillPosition		= 0;
		int			progressMinimum		= 0;
		int			progressMaximum		= 100;
		Color		gradientFirstColor	= Color.Blue;
		Color		gradientSecondColor	= Color.LightBlue;
		/// <summary>
		/// Passed to Math.Round, so with 1 a fraction of 0.256 shows as 25.6.
		/// </summary>
		int			decimals			= 0;
		string		valueText			= "%";
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceProgress"/>
		/// </summary>
		public DeviceProgress()
		{
			InitializeComponent();
			InitializeControl();
		}
		#endregion

		#region Dispose-method
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(100, 25);
			this.Name = "DeviceProgress";
		}
		#endregion

		/// <summary>
		/// Derives the fill width and the center text from the current value. For example, with min
		/// 0, max 100, value 25 and drawWidth 96, fPercent is 0.25, fillPosition is 24 and the text
		/// is "25%". The text is measured with the given Graphics so it can be centered.
		/// </summary>
		private void		Calculations(Graphics g)
		{
			fPercent = (float)(progressValue - progressMinimum) / (progressMaximum - progressMinimum);
			fillPosition = (int)(fPercent * drawWidth);
			
			strCenterText = (Math.Round(fPercent*100,decimals)).ToString() + valueText;
			sizeCenterText = g.MeasureString(strCenterText, this.Font);
			fTextTop = (this.Height - sizeCenterText.Height) / 2;
		}

		private void InitializeControl()
		{
			//used to draw the linear gradient-brush for the progress-bar
			PrepareGradient();

			// UserPaint, AllPaintingInWmPaint and DoubleBuffer route all drawing through OnPaint
			// into a buffer to avoid flicker. SupportsTransparentBackColor permits the Transparent
			// BackColor that OnPaint checks.
			SetStyle(ControlStyles.UserPaint | 
				ControlStyles.SupportsTransparentBackColor | 
				ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.DoubleBuffer, true);
		}

		private void Optimized_Invalidate()
		{
			// Equal values mean the fill and text cannot differ, so no region needs repainting.
			if (oldValue == progressValue) return;

			// MeasureString needs a Graphics outside a paint event, so one is created here and
			// disposed right after the calculation.
			Graphics g = this.CreateGraphics();
			Calculations(g);
			g.Dispose();
			// Covers only the band between the old and new fill edge. For example, with old 24 and
			// new 48 this is x 26, width 24. oldFillPosition is updated only in OnPaint, so the
			// band spans everything since the last paint.
			Rectangle rect = new Rectangle(xMargin + (int)Math.Min(oldFillPosition, fillPosition), xMargin, (int)Math.Abs(fillPosition - oldFillPosition), drawHeight);
			this.Invalidate(rect);
			if (strOldLeftText != strLeftText)
			{
				if (strOldLeftText != "") this.Invalidate(new Rectangle(xMargin, (int)fOldTextTop, (int)sizeOldLeftText.Width, (int)sizeOldLeftText.Height));
				if (strLeftText != "") this.Invalidate(new Rectangle(xMargin, (int)fTextTop, (int)sizeLeftText.Width, (int)sizeLeftText.Height));
			}
			if (strOldCenterText != strCenterText)
			{
				// Both the old and the new text rectangles are invalidated so the previous string
				// is erased and the new one drawn, even when their widths differ.
				if (strOldCenterText != "") this.Invalidate(new Rectangle(xMargin + (int)((drawWidth - sizeOldCenterText.Width) / 2), (int)fOldTextTop, (int)sizeOldCenterText.Width, (int)sizeOldCenterText.Height));
				if (strCenterText != "") this.Invalidate(new Rectangle(xMargin + (int)((drawWidth - sizeCenterText.Width) / 2), (int)fTextTop, (int)sizeCenterText.Width, (int)sizeCenterText.Height));
			}
			if (strOldRightText != strRightText)
			{
				if (strOldRightText != "") this.Invalidate(new Rectangle(this.Width - xMargin - (int)sizeOldRightText.Width, (int)fOldTextTop, (int)sizeOldRightText.Width, (int)sizeOldRightText.Height));
				if (strRightText != "") this.Invalidate(new Rectangle(this.Width - xMargin - (int)sizeRightText.Width, (int)fTextTop, (int)sizeRightText.Width, (int)sizeRightText.Height));
			}
		}

		private void PrepareGradient()
		{
			// Factors give the share of the second color: 0.3 at the start, full at 60 percent of
			// the span, then back to 0.5 at the end.
			blend = new Blend(3);
			blend.Factors = new float[] {0.3F, 1.0F, 0.5F};
			blend.Positions = new float[] {0.0F, 0.6F, 1.0F};

			// Must run before the first paint, because OnPaint reuses the blend created here.
			sliderGradientBrush = new LinearGradientBrush(new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height),
										GradientFirstColor,
										GradientSecondColor,
										LinearGradientMode.Horizontal);
			sliderGradientBrush.Blend = blend;
		}
		/// <summary>
		/// Returns/sets a number that specifies the value of the PlayProgress control.
		/// </summary>
		[Description("Returns/sets a number that specifies the value of the PlayProgress control."),
		Category("PlayProgress"),
		DefaultValue(0)]
		public float ProgressValue
		{
			get{ return this.progressValue; }
			set
			{
				float _value = value;
				// Out-of-range input is clamped, not rejected, so 150 with a maximum of 100
				// becomes 100.
				if(_value < this.progressMinimum)
					_value = progressMinimum;
				else if(_value > this.progressMaximum)
					_value = progressMaximum;
				if(_value != this.progressValue)
				{
					this.oldValue = this.progressValue;
					this.progressValue = _value;
					Optimized_Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns the position of the PlayProgress control.
		/// </summary>
		[Description("Returns the position of the PlayProgress control."),
		Category("PlayProgress")]
		public int FillPosition
		{
			get{ return this.fillPosition; }
			set
			{
				int _value = value;
				// Takes a pixel x coordinate and clamps it to the inner area of the control.
				if(_value < xMargin)
					_value = xMargin;
				else if(_value > this.Width - xMargin)
					_value = this.Width - xMargin;
				if(_value != this.fillPosition)
				{
					this.oldValue = this.progressValue;
					// Maps the pixel back to a value and truncates it to an integer. With Width
					// 100, drawWidth 96 and x 50, (48 / 96) × 100 gives 50.
					this.progressValue = (int)(this.progressMinimum + (float)(_value - xMargin) / (float)this.drawWidth * (this.progressMaximum - this.progressMinimum));
					Optimized_Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns or sets the PlayProgress control's minimum value.
		/// </summary>
		[Description("Returns or sets the PlayProgress control's minimum value."),
		Category("PlayProgress"),
		DefaultValue(0)]
		public int ProgressMinimum
		{
			get{ return this.progressMinimum; }
			set
			{
				if (value != this.progressMinimum)
				{
					this.progressMinimum = value;
					// Pushes the maximum up so that minimum never exceeds maximum.
					if (this.progressMinimum > this.progressMaximum) this.progressMaximum = this.progressMinimum;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns or sets the PlayProgress control's maximum value.
		/// </summary>
		[Description("Returns or sets the PlayProgress control's maximum value."),
		Category("PlayProgress"),
		DefaultValue(100)]
		public int ProgressMaximum
		{
			get{ return this.progressMaximum; }
			set
			{
				int _value = value;
				if(_value != this.progressMaximum)
				{
					this.progressMaximum = _value;
					// Pulls the minimum down so that minimum never exceeds maximum.
					if (this.progressMaximum < this.progressMinimum) this.progressMinimum = this.progressMaximum;
					this.Invalidate();
				}
			}
		}

		[Description("Returns/sets the first Gradient-Color.")]
		[DefaultValue(typeof(System.Drawing.Color), "Blue")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Category("Appearance")]
		public Color GradientFirstColor
		{
			get{ return this.gradientFirstColor; }
			set
			{
				this.gradientFirstColor = value;
				// Rebuilds the brush from both color properties, so each color setter affects the
				// whole gradient.
				PrepareGradient();
				this.Invalidate();
			}
		}

		[Description("Returns/sets the second Gradient-Color.")]
		[DefaultValue(typeof(System.Drawing.Color), "LightBlue")]
		[Category("Appearance")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public Color GradientSecondColor
		{
			get{ return this.gradientSecondColor; }
			set
			{
				this.gradientSecondColor = value;
				PrepareGradient();
				this.Invalidate();
			}
		}

		[Description("Returns/sets number of decimals for value.")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Category("Appearance")]
		public int Decimals
		{
			get{ return this.decimals; }
			// Does not invalidate, so a new decimals count shows only at the next paint.
			set{ this.decimals = value; }
		}

		[Description("Returns/sets text to paint behind value.")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Category("Appearance")]
		public string ValueText
		{
			get{ return this.valueText; }
			// Like Decimals, the new suffix appears only at the next repaint.
			set{ this.valueText = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Prepare to paint
			SolidBrush _textBrush = new SolidBrush(this.ForeColor);
			// Recomputes from the paint Graphics, because a full Invalidate, for example from a
			// resize or a limit change, does not pass through Optimized_Invalidate.
			Calculations(e.Graphics);

			// Draw border
			if (this.BorderStyle == BorderStyle.Fixed3D)
				ControlPaint.DrawBorder3D(e.Graphics, 0, 0, this.Width, this.Height, Border3DStyle.Sunken);
			else if (this.BorderStyle == BorderStyle.FixedSingle)
				ControlPaint.DrawBorder(e.Graphics, new Rectangle(0, 0, this.Width, this.Height), this.Enabled ? Color.Black : Color.Gray, ButtonBorderStyle.Solid);

			// If we're not enabled, we are done
			if (!this.Enabled) return;

			// Draw progress
			if(fillPosition > 0)
			{
				// Sized to the filled rectangle so the vertical gradient spans exactly the bar
				// height.
				sliderGradientBrush = new LinearGradientBrush(new Rectangle(xMargin, xMargin, fillPosition, drawHeight),
					GradientFirstColor,
					GradientSecondColor,
					LinearGradientMode.Vertical);
				sliderGradientBrush.Blend = blend;
				
				e.Graphics.FillRectangle(sliderGradientBrush, xMargin, xMargin, fillPosition, drawHeight);
			}

			// Draw text
			RectangleF _rect = new RectangleF();
			_rect.X = xMargin;
			_rect.Width = fillPosition;
			_rect.Y = xMargin;
			_rect.Height = this.Height;
			// The first pass clips to the filled part. There the text uses BackColor for contrast
			// against the gradient, or ForeColor when BackColor is Transparent.
			e.Graphics.SetClip(_rect);

			if (this.BackColor == Color.Transparent)
				_textBrush.Color = this.ForeColor;
			else
				_textBrush.Color = this.BackColor;
			
			// Draw left text
			if (strLeftText != "")
				e.Graphics.DrawString(strLeftText, this.Font, _textBrush, xMargin, fTextTop);
			
			// Draw center text
			int _xCenter = 0; //need to save it for drawing center-text for the 2nd time
			if (strCenterText != "")
			{
				// Saved so the second pass draws the center text at the same x. It stays 0 only
				// when the center text is empty, and then it is never used.
				_xCenter = xMargin + (int)((drawWidth - sizeCenterText.Width) / 2);
				e.Graphics.DrawString(strCenterText, this.Font, _textBrush, _xCenter, fTextTop);
			}

			// Draw right text
			if (strRightText != "")
				e.Graphics.DrawString(strRightText, this.Font, _textBrush, this.Width - xMargin - sizeRightText.Width, fTextTop);

			// The second pass clips to the area right of the fill and uses ForeColor. A string
			// crossing the fill edge is therefore split into two colors.
			_rect.X = xMargin + _rect.Width;
			_rect.Width = drawWidth - _rect.X;
			e.Graphics.SetClip(_rect);
			_textBrush.Color = this.ForeColor;
			
			// Draw left text
			if (strLeftText != "")
				e.Graphics.DrawString(strLeftText, this.Font, _textBrush, 2, fTextTop);
			
			// Draw center text
			if (strCenterText != "")
				e.Graphics.DrawString(strCenterText, this.Font, _textBrush, _xCenter, fTextTop);

			// Draw right text
			if (strRightText != "")
				e.Graphics.DrawString(strRightText, this.Font, _textBrush, this.Width - xMargin - sizeRightText.Width, fTextTop);

			// Save to old values
			this.oldFillPosition = this.fillPosition;
			// These copies feed the next Optimized_Invalidate call. They are skipped when the
			// control is disabled, because the method returns early.
			this.fOldPercent = this.fPercent;
			this.strOldLeftText = this.strLeftText;
			this.strOldCenterText = this.strCenterText;
			this.strOldRightText = this.strRightText;
			this.sizeOldLeftText = this.sizeLeftText;
			this.sizeOldCenterText = this.sizeCenterText;
			this.sizeOldRightText = this.sizeRightText;
			this.fOldTextTop = this.fTextTop;
		}

		protected override void OnResize(EventArgs e)
		{
			// The drawing area is the client size minus the margin on both sides. For example, a
			// 100 × 25 control gives 96 × 21.
			this.drawWidth = this.Width - xMargin - xMargin;
			this.drawHeight = this.Height - yMargin - yMargin;
			// Resizing changes fill width and text position everywhere, so the whole control is
			// repainted.
			this.Invalidate();
			base.OnResize(e);
		}
	}
}
