/*
 * Abstract base class that talks to the host only through PluginMessage values. The host calls
 * ProcessMessage. For messages that carry state, it first stores the HParam value in a private
 * field, then calls the matching empty virtual handler with the event arguments from LParam, so a
 * handler already sees the new value through the protected properties. In the other direction,
 * each protected command packs its arguments into a message and hands it to the callback received
 * with ActivateCallback. It then returns the Result the host wrote back, so that callback must
 * arrive before any command is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ValvaRio.Collections;
using ValvaRio.Imaging;
using ValvaRio.Imaging.Automation;
using ValvaRio.Imaging.Segmentation;
using ValvaRio.Resources;
using ValvaRio.VisualComponents;
using System.Windows.Forms;

namespace ValvaRio.CognitionMaster.Plugging {
  public abstract class Plugin {
    /// <summary>
    /// Resource key looked up in Internals.Strings for the exception message raised when a command
    /// runs before a callback has been set.
    /// </summary>
    private const string NoCallback = "Plugin.NoCallback";

    /// <summary>
    /// Returns true for every message kind listed below and false for any other, so the caller can
    /// tell whether the message was recognised. For messages that carry state, the field is written
    /// before the handler runs, so the handler reads the new value. msg is taken by ref, but
    /// nothing here writes to it.
    /// </summary>
    public bool ProcessMessage(ref PluginMessage msg) {
      switch (msg.Message) {
        case PluginMessages.ActivateCallback:
          // Unlike the state messages below, the callback arrives in LParam. It is stored without
          // a handler call and is what every command method depends on.
          this.callback = (PluginCallback)msg.LParam;
          return true;
        case PluginMessages.ClientSizeChanged:
          // Size is a value type, so a null HParam makes this unboxing cast throw a
          // NullReferenceException instead of storing an empty size.
          this.clientSize = (Size)msg.HParam;
          this.OnClientSizeChanged((EventArgs)msg.LParam);
          return true;
        case PluginMessages.CursorChanged:
          this.cursor = (Cursor)msg.HParam;
          this.OnCursorChanged((EventArgs)msg.LParam);
          return true;
        case PluginMessages.DisplayedImageChanged:
          this.displayedImage = (Bitmap)msg.HParam;
          this.OnDisplayedImageChanged((EventArgs)msg.LParam);
          return true;
        // Focus messages carry no value. The flag is set here, cleared on LostFocus, and also
        // overwritten by InitializeProperties.
        case PluginMessages.GotFocus:
          this.focused = true;
          this.OnGotFocus((EventArgs)msg.LParam);
          return true;
        case PluginMessages.ImageFileClosed:
          // The file reference is dropped before the handler runs, so ImageFile is already null
          // inside OnImageFileClosed.
          this.imageFile = null;
          this.OnImageFileClosed((EventArgs)msg.LParam);
          return true;
        // The cached file stays set while closing. The handler gets CancelEventArgs and may set
        // Cancel, and only ImageFileClosed clears the reference.
        case PluginMessages.ImageFileClosing:
          this.OnImageFileClosing((System.ComponentModel.CancelEventArgs)msg.LParam);
          return true;
        case PluginMessages.ImageFileOpened:
          this.imageFile = (IImageFile)msg.HParam;
          this.OnImageFileOpened((EventArgs)msg.LParam);
          return true;
        // The PropertyComposite in LParam refreshes all cached state at once, and no virtual
        // handler is called for this message.
        case PluginMessages.InitializeProperties:
          this.InitializeProperties((PropertyComposite)msg.LParam);
          return true;
        case PluginMessages.ItemClicked:
          this.OnItemClicked((ItemClickedEventArgs)msg.LParam);
          return true;
        case PluginMessages.KeyDown:
          this.OnKeyDown((KeyEventArgs)msg.LParam);
          return true;
        case PluginMessages.KeyPress:
          this.OnKeyPress((KeyPressEventArgs)msg.LParam);
          return true;
        case PluginMessages.KeyUp:
          this.OnKeyUp((KeyEventArgs)msg.LParam);
          return true;
        case PluginMessages.Load:
          this.OnLoad((EventArgs)msg.LParam);
          return true;
        case PluginMessages.LostFocus:
          this.focused = false;
          this.OnLostFocus((EventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseClick:
          this.OnMouseClick((ImageBoxMouseEventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseDoubleClick:
          this.OnMouseDoubleClick((ImageBoxMouseEventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseDown:
          this.OnMouseDown((ImageBoxMouseEventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseEnter:
          this.OnMouseEnter((EventArgs)msg.LParam);
          return true;
        // The hovered object is cached on enter and set to null on leave, so MouseOverObject stays
        // null until the next enter message.
        case PluginMessages.MouseEnterObject:
          this.mouseOverObject = (ImageObject)msg.HParam;
          this.OnMouseEnterObject((ImageObjectEventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseLeave:
          this.OnMouseLeave((EventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseLeaveObject:
          this.mouseOverObject = null;
          this.OnMouseLeaveObject((ImageObjectEventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseMove:
          this.OnMouseMove((ImageBoxMouseEventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseUp:
          this.OnMouseUp((ImageBoxMouseEventArgs)msg.LParam);
          return true;
        case PluginMessages.MouseWheel:
          this.OnMouseWheel((ImageBoxMouseEventArgs)msg.LParam);
          return true;
        case PluginMessages.Paint:
          this.OnPaint((System.Windows.Forms.PaintEventArgs)msg.LParam);
          return true;
        case PluginMessages.PaintBuffer:
          this.OnPaintBuffer((System.Windows.Forms.PaintEventArgs)msg.LParam);
          return true;
        case PluginMessages.ProgramClosing:
          this.OnProgramClosing((System.ComponentModel.CancelEventArgs)msg.LParam);
          return true;
        case PluginMessages.Ready:
          this.OnReady((EventArgs)msg.LParam);
          return true;
        case PluginMessages.Release:
          this.OnRelease((EventArgs)msg.LParam);
          return true;
        case PluginMessages.SelectedLayerChanged:
          this.selectedLayer = (ObjectLayer)msg.HParam;
          this.OnSelectedLayerChanged((EventArgs)msg.LParam);
          return true;
        case PluginMessages.SelectedObjectsChanged:
          this.selectedObjects = (ImageObjectCollection)msg.HParam;
          this.OnSelectedObjectsChanged((EventArgs)msg.LParam);
          return true;
        // Unknown kinds are left to the caller: false is returned and no cached state changes.
        default:
          return false;
      }
    }
    #region Event Processors
    /// <summary>
    /// Every handler is empty, so an override only needs the events it cares about, and calling
    /// base has no effect.
    /// </summary>
    protected virtual void OnClientSizeChanged(EventArgs e) { }
    protected virtual void OnCursorChanged(EventArgs e) { }
    protected virtual void OnDisplayedImageChanged(EventArgs e) { }
    protected virtual void OnGotFocus(EventArgs e) { }
    protected virtual void OnImageFileClosed(EventArgs e) { }
    protected virtual void OnImageFileClosing(CancelEventArgs e) { }
    protected virtual void OnImageFileOpened(EventArgs e) { }
    protected virtual void OnItemClicked(ItemClickedEventArgs e) { }
    protected virtual void OnKeyDown(KeyEventArgs e) { }
    protected virtual void OnKeyPress(KeyPressEventArgs e) { }
    protected virtual void OnKeyUp(KeyEventArgs e) { }
    protected virtual void OnLoad(EventArgs e) { }
    protected virtual void OnLostFocus(EventArgs e) { }
    protected virtual void OnMouseClick(ImageBoxMouseEventArgs e) { }
    protected virtual void OnMouseDoubleClick(ImageBoxMouseEventArgs e) { }
    protected virtual void OnMouseDown(ImageBoxMouseEventArgs e) { }
    protected virtual void OnMouseEnter(EventArgs e) { }
    protected virtual void OnMouseEnterObject(ImageObjectEventArgs e) { }
    protected virtual void OnMouseLeave(EventArgs e) { }
    protected virtual void OnMouseLeaveObject(ImageObjectEventArgs e) { }
    protected virtual void OnMouseMove(ImageBoxMouseEventArgs e) { }
    protected virtual void OnMouseUp(ImageBoxMouseEventArgs e) { }
    protected virtual void OnMouseWheel(ImageBoxMouseEventArgs e) { }
    protected virtual void OnPaint(System.Windows.Forms.PaintEventArgs e) { }
    protected virtual void OnPaintBuffer(System.Windows.Forms.PaintEventArgs e) { }
    protected virtual void OnProgramClosing(CancelEventArgs e) { }
    protected virtual void OnReady(EventArgs e) { }
    protected virtual void OnRelease(EventArgs e) { }
    protected virtual void OnSelectedLayerChanged(EventArgs e) { }
    protected virtual void OnSelectedObjectsChanged(EventArgs e) { }
    #endregion
    #region System Commands
    /// <summary>
    /// Each command forwards through SendMessage. The first argument goes in LParam and the second,
    /// if any, in HParam; void commands ignore the Result.
    /// </summary>
    protected virtual void AddImageFormat(ImageFormatInfo format) { this.SendMessage(PluginMessages.AddImageFormat, format, null); }
    protected virtual void AddModifierKey(MouseModifierKey modifierKey) { this.SendMessage(PluginMessages.AddModifierKey, modifierKey, null); }
    protected virtual IImageFile BrowseImageFile() { return (IImageFile)this.SendMessage(PluginMessages.BrowseImageFile, null, null); }
    /// <summary>
    /// Commands returning bool or a struct unbox Result, so the host must set it to a value of that
    /// type. A null Result makes the cast throw a NullReferenceException, while reference results
    /// such as IImageFile or MenuEntry may simply be null.
    /// </summary>
    protected virtual bool CloseImageFile() { return (bool)this.SendMessage(PluginMessages.CloseImageFile, null, null); }
    protected virtual MenuEntry CreateContextMenuEntry() { return (MenuEntry)this.SendMessage(PluginMessages.CreateContextMenuEntry, null, null); }
    protected virtual MenuEntry CreateExportMenuEntry() { return (MenuEntry)this.SendMessage(PluginMessages.CreateExportMenuEntry, null, null); }
    protected virtual MenuEntry CreateExtrasMenuEntry() { return (MenuEntry)this.SendMessage(PluginMessages.CreateExtrasMenuEntry, null, null); }
    protected virtual MenuEntry CreateFileMenuEntry() { return (MenuEntry)this.SendMessage(PluginMessages.CreateFileMenuEntry, null, null); }
    protected virtual MenuEntry CreateImportMenuEntry() { return (MenuEntry)this.SendMessage(PluginMessages.CreateImportMenuEntry, null, null); }
    protected virtual MenuEntry CreateHelpMenuEntry() { return (MenuEntry)this.SendMessage(PluginMessages.CreateHelpMenuEntry, null, null); }
    protected virtual MenuEntry CreateMainMenuEntry() { return (MenuEntry)this.SendMessage(PluginMessages.CreateMainMenuEntry, null, null); }
    /// <summary>
    /// The Panel returned by the host is kept in tabContainer and exposed through TabContainer
    /// until ReleaseTabContainer. Calling this again replaces the stored panel.
    /// </summary>
    protected virtual void CreateTabContainer(string name) { this.tabContainer = (System.Windows.Forms.Panel)this.SendMessage(PluginMessages.CreateTabContainer, name, null); }
    protected virtual MenuEntry CreateViewMenuEntry() { return (MenuEntry)this.SendMessage(PluginMessages.CreateViewMenuEntry, null, null); }
    protected virtual bool Focus() { return (bool)this.SendMessage(PluginMessages.Focus, null, null); }
    protected virtual IImageFile GetImageFile(string url) { return (IImageFile)this.SendMessage(PluginMessages.GetImageFile, url, null); }
    protected virtual ImageFormatInfo GetImageFormat(string url) { return (ImageFormatInfo)this.SendMessage(PluginMessages.GetImageFormat, url, null); }
    protected virtual ObjectLayer[] GetLayers() { return (ObjectLayer[])this.SendMessage(PluginMessages.GetLayers, null, null); }
    protected virtual bool OpenImageFile(IImageFile imageFile) { return (bool)this.SendMessage(PluginMessages.OpenImageFile, imageFile, null); }
    /// <summary>
    /// The coordinate conversions are done by the host; the plugin only passes the point or
    /// rectangle and unboxes what comes back.
    /// </summary>
    protected virtual System.Drawing.Point PointToClient(System.Drawing.Point p) { return (System.Drawing.Point)this.SendMessage(PluginMessages.PointToClient, p, null); }
    protected virtual System.Drawing.Point PointToImage(System.Drawing.Point p) { return (System.Drawing.Point)this.SendMessage(PluginMessages.PointToImage, p, null); }
    protected virtual System.Drawing.Point PointToScreen(System.Drawing.Point p) { return (System.Drawing.Point)this.SendMessage(PluginMessages.PointToScreen, p, null); }
    protected virtual System.Drawing.Rectangle RectangleToClient(System.Drawing.Rectangle r) { return (System.Drawing.Rectangle)this.SendMessage(PluginMessages.RectangleToClient, r, null); }
    protected virtual System.Drawing.Rectangle RectangleToImage(System.Drawing.Rectangle r) { return (System.Drawing.Rectangle)this.SendMessage(PluginMessages.RectangleToImage, r, null); }
    protected virtual System.Drawing.Rectangle RectangleToScreen(System.Drawing.Rectangle r) { return (System.Drawing.Rectangle)this.SendMessage(PluginMessages.RectangleToScreen, r, null); }
    protected virtual void Refresh() { this.SendMessage(PluginMessages.Refresh, null, null); }
    protected virtual void RefreshBuffer() { this.SendMessage(PluginMessages.RefreshBuffer, null, null); }
    /// <summary>
    /// The field is cleared before the message is sent, so TabContainer returns null even if the
    /// host call then throws.
    /// </summary>
    protected virtual void ReleaseTabContainer() { this.tabContainer = null; this.SendMessage(PluginMessages.ReleaseTabContainer, null, null); }
    protected virtual void RemoveImageFormat(ImageFormatInfo format) { this.SendMessage(PluginMessages.RemoveImageFormat, format, null); }
    protected virtual void RemoveModifierKey(MouseModifierKey modifierKey) { this.SendMessage(PluginMessages.RemoveModifierKey, modifierKey, null); }
    protected virtual void SetContextMenu(System.Windows.Forms.ContextMenuStrip contextMenu) { this.SendMessage(PluginMessages.SetContextMenu, contextMenu, null); }
    protected virtual void SetCursor(Cursor cursor) { this.SendMessage(PluginMessages.SetCursor, cursor, null); }
    protected virtual void SetDisplayedImage(Bitmap displayedImage) { this.SendMessage(PluginMessages.SetDisplayedImage, displayedImage, null); }
    protected virtual void SetLayers(ObjectLayer[] layers) { this.SendMessage(PluginMessages.SetLayers, layers, null); }
    protected virtual void SetSelectedObjects(ImageObject[] objects) { this.SendMessage(PluginMessages.SetSelectedObjects, objects, null); }
    protected virtual void ShowTab(string name) { this.SendMessage(PluginMessages.ShowTab, name, ""); }
    protected virtual void TryExecute(IImageAnalysisProcess process) { this.SendMessage(PluginMessages.TryExecute, process, null); }
    /// <summary>
    /// This overload uses its own message kind and puts the argument array in HParam, so the host
    /// can tell it apart from the single-argument form.
    /// </summary>
    protected virtual void TryExecute(IImageAnalysisProcess process, KeyValuePair[] arguments) { this.SendMessage(PluginMessages.TryExecuteArgs, process, arguments); }
    protected virtual bool TryOpenImageFile(string url) { return (bool)this.SendMessage(PluginMessages.TryOpenImageFile, url, null); }
    /// <summary>
    /// The message is built with a null Result and passed to the callback by ref, so whatever the
    /// host writes into Result during this synchronous call is what gets returned. Without a
    /// callback, EnsureCallbackActivated throws before anything is sent.
    /// </summary>
    private object SendMessage(PluginMessages message, object lparam, object hparam) {
      this.EnsureCallbackActivated();
      PluginMessage msg = new PluginMessage(message, lparam, hparam);
      this.callback(this, ref msg);
      return msg.Result;
    }
    #endregion
    #region Properties
    /// <summary>
    /// Properties return only the cached fields and never query the host, so they reflect the last
    /// message or InitializeProperties call. Before either arrives they hold defaults such as null,
    /// false and an empty Size.
    /// </summary>
    protected virtual System.Drawing.Size ClientSize { get { return this.clientSize; } }
    /// <summary>
    /// No incoming message other than InitializeProperties sets this value.
    /// </summary>
    protected virtual KeyValueCollection Configuration { get { return this.configuration; } }
    protected virtual System.Windows.Forms.Cursor Cursor { get { return this.cursor; } }
    protected virtual Bitmap DisplayedImage { get { return this.displayedImage; } }
    protected virtual bool Focused { get { return this.focused; } }
    protected virtual IImageFile ImageFile { get { return this.imageFile; } }
    protected virtual ImageObject MouseOverObject { get { return this.mouseOverObject; } }
    protected virtual ObjectLayer SelectedLayer { get { return this.selectedLayer; } }
    protected virtual ImageObjectCollection SelectedObjects { get { return this.selectedObjects; } }
    /// <summary>
    /// Set only by CreateTabContainer and cleared by ReleaseTabContainer, never by an incoming
    /// message.
    /// </summary>
    protected virtual System.Windows.Forms.Panel TabContainer {
      get { return this.tabContainer; }
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Copies every cached value from the composite. tabContainer and callback are left unchanged,
    /// as the composite has no such values.
    /// </summary>
    private void InitializeProperties(PropertyComposite properties) {
      this.mouseOverObject = properties.MouseOverObject;
      this.selectedObjects = properties.SelectedObjects;
      this.displayedImage = properties.DisplayedImage;
      this.configuration = properties.Configuration;
      this.selectedLayer = properties.SelectedLayer;
      this.clientSize = properties.ClientSize;
      this.imageFile = properties.ImageFile;
      this.focused = properties.Focused;
      this.cursor = properties.Cursor;
    }
    /// <summary>
    /// Guards every command: a null callback, whether before ActivateCallback or after one carrying
    /// null, raises InvalidOperationException with the NoCallback message.
    /// </summary>
    private void EnsureCallbackActivated() {
      if (this.callback != null)
        return;
      throw new InvalidOperationException(Internals.Strings[NoCallback]);
    }
    #endregion
    #region Fields
    private ImageObjectCollection selectedObjects;
    private KeyValueCollection configuration;
    private ImageObject mouseOverObject;
    private ObjectLayer selectedLayer;
    private System.Drawing.Bitmap displayedImage;
    private IImageFile imageFile;
    private System.Windows.Forms.Panel tabContainer;
    private System.Drawing.Size clientSize;
    private System.Windows.Forms.Cursor cursor;
    private bool focused;
    /// <summary>
    /// Host delegate used by SendMessage; it receives this plugin as sender and the message by ref.
    /// </summary>
    private PluginCallback callback;
    #endregion
  }
}
