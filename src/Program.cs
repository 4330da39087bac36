/*
 * Sets process-wide UI options and an exception dialog, then loads the configuration from a
 * command-line file or a per-user default. It builds a main form hosting a ProgramControl, loads
 * plugins from DLLs in two folders, opens the first openable argument and runs the message loop.
 * After a normal exit it writes window state and bounds back and saves the configuration. The
 * static fields are shared with the event handlers, which rely on Main creating form and
 * programControl first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using System.Threading;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.Configuration;
using ValvaRio.CognitionMaster.VisualComponents;
using ValvaRio.IO;
using ValvaRio.VisualComponents.Dialogs;

namespace ValvaRio.CognitionMaster {
  static class Program {
    [STAThread]
    static void Main(string[] args) {
      Control.CheckForIllegalCrossThreadCalls = false;
      // This must run before the first window is created, otherwise it throws
      // InvalidOperationException.
      Application.SetCompatibleTextRenderingDefault(false);
      Application.EnableVisualStyles();
      Application.ThreadException += new ThreadExceptionEventHandler(OnInternalThreadException);
      Accessory.RedirectAssemblyBinding(Application.StartupPath);
      Accessory.Icon = Internals.Resources.LoadAsIcon(ValvaRio.CognitionMaster.Resources.InternalResource.Icon);
      Accessory.Title = PRODUCT_NAME;
      #region Load Program Configuration
      string configurationPath = GetConfigurationFilename(args, out configurationName);
      ProgramConfiguration configuration;
      // Any exception from reading the file falls back to the default configuration, so a bad file
      // never stops start-up.
      try {
        configuration = ProgramConfiguration.FromFile(configurationPath);
      } catch (Exception) { configuration = ProgramConfiguration.Default; }
      Accessory.Language = configuration.Language;
      #endregion
      #region Initialize Form
      form = new System.Windows.Forms.Form();
      form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      form.Text = configurationName;
      form.Icon = Accessory.Icon;
      form.AllowDrop = true;
      form.DragEnter += new System.Windows.Forms.DragEventHandler(OnDragEnter);
      form.Closing += new System.ComponentModel.CancelEventHandler(OnFormClosing);
      form.DragDrop += new System.Windows.Forms.DragEventHandler(OnDragDrop);
      programControl = new ProgramControl(configuration);
      programControl.Dock = DockStyle.Fill;
      programControl.Parent = form;
      programControl.ImageFileOpened += delegate { UpdateText(); };
      programControl.ImageFileClosed += delegate { UpdateText(); };
      programControl.ExitRequested += delegate { form.Close(); };
      form.Bounds = ValvaRio.VisualComponents.VisualComponent.EnsureVisible(configuration.WindowBounds);
      form.WindowState = configuration.WindowState;
      form.Show();
      #endregion
      #region Run Program
      var assemblies = FindPluginAssemblies();
      programControl.LoadPlugins(assemblies);
      // GetOpenArgument returns an empty string when no argument can be opened, and that is still
      // passed on.
      programControl.TryOpenImageFile(GetOpenArgument(args));
      try {
        System.Windows.Forms.Application.Run(form);
      } catch (Exception ex) {
        // If the loop itself throws, the error is shown, the form is closed as far as possible,
        // and Main returns without saving the configuration.
        UnhandledExceptionDialog.ShowDialogShortcut(ex);
        #region Extra Security
        try {
          form.Close();
        } catch (Exception) { }
        return;
        #endregion
      }
      #endregion
      #region Save Program Configuration
      configuration = programControl.GetCurrentConfiguration();
      // A maximized window keeps that state but saves RestoreBounds so its normal size survives. A
      // minimized one is saved as Normal, so the next start never opens minimized.
      switch (form.WindowState) {
        case System.Windows.Forms.FormWindowState.Maximized:
          configuration.WindowState = System.Windows.Forms.FormWindowState.Maximized;
          configuration.WindowBounds = form.RestoreBounds;
          break;
        case System.Windows.Forms.FormWindowState.Minimized:
          configuration.WindowState = System.Windows.Forms.FormWindowState.Normal;
          configuration.WindowBounds = form.RestoreBounds;
          break;
        default:
          configuration.WindowState = System.Windows.Forms.FormWindowState.Normal;
          configuration.WindowBounds = form.Bounds;
          break;
      }
      try {
        configuration.SaveToFile(configurationPath);
      } catch (Exception) { }
      #endregion
    }

    private const string PRODUCT_PATH = "\\#Accessory\\CognitionMaster";
    private const string PRODUCT_NAME = "CognitionMaster";

    /// <summary>
    /// Only a drop of exactly one file is acted on; a drop of several files is ignored.
    /// </summary>
    private static void OnDragDrop(object sender, DragEventArgs e) {
      if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
      string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop, false);
      if (filenames == null || filenames.Length != 1) return;
      programControl.TryOpenImageFile(filenames[0]);
    }

    /// <summary>
    /// Effect is changed only when exactly one file is dragged and ProgramControl says it can open
    /// it. In every other case this handler leaves it unchanged.
    /// </summary>
    private static void OnDragEnter(object sender, DragEventArgs e) {
      if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
      string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop, false);
      if (filenames == null || filenames.Length != 1) return;
      if (!programControl.CanOpenImageFile(filenames[0])) return;
      e.Effect = DragDropEffects.All;
    }

    private static void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e) {
      // If ReportProgramClosing returns false, the close is cancelled and the control stays alive;
      // only an accepted close disposes it.
      if (!programControl.ReportProgramClosing()) { e.Cancel = true; return; }
      programControl.Dispose();
    }

    private static void OnInternalThreadException(object sender, ThreadExceptionEventArgs e) {
      UnhandledExceptionDialog.ShowDialogShortcut(e.Exception);
    }

    /// <summary>
    /// Finds all plugin assemblies.
    /// </summary>
    private static string[] FindPluginAssemblies() {
      // Collects DLL paths from the shared Plugins folder first, then from the startup folder. A
      // failure listing either folder, such as a missing directory, just contributes no files.
      string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
      programData += PRODUCT_PATH + "\\Plugins";
      List<string> filenames = new List<string>();
      try {
        filenames.AddRange(Directory.GetFiles(programData, "*.dll"));
      } catch (Exception) { }
      try {
        filenames.AddRange(Directory.GetFiles(Application.StartupPath, "*.dll"));
      } catch (Exception) { }
      return filenames.ToArray();
    }

    /// <summary>
    /// The first argument ending in the configuration extension, compared after ToLower, wins and
    /// supplies configurationName. For example, for args {"photo.png", "lab" + extension} the
    /// second is returned. With no match, the name stays PRODUCT_NAME and the per-user default path
    /// is used.
    /// </summary>
    private static string GetConfigurationFilename(string[] args, out string configurationName) {
      configurationName = PRODUCT_NAME;
      string extension = ValvaRio.CognitionMaster.Configuration.ProgramConfiguration.FileExtension.ToLower();
      for (int i = 0; i < args.Length; i++)
        if (args[i].ToLower().EndsWith(extension)) {
          configurationName = Io.GetNameFromFilename(args[i]);
          return args[i];
        }
      return GetDefaultConfigurationFilename(Environment.UserName);
    }

    private static string GetDefaultConfigurationFilename(string user) {
      string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
      programData += PRODUCT_PATH + "\\Configuration\\" + user + ProgramConfiguration.FileExtension;
      return programData;
    }

    /// <summary>
    /// Returns the first argument ProgramControl reports it can open, or an empty string when none
    /// qualifies.
    /// </summary>
    private static string GetOpenArgument(string[] args) {
      for (int i = 0; i < args.Length; i++)
        if (programControl.CanOpenImageFile(args[i])) return args[i];
      return "";
    }

    private static void UpdateText() {
      string name;
      // The title is the image name followed by " - " and configurationName, or configurationName
      // alone when no file is open.
      if (programControl.ImageFile != null) name = programControl.ImageFile.Name + " - "; else name = "";
      name += configurationName;
      form.Text = name;
    }

    #region Fields
    private static string configurationName;
    private static ProgramControl programControl;
    private static Form form;
    #endregion
  }
}
