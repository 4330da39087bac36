using System;
using ValvaRio.VisualComponents;
using System.Windows.Forms;
using System.Drawing;

namespace ValvaRio.CognitionMaster.VisualComponents
{
	/// <summary>
	/// Provides a status bar for Cognition Master.
	/// </summary>
	public sealed class ProgramStatusBar : BoxedControl<StatusStripEx>
	{
		/// <summary>
		/// Mouse position and image size keep fixed widths; the URL label takes the remaining space
		/// up to the size grip.
		/// </summary>
		private ToolStripLabel tslMousePosition;
		private ToolStripLabel tslImageSize;
		private ToolStripLabel tslUrl;

		/// <summary>
		/// Gets or sets the text of the mouse position label.
		/// </summary>
		public string MousePosition
		{
			get
			{
				return this.tslMousePosition.Text;
			}
			set
			{
				this.tslMousePosition.Text = value;
			}
		}
		/// <summary>
		/// Gets or sets the text of the image size label.
		/// </summary>
		public string ImageSize
		{
			get
			{
				return this.tslImageSize.Text;
			}
			set
			{
				this.tslImageSize.Text = value;
			}
		}
		/// <summary>
		/// Gets or sets the text of the image filename label.
		/// </summary>
		public string Url
		{
			get
			{
				return this.tslUrl.Text;
			}
			set
			{
				this.tslUrl.Text = value;
			}
		}

		/// <summary>
		/// Creates a new instance of <see cref="ValvaRio.CognitionMaster.VisualComponents.ProgramStatusBar"/>.
		/// </summary>
		public ProgramStatusBar() : base(new StatusStripEx())
		{
			this.tslMousePosition = new ToolStripLabel();
			// Fixed widths are multiplied by OptimalScalingFactor so they grow with the display
			// scale; with a factor of 1.5, 120 becomes 180.
			this.tslMousePosition.Width = (int)(120 * OptimalScalingFactor);
			this.tslMousePosition.Margin = new Padding(0);
			// AutoSize is off so the labels keep the widths set here rather than resizing to their
			// text.
			this.tslMousePosition.AutoSize = false;
			this.tslImageSize = new ToolStripLabel();
			this.tslImageSize.Width = (int)(120 * OptimalScalingFactor);
			this.tslImageSize.Margin = new Padding(0);
			this.tslImageSize.AutoSize = false;
			this.tslUrl = new ToolStripLabel();
			this.tslUrl.Margin = new Padding((int)(5 * OptimalScalingFactor), 0, 0, 0);
			this.tslUrl.TextAlign = ContentAlignment.MiddleLeft;
			this.tslUrl.AutoSize = false;

			this.InnerControl.Height = (int)(25 * OptimalScalingFactor);
			// With scaling switched off on the strip, the dimensions here are already scaled by
			// OptimalScalingFactor.
			this.InnerControl.IgnoreScaleControl = true;
			this.InnerControl.AutoSize = false;
			this.InnerControl.Layout += this.OnInternalLayout;

			this.InnerControl.Items.Add(this.tslMousePosition);
			this.InnerControl.Items.Add(new ToolStripSeparator());
			this.InnerControl.Items.Add(this.tslImageSize);
			this.InnerControl.Items.Add(new ToolStripSeparator());
			this.InnerControl.Items.Add(this.tslUrl);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			this.tslMousePosition.Height = this.Height;
			this.tslImageSize.Height = this.Height;
			this.tslUrl.Height = this.Height;
			// The URL label stretches from its left edge to the size grip. This is recomputed on
			// every layout, since the position of the grip moves with the strip's width.
			this.tslUrl.Width = this.InnerControl.SizeGripBounds.X - this.tslUrl.Bounds.X;
		}

		private void OnInternalLayout(object sender, EventArgs e)
		{
			// Layout can run without a size change, for example when the label texts change, so
			// the width is recomputed here as well.
			this.tslUrl.Width = this.InnerControl.SizeGripBounds.X - this.tslUrl.Bounds.X;
		}
	}
}
