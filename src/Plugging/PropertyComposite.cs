using ValvaRio.Collections;
using ValvaRio.Imaging;
using ValvaRio.Imaging.Segmentation;

namespace ValvaRio.CognitionMaster.Plugging {
  /// <summary>
  /// Snapshot of host state passed to a module with InitializeProperties, so it starts with current
  /// values.
  /// </summary>
  public struct PropertyComposite {
    /// <summary>
    /// Current client size.
    /// </summary>
    public System.Drawing.Size ClientSize { get { return this.clientSize; } set { this.clientSize = value; } }
    /// <summary>
    /// Plugin configuration settings recieved when loaded.
    /// </summary>
    public KeyValueCollection Configuration { get { return this.configuration; } set { this.configuration = value; } }
    /// <summary>
    /// Current mouse cursor for the client.
    /// </summary>
    public System.Windows.Forms.Cursor Cursor { get { return this.cursor; } set { this.cursor = value; } }
    /// <summary>
    /// Bitmap currently being displayed by the program.
    /// </summary>
    public System.Drawing.Bitmap DisplayedImage { get { return this.displayedImage; } set { this.displayedImage = value; } }
    /// <summary>
    /// True if the client window is focused; false otherwise.
    /// </summary>
    public bool Focused { get { return this.focused; } set { this.focused = value; } }
    /// <summary>
    /// Image file that is open, or the null reference if none is open.
    /// </summary>
    public IImageFile ImageFile { get { return this.imageFile; } set { this.imageFile = value; } }
    /// <summary>
    /// Image object currently being moused over by the user.
    /// </summary>
    public ImageObject MouseOverObject { get { return this.mouseOverObject; } set { this.mouseOverObject = value; } }
    /// <summary>
    /// Currently selected layer.
    /// </summary>
    public ObjectLayer SelectedLayer { get { return this.selectedLayer; } set { this.selectedLayer = value; } }
    /// <summary>
    /// Current collection of selected objects, or the null reference if none are selected.
    /// </summary>
    public ImageObjectCollection SelectedObjects { get { return this.selectedObjects; } set { this.selectedObjects = value; } }
    private ImageObjectCollection selectedObjects;
    private KeyValueCollection configuration;
    private ImageObject mouseOverObject;
    private ObjectLayer selectedLayer;
    private System.Drawing.Bitmap displayedImage;
    private IImageFile imageFile;
    private System.Drawing.Size clientSize;
    private System.Windows.Forms.Cursor cursor;
    private bool focused;
  }
}
