/*
 * Lays out the program window and hosts the plug-ins, relaying every image box event both as its
 * own event and as a plug-in message. Raise calls the program's handler first, then Send passes
 * the same arguments to each enabled, instantiated plug-in through Deliver. Plug-ins answer back
 * through HandlePluginMessage, which reads and changes the shared state: the list of formats, the
 * open image file, the layers, the tab pages and the configuration. LoadPlugins must run before
 * any plug-in receives messages, and it delivers ActivateCallback, InitializeProperties and Load
 * to each new plug-in before Ready goes to any of them. Dispose stores the window state first, so
 * GetCurrentConfiguration still answers afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.Configuration;
using ValvaRio.CognitionMaster.Plugging;
using ValvaRio.CognitionMaster.Resources;
using ValvaRio.CognitionMaster.VisualComponents.Dialogs;
using ValvaRio.Collections;
using ValvaRio.Documents;
using ValvaRio.Globalization;
using ValvaRio.Imaging;
using ValvaRio.Imaging.Automation;
using ValvaRio.Imaging.Segmentation;
using ValvaRio.VisualComponents;
using ValvaRio.VisualComponents.Dialogs;

namespace ValvaRio.CognitionMaster.VisualComponents {
  /// <summary>
  /// The program's window content and the host of the plug-ins: main menu and toolbar on top, the
  /// image box and the plug-ins' tab pages in a split container, the status bar at the bottom.
  /// </summary>
  public sealed class ProgramControl : ProgramControlBase {
    /// <summary>
    /// Keys into Internals.Strings for the open dialog's "all images" filter, the profile filter
    /// and the About dialog's title.
    /// </summary>
    private const string AllImages = "ProgramControl.AllImages";
    private const string Profiles = "ProgramControl.Profiles";
    private const string About = "ProgramControl.About";
    /// <summary>Items that are usable only while an image file is open.</summary>
    private static readonly string[] ImageItems = { "Close", "Snapshot", "ZoomIn", "ZoomOut", "FitToWindow" };

    public ProgramControl(ProgramConfiguration configuration) {
      Accessory.EnsureNotNull("configuration", configuration);
      // The control works on its own ProgramConfiguration built from the argument; the lines below
      // read the starting values from the argument itself.
      this.configuration = new ProgramConfiguration(configuration);
      // The built-in formats come first; plug-ins append theirs through AddImageFormat, and
      // GetImageFormat takes the last match, so a plug-in's format wins for an extension both
      // take.
      this.formats.AddRange(GdiImageFile.Formats);
      this.imageBox.Dock = DockStyle.Fill;
      this.imageBox.MultiSelectObjects = true;
      // SetContextMenu with null returns to this menu.
      this.imageBox.ContextMenuStrip = this.contextMenu._InnerContextMenu;
      this.tabs.Dock = DockStyle.Fill;
      this.split.Dock = DockStyle.Fill;
      this.split.Orientation = Orientation.Horizontal;
      // The tab side keeps its size when the window is resized and stays hidden until
      // UpdateTabSide shows it for the first tab page.
      this.split.FixedPanel = FixedPanel.Panel2;
      this.split.Panel2Collapsed = true;
      this.split.Panel1.Controls.Add(this.imageBox);
      this.split.Panel2.Controls.Add(this.tabs);
      this.mainMenu.Dock = DockStyle.Top;
      this.toolBar.Dock = DockStyle.Top;
      this.statusBar.Dock = DockStyle.Bottom;
      // Docking runs from the last control added to the first, so the menu ends on top.
      this.InnerControl.Controls.AddRange(new Control[] { this.split, this.statusBar, this.toolBar, this.mainMenu });
      this.ClientSize = configuration.ClientSize;

      this.imageBox.HighlightObjectColor = configuration.HighlightObjectColor;
      this.imageBox.DefaultObjectColor = configuration.DefaultObjectColor;
      // ApplyRendering also sets the checked state of the rendering items in menu and toolbar to
      // match the configuration.
      this.ApplyRendering();
      this.mainMenu.UpdateRecentFiles(configuration.RecentFiles.ToArray());

      // Menu and toolbar items share one handler that switches on the item name, so an item
      // reached from both behaves the same.
      this.mainMenu.ItemClicked += this.HandleItemClicked;
      this.toolBar.ItemClicked += this.HandleItemClicked;
      this.mainMenu.OpenRecentFile += (sender, e) => this.TryOpenImageFile(e.Link.Url);
      // The chosen layer is displayed before plug-ins are told, and they get the layer as the
      // message's second parameter.
      this.toolBar.SelectedLayerChanged += (sender, e) => {
        this.imageBox.ObjectLayer = this.toolBar.SelectedLayer;
        this.Raise(this.OnSelectedLayerChanged, PluginMessages.SelectedLayerChanged, e, this.toolBar.SelectedLayer);
      };
      // Each image box event raises the program's own event and then goes to the plug-ins; KeyDown
      // and MouseMove go through handlers that also zoom or update the status bar.
      ImageObjectBox box = this.imageBox;
      box.ClientSizeChanged += (sender, e) => this.Raise(this.OnClientSizeChanged, PluginMessages.ClientSizeChanged, e, box.ClientSize);
      box.CursorChanged += (sender, e) => this.Raise(this.OnCursorChanged, PluginMessages.CursorChanged, e, box.Cursor);
      box.ImageChanged += (sender, e) => this.Raise(this.OnDisplayedImageChanged, PluginMessages.DisplayedImageChanged, e, box.Image);
      box.GotFocus += (sender, e) => this.Raise(this.OnGotFocus, PluginMessages.GotFocus, e);
      box.LostFocus += (sender, e) => this.Raise(this.OnLostFocus, PluginMessages.LostFocus, e);
      box.KeyDown += (sender, e) => this.OnImageBoxKeyDown(e);
      box.KeyPress += (sender, e) => this.Raise(this.OnKeyPress, PluginMessages.KeyPress, e);
      box.KeyUp += (sender, e) => this.Raise(this.OnKeyUp, PluginMessages.KeyUp, e);
      box.MouseClick += (sender, e) => this.Raise(this.OnMouseClick, PluginMessages.MouseClick, (ImageBoxMouseEventArgs)e);
      box.MouseDoubleClick += (sender, e) => this.Raise(this.OnMouseDoubleClick, PluginMessages.MouseDoubleClick, (ImageBoxMouseEventArgs)e);
      box.MouseDown += (sender, e) => this.Raise(this.OnMouseDown, PluginMessages.MouseDown, (ImageBoxMouseEventArgs)e);
      box.MouseMove += (sender, e) => this.OnImageBoxMouseMove((ImageBoxMouseEventArgs)e);
      box.MouseUp += (sender, e) => this.Raise(this.OnMouseUp, PluginMessages.MouseUp, (ImageBoxMouseEventArgs)e);
      box.MouseWheel += (sender, e) => this.Raise(this.OnMouseWheel, PluginMessages.MouseWheel, (ImageBoxMouseEventArgs)e);
      box.MouseEnter += (sender, e) => this.Raise(this.OnMouseEnter, PluginMessages.MouseEnter, e);
      box.MouseLeave += (sender, e) => {
        // The position is cleared before plug-ins are told, so a stale coordinate never stays
        // after the mouse leaves.
        this.statusBar.MousePosition = "";
        this.Raise(this.OnMouseLeave, PluginMessages.MouseLeave, e);
      };
      box.MouseEnterObject += (sender, e) => this.Raise(this.OnMouseEnterObject, PluginMessages.MouseEnterObject, e, e.Object);
      box.MouseLeaveObject += (sender, e) => this.Raise(this.OnMouseLeaveObject, PluginMessages.MouseLeaveObject, e);
      box.Paint += (sender, e) => this.Raise(this.OnPaint, PluginMessages.Paint, e);
      box.PaintBuffer += (sender, e) => this.Raise(this.OnPaintBuffer, PluginMessages.PaintBuffer, e);
      box.SelectedObjectsChanged += (sender, e) => this.Raise(this.OnSelectedObjectsChanged, PluginMessages.SelectedObjectsChanged, e, box.SelectedObjects);
    }

    /// <summary>
    /// The open image file, or null.
    /// </summary>
    public IImageFile ImageFile { get { return this.imageFile; } }

    /// <summary>
    /// True when the file exists and one of the formats takes its extension.
    /// </summary>
    public bool CanOpenImageFile(string path) {
      // Null or empty paths return false before the file system is touched.
      return !string.IsNullOrEmpty(path) && File.Exists(path) && this.GetImageFormat(path) != null;
    }

    /// <summary>
    /// Opens the file in place of the open one; false, without a message, when it cannot be opened.
    /// </summary>
    public bool TryOpenImageFile(string path) {
      // GetImageFile yields null when no format matches or opening throws, so a bad file returns
      // false with no dialog.
      IImageFile file = this.CanOpenImageFile(path) ? this.GetImageFile(path) : null;
      if (file == null) return false;
      if (this.OpenImageFile(file)) return true;
      // OpenImageFile fails only when closing the current file is cancelled; the new file then has
      // no owner, so it is disposed here.
      file.Dispose();
      return false;
    }

    /// <summary>
    /// The current state as a new configuration; it still works after Dispose.
    /// </summary>
    public ProgramConfiguration GetCurrentConfiguration() {
      // After Dispose the controls are not read; the values stored by Dispose's own call are
      // returned instead.
      if (!this.IsDisposed) {
        // The splitter is read only while the tab side shows; while collapsed, the value
        // UpdateTabSide stored on collapsing is kept.
        if (!this.split.Panel2Collapsed) this.configuration.SplitterDistance = this.split.SplitterDistance;
        this.configuration.ClientSize = this.ClientSize;
      }
      return new ProgramConfiguration(this.configuration);
    }

    /// <summary>
    /// Loads the plug-ins of the assemblies, skipping files that are no assembly or hold none, and
    /// starts the enabled ones: ActivateCallback, InitializeProperties and Load each, then Ready.
    /// </summary>
    public void LoadPlugins(string[] paths) {
      Accessory.EnsureNotNull("paths", paths);
      List<PluginComposite> loaded = new List<PluginComposite>();
      foreach (string path in paths) {
        Type[] types;
        try {
          // A file that fails to load or to list its types is skipped as a whole.
          types = Assembly.LoadFrom(path).GetTypes();
        } catch (Exception) { continue; }
        foreach (Type type in types) {
          // Only public, concrete Plugin subclasses with a parameterless constructor qualify,
          // because Activator.CreateInstance needs that constructor.
          if (!type.IsVisible || type.IsAbstract || !type.IsSubclassOf(typeof(Plugin)) || type.GetConstructor(Type.EmptyTypes) == null) continue;
          // The same assembly in the program folder and the shared folder gives each plug-in once.
          if (this.plugins.Concat(loaded).Any(p => p.Name.FullName == type.FullName)) continue;
          AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(type.Assembly, typeof(AssemblyProductAttribute));
          // The product is an empty string when the assembly has no AssemblyProductAttribute; the
          // path recorded is the file the type was found in.
          PluginName name = new PluginName(type.Name, type.FullName, type.Assembly.GetName().Version.ToString(), product == null ? "" : product.Product, path);
          PluginConfiguration pluginConfiguration = this.GetPluginConfiguration(type);
          // Disabled plug-ins are listed with a null Plugin, so the manage dialog still shows them
          // while they get no messages.
          Plugin plugin = pluginConfiguration.Enabled ? (Plugin)Activator.CreateInstance(type) : null;
          loaded.Add(new PluginComposite(plugin, name, pluginConfiguration));
        }
      }
      // All are registered before any message goes out, because HandlePluginMessage finds the
      // sender in this list and a plug-in calls back already during Load.
      this.plugins.AddRange(loaded);
      loaded.RemoveAll(p => !p.Enabled);
      foreach (PluginComposite p in loaded) {
        // The callback comes first so the properties and Load handlers can already send commands.
        this.Deliver(p, PluginMessages.ActivateCallback, new PluginCallback(this.HandlePluginMessage), null);
        this.Deliver(p, PluginMessages.InitializeProperties, this.GetProperties(p), null);
        this.Deliver(p, PluginMessages.Load, EventArgs.Empty, null);
      }
      // Ready goes out only after every new plug-in has had Load, so a Ready handler can count on
      // the others of this batch being set up.
      foreach (PluginComposite p in loaded) this.Deliver(p, PluginMessages.Ready, EventArgs.Empty, null);
    }

    /// <summary>
    /// Asks the plug-ins whether the program may close; false when one of them cancels.
    /// </summary>
    public bool ReportProgramClosing() {
      CancelEventArgs e = new CancelEventArgs();
      // All plug-ins get the same arguments, so one that sets Cancel cannot be undone by a later
      // one.
      this.Send(PluginMessages.ProgramClosing, e, null);
      return !e.Cancel;
    }

    /// <summary>
    /// Keeps the state for GetCurrentConfiguration, sends Release to the plug-ins and frees the controls.
    /// </summary>
    public new void Dispose() {
      // A second call does nothing, so Release is sent once.
      if (this.IsDisposed) return;
      // The result is dropped; the call stores splitter distance and client size while the
      // controls still exist.
      this.GetCurrentConfiguration();
      // Release comes before the image file is disposed, so plug-ins can still reach it while
      // releasing.
      this.Send(PluginMessages.Release, EventArgs.Empty, null);
      if (this.imageFile != null) this.imageFile.Dispose();
      this.imageBox.Dispose();
      this.contextMenu.Dispose();
      base.Dispose();
    }

    #region Images
    /// <summary>
    /// The newest format that takes the url's extension, or null.
    /// </summary>
    private ImageFormatInfo GetImageFormat(string url) {
      // Formats are searched from the end, so the most recently added format for an extension is
      // used.
      return this.formats.LastOrDefault(f => f.IsFormatOf(url));
    }

    private IImageFile GetImageFile(string url) {
      ImageFormatInfo format = this.GetImageFormat(url);
      if (format == null) return null;
      try {
        // Any exception from opening makes the result null, so callers only test for null.
        return format.Open(url);
      } catch (Exception) { return null; }
    }

    private bool OpenImageFile(IImageFile file) {
      Accessory.EnsureNotNull("file", file);
      // When the current file stays open because closing was cancelled, nothing changes and the
      // caller keeps ownership of file.
      if (!this.CloseImageFile()) return false;
      this.imageFile = file;
      this.imageBox.Image = file.Bitmap;
      this.imageBox.Navigation.FitToWindow();
      this.SetImageItemsEnabled(true);
      this.statusBar.ImageSize = file.Bitmap.Width + " x " + file.Bitmap.Height;
      this.statusBar.Url = file.Url;
      // The recent files list is updated in the configuration first, then the menu is refilled
      // from it.
      this.configuration.RecentFiles.Record(new Link(file.Name, file.Url));
      this.mainMenu.UpdateRecentFiles(this.configuration.RecentFiles.ToArray());
      // Plug-ins get the opened file as the second parameter after the display and status bar
      // already show it.
      this.Raise(this.OnImageFileOpened, PluginMessages.ImageFileOpened, EventArgs.Empty, file);
      return true;
    }

    /// <summary>
    /// Closes the open file unless ImageFileClosing is cancelled; true when no file is open afterwards.
    /// </summary>
    private bool CloseImageFile() {
      // With no file open this reports success without sending any closing message.
      if (this.imageFile == null) return true;
      CancelEventArgs e = new CancelEventArgs();
      this.Raise(this.OnImageFileClosing, PluginMessages.ImageFileClosing, e);
      if (e.Cancel) return false;
      // Layers are cleared together with the image, since they describe the closed picture.
      this.toolBar.Layers = null;
      this.imageBox.Image = null;
      // The file is disposed only after plug-ins had the chance to cancel and before
      // ImageFileClosed, so handlers of that message find ImageFile null.
      this.imageFile.Dispose();
      this.imageFile = null;
      this.SetImageItemsEnabled(false);
      this.statusBar.ImageSize = this.statusBar.Url = this.statusBar.MousePosition = "";
      this.Raise(this.OnImageFileClosed, PluginMessages.ImageFileClosed, EventArgs.Empty);
      return true;
    }

    private void SetImageItemsEnabled(bool enabled) {
      // Menu and toolbar carry the same items, so both are switched together.
      foreach (string item in ImageItems) {
        this.mainMenu.SetItemEnabled(item, enabled);
        this.toolBar.SetItemEnabled(item, enabled);
      }
    }

    /// <summary>
    /// Asks for an image file with a filter made from the formats; null when cancelled.
    /// </summary>
    private string BrowseImageFilename() {
      string filter = Internals.Strings[AllImages] + "|" + Patterns(this.formats);
      // Each format also gets its own entry after the combined one, e.g. "…|BMP|*.bmp|PNG|*.png"
      // for two formats named that way.
      foreach (ImageFormatInfo format in this.formats) filter += "|" + format.Name + "|" + Patterns(new[] { format });
      using (OpenFileDialog dialog = new OpenFileDialog()) {
        dialog.Filter = filter;
        return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
      }
    }

    /// <summary>
    /// The file patterns of the formats for a file dialog's filter, as "*.bmp;*.png".
    /// </summary>
    private static string Patterns(IEnumerable<ImageFormatInfo> formats) {
      // Every extension of every format is prefixed with "*", so extensions ".bmp" and ".png" give
      // "*.bmp;*.png".
      return string.Join(";", formats.SelectMany(f => f.Extensions).Select(e => "*" + e));
    }

    /// <summary>
    /// Saves the displayed picture with its objects in the format of the file's extension (PNG by default).
    /// </summary>
    internal void SaveSnapshot(string path) {
      // The extension is lowered, so "Shot.JPG" is saved as JPEG; an unknown or missing extension
      // falls back to PNG.
      string extension = Path.GetExtension(path).ToLowerInvariant();
      ImageFormat format = ImageFormat.Png;
      if (extension == ".bmp") format = ImageFormat.Bmp;
      if (extension == ".jpg" || extension == ".jpeg") format = ImageFormat.Jpeg;
      if (extension == ".tif" || extension == ".tiff") format = ImageFormat.Tiff;
      // The image box buffer holds the picture as drawn, objects included, not the bare image.
      this.imageBox.Buffer.Save(path, format);
    }

    /// <summary>
    /// Runs the process on the displayed picture; its layers join the list, the newest selected.
    /// An exception from the process is shown to the user.
    /// </summary>
    private void TryExecute(IImageAnalysisProcess process, KeyValuePair[] arguments) {
      // Without a displayed picture the process is not run at all.
      if (this.imageBox.Image == null) return;
      ObjectLayer[] layers;
      try {
        // The process gets the displayed bitmap itself, together with the arguments as given.
        layers = process.Execute(this.imageBox.Image, arguments);
      } catch (Exception ex) {
        UnhandledExceptionDialog.ShowDialogShortcut(ex);
        return;
      }
      // New layers are appended to the existing ones; a null or empty result leaves the list as it
      // was.
      if (layers != null && layers.Length > 0) this.toolBar.Layers = this.toolBar.Layers.Concat(layers).ToArray();
    }
    #endregion

    #region Items
    private void HandleItemClicked(object sender, ItemClickedEventArgs e) {
      // Plug-ins hear of the click before the built-in action below runs.
      this.Raise(this.OnItemClicked, PluginMessages.ItemClicked, e);
      switch (e.Item) {
        case "Open":
          // BrowseImageFilename returns null on cancel, and TryOpenImageFile fails silently on a
          // file it cannot open.
          string path = this.BrowseImageFilename();
          if (path != null) this.TryOpenImageFile(path);
          break;
        case "Close": this.CloseImageFile(); break;
        case "Snapshot": this.Snapshot(); break;
        // Exit only raises the request; whoever handles it decides whether the program closes.
        case "Exit": this.OnExitRequested(EventArgs.Empty); break;
        case "ZoomIn": this.imageBox.Navigation.ZoomIn(); break;
        case "ZoomOut": this.imageBox.Navigation.ZoomOut(); break;
        case "FitToWindow": this.imageBox.Navigation.FitToWindow(); break;
        case "RenderObjectContours":
          // Each rendering item toggles its flag, and ApplyRendering redraws and updates the check
          // marks.
          this.configuration.RenderObjectContours = !this.configuration.RenderObjectContours;
          this.ApplyRendering();
          break;
        case "RenderObjectsFilled":
          this.configuration.RenderObjectsFilled = !this.configuration.RenderObjectsFilled;
          this.ApplyRendering();
          break;
        case "ShowObjectInformation":
          this.configuration.ShowObjectInformation = !this.configuration.ShowObjectInformation;
          this.ApplyRendering();
          break;
        case "SaveProfile": this.SaveProfile(); break;
        case "ManagePlugins": this.ManagePlugins(); break;
        case "Options": this.EditOptions(); break;
        case "About": this.ShowAbout(); break;
      }
    }

    /// <summary>
    /// Objects are drawn while either mode is on; filled wins over contours.
    /// </summary>
    private void ApplyRendering() {
      ProgramConfiguration c = this.configuration;
      // Contours on and filled off gives (true, false); filled on gives (true, true) whatever the
      // contours flag; both off hides objects.
      this.imageBox.ChangeObjectRendering(c.RenderObjectContours || c.RenderObjectsFilled, c.RenderObjectsFilled);
      this.imageBox.ShowObjectInformation = c.ShowObjectInformation;
      // Turning the information off also hides any information already on screen.
      if (!c.ShowObjectInformation) this.imageBox.HideObjectInformation();
      this.SetItemChecked("RenderObjectContours", c.RenderObjectContours);
      this.SetItemChecked("RenderObjectsFilled", c.RenderObjectsFilled);
      this.SetItemChecked("ShowObjectInformation", c.ShowObjectInformation);
    }

    private void SetItemChecked(string item, bool check) {
      this.mainMenu.SetItemChecked(item, check);
      this.toolBar.SetItemChecked(item, check);
    }

    private void OnImageBoxKeyDown(KeyEventArgs e) {
      this.Raise(this.OnKeyDown, PluginMessages.KeyDown, e);
      // A plug-in that sets Handled suppresses the built-in zoom, and without a picture the keys
      // do nothing.
      if (e.Handled || this.imageBox.Image == null) return;
      // Both the numeric keypad and the main keyboard's plus and minus keys zoom.
      if (e.KeyCode == Keys.Add || e.KeyCode == Keys.Oemplus) this.imageBox.Navigation.ZoomIn();
      if (e.KeyCode == Keys.Subtract || e.KeyCode == Keys.OemMinus) this.imageBox.Navigation.ZoomOut();
    }

    private void OnImageBoxMouseMove(ImageBoxMouseEventArgs e) {
      Point p = this.imageBox.PointToImage(e.Location);
      // Rectangle.Contains excludes the right and bottom edges, so in a 640 x 480 image the point
      // (640, 10) counts as outside and clears the position.
      bool inside = this.imageBox.Image != null && new Rectangle(Point.Empty, this.imageBox.Image.Size).Contains(p);
      this.statusBar.MousePosition = inside ? p.X + ", " + p.Y : "";
      this.Raise(this.OnMouseMove, PluginMessages.MouseMove, e);
    }

    private void Snapshot() {
      using (SaveFileDialog dialog = new SaveFileDialog()) {
        dialog.Filter = "PNG|*.png|BMP|*.bmp|JPEG|*.jpg;*.jpeg|TIFF|*.tif;*.tiff";
        // The suggested name is the open file's name with ".png"; Snapshot is reachable only while
        // a file is open, since the item is enabled only then.
        dialog.FileName = Path.GetFileNameWithoutExtension(this.imageFile.Name) + ".png";
        if (dialog.ShowDialog(this) == DialogResult.OK) this.SaveSnapshot(dialog.FileName);
      }
    }

    /// <summary>
    /// Saves the current configuration as a profile that the program takes as its argument.
    /// </summary>
    private void SaveProfile() {
      using (SaveFileDialog dialog = new SaveFileDialog()) {
        dialog.Filter = Internals.Strings[Profiles] + "|*" + ProgramConfiguration.FileExtension;
        // DefaultExt takes the extension without its first character, the dot that follows "*" in
        // the filter.
        dialog.DefaultExt = ProgramConfiguration.FileExtension.Substring(1);
        // The saved file holds the state as GetCurrentConfiguration builds it, splitter and window
        // size included.
        if (dialog.ShowDialog(this) == DialogResult.OK) this.GetCurrentConfiguration().SaveToFile(dialog.FileName);
      }
    }

    /// <summary>
    /// Enabling and disabling takes effect at the next start.
    /// </summary>
    private void ManagePlugins() {
      // Sizes and column widths are loaded from the configuration and written back whatever way
      // the dialog is closed.
      ManagePluginsDialogConfiguration c = this.configuration.ManagePluginsDialog;
      ManagePluginsDialog dialog = new ManagePluginsDialog();
      dialog.Size = c.Size;
      dialog.NameColumnWidth = c.NameColumnWidth;
      dialog.StatusColumnWidth = c.StatusColumnWidth;
      dialog.VersionColumnWidth = c.VersionColumnWidth;
      dialog.LocationColumnWidth = c.LocationColumnWidth;
      dialog.ShowDialog(this.plugins.ToArray());
      c.Size = dialog.Size;
      c.NameColumnWidth = dialog.NameColumnWidth;
      c.StatusColumnWidth = dialog.StatusColumnWidth;
      c.VersionColumnWidth = dialog.VersionColumnWidth;
      c.LocationColumnWidth = dialog.LocationColumnWidth;
      dialog.Dispose();
    }

    private void EditOptions() {
      EditConfigurationDialog dialog = new EditConfigurationDialog();
      dialog.Language = this.configuration.Language;
      dialog.DefaultObjectColor = this.configuration.DefaultObjectColor;
      dialog.HighlightObjectColor = this.configuration.HighlightObjectColor;
      if (dialog.ShowDialog() == DialogResult.OK) {
        // The language is set both in the configuration and globally through Accessory.
        this.configuration.Language = Accessory.Language = dialog.Language;
        this.configuration.DefaultObjectColor = dialog.DefaultObjectColor;
        this.configuration.HighlightObjectColor = dialog.HighlightObjectColor;
        this.imageBox.HighlightObjectColor = dialog.HighlightObjectColor;
        this.imageBox.DefaultObjectColor = dialog.DefaultObjectColor;
      }
      dialog.Dispose();
    }

    private void ShowAbout() {
      // The German picture is used only when the language is German, the English one otherwise;
      // the dialog is sized to the picture.
      Bitmap picture = Internals.Resources.LoadAsImage(Accessory.Language == Language.German ? InternalResource.About_DE : InternalResource.About_EN);
      Dialog dialog = new Dialog();
      dialog.Text = Internals.Strings[About];
      dialog.Image = picture;
      dialog.ClientSize = picture.Size;
      dialog.KeyPreview = true;
      // Escape, Return or a click closes the dialog.
      dialog.KeyDown += (sender, e) => { if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return) dialog.Close(); };
      dialog.Click += delegate { dialog.Close(); };
      dialog.ShowDialog();
      dialog.Dispose();
      picture.Dispose();
    }
    #endregion

    #region Plug-ins
    /// <summary>
    /// The plug-in's configuration by full name, or a new one enabled after its PluginDefaultEnabledAttribute.
    /// </summary>
    private PluginConfiguration GetPluginConfiguration(Type type) {
      // Configurations are matched by the type's full name.
      PluginConfiguration c = this.configuration.Plugins.FirstOrDefault(p => p.Name == type.FullName);
      if (c != null) return c;
      c = new PluginConfiguration(type.FullName);
      PluginDefaultEnabledAttribute attribute = (PluginDefaultEnabledAttribute)Attribute.GetCustomAttribute(type, typeof(PluginDefaultEnabledAttribute));
      // Without the attribute a new plug-in starts enabled; the new configuration is added so it
      // is kept from then on.
      c.Enabled = attribute == null || attribute.DefaultEnabled;
      this.configuration.Plugins.Add(c);
      return c;
    }

    /// <summary>
    /// A snapshot of the current state for InitializeProperties, with the plug-in's own
    /// configuration as Configuration.
    /// </summary>
    private PropertyComposite GetProperties(PluginComposite plugin) {
      PropertyComposite p = new PropertyComposite();
      p.ClientSize = this.imageBox.ClientSize;
      p.Configuration = plugin.Configuration.ManagedConfiguration;
      p.Cursor = this.imageBox.Cursor;
      p.DisplayedImage = this.imageBox.Image;
      p.Focused = this.imageBox.Focused;
      p.ImageFile = this.imageFile;
      p.MouseOverObject = this.imageBox.MouseOverObject;
      p.SelectedLayer = this.toolBar.SelectedLayer;
      p.SelectedObjects = this.imageBox.SelectedObjects;
      return p;
    }

    /// <summary>
    /// Raises an event of the program and sends it to the plug-ins as the message of the same name.
    /// </summary>
    private void Raise<T>(Action<T> raise, PluginMessages message, T e, object hparam = null) where T : EventArgs {
      // The program's event comes first, then plug-ins see the same arguments object.
      raise(e);
      this.Send(message, e, hparam);
    }

    private void Send(PluginMessages message, object lparam, object hparam) {
      // Iterating a copy of the list; disabled and uninstantiated plug-ins are skipped.
      foreach (PluginComposite p in this.plugins.ToArray())
        if (p.Enabled && p.Plugin != null) this.Deliver(p, message, lparam, hparam);
    }

    private void Deliver(PluginComposite plugin, PluginMessages message, object lparam, object hparam) {
      PluginMessage msg = new PluginMessage(message, lparam, hparam);
      // ProcessMessage takes the message by reference, but the result is not read here.
      plugin.Plugin.ProcessMessage(ref msg);
    }

    /// <summary>
    /// Answers a plug-in's command; results go into msg.Result as Plugin reads them.
    /// </summary>
    private void HandlePluginMessage(Plugin sender, ref PluginMessage msg) {
      // First throws InvalidOperationException when the sender is not in the list.
      PluginComposite plugin = this.plugins.First(p => p.Plugin == sender);
      object l = msg.LParam;
      switch (msg.Message) {
        case PluginMessages.AddImageFormat: this.formats.Add((ImageFormatInfo)l); break;
        case PluginMessages.RemoveImageFormat: this.formats.Remove((ImageFormatInfo)l); break;
        case PluginMessages.AddModifierKey: this.imageBox.MouseModifierKeys.Add((MouseModifierKey)l); break;
        case PluginMessages.RemoveModifierKey: this.imageBox.MouseModifierKeys.Remove((MouseModifierKey)l); break;
        case PluginMessages.BrowseImageFile:
          string path = this.BrowseImageFilename();
          // The file is opened but not displayed; the plug-in receives it, or null on cancel or
          // failure.
          msg.Result = path == null ? null : this.GetImageFile(path);
          break;
        case PluginMessages.CloseImageFile: msg.Result = this.CloseImageFile(); break;
        case PluginMessages.CreateContextMenuEntry: msg.Result = this.contextMenu.CreateEntry(); break;
        case PluginMessages.CreateExportMenuEntry: msg.Result = this.mainMenu.CreateExportMenuEntry(); break;
        case PluginMessages.CreateExtrasMenuEntry: msg.Result = this.mainMenu.CreateExtrasMenuEntry(); break;
        case PluginMessages.CreateFileMenuEntry: msg.Result = this.mainMenu.CreateFileMenuEntry(); break;
        case PluginMessages.CreateHelpMenuEntry: msg.Result = this.mainMenu.CreateHelpMenuEntry(); break;
        case PluginMessages.CreateImportMenuEntry: msg.Result = this.mainMenu.CreateImportMenuEntry(); break;
        case PluginMessages.CreateMainMenuEntry: msg.Result = this.mainMenu.CreateMainMenuEntry(); break;
        case PluginMessages.CreateViewMenuEntry: msg.Result = this.mainMenu.CreateViewMenuEntry(); break;
        case PluginMessages.CreateTabContainer: msg.Result = this.CreateTabContainer(plugin, (string)l); break;
        case PluginMessages.ReleaseTabContainer: this.ReleaseTabContainer(plugin); break;
        case PluginMessages.ShowTab:
          // The first tab with exactly this text is selected; an unknown text changes nothing.
          TabPage page = this.tabs.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == (string)l);
          if (page != null) this.tabs.SelectedTab = page;
          break;
        case PluginMessages.Focus: msg.Result = this.imageBox.Focus(); break;
        case PluginMessages.GetImageFile: msg.Result = this.GetImageFile((string)l); break;
        case PluginMessages.GetImageFormat: msg.Result = this.GetImageFormat((string)l); break;
        case PluginMessages.GetLayers: msg.Result = this.toolBar.Layers; break;
        case PluginMessages.SetLayers: this.toolBar.Layers = (ObjectLayer[])l; break;
        case PluginMessages.OpenImageFile: msg.Result = this.OpenImageFile((IImageFile)l); break;
        case PluginMessages.TryOpenImageFile: msg.Result = this.TryOpenImageFile((string)l); break;
        case PluginMessages.PointToClient: msg.Result = this.imageBox.PointToClient((Point)l); break;
        case PluginMessages.PointToImage: msg.Result = this.imageBox.PointToImage((Point)l); break;
        case PluginMessages.PointToScreen: msg.Result = this.imageBox.PointToScreen((Point)l); break;
        case PluginMessages.RectangleToClient: msg.Result = this.imageBox.RectangleToClient((Rectangle)l); break;
        case PluginMessages.RectangleToImage: msg.Result = this.imageBox.RectangleToImage((Rectangle)l); break;
        case PluginMessages.RectangleToScreen: msg.Result = this.imageBox.RectangleToScreen((Rectangle)l); break;
        case PluginMessages.Refresh: this.imageBox.Refresh(); break;
        case PluginMessages.RefreshBuffer: this.imageBox.RefreshBuffer(); break;
        // Null restores the program's own context menu.
        case PluginMessages.SetContextMenu: this.imageBox.ContextMenuStrip = (ContextMenuStrip)l ?? this.contextMenu._InnerContextMenu; break;
        case PluginMessages.SetCursor: this.imageBox.Cursor = (Cursor)l; break;
        case PluginMessages.SetDisplayedImage: this.imageBox.Image = (Bitmap)l; break;
        case PluginMessages.SetSelectedObjects: this.imageBox.SetSelectedObjects((ImageObject[])l); break;
        // TryExecute passes an empty argument array; TryExecuteArgs takes the arguments from
        // HParam.
        case PluginMessages.TryExecute: this.TryExecute((IImageAnalysisProcess)l, new KeyValuePair[0]); break;
        case PluginMessages.TryExecuteArgs: this.TryExecute((IImageAnalysisProcess)l, (KeyValuePair[])msg.HParam); break;
      }
    }

    /// <summary>
    /// A tab page named <paramref name="name"/> for the plug-in, in place of one it had; returns its panel.
    /// </summary>
    private Panel CreateTabContainer(PluginComposite plugin, string name) {
      // Each plug-in has at most one tab page; a new request replaces its old page.
      this.ReleaseTabContainer(plugin);
      TabPage page = new TabPage(name);
      Panel panel = new Panel();
      panel.Dock = DockStyle.Fill;
      page.Controls.Add(panel);
      plugin.TabPage = page;
      this.tabs.TabPages.Add(page);
      this.UpdateTabSide();
      return panel;
    }

    private void ReleaseTabContainer(PluginComposite plugin) {
      // A plug-in without a page is left alone, so releasing twice is harmless.
      if (plugin.TabPage == null) return;
      this.tabs.TabPages.Remove(plugin.TabPage);
      plugin.TabPage.Dispose();
      plugin.TabPage = null;
      this.UpdateTabSide();
    }

    /// <summary>
    /// Shows the tab side while a tab page exists, at the configured splitter distance.
    /// </summary>
    private void UpdateTabSide() {
      bool collapse = this.tabs.TabPages.Count == 0;
      // Only a change between no tab pages and some tab pages moves the splitter.
      if (collapse == this.split.Panel2Collapsed) return;
      // The distance is stored on collapsing so the tab side returns at the same size.
      if (collapse) this.configuration.SplitterDistance = this.split.SplitterDistance;
      this.split.Panel2Collapsed = collapse;
      // The distance is clamped to the room left: height 600, Panel2MinSize 25, SplitterWidth 4
      // gives 571, so a stored 700 becomes 571; when 571 is not above Panel1MinSize the distance
      // stays as it is.
      int maximum = this.split.Height - this.split.Panel2MinSize - this.split.SplitterWidth;
      if (!collapse && maximum > this.split.Panel1MinSize)
        this.split.SplitterDistance = Math.Max(this.split.Panel1MinSize, Math.Min(this.configuration.SplitterDistance, maximum));
    }
    #endregion

    #region Fields
    private readonly ProgramConfiguration configuration;
    /// <summary>
    /// Order matters: GetImageFormat takes the last match.
    /// </summary>
    private readonly List<ImageFormatInfo> formats = new List<ImageFormatInfo>();
    /// <summary>
    /// Holds every plug-in found, disabled ones included, in load order.
    /// </summary>
    private readonly List<PluginComposite> plugins = new List<PluginComposite>();
    internal readonly ImageObjectBox imageBox = new ImageObjectBox();
    internal readonly ProgramMainMenu mainMenu = new ProgramMainMenu();
    internal readonly ProgramToolBar toolBar = new ProgramToolBar();
    internal readonly ProgramStatusBar statusBar = new ProgramStatusBar();
    internal readonly ProgramContextMenu contextMenu = new ProgramContextMenu();
    internal readonly TabControlEx tabs = new TabControlEx();
    private readonly SplitContainer split = new SplitContainer();
    /// <summary>
    /// The open file is owned here and disposed on closing or Dispose.
    /// </summary>
    private IImageFile imageFile;
    #endregion
  }
}
