/*
 * Builds the application's menu bar inside a boxed MenuStripEx and turns menu clicks into two
 * events: ItemClicked, which carries a string key, and OpenRecentFile, which carries a Link. The
 * constructor creates the File, View, Extras and Help menus with localized captions. The
 * Create*MenuEntry methods let callers add entries at fixed positions relative to those built-in
 * items. The host changes checked and enabled state by item key through SetItemChecked and
 * SetItemEnabled, and rebuilds the Recent Files submenu with UpdateRecentFiles.
 */
using System;
using ValvaRio.Documents;
using ValvaRio.Resources;
using ValvaRio.VisualComponents;
using System.Windows.Forms;

namespace ValvaRio.CognitionMaster.VisualComponents
{
	/// <summary>
	/// Provides the main menu for Cognition Master.
	/// </summary>
	public sealed class ProgramMainMenu : BoxedControl<MenuStripEx>
	{
		#region Formatters
		/// <summary>
		/// Each constant is a lookup key into Internals.Strings for a menu caption, not the caption
		/// itself. It is separate from the plain Name and event key strings set in the constructor.
		/// </summary>
		private const string ShowObjectInformation = "ProgramMainMenu.ShowObjectInformation";
		private const string RenderObjectContours = "ProgramMainMenu.RenderObjectContours";
		private const string RenderObjectsFilled = "ProgramMainMenu.RenderObjectsFilled";
		private const string ManagePlugins = "ProgramMainMenu.ManagePlugins";
		private const string RecentFiles = "ProgramMainMenu.RecentFiles";
		private const string FitToWindow = "ProgramMainMenu.FitToWindow";
		private const string SaveProfile = "ProgramMainMenu.SaveProfile";
		private const string Snapshot = "ProgramMainMenu.Snapshot";
		private const string ZoomOut = "ProgramMainMenu.ZoomOut";
		private const string Options = "ProgramMainMenu.Options";
		private const string Import = "ProgramMainMenu.Import";
		private const string Export = "ProgramMainMenu.Export";
		private const string ZoomIn = "ProgramMainMenu.ZoomIn";
		private const string Extras = "ProgramMainMenu.Extras";
		private const string Close = "ProgramMainMenu.Close";
		private const string About = "ProgramMainMenu.About";
		private const string Open = "ProgramMainMenu.Open";
		private const string Exit = "ProgramMainMenu.Exit";
		private const string File = "ProgramMainMenu.File";
		private const string View = "ProgramMainMenu.View";
		private const string Help = "ProgramMainMenu.Help";
		#endregion

		/// <summary>
		/// Backing delegate for ItemClicked. RaiseItemClicked invokes it directly, so every click
		/// handler in the constructor ends up here.
		/// </summary>
		private ItemClickedEventHandler itemClicked;
		/// <summary>
		/// Occurs when a menu entry is clicked.
		/// </summary>
		public event ItemClickedEventHandler ItemClicked
		{
			add
			{
				itemClicked += value;
			}
			remove
			{
				itemClicked -= value;
			}
		}

		/// <summary>
		/// Backing delegate for OpenRecentFile, invoked only through RaiseOpenRecentFile when a
		/// recent-file entry is clicked.
		/// </summary>
		private LinkEventHandler openRecentFile;
		/// <summary>
		/// Occurs when the 'Open Recent...' -> 'image.ext' menu entry was clicked.
		/// </summary>
		public event LinkEventHandler OpenRecentFile
		{
			add
			{
				openRecentFile += value;
			}
			remove
			{
				openRecentFile -= value;
			}
		}

		private ToolStripMenuItem tsmiRecentFiles;
		private ToolStripMenuItem tsmiSnapshot;
		private ToolStripMenuItem tsmiImport;
		private ToolStripMenuItem tsmiExport;
		private ToolStripMenuItem tsmiClose;
		private ToolStripMenuItem tsmiOpen;
		private ToolStripMenuItem tsmiExit;
		private ToolStripMenuItem tsmiFile;
		private ToolStripMenuItem tsmiShowObjectInformation;
		private ToolStripMenuItem tsmiRenderObjectContours;
		private ToolStripMenuItem tsmiRenderObjectsFilled;
		private ToolStripMenuItem tsmiFitToWindow;
		private ToolStripMenuItem tsmiZoomOut;
		private ToolStripMenuItem tsmiZoomIn;
		private ToolStripMenuItem tsmiView;
		private ToolStripMenuItem tsmiManagePlugins;
		private ToolStripMenuItem tsmiSaveProfile;
		private ToolStripMenuItem tsmiOptions;
		private ToolStripMenuItem tsmiExtras;
		private ToolStripMenuItem tsmiAbout;
		private ToolStripMenuItem tsmiHelp;

		/// <summary>
		/// Creates a new instance of <see cref="ValvaRio.CognitionMaster.VisualComponents.ProgramMainMenu"/>.
		/// </summary>
		public ProgramMainMenu() : base(new MenuStripEx())
		{
			#region File
			// Items that take a Name use the same string as their event key, which is the key
			// callers pass to SetItemChecked and SetItemEnabled.
			this.tsmiOpen = new ToolStripMenuItem();
			this.tsmiOpen.Image = TangoIconSet.LoadIcon(TangoIcon.DocumentOpen);
			this.tsmiOpen.Text = Internals.Strings[Open];
			this.tsmiOpen.ShortcutKeys = (Keys.Control | Keys.O);
			this.tsmiOpen.Name = "Open";
			this.tsmiOpen.Click += delegate { this.RaiseItemClicked("Open"); };
			this.tsmiClose = new ToolStripMenuItem();
			this.tsmiClose.Text = Internals.Strings[Close];
			// Close starts disabled. The host must enable it through SetItemEnabled("Close", true)
			// once there is something to close.
			this.tsmiClose.Enabled = false;
			this.tsmiClose.Name = "Close";
			this.tsmiClose.Click += delegate { this.RaiseItemClicked("Close"); };
			// Import gets no click handler or Name. It serves only as a parent whose submenu
			// CreateImportMenuEntry fills.
			this.tsmiImport = new ToolStripMenuItem();
			this.tsmiImport.Text = Internals.Strings[Import];
			this.tsmiSnapshot = new ToolStripMenuItem();
			this.tsmiSnapshot.Text = Internals.Strings[Snapshot];
			this.tsmiSnapshot.Name = "Snapshot";
			this.tsmiSnapshot.Enabled = false;
			this.tsmiSnapshot.Click += delegate { this.RaiseItemClicked("Snapshot"); };
			this.tsmiExport = new ToolStripMenuItem();
			this.tsmiExport.Text = Internals.Strings[Export];
			// Snapshot is the Export submenu's only built-in child. CreateExportMenuEntry inserts
			// before the last child, so Snapshot always stays at the bottom.
			this.tsmiExport.DropDownItems.Add(this.tsmiSnapshot);
			this.tsmiRecentFiles = new ToolStripMenuItem();
			this.tsmiRecentFiles.Text = Internals.Strings[RecentFiles];
			this.tsmiExit = new ToolStripMenuItem();
			this.tsmiExit.Text = Internals.Strings[Exit];
			this.tsmiExit.ShortcutKeys = (Keys.Alt | Keys.F4);
			this.tsmiExit.Click += delegate { this.RaiseItemClicked("Exit"); };
			// File ends up with nine children: Open, Close, separator, Import, Export, separator,
			// Recent Files, separator, Exit. CreateFileMenuEntry's offset of 8 depends on that
			// layout.
			this.tsmiFile = new ToolStripMenuItem();
			this.tsmiFile.Text = Internals.Strings[File];
			this.tsmiFile.DropDownItems.Add(this.tsmiOpen);
			this.tsmiFile.DropDownItems.Add(this.tsmiClose);
			this.tsmiFile.DropDownItems.Add(new ToolStripSeparator());
			this.tsmiFile.DropDownItems.Add(this.tsmiImport);
			this.tsmiFile.DropDownItems.Add(this.tsmiExport);
			this.tsmiFile.DropDownItems.Add(new ToolStripSeparator());
			this.tsmiFile.DropDownItems.Add(this.tsmiRecentFiles);
			this.tsmiFile.DropDownItems.Add(new ToolStripSeparator());
			this.tsmiFile.DropDownItems.Add(this.tsmiExit);
			#endregion

			#region View
			this.tsmiZoomOut = new ToolStripMenuItem();
			this.tsmiZoomOut.Image = TangoIconSet.LoadIcon(TangoIcon.ZoomOut);
			this.tsmiZoomOut.Text = Internals.Strings[ZoomOut];
			// ShortcutKeyDisplayString only shows "-" beside the caption and binds no key.
			// Pressing minus does not reach this item through the menu.
			this.tsmiZoomOut.ShortcutKeyDisplayString = "-";
			this.tsmiZoomOut.Name = "ZoomOut";
			this.tsmiZoomOut.Enabled = false;
			this.tsmiZoomOut.Click += delegate { this.RaiseItemClicked("ZoomOut"); };
			this.tsmiZoomIn = new ToolStripMenuItem();
			this.tsmiZoomIn.Image = TangoIconSet.LoadIcon(TangoIcon.ZoomIn);
			this.tsmiZoomIn.Text = Internals.Strings[ZoomIn];
			this.tsmiZoomIn.ShortcutKeyDisplayString = "+";
			this.tsmiZoomIn.Enabled = false;
			this.tsmiZoomIn.Name = "ZoomIn";
			this.tsmiZoomIn.Click += delegate { this.RaiseItemClicked("ZoomIn"); };
			this.tsmiFitToWindow = new ToolStripMenuItem();
			this.tsmiFitToWindow.Image = TangoIconSet.LoadIcon(TangoIcon.ZoomFitBest);
			this.tsmiFitToWindow.Text = Internals.Strings[FitToWindow];
			this.tsmiFitToWindow.ShortcutKeys = Keys.F4;
			this.tsmiFitToWindow.Name = "FitToWindow";
			this.tsmiFitToWindow.Enabled = false;
			this.tsmiFitToWindow.Click += delegate { this.RaiseItemClicked("FitToWindow"); };
			this.tsmiRenderObjectContours = new ToolStripMenuItem();
			this.tsmiRenderObjectContours.Text = Internals.Strings[RenderObjectContours];
			this.tsmiRenderObjectContours.Name = "RenderObjectContours";
			// Clicking does not toggle Checked, because the handler only raises ItemClicked. The
			// host must call SetItemChecked to keep the check mark in step with the rendering
			// mode.
			this.tsmiRenderObjectContours.Checked = true;
			this.tsmiRenderObjectContours.Click += delegate { this.RaiseItemClicked("RenderObjectContours"); };
			this.tsmiRenderObjectsFilled = new ToolStripMenuItem();
			this.tsmiRenderObjectsFilled.Text = Internals.Strings[RenderObjectsFilled];
			this.tsmiRenderObjectsFilled.Name = "RenderObjectsFilled";
			this.tsmiRenderObjectsFilled.Click += delegate { this.RaiseItemClicked("RenderObjectsFilled"); };
			this.tsmiShowObjectInformation = new ToolStripMenuItem();
			this.tsmiShowObjectInformation.Text = Internals.Strings[ShowObjectInformation];
			this.tsmiShowObjectInformation.Name = "ShowObjectInformation";
			this.tsmiShowObjectInformation.Checked = true;
			this.tsmiShowObjectInformation.Click += delegate { this.RaiseItemClicked("ShowObjectInformation"); };
			this.tsmiView = new ToolStripMenuItem();
			this.tsmiView.Text = Internals.Strings[View];
			this.tsmiView.DropDownItems.Add(this.tsmiZoomOut);
			this.tsmiView.DropDownItems.Add(this.tsmiZoomIn);
			this.tsmiView.DropDownItems.Add(new ToolStripSeparator());
			this.tsmiView.DropDownItems.Add(this.tsmiFitToWindow);
			this.tsmiView.DropDownItems.Add(new ToolStripSeparator());
			this.tsmiView.DropDownItems.Add(this.tsmiRenderObjectContours);
			this.tsmiView.DropDownItems.Add(this.tsmiRenderObjectsFilled);
			this.tsmiView.DropDownItems.Add(new ToolStripSeparator());
			this.tsmiView.DropDownItems.Add(this.tsmiShowObjectInformation);
			#endregion

			#region Extras
			// Extras ends up as Save Profile, Manage Plugins, separator, Options. The last two are
			// what CreateExtrasMenuEntry counts back from.
			this.tsmiSaveProfile = new ToolStripMenuItem();
			this.tsmiSaveProfile.Text = Internals.Strings[SaveProfile];
			this.tsmiSaveProfile.Click += delegate { this.RaiseItemClicked("SaveProfile"); };
			this.tsmiManagePlugins = new ToolStripMenuItem();
			this.tsmiManagePlugins.Text = Internals.Strings[ManagePlugins];
			this.tsmiManagePlugins.Click += delegate { this.RaiseItemClicked("ManagePlugins"); };
			this.tsmiOptions = new ToolStripMenuItem();
			this.tsmiOptions.Text = Internals.Strings[Options];
			this.tsmiOptions.Click += delegate { this.RaiseItemClicked("Options"); };
			this.tsmiExtras = new ToolStripMenuItem();
			this.tsmiExtras.Text = Internals.Strings[Extras];
			this.tsmiExtras.DropDownItems.Add(this.tsmiSaveProfile);
			this.tsmiExtras.DropDownItems.Add(this.tsmiManagePlugins);
			this.tsmiExtras.DropDownItems.Add(new ToolStripSeparator());
			this.tsmiExtras.DropDownItems.Add(this.tsmiOptions);
			#endregion

			#region Help
			this.tsmiAbout = new ToolStripMenuItem();
			this.tsmiAbout.Text = Internals.Strings[About];
			this.tsmiAbout.Click += delegate { this.RaiseItemClicked("About"); };
			this.tsmiHelp = new ToolStripMenuItem();
			this.tsmiHelp.Text = Internals.Strings[Help];
			// Help starts with a separator followed by About. CreateHelpMenuEntry's Count - 2 is
			// therefore index 0 until entries are added, and new entries stack above the
			// separator.
			this.tsmiHelp.DropDownItems.Add(new ToolStripSeparator());
			this.tsmiHelp.DropDownItems.Add(this.tsmiAbout);
			#endregion

			//add all this stuff
			this.InnerControl.Items.Add(this.tsmiFile);
			// The top-level order File, View, Extras, Help is what CreateMainMenuEntry's Count - 3
			// relies on.
			this.InnerControl.Items.Add(this.tsmiView);
			this.InnerControl.Items.Add(this.tsmiExtras);
			this.InnerControl.Items.Add(this.tsmiHelp);
		}

		/// <summary>
		/// Each call inserts a blank item at Count - 1, just before Snapshot. With only Snapshot
		/// present the index is 0. After one insert it is 1, so entries appear in creation order
		/// above Snapshot. The returned MenuEntry wraps the item so the caller can configure it.
		/// </summary>
		public MenuEntry CreateExportMenuEntry()
		{
			var item = new ToolStripMenuItem();
			this.tsmiExport.DropDownItems.Insert(this.tsmiExport.DropDownItems.Count - 1, item);
			return new MenuEntry(item);
		}
		/// <summary>
		/// With four children, Count - 2 gives index 2: after Manage Plugins and before the
		/// separator. Because the separator and Options stay last, later entries keep landing in
		/// creation order just above them.
		/// </summary>
		public MenuEntry CreateExtrasMenuEntry()
		{
			var item = new ToolStripMenuItem();
			this.tsmiExtras.DropDownItems.Insert(this.tsmiExtras.DropDownItems.Count - 2, item);
			return new MenuEntry(item);
		}
		/// <summary>
		/// With nine children, Count - 8 gives index 1: between Open and Close. The next call gets
		/// 10 - 8 = 2, so new entries line up in creation order below Open and above Close.
		/// </summary>
		public MenuEntry CreateFileMenuEntry()
		{
			var item = new ToolStripMenuItem();
			this.tsmiFile.DropDownItems.Insert(this.tsmiFile.DropDownItems.Count - 8, item);
			return new MenuEntry(item);
		}
		/// <summary>
		/// Count - 2 counts back past the separator and About, so new entries go above the
		/// separator in creation order.
		/// </summary>
		public MenuEntry CreateHelpMenuEntry()
		{
			var item = new ToolStripMenuItem();
			this.tsmiHelp.DropDownItems.Insert(this.tsmiHelp.DropDownItems.Count - 2, item);
			return new MenuEntry(item);
		}
		/// <summary>
		/// Import has no built-in children, so entries are simply appended in creation order.
		/// </summary>
		public MenuEntry CreateImportMenuEntry()
		{
			var item = new ToolStripMenuItem();
			this.tsmiImport.DropDownItems.Add(item);
			return new MenuEntry(item);
		}
		/// <summary>
		/// With four top-level menus, Count - 3 gives index 1: after File and before View. Each new
		/// top-level menu lands just before View, so they keep creation order.
		/// </summary>
		public MenuEntry CreateMainMenuEntry()
		{
			var item = new ToolStripMenuItem();
			this.InnerControl.Items.Insert(this.InnerControl.Items.Count - 3, item);
			return new MenuEntry(item);
		}
		/// <summary>
		/// Appended after Show Object Information, so plugin entries follow the built-in View
		/// items.
		/// </summary>
		public MenuEntry CreateViewMenuEntry()
		{
			var item = new ToolStripMenuItem();
			this.tsmiView.DropDownItems.Add(item);
			return new MenuEntry(item);
		}
		/// <summary>
		/// Only results that are ToolStripMenuItem are changed, because separators and other
		/// ToolStripItem types have no Checked property. If nothing matches the name, the method
		/// does nothing.
		/// </summary>
		public void SetItemChecked(string item, bool check)
		{
			ToolStripItem[] items = this.InnerControl.FindItems(item);
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i] is ToolStripMenuItem)
				{
					(items[i] as ToolStripMenuItem).Checked = check;
				}
			}
		}
		/// <summary>
		/// Sets Enabled on every item returned for the name. Unlike SetItemChecked, no type filter
		/// is needed, because Enabled exists on every ToolStripItem.
		/// </summary>
		public void SetItemEnabled(string item, bool enable)
		{
			foreach (ToolStripItem i in this.InnerControl.FindItems(item))
			{
				i.Enabled = enable;
			}
		}
		/// <summary>
		/// Rebuilds the Recent Files submenu from scratch on each call, so it replaces the old list
		/// rather than adding to it. The order of the array is the order shown.
		/// </summary>
		public void UpdateRecentFiles(Link[] recentFiles)
		{
			Accessory.EnsureNotNull("recentFiles", recentFiles);
			this.tsmiRecentFiles.DropDownItems.Clear();
			{
				ToolStripMenuItem entry;
				Link file;
				int i = 0;
				for (; i < recentFiles.Length; i++)
				{
					file = recentFiles[i];
					// Empty links are skipped. The submenu can therefore end up shorter than the
					// array, or empty.
					if (file.IsEmpty)
					{
						continue;
					}
					entry = new ToolStripMenuItem();
					entry.Text = file.Text;
					// The Link is kept in Tag so that OnRecentFileClick can recover it from the
					// clicked item without a separate lookup table.
					entry.Tag = file;
					entry.Click += this.OnRecentFileClick;
					this.tsmiRecentFiles.DropDown.Items.Add(entry);
				}
			}
		}

		/// <summary>
		/// All recent-file entries share this handler. Any sender that is not a ToolStripItem, or
		/// whose Tag is not a Link, is ignored, so only entries built by UpdateRecentFiles raise
		/// OpenRecentFile.
		/// </summary>
		private void OnRecentFileClick(object sender, EventArgs e)
		{
			if (!(sender is ToolStripItem))
			{
				return;
			}
			ToolStripItem item = (ToolStripItem)sender;
			if (!(item.Tag is Link))
			{
				return;
			}
			Link file = (Link)item.Tag;
			this.RaiseOpenRecentFile(file);
		}

		private void RaiseItemClicked(string item)
		{
			// With no subscribers the click is dropped.
			if (this.itemClicked != null)
			{
				this.itemClicked(this, new ItemClickedEventArgs(item));
			}
		}
		private void RaiseOpenRecentFile(Link file)
		{
			// Like RaiseItemClicked, this does nothing when no handler is attached. Otherwise it
			// passes the Link from the clicked entry's Tag.
			if (this.openRecentFile != null)
			{
				this.openRecentFile(this, new LinkEventArgs(file));
			}
		}
	}
}
