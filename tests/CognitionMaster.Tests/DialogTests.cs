/*
 * These tests drive the dialogs the program opens: options, save profile, about, compiler errors
 * and the unhandled-exception dialog. Each is opened through a menu click or a direct call, and
 * Host.WhileShown acts on it from the idle loop while it is shown modally. Tests that change
 * Accessory.Language reset it to English in finally, so later tests still see English strings.
 * Private static members of Program are reached by reflection.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.Configuration;
using ValvaRio.CognitionMaster.VisualComponents;
using ValvaRio.CognitionMaster.VisualComponents.Dialogs;
using ValvaRio.Globalization;
using ValvaRio.Imaging.Segmentation;
using ValvaRio.VisualComponents.Dialogs;
using Xunit;

namespace ValvaRio.CognitionMaster.Tests {
  public class DialogTests {
    [Fact]
    public void OptionsApplyOnOkOnly() {
      var control = new ProgramControl(new ProgramConfiguration());
      try {
        // A new configuration shows its language as Automatic in the dialog; this first run is
        // cancelled.
        Host.WhileShown<EditConfigurationDialog>(() => PluginTests.ClickExtras(control, "ProgramMainMenu.Options"), dialog => {
          Assert.Equal(Language.Automatic, dialog.Language);
          dialog.Language = Language.English;
          dialog.DialogResult = DialogResult.Cancel;
        });
        // After Cancel, the control's configuration still reports Language.Default.
        Assert.Equal(Language.Default, control.GetCurrentConfiguration().Language);
        Host.WhileShown<EditConfigurationDialog>(() => PluginTests.ClickExtras(control, "ProgramMainMenu.Options"), dialog => {
          dialog.Language = Language.German;
          dialog.DefaultObjectColor = Color.Blue;
          dialog.HighlightObjectColor = Color.Green;
          dialog.DialogResult = DialogResult.OK;
        });
        // After OK, the language is applied to the whole program, and the string table now returns
        // the German menu text.
        Assert.Equal(Language.German, Accessory.Language);
        Assert.Equal("Datei", Internals.Strings["ProgramMainMenu.File"]);
        // The colors chosen in the dialog reach the image box at once.
        Assert.Equal(Color.Blue, control.imageBox.DefaultObjectColor);
        Assert.Equal(Color.Green, control.imageBox.HighlightObjectColor);
        ProgramConfiguration c = control.GetCurrentConfiguration();
        // They are also part of the configuration the control reports.
        Assert.Equal(new object[] { Language.German, Color.Blue, Color.Green }, new object[] { c.Language, c.DefaultObjectColor, c.HighlightObjectColor });
      } finally { Accessory.Language = Language.English; }
    }

    [Fact]
    public void SaveProfileWritesTheCurrentConfiguration() {
      var control = new ProgramControl(ConfigurationTests.Sample());
      string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cmc");
      // The save dialog is matched only as a Form; ChooseFile types the temporary path and accepts
      // it.
      Host.WhileShown<Form>(() => PluginTests.ClickExtras(control, "ProgramMainMenu.SaveProfile"), dialog => Host.ChooseFile(dialog, path));
      // A fresh Sample is used as the expectation, since Sample builds the same values on every
      // call.
      ConfigurationTests.AssertSame(ConfigurationTests.Sample(), ProgramConfiguration.FromFile(path));
    }

    [Theory]
    [InlineData(Language.English)]
    [InlineData(Language.German)]
    public void AboutShowsThePictureOfTheLanguage(Language language) {
      var control = new ProgramControl(new ProgramConfiguration());
      Accessory.Language = language;
      try {
        // The About item is found by position: it is the last entry of the last top-level menu, so
        // reordering the menus changes what this click hits.
        Host.WhileShown<Dialog>(() => control.mainMenu.InnerControl.Items.Cast<ToolStripMenuItem>().Last().DropDownItems.Cast<ToolStripItem>().Last().PerformClick(), dialog => {
          Assert.Equal(Internals.Strings["ProgramControl.About"], dialog.Text);
          // The dialog's client area must match its picture exactly.
          Assert.Equal(dialog.Image.Size, dialog.ClientSize);
          dialog.Close();
        });
      } finally { Accessory.Language = Language.English; }
    }

    [Fact]
    public void CompilerErrorsAreListedAndReturnCloses() {
      // The first entry is a warning and the second an error, so the list must show two different
      // icons.
      var errors = new CompilerErrorCollection {
        new CompilerError("a.cs", 3, 1, "CS0168", "unused variable") { IsWarning = true },
        new CompilerError("a.cs", 7, 2, "CS1002", "; expected")
      };
      var dialog = new CompilerErrorsDialog();
      DialogResult result = DialogResult.None;
      Host.WhileShown<CompilerErrorsDialog>(() => result = dialog.ShowDialog(errors), d => {
        ListView list = d.Controls.OfType<ListView>().Single();
        // Row 1 is the error. After the first column, its row holds exactly the line, the error
        // number and the text; the column value 2 does not appear.
        Assert.Equal(new[] { "7", "CS1002", "; expected" }, list.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text));
        // Image index 0 belongs to the warning and 1 to the error.
        Assert.Equal(new[] { 0, 1 }, list.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));
        // Pressing Return in the list must end the dialog, with OK as its result.
        Host.Send(list, "OnKeyDown", new KeyEventArgs(Keys.Return));
      });
      Assert.Equal(DialogResult.OK, result);
    }

    [Fact]
    public void ThreadExceptionsAreShownAndTheProgramGoesOn() {
      // The handler is private and static, so it is fetched by reflection and invoked with a null
      // sender.
      MethodInfo handler = typeof(ProgramControl).Assembly.GetType("ValvaRio.CognitionMaster.Program")
        .GetMethod("OnInternalThreadException", BindingFlags.NonPublic | BindingFlags.Static);
      Host.WhileShown<UnhandledExceptionDialog>(
        () => handler.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new ObjectNotFoundException(5)) }),
        dialog => {
          // The dialog's text boxes must include the exception's full type name.
          Assert.Contains(dialog.Controls.OfType<TextBox>(), t => t.Text.Contains(typeof(ObjectNotFoundException).FullName));
          dialog.Close();
        });
    }
  }
}
