/*
 * Builds a tool strip with open, zoom, fit-to-window, layer-selection, clear and two render-mode
 * controls. Most buttons report clicks through ItemClicked, passing their own name. The layer
 * combo box raises SelectedLayerChanged. Callers change button states by name through
 * SetItemChecked and SetItemEnabled, so those calls depend on the Name strings set here. The layer
 * list is stored in reverse of the array it is given, and reading it reverses it back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValvaRio.Imaging.Segmentation;
using ValvaRio.Resources;
using ValvaRio.VisualComponents;

namespace ValvaRio.CognitionMaster.VisualComponents {
	public sealed class ProgramToolBar : BoxedControl<ToolStripEx> {
		#region Resource identifiers

		private const string RenderObjectContours = "ProgramToolBar.RenderObjectContours";
		private const string RenderObjectsFilled = "ProgramToolBar.RenderObjectsFilled";
		private const string ObjectLayers = "ProgramToolBar.ObjectLayers";
		private const string FitToWindow = "ProgramToolBar.FitToWindow";
		private const string ZoomOut = "ProgramToolBar.ZoomOut";
		private const string ZoomIn = "ProgramToolBar.ZoomIn";
		private const string Clear = "ProgramToolBar.Clear";
		private const string Open = "ProgramToolBar.Open";

		#endregion

		#region Events

		/// <summary>
		/// Backing delegate for ItemClicked; it stays null until a handler is added, which each
		/// Raise method checks before invoking.
		/// </summary>
		private ItemClickedEventHandler itemClicked = null;
		private EventHandler selectedLayerChanged = null;

		public event ItemClickedEventHandler ItemClicked {
			add { this.itemClicked += value; }
			remove { this.itemClicked -= value; }
		}
		public event EventHandler SelectedLayerChanged {
			add { this.selectedLayerChanged += value; }
			remove { this.selectedLayerChanged -= value; }
		}

		/// <summary>
		/// Called from each button's click handler with that button's name; the Clear button never
		/// reaches here.
		/// </summary>
		private void RaiseItemClicked(string item) {
			if (this.itemClicked != null) {
				this.itemClicked(this, new ItemClickedEventArgs(item));
			}
		}
		private void RaiseSelectedLayerChanged() {
			if (this.selectedLayerChanged != null) {
				this.selectedLayerChanged(this, new EventArgs());
			}
		}
		#endregion

		#region Constructors

		public ProgramToolBar() : base(new ToolStripEx()) {
			// Configure control
			this.InnerControl.ImageScalingSize = GetImageScalingSize(new Size(32, 32));
			this.InnerControl.GripStyle = ToolStripGripStyle.Hidden;
			this.InnerControl.IgnoreScaleControl = true;
			this.InnerControl.AutoSize = false;

			// Create tool strip buttons: Open
			this.tsbOpen = new ToolStripButton();
			this.tsbOpen.Image = TangoIconSet.LoadIcon(TangoIcon.DocumentOpen);
			this.tsbOpen.ToolTipText = Internals.Strings[Open];
			this.tsbOpen.ImageAlign = ContentAlignment.MiddleCenter;
			this.tsbOpen.Margin = new Padding(0, 0, 0, 1);
			this.tsbOpen.Name = "Open";
			this.tsbOpen.AutoSize = false;
			// The string passed here equals the button's Name, so a handler can hand it straight
			// back to SetItemChecked or SetItemEnabled.
			this.tsbOpen.Click += delegate { this.RaiseItemClicked("Open"); };

			// Create tool strip buttons: Zoom out
			this.tsbZoomOut = new ToolStripButton();
			this.tsbZoomOut.ToolTipText = Internals.Strings[ZoomOut];
			this.tsbZoomOut.Image = TangoIconSet.LoadIcon(TangoIcon.ZoomOut);
			this.tsbZoomOut.ImageAlign = ContentAlignment.MiddleCenter;
			this.tsbZoomOut.Margin = new Padding(0, 0, 0, 1);
			this.tsbZoomOut.Name = "ZoomOut";
			this.tsbZoomOut.AutoSize = false;
			// The zoom and fit buttons start disabled; a caller enables them by name, e.g.
			// SetItemEnabled("ZoomOut", true).
			this.tsbZoomOut.Enabled = false;
			this.tsbZoomOut.Click += delegate { this.RaiseItemClicked("ZoomOut"); };

			// Create tool strip buttons: Zoom in
			this.tsbZoomIn = new ToolStripButton();
			this.tsbZoomIn.ToolTipText = Internals.Strings[ZoomIn];
			this.tsbZoomIn.Image = TangoIconSet.LoadIcon(TangoIcon.ZoomIn);
			this.tsbZoomIn.ImageAlign = ContentAlignment.MiddleCenter;
			this.tsbZoomIn.Margin = new Padding(0, 0, 0, 1);
			this.tsbZoomIn.AutoSize = false;
			this.tsbZoomIn.Enabled = false;
			this.tsbZoomIn.Name = "ZoomIn";
			this.tsbZoomIn.Click += delegate { this.RaiseItemClicked("ZoomIn"); };

			// Create tool strip buttons: Fit to window
			this.tsbFitToWindow = new ToolStripButton();
			this.tsbFitToWindow.ToolTipText = Internals.Strings[FitToWindow];
			this.tsbFitToWindow.Image = TangoIconSet.LoadIcon(TangoIcon.ZoomFitBest);
			this.tsbFitToWindow.ImageAlign = ContentAlignment.MiddleCenter;
			this.tsbFitToWindow.Margin = new Padding(0, 0, 0, 1);
			this.tsbFitToWindow.Name = "FitToWindow";
			this.tsbFitToWindow.AutoSize = false;
			this.tsbFitToWindow.Enabled = false;
			this.tsbFitToWindow.Click += delegate { this.RaiseItemClicked("FitToWindow"); };

			// Create combobox: Layers
			this.tscbLayers = new ToolStripComboBox();
			this.tscbLayers.ToolTipText = Internals.Strings[ObjectLayers];
			// The width scales with OptimalScalingFactor and the cast truncates it: a factor of
			// 1.5 gives 750 and a factor of 1.25 gives 625.
			this.tscbLayers.Width = (int) (500f * OptimalScalingFactor);
			this.tscbLayers.DropDownStyle = ComboBoxStyle.DropDownList;
			this.tscbLayers.Font = this.InnerControl.Font;
			this.tscbLayers.AutoSize = false;
			this.tscbLayers.Enabled = false;
			this.tscbLayers.Name = "Layers";
			// This handler fires both for the user's choices and for the SelectedIndex assignment
			// in SetLayers.
			this.tscbLayers.SelectedIndexChanged += delegate { this.RaiseSelectedLayerChanged(); };

			// Create tool strip buttons: Clear
			this.tsbClear = new ToolStripButton();
			this.tsbClear.ToolTipText = Internals.Strings[Clear];
			this.tsbClear.Image = TangoIconSet.LoadIcon(TangoIcon.EditClear);
			this.tsbClear.ImageAlign = ContentAlignment.MiddleCenter;
			this.tsbClear.Margin = new Padding(0, 0, 0, 1);
			// Clear has no Name, so lookups by name do not find it; SetLayers keeps its enabled
			// state equal to the combo box's.
			this.tsbClear.AutoSize = false;
			this.tsbClear.Enabled = false;
			// Clicking Clear empties the layer list through SetLayers instead of raising
			// ItemClicked.
			this.tsbClear.Click += delegate { this.SetLayers(null); };

			// Create tool strip buttons: Render object contours
			this.tsbRenderObjectContours = new ToolStripButton();
			this.tsbRenderObjectContours.ToolTipText = Internals.Strings[RenderObjectContours];
			this.tsbRenderObjectContours.Image = ValvaRioIconSet.LoadIcon(ValvaRioIcon.ObjectBoundaries_);
			this.tsbRenderObjectContours.ImageAlign = ContentAlignment.MiddleCenter;
			this.tsbRenderObjectContours.Margin = new Padding(0, 0, 0, 1);
			this.tsbRenderObjectContours.Name = "RenderObjectContours";
			this.tsbRenderObjectContours.AutoSize = false;
			// This button starts checked and the filled button starts unchecked. CheckOnClick is
			// left false, so clicks never toggle these marks; only SetItemChecked changes them.
			this.tsbRenderObjectContours.Checked = true;
			this.tsbRenderObjectContours.Click += delegate { this.RaiseItemClicked("RenderObjectContours"); };

			// Create tool strip buttons: Render objects filled
			this.tsbRenderObjectsFilled = new ToolStripButton();
			this.tsbRenderObjectsFilled.Image = ValvaRioIconSet.LoadIcon(ValvaRioIcon.ObjectAreas_);
			this.tsbRenderObjectsFilled.ToolTipText = Internals.Strings[RenderObjectsFilled];
			this.tsbRenderObjectsFilled.ImageAlign = ContentAlignment.MiddleCenter;
			this.tsbRenderObjectsFilled.Margin = new Padding(0, 0, 0, 1);
			this.tsbRenderObjectsFilled.Name = "RenderObjectsFilled";
			this.tsbRenderObjectsFilled.AutoSize = false;
			this.tsbRenderObjectsFilled.Click += delegate { this.RaiseItemClicked("RenderObjectsFilled"); };

			// Add tool strip items
			this.InnerControl.Items.Add(this.tsbOpen);
			this.InnerControl.Items.Add(new ToolStripSeparator());
			this.InnerControl.Items.Add(this.tsbZoomOut);
			this.InnerControl.Items.Add(this.tsbZoomIn);
			this.InnerControl.Items.Add(new ToolStripSeparator());
			this.InnerControl.Items.Add(this.tsbFitToWindow);
			this.InnerControl.Items.Add(new ToolStripSeparator());
			this.InnerControl.Items.Add(this.tscbLayers);
			this.InnerControl.Items.Add(this.tsbClear);
			this.InnerControl.Items.Add(new ToolStripSeparator());
			this.InnerControl.Items.Add(this.tsbRenderObjectContours);
			this.InnerControl.Items.Add(this.tsbRenderObjectsFilled);

			// Configure control
			this.InnerControl.Height = (int) (39f * OptimalScalingFactor);
		}
		#endregion

		#region Public methods

		public void SetItemChecked(string item, bool check) {
			// Only ToolStripButton matches are changed; a name that matches the combo box, or
			// matches nothing, has no effect.
			ToolStripItem[] itemList = this.InnerControl.FindItems(item);

			for (int i = 0; i < itemList.Length; i++) {
				if (itemList[i] is ToolStripButton) {
					(itemList[i] as ToolStripButton).Checked = check;
				}
			}
		}
		public void SetItemEnabled(string item, bool enable) {
			// Unlike SetItemChecked, this changes any item type, so "Layers" enables or disables
			// the combo box.
			foreach (ToolStripItem toolStripItem in this.InnerControl.FindItems(item)) {
				toolStripItem.Enabled = enable;
			}
		}
		/// <summary>
		/// Makes every button square, with a side one pixel less than the strip's client height: a
		/// height of 39 gives 38 × 38. The combo box and the separators keep their size.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);

			for (int i = 0; i < this.InnerControl.Items.Count; i++) {
				if (this.InnerControl.Items[i] is ToolStripButton) {
					this.InnerControl.Items[i].Height = this.InnerControl.ClientSize.Height - 1;
					this.InnerControl.Items[i].Width = this.InnerControl.ClientSize.Height - 1;
				}
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Items are held last-first, so the copied array is reversed to return the order SetLayers
		/// received. An empty list yields an empty array, not null.
		/// </summary>
		private ObjectLayer[] GetLayers() {
			ObjectLayer[] layers = new ObjectLayer[this.tscbLayers.Items.Count];

			for (int i = 0; i < this.tscbLayers.Items.Count; i++) {
				layers[i] = this.tscbLayers.Items[i] as ObjectLayer;
			}

			Array.Reverse(layers);

			return layers;
		}
		/// <summary>
		/// Inserting each layer at index 0 reverses the input: [A, B, C] is shown as C, B, A, and
		/// selecting index 0 picks C, the array's last element.
		/// </summary>
		private void SetLayers(ObjectLayer[] layers) {
			this.tscbLayers.Items.Clear();

			if (layers != null && layers.Length > 0) {
				for (int i = 0; i < layers.Length; i++) {
					this.tscbLayers.Items.Insert(0, layers[i]);
				}

				// This moves the selection from the cleared list's index, which triggers
				// SelectedIndexChanged and so raises SelectedLayerChanged.
				this.tscbLayers.SelectedIndex = 0;
				this.tscbLayers.Enabled = true;
			} else {
				this.tscbLayers.Enabled = false;
				// The event is raised explicitly here so listeners learn that SelectedLayer is now
				// null even when no index change is reported.
				this.RaiseSelectedLayerChanged();
			}

			this.tsbClear.Enabled = this.tscbLayers.Enabled;
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Setting null or an empty array empties and disables the list; reading the property
		/// afterwards returns an empty array.
		/// </summary>
		public ObjectLayer[] Layers {
			get { return this.GetLayers(); }
			set { this.SetLayers(value); }
		}
		public ObjectLayer SelectedLayer {
			// Returns null when no item is selected, as when the list is empty.
			get { return this.tscbLayers.SelectedItem as ObjectLayer; }
		}
		#endregion

		#region Private variables

		/// <summary>
		/// Each of these is created once in the constructor and kept for the control's lifetime.
		/// </summary>
		private ToolStripButton tsbRenderObjectContours = null;
		private ToolStripButton tsbRenderObjectsFilled = null;
		private ToolStripButton tsbFitToWindow = null;
		private ToolStripComboBox tscbLayers = null;
		private ToolStripButton tsbZoomOut = null;
		private ToolStripButton tsbZoomIn = null;
		private ToolStripButton tsbClear = null;
		private ToolStripButton tsbOpen = null;
		#endregion
	}
}
