/*
 * Tests opening, closing, recent files, zoom, snapshots and file drops on ProgramControl, using
 * pictures from Host.Picture and layers from Host.Layer. Internal fields such as imageBox,
 * statusBar, toolBar and mainMenu are used directly, and Program's private static members are
 * reached by reflection.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.Configuration;
using ValvaRio.CognitionMaster.VisualComponents;
using Xunit;

namespace ValvaRio.CognitionMaster.Tests {
  public class ImageTests {
    [Fact]
    public void OpeningShowsTheImageAndEnablesItsItems() {
      var control = new ProgramControl(new ProgramConfiguration());
      string path = Host.Picture(".bmp");
      int opened = 0;
      // Counts ImageFileOpened events, to show one successful open raises it exactly once.
      control.ImageFileOpened += delegate { opened++; };
      Assert.True(control.CanOpenImageFile(path));
      Assert.True(control.TryOpenImageFile(path));
      Assert.Equal(1, opened);
      Assert.Equal(Path.GetFileName(path), control.ImageFile.Name);
      Assert.Equal(new Size(40, 30), control.imageBox.Image.Size);
      // The status bar shows the size as "width x height".
      Assert.Equal("40 x 30", control.statusBar.ImageSize);
      Assert.Equal(path, control.statusBar.Url);
      Assert.True(Host.MenuItem(control, "Snapshot").Enabled);
      Assert.True(control.toolBar.InnerControl.FindItems("ZoomIn").Single().Enabled);
      // The file just opened heads the recent files list.
      Assert.Equal(path, control.GetCurrentConfiguration().RecentFiles[0].Url);
    }

    [Fact]
    public void TheOpenButtonOpensTheChosenFile() {
      var control = new ProgramControl(new ProgramConfiguration());
      string path = Host.Picture(".gif");
      // The toolbar Open button shows a file dialog, and the chosen path must be what gets opened.
      Host.WhileShown<Form>(() => control.toolBar.InnerControl.FindItems("Open").Single().PerformClick(), dialog => Host.ChooseFile(dialog, path));
      Assert.Equal(path, control.ImageFile.Url);
    }

    [Fact]
    public void FilesThatCannotBeOpenedGiveFalse() {
      var control = new ProgramControl(new ProgramConfiguration());
      string corrupt = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
      File.WriteAllText(corrupt, "no picture");
      string unknown = Path.ChangeExtension(Host.Picture(), ".xyz");
      // The target name takes the first picture's path with .xyz, and a second picture is moved
      // there. The result is a valid picture under an extension the program does not list.
      File.Move(Host.Picture(), unknown);
      // There are four failing inputs: an empty path, a missing file, a picture with an unknown
      // extension, and a .png holding only text. Each must give false and leave no image open.
      foreach (string path in new[] { "", "/no/such/file.png", unknown, corrupt }) {
        Assert.False(control.TryOpenImageFile(path));
        Assert.Null(control.ImageFile);
      }
      Assert.False(control.CanOpenImageFile(unknown));
      // With no image open, Close stays disabled.
      Assert.False(Host.MenuItem(control, "Close").Enabled);
    }

    [Fact]
    public void RecentFilesAreNewestFirstWithoutRepeatsAndAtMostTen() {
      var control = new ProgramControl(new ProgramConfiguration());
      string first = Host.Picture();
      control.TryOpenImageFile(first);
      // There are 12 opens of 11 distinct files. After the tenth new picture the list holds those
      // ten, newest first, and first has dropped out; reopening first puts it at the front, so
      // recent[1] is the tenth picture.
      for (int i = 0; i < 10; i++) control.TryOpenImageFile(Host.Picture());
      control.TryOpenImageFile(first);
      var recent = control.GetCurrentConfiguration().RecentFiles.ToArray();
      Assert.Equal(10, recent.Length);
      Assert.Equal(first, recent[0].Url);
      // Reopening moves an entry rather than adding it again.
      Assert.Single(recent, l => l.Url == first);
      // The Recent files submenu is found in the drop-down that owns Open, by its localized text.
      var menu = ((System.Windows.Forms.ToolStripMenuItem)Host.MenuItem(control, "Open").OwnerItem).DropDownItems
        .OfType<System.Windows.Forms.ToolStripMenuItem>().Single(i => i.Text == Internals.Strings["ProgramMainMenu.RecentFiles"]);
      Assert.Equal(10, menu.DropDownItems.Count);
      // Clicking the second entry opens recent[1].
      menu.DropDownItems[1].PerformClick();
      Assert.Equal(recent[1].Url, control.ImageFile.Url);
    }

    [Fact]
    public void CloseClearsTheImageUnlessCancelled() {
      var control = new ProgramControl(new ProgramConfiguration());
      control.TryOpenImageFile(Host.Picture());
      control.toolBar.Layers = new[] { Host.Layer("a") };
      // The handler reads cancel at each close, so the first click is refused and the second goes
      // through.
      bool cancel = true;
      int closed = 0;
      control.ImageFileClosing += (sender, e) => e.Cancel = cancel;
      control.ImageFileClosed += delegate { closed++; };
      Host.MenuItem(control, "Close").PerformClick();
      // The cancelled close leaves the image open.
      Assert.NotNull(control.ImageFile);
      cancel = false;
      Host.MenuItem(control, "Close").PerformClick();
      Assert.Null(control.ImageFile);
      Assert.Null(control.imageBox.Image);
      // A successful close also empties the layers.
      Assert.Empty(control.toolBar.Layers);
      // Only the close that succeeded raised ImageFileClosed.
      Assert.Equal(1, closed);
      Assert.False(Host.MenuItem(control, "Close").Enabled);
      Assert.False(control.toolBar.InnerControl.FindItems("FitToWindow").Single().Enabled);
    }

    [Fact]
    public void OpeningAnotherFileClosesTheFirst() {
      var control = new ProgramControl(new ProgramConfiguration());
      control.TryOpenImageFile(Host.Picture());
      int closed = 0;
      control.ImageFileClosed += delegate { closed++; };
      string second = Host.Picture(".bmp");
      Assert.True(control.TryOpenImageFile(second));
      Assert.Equal(1, closed);
      Assert.Equal(second, control.ImageFile.Url);
    }

    [Fact]
    public void ZoomItemsChangeTheViewAndFitRestoresIt() {
      var control = new ProgramControl(new ProgramConfiguration());
      control.TryOpenImageFile(Host.Picture());
      // The zoom right after opening is the fitted zoom, used as the reference below.
      float fitted = control.imageBox.Navigation.Zoom;
      Host.MenuItem(control, "ZoomIn").PerformClick();
      Assert.True(control.imageBox.Navigation.Zoom > fitted);
      control.toolBar.InnerControl.FindItems("ZoomOut").Single().PerformClick();
      control.toolBar.InnerControl.FindItems("ZoomOut").Single().PerformClick();
      Assert.True(control.imageBox.Navigation.Zoom < fitted);
      // An extra key press before fitting, so FitToWindow must restore the fitted zoom from
      // whatever the zoom is now.
      Host.Send(control.imageBox, "OnKeyDown", new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Add));
      Host.MenuItem(control, "FitToWindow").PerformClick();
      Assert.Equal(fitted, control.imageBox.Navigation.Zoom);
    }

    [Theory]
    [InlineData(".png", "Png")]
    [InlineData(".bmp", "Bmp")]
    [InlineData(".jpg", "Jpeg")]
    [InlineData(".tiff", "Tiff")]
    public void SnapshotSavesThePictureWithItsObjectsInTheChosenFormat(string extension, string format) {
      var control = new ProgramControl(new ProgramConfiguration());
      control.TryOpenImageFile(Host.Picture());
      control.toolBar.Layers = new[] { Host.Layer("a") };
      // This toggles filled rendering, so object 1's area is painted in its red.
      Host.MenuItem(control, "RenderObjectsFilled").PerformClick();
      string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
      control.SaveSnapshot(path);
      using (var saved = new Bitmap(path)) {
        // The ImageFormat property is read by name and compared with the saved file's RawFormat.
        Assert.Equal(typeof(ImageFormat).GetProperty(format).GetValue(null), saved.RawFormat);
        // (13, 12) lies inside object 1 (x 10..17, y 10..15). The check uses loose bounds because
        // JPEG changes pixel values.
        Color red = saved.GetPixel(13, 12);
        Assert.True(red.R > 200 && red.G < 60, red.ToString());
      }
    }
  
    [Fact]
    public void ADropOfOneImageFileOpensIt() {
      var control = new ProgramControl(new ProgramConfiguration());
      Type program = typeof(ProgramControl).Assembly.GetType("ValvaRio.CognitionMaster.Program");
      // Program's drag handlers act on its private static control, which is set to this one here.
      program.GetField("programControl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, control);
      // Builds FileDrop data with all effects allowed and the effect starting at None.
      Func<string[], DragEventArgs> drop = files => new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
      Action<string, DragEventArgs> call = (name, e) => program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, e });
      string path = Host.Picture();
      DragEventArgs two = drop(new[] { path, Host.Picture() }), one = drop(new[] { path });
      call("OnDragEnter", two);
      call("OnDragDrop", two);
      // With two files the effect stays None and nothing is opened.
      Assert.Equal(DragDropEffects.None, two.Effect);
      Assert.Null(control.ImageFile);
      call("OnDragEnter", one);
      call("OnDragDrop", one);
      // With one file the drop is accepted and that file opens.
      Assert.Equal(DragDropEffects.All, one.Effect);
      Assert.Equal(path, control.ImageFile.Url);
    }
  }
}
