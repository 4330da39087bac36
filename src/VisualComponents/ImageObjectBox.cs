namespace ValvaRio.CognitionMaster.VisualComponents
{
   using System;
   using System.Collections.Generic;
   using System.Drawing;
   using System.Windows.Forms;
   using ValvaRio.Collections;
   using ValvaRio.Globalization;
   using ValvaRio.Imaging.Classification;
   using ValvaRio.Imaging.Segmentation;
   using ValvaRio.Resources;
   using ValvaRio.VisualComponents;

   /// <summary>
   /// Specifies an <see cref="ImageBox"/> that can display an <see cref="ObjectLayer"/>.
   /// </summary>
   public class ImageObjectBox
      : ImageObjectBoxBase
   {
      #region Fields

      private const string Unclassified = "ImageObjectBox.Unclassified";

      private const string NoLayer = "ImageObjectBox.NoLayer";

      private ImageObjectCollection selectedObjects;

      private ImageObject mouseOverObject;

      private bool objectRenderingEnabled;

      private bool showObjectInformation;

      private Color highlightObjectColor;

      private ObjectLayer objectLayer;

      private bool multiSelectObjects;

      private bool selectObjects;

      private Bitmap image;

      private ObjectRenderer renderer;

      private TextPopup popup;

      private Bitmap buffer;

      #endregion

      #region Constructors

      /// <summary>
      /// Creates a new instance of the <see cref="ImageObjectBox"/> class.
      /// </summary>
      public ImageObjectBox()
      {
         // The popup keeps one icon for its whole life; Dispose releases it together with the
         // popup.
         this.popup = new TextPopup();
         this.popup.Image = TangoIconSet.LoadIcon(TangoIcon.Search32x32);
         // AutoClose is off, so the popup stays up until this control hides it on click, mouse
         // leave, mouse down or when the hovered object is dropped.
         this.popup.AutoClose = false;
         this.popup.MouseClick += (sender, e) =>
         {
            this.popup.Hide();
         };
         this.popup.MouseLeave += (sender, e) =>
         {
            this.popup.Hide();
         };
         this.renderer = new ObjectRenderer();
         // Starts as an empty collection rather than null, so Count and indexing work before
         // anything is selected.
         this.selectedObjects = new ImageObjectCollection(new ImageObject[0]);
         this.highlightObjectColor = Color.Yellow;
         this.objectRenderingEnabled = true;
         this.showObjectInformation = true;
         this.multiSelectObjects = false;
         this.mouseOverObject = null;
         this.selectObjects = true;
         this.objectLayer = null;
         this.image = null;
         // Any pan or zoom moves the image under the cursor, so the hovered object and its popup
         // no longer match the pointer and are dropped.
         this.Navigation.Changed += (sender, e) =>
         {
            this.DropObject();
         };
      }

      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets the default color used when rendering an object.
      /// </summary>
      /// <value>
      /// The default color used when rendering an object.
      /// </value>
      public virtual Color DefaultObjectColor
      {
         // Colour, contour width and fill mode live in the renderer; each setter rebuilds the
         // buffer so the change shows at once.
         get { return this.renderer.DefaultColor; }

         set { this.SetDefaultObjectColor(value); }
      }

      /// <summary>
      /// Gets or sets the color used when highlighting a selected object.
      /// </summary>
      /// <value>
      /// The color used when highlighting a selected object.
      /// </value>
      public virtual Color HighlightObjectColor
      {
         get { return this.highlightObjectColor; }

         // No redraw happens here; a new highlight colour appears only on the next buffer rebuild.
         set { this.highlightObjectColor = value; }
      }

      /// <inheritdoc/>
      public override Bitmap Image
      {
         // Returns the plain image as set; the base Image holds the composed buffer with objects
         // drawn on top.
         get { return this.image; }

         set { this.SetImage(value); }
      }

      /// <summary>
      /// Gets or sets a value indicating whether multi-selection of objects is enabled.
      /// </summary>
      /// <value>
      /// <see langword="true"/> if multi-selection of objects is enabled; otherwise, <see langword="false"/>.
      /// </value>
      public virtual bool MultiSelectObjects
      {
         get { return this.multiSelectObjects; }

         set { this.multiSelectObjects = value; }
      }

      /// <summary>
      /// Gets or sets the width of the contour of the object rendering.
      /// </summary>
      /// <value>
      /// The width of the contour of the object rendering.
      /// </value>
      public virtual int ObjectContourWidth
      {
         get { return this.renderer.ContourWidth; }

         set { this.SetObjectContourWidth(value); }
      }

      /// <summary>
      /// Gets or sets the current <see cref="ObjectLayer"/>.
      /// </summary>
      /// <value>
      /// The current <see cref="ObjectLayer"/>.
      /// </value>
      public virtual ObjectLayer ObjectLayer
      {
         get { return this.objectLayer; }

         set { this.SetObjectLayer(value); }
      }

      /// <summary>
      /// Gets or sets a value indicating whether object rendering is enabled.
      /// </summary>
      /// <value>
      /// <see langword="true"/> if object rendering is enabled; otherwise, <see langword="false"/>.
      /// </value>
      public virtual bool ObjectRenderingEnabled
      {
         get { return this.objectRenderingEnabled; }

         set { this.SetObjectRenderingEnabled(value); }
      }

      /// <summary>
      /// Gets or sets a value indicating whether objects are rendered as filled or as contour.
      /// </summary>
      /// <value>
      /// <see langword="true"/> if objects are rendered as filled; otherwise, <see langword="false"/>.
      /// </value>
      public virtual bool RenderObjectsFilled
      {
         get { return this.renderer.RenderFilled; }

         set { this.SetRenderObjectsFilled(value); }
      }

      /// <summary>
      /// Gets or sets a value indicating whether selection of objects is enabled.
      /// </summary>
      /// <value>
      /// <see langword="true"/> if selection of objects is enabled; otherwise, <see langword="false"/>.
      /// </value>
      public virtual bool SelectObjects
      {
         get { return this.selectObjects; }

         set { this.selectObjects = value; }
      }

      /// <summary>
      /// Gets or sets a value indicating whether to display object information on mouse over.
      /// </summary>
      /// <value>
      /// <see langword="true"/> if object information is displayed on mouse over; otherwise, <see langword="false"/>.
      /// </value>
      public virtual bool ShowObjectInformation
      {
         get { return this.showObjectInformation; }

         set { this.showObjectInformation = value; }
      }

      /// <summary>
      /// Gets the bitmap that was last rendered.
      /// </summary>
      /// <value>
      /// The bitmap that was last rendered.
      /// </value>
      public Bitmap Buffer
      {
         // Replaced and disposed on every rebuild, so a caller must not keep this reference across
         // a refresh.
         get { return this.buffer; }
      }

      /// <summary>
      /// Gets the image object the mouse is currently over.
      /// </summary>
      /// <value>
      /// The image object the mouse is currently over.
      /// </value>
      public virtual ImageObject MouseOverObject
      {
         get { return this.mouseOverObject; }
      }

      /// <summary>
      /// Gets the currently selected objects.
      /// </summary>
      /// <value>
      /// The currently selected objects.
      /// </value>
      public virtual ImageObjectCollection SelectedObjects
      {
         // The collection is replaced, not edited, on each change, so a reference held by a caller
         // keeps the old selection.
         get { return this.selectedObjects; }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Changes the rendering settings of the current <see cref="ObjectLayer"/>.
      /// </summary>
      /// <param name="objectRenderingEnabled">
      /// A value indicating whether object rendering is enabled.
      /// </param>
      /// <param name="renderObjectsFilled">
      /// A value indicating whether objects are rendered as filled or as contour.
      /// </param>
      public virtual void ChangeObjectRendering(bool objectRenderingEnabled, bool renderObjectsFilled)
      {
         // Sets both values before one rebuild, so changing the two together redraws only once.
         this.objectRenderingEnabled = objectRenderingEnabled;

         this.renderer.RenderFilled = renderObjectsFilled;

         if (!objectRenderingEnabled)
         {
            this.DropObject();
         }

         this.RefreshBuffer(true);
      }

      /// <summary>
      /// Clears the object selection.
      /// </summary>
      public virtual void ClearSelection()
      {
         // Returning early avoids raising SelectedObjectsChanged and redrawing when nothing was
         // selected.
         if (this.selectedObjects.Count == 0)
         {
            return;
         }

         this.SetSelectedObjects(new ImageObject[0]);
      }

      /// <inheritdoc/>
      public override void Dispose()
      {
         if (this.IsDisposed)
         {
            return;
         }

         // The base is disposed first; the buffer and popup are released only after the control no
         // longer shows them.
         base.Dispose();

         if (this.buffer != null)
         {
            this.buffer.Dispose();
         }

         this.popup.Image.Dispose();
         this.popup.Dispose();
      }

      /// <summary>
      /// Gets the image object at a given location.
      /// </summary>
      /// <param name="location">
      /// The location in image coordinates.
      /// </param>
      /// <returns>
      /// An instance of the <see cref="ImageObject"/> class for the object at
      /// the given location; <see langword="null"/> if no such object exists.
      /// </returns>
      public virtual ImageObject GetObjectAt(Point location)
      {
         if (this.image == null)
         {
            return null;
         }

         if (this.objectLayer == null)
         {
            return null;
         }

         if (!this.objectRenderingEnabled)
         {
            return null;
         }

         // The map is indexed in image coordinates, so the control location must be converted
         // first.
         location = this.PointToImage(location);

         // Id 0 in the map marks background with no object.
         uint id = this.objectLayer.Map[location.X, location.Y];

         if (id == 0)
         {
            return null;
         }

         // An id present in the map but missing from the collection counts as no object rather
         // than an error.
         try
         {
            return this.objectLayer.Objects.GetObjectById(id);
         }
         catch (ObjectNotFoundException)
         {
         }

         return null;
      }

      /// <summary>
      /// Hides the popup box containing object information.
      /// </summary>
      public virtual void HideObjectInformation()
      {
         this.popup.Hide();
      }

      /// <summary>
      /// Refreshes the internal <see cref="Buffer"/>.
      /// </summary>
      public void RefreshBuffer()
      {
         this.RefreshBuffer(true);
      }

      /// <summary>
      /// Sets the selected objects.
      /// </summary>
      /// <param name="objects">
      /// The objects to select.
      /// </param>
      public virtual void SetSelectedObjects(ImageObject[] objects)
      {
         // An empty array is allowed and clears the selection; it needs no layer.
         Accessory.EnsureNotNull("objects", objects);

         if (objects.Length > 0)
         {
            // Every object must belong to the current layer; a foreign object makes this call
            // throw before the selection changes.
            this.EnsureObjectLayerPresent();

            for (int i = 0; i < objects.Length; i++)
            {
               objects[i].EnsureAssignedToLayer(this.objectLayer);
            }
         }

         // The event is raised before the redraw, so handlers see the new selection while the old
         // highlight is still shown.
         this.selectedObjects = new ImageObjectCollection(objects);

         this.OnSelectedObjectsChanged(new EventArgs());

         this.RefreshBuffer(true);
      }

      /// <inheritdoc/>
      protected override void OnImageChanged(EventArgs e)
      {
         // The image-changed event is let through only inside SetImage; the base Image assignments
         // made by RefreshBuffer would otherwise raise it on every redraw.
         if (this.ignoreImageChanged)
         {
            return;
         }

         base.OnImageChanged(e);
      }

      /// <inheritdoc/>
      protected override void OnKeyDown(KeyEventArgs e)
      {
         base.OnKeyDown(e);

         // Ctrl+A selects all objects only when no earlier handler has marked the key as handled;
         // the key is consumed even without a layer.
         if (e.KeyData == (Keys.A | Keys.Control) && !e.Handled)
         {
            e.SuppressKeyPress = true;
            e.Handled = true;

            if (this.objectLayer != null)
            {
               this.SetSelectedObjects(this.objectLayer.Objects.ToArray());
            }
         }
      }

      /// <inheritdoc/>
      protected override void OnMouseDown(ImageBoxMouseEventArgs e)
      {
         base.OnMouseDown(e);

         if (this.popup.Visible)
         {
            this.popup.Hide();
         }

         // A click that hits an object is taken by selection, so zoom and pan do not also act on
         // it.
         if (e.Button == MouseButtons.Left && !e.SuppressHitTest && this.UpdateLeftClickSelection(e.Location))
         {
            e.SuppressHitTest = true;
            e.SuppressZoom = true;
            e.SuppressPan = true;
         }

         // Right click keeps an existing selection that includes the hit object, so a menu can act
         // on several objects.
         if (e.Button == MouseButtons.Right && !e.SuppressHitTest && this.UpdateRightClickSelection(e.Location))
         {
            e.SuppressHitTest = true;
            e.SuppressZoom = true;
            e.SuppressPan = true;
         }
      }

      /// <inheritdoc/>
      protected override void OnMouseLeave(EventArgs e)
      {
         base.OnMouseLeave(e);

         // Moving onto the popup itself leaves the control; the popup must then stay open.
         if (!this.popup.IsMouseOver)
         {
            this.popup.Hide();
         }
      }

      /// <inheritdoc/>
      protected override void OnMouseMove(ImageBoxMouseEventArgs e)
      {
         base.OnMouseMove(e);

         // When an earlier handler took the hit test, any hover state is dropped so the popup
         // cannot outlive it.
         if (e.SuppressHitTest)
         {
            this.DropObject();
         }

         if (!e.SuppressHitTest && this.UpdateMouseOverObject(e.Location))
         {
            e.SuppressHitTest = true;
            e.SuppressZoom = true;
            e.SuppressPan = true;

            // Repositions the popup on each move over the same object so it follows the pointer.
            this.popup.Location = VisualComponent.GetOptimalPopupLocation(this.popup.Size);
         }
      }

      /// <summary>
      /// True by default, so only SetImage briefly lets image-changed events pass.
      /// </summary>
      private bool ignoreImageChanged = true;

      private Bitmap CreateBuffer()
      {
         if (this.image == null)
         {
            return null;
         }

         ImageObject imageObject;

         // Draws on a copy, so the image given by the caller is never changed.
         Bitmap buffer = new Bitmap(this.image);

         Graphics graphics = Graphics.FromImage(buffer);

         if (this.objectLayer != null && this.objectRenderingEnabled)
         {
            // Selected objects are drawn after the whole layer so their highlight lies on top.
            this.renderer.RenderLayer(this.objectLayer, graphics);

            for (int i = 0; i < this.selectedObjects.Count; i++)
            {
               imageObject = this.selectedObjects[i];

               this.renderer.RenderObject(imageObject, graphics, this.highlightObjectColor);
            }
         }

         // PaintBuffer handlers draw last, over objects and highlights, in image coordinates
         // covering the whole image.
         this.OnPaintBuffer(new PaintEventArgs(graphics, new Rectangle(Point.Empty, this.image.Size)));

         graphics.Dispose();

         return buffer;
      }

      /// <summary>
      /// Clears the field before raising the leave event, so handlers already see no hovered
      /// object.
      /// </summary>
      private void DropObject()
      {
         if (this.mouseOverObject == null)
         {
            return;
         }

         ImageObject imageObject = this.mouseOverObject;

         this.mouseOverObject = null;

         this.popup.Hide();

         this.OnMouseLeaveObject(new ImageObjectEventArgs(imageObject));
      }

      private string GetFeatureString(ImageObject imageObject)
      {
         Feature[] features = imageObject.Features.ToArray();

         // Features are sorted by name so the popup lists them in a fixed order, one per line.
         Array.Sort(features, (f1, f2) => f1.Name.CompareTo(f2.Name));

         string result = string.Empty;

         for (int i = 0; i < features.Length; i++)
         {
            if (result.Length > 0)
            {
               result += "\r\n";
            }

            result += features[i].ToString();
         }

         return result;
      }

      private void PickObject(ImageObject imageObject)
      {
         if (imageObject == null)
         {
            return;
         }

         this.mouseOverObject = imageObject;

         string classText;

         if (imageObject.Class == null)
         {
            // An object with no class shows a localized placeholder as its caption.
            classText = Internals.Strings[Unclassified];
         }
         else
         {
            classText = imageObject.Class.Name;
         }

         string featureList = this.GetFeatureString(imageObject);

         // Caption and text are set under suspended layout so the size is worked out once before
         // the popup is placed.
         this.popup.SuspendLayout();
         this.popup.Caption = classText;
         this.popup.Text = featureList;
         this.popup.ResumeLayout();

         // The hovered object and enter event are recorded even when the information popup is
         // switched off.
         if (this.showObjectInformation)
         {
            this.popup.Show(VisualComponent.GetOptimalPopupLocation(this.popup.Size));
         }

         this.OnMouseEnterObject(new ImageObjectEventArgs(imageObject));
      }

      private void RefreshBuffer(bool refresh)
      {
         // Keeps base Image assignments from raising the image-changed event; SetImage opens this
         // gate only around its own raise.
         this.ignoreImageChanged = true;

         if (this.IsDisposed)
         {
            // After disposal no buffer is built; the base just gets the plain image.
            base.Image = this.image;
            return;
         }

         // The old buffer is disposed only after the base shows the new one, so the control never
         // holds a disposed bitmap.
         Bitmap oldBuffer = this.buffer;
         this.buffer = this.CreateBuffer();
         base.Image = this.buffer;
         if (refresh)
         {
            this.Refresh();
         }

         if (oldBuffer != null)
         {
            oldBuffer.Dispose();
         }
      }

      private bool UpdateLeftClickSelection(Point location)
      {
         if (!this.selectObjects)
         {
            return false;
         }

         // Only a plain click or Ctrl+click selects; Shift, Alt or other combinations go to the
         // base handling.
         if (Control.ModifierKeys != Keys.None && Control.ModifierKeys != Keys.Control)
         {
            return false;
         }

         ImageObject imageObject = this.GetObjectAt(location);

         if (imageObject == null)
         {
            // A click on background clears the selection but returns false, so pan and zoom still
            // get the click.
            this.ClearSelection();

            return false;
         }

         List<ImageObject> selected = new List<ImageObject>();

         // Ctrl+click toggles the object in the selection only when multi-select is on; otherwise
         // Ctrl+click acts as a plain click.
         if (Control.ModifierKeys == Keys.Control && this.multiSelectObjects)
         {
            selected.AddRange(this.selectedObjects.ToArray());

            if (selected.Contains(imageObject))
            {
               selected.Remove(imageObject);
            }
            else
            {
               selected.Add(imageObject);
            }
         }
         else if (this.selectedObjects.Count != 1 || this.selectedObjects[0] != imageObject)
         {
            selected.Add(imageObject);
         }
         else
         {
            // Clicking the only selected object again changes nothing, but the click is still
            // consumed.
            return true;
         }

         this.SetSelectedObjects(selected.ToArray());

         return true;
      }

      private bool UpdateMouseOverObject(Point location)
      {
         ImageObject imageObject = this.GetObjectAt(location);

         // A change of object, including moving onto background, first drops the old one and
         // raises its leave event.
         if (this.mouseOverObject != imageObject)
         {
            this.DropObject();
         }

         if (imageObject == null)
         {
            return false;
         }

         if (this.mouseOverObject == imageObject)
         {
            return true;
         }

         // With modifier keys or mouse buttons held, a new object is not picked, so drags and
         // modified clicks show no popup.
         if (Control.ModifierKeys != Keys.None)
         {
            return false;
         }

         if (Control.MouseButtons != MouseButtons.None)
         {
            return false;
         }

         this.PickObject(imageObject);

         return true;
      }

      private bool UpdateRightClickSelection(Point location)
      {
         if (!this.selectObjects)
         {
            return false;
         }

         ImageObject imageObject = this.GetObjectAt(location);

         if (imageObject == null)
         {
            this.ClearSelection();

            return false;
         }

         if (!this.selectedObjects.Contains(imageObject))
         {
            this.SetSelectedObjects(new ImageObject[] { imageObject });
         }

         return true;
      }

      private void SetDefaultObjectColor(Color defaultObjectColor)
      {
         this.renderer.DefaultColor = defaultObjectColor;

         this.RefreshBuffer(true);
      }

      private void SetImage(Bitmap image)
      {
         // An image of another size or none may leave the hovered object off the picture, so hover
         // is dropped; an image of the same size keeps it.
         if (image == null || image.Size != this.Navigation.ImageSize)
         {
            this.DropObject();
         }

         this.image = image;

         // No forced refresh here; the image-changed event that follows lets the base handle the
         // new picture.
         this.RefreshBuffer(false);

         this.ignoreImageChanged = false;

         this.OnImageChanged(new EventArgs());

         this.ignoreImageChanged = true;
      }

      private void SetObjectContourWidth(int objectContourWidth)
      {
         this.renderer.ContourWidth = objectContourWidth;

         this.RefreshBuffer(true);
      }

      private void SetObjectLayer(ObjectLayer objectLayer)
      {
         // Hover and selection belong to the old layer and are cleared before the switch, so no
         // object of another layer stays selected.
         this.DropObject();

         this.ClearSelection();

         this.objectLayer = objectLayer;

         this.OnObjectLayerChanged(new EventArgs());

         this.RefreshBuffer(true);
      }

      private void SetObjectRenderingEnabled(bool objectRenderingEnabled)
      {
         this.objectRenderingEnabled = objectRenderingEnabled;

         if (!objectRenderingEnabled)
         {
            this.DropObject();
         }

         this.RefreshBuffer(true);
      }

      private void SetRenderObjectsFilled(bool renderObjectsFilled)
      {
         this.renderer.RenderFilled = renderObjectsFilled;

         this.RefreshBuffer(true);
      }

      private void EnsureObjectLayerPresent()
      {
         if (this.objectLayer != null)
         {
            return;
         }

         // The message comes from localized resources under the NoLayer key.
         throw new InvalidOperationException(Internals.Strings[NoLayer]);
      }

      #endregion
   }
}
