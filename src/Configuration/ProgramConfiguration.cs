/*
 * Loads and saves the program's settings as an XML document: window placement, object colours and
 * render flags, UI language, the plugin dialog layout, per-plugin settings and recent files.
 * Loading goes FromFile or FromBuffer, then FromStream, which parses the XML, then FromXmlDoc,
 * which fills a fresh default instance through ParseXml and ReadContent10. Any exception raised
 * while parsing or reading becomes one that carries the localized FileCorrupt message from
 * Internals.Strings. Saving builds the matching element tree in SaveToBuffer with the CreateNode
 * overloads. Reading finds every element and attribute by name, so names must stay identical in
 * both halves.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using ValvaRio;
using ValvaRio.Collections;
using ValvaRio.Globalization;
using ValvaRio.IO;
using ValvaRio.Documents;

namespace ValvaRio.CognitionMaster.Configuration
{
	public sealed class ProgramConfiguration : XmlFileBase
	{

		/// <summary>
		/// This value is written as the root Version attribute and also as the XML declaration
		/// version. XmlDocument accepts only "1.0" for the declaration, so the value cannot change
		/// while it feeds both.
		/// </summary>
		const string								WRITING_FILE_VERSION = "1.0";

		/// <summary>
		/// Key looked up in Internals.Strings to get the localized text for an unreadable file.
		/// </summary>
		const string								FileCorrupt = "ProgramConfiguration.FileCorrupt";
		
		FormWindowState								windowState;								
		Color										highlightObjectColor;
		ManagePluginsDialogConfiguration			managePluginsDialog;
		Documents.DocumentHistory					recentFiles;
		bool										showObjectInformation;
		bool										renderObjectContours;
		Color										defaultObjectColor;
		bool										renderObjectsFilled;
		PluginConfigurationCollection				plugins;
		Rectangle									windowBounds;
		int											splitterDistance;

		Language									language;
		Size										clientSize;		
		/// <summary>
		/// Set only by ParseXml. It stays false for new and copied instances.
		/// </summary>
		bool										isWellKnownVersion;

		public Size
		ClientSize
		{
			get { return (clientSize); }
			set { clientSize = value; }
		}
		
		public Color
		DefaultObjectColor
		{
			get { return (defaultObjectColor); }
			set { defaultObjectColor = value; }
		}
		
		public Color
		HighlightObjectColor
		{
			get { return (highlightObjectColor); }
			set { highlightObjectColor = value; }
		}
		
		public Language
		Language
		{
			get { return (language); }
			set { language = value; }
		}

		public bool
		RenderObjectContours
		{
			get { return (renderObjectContours); }
			set { renderObjectContours = value; }
		}
		
		public bool
		RenderObjectsFilled
		{
			get { return (renderObjectsFilled); }
			set { renderObjectsFilled = value; }
		}

		public bool
		ShowObjectInformation
		{
			get { return (showObjectInformation); }
			set { showObjectInformation = value; }
		}

		public int 
		SplitterDistance
		{
			get { return (splitterDistance); }
			set { splitterDistance = value; }
		}

		public Rectangle
		WindowBounds
		{
			get { return (windowBounds); }
			set { windowBounds = value; }
		}
		
		public FormWindowState
		WindowState
		{
			get { return (windowState); }
			set { windowState = value; }
		}

		public ManagePluginsDialogConfiguration
		ManagePluginsDialog
		{
			get { return (managePluginsDialog); }
		}

		public PluginConfigurationCollection
		Plugins
		{
			get { return (plugins); }
		}

		public Documents.DocumentHistory
		RecentFiles
		{
			get { return (recentFiles); }
		}

		public bool
		IsWellKnownVersion
		{
			get { return (isWellKnownVersion); }
		}

		/// <summary>
		/// Names the root element on write and is the path used to find the root on read.
		/// </summary>
		public static string
		FormatName
		{
			get { return ("CognitionMaster.Configuration"); }
		}
		
		public static string
		FileExtension
		{
			get { return (".cmc"); }
		}

		public
		ProgramConfiguration()
		{
			windowBounds = new Rectangle(0, 0, 1024, 768);
			windowState = FormWindowState.Maximized;

			highlightObjectColor = Color.Yellow;
			clientSize = new Size(1008, 730);
			defaultObjectColor = Color.Black;
			showObjectInformation = true;
			renderObjectContours = true;
			renderObjectsFilled = false;
			language = Globalization.Language.Default;
			splitterDistance = 450;

			managePluginsDialog = ManagePluginsDialogConfiguration.Default;
			plugins = new PluginConfigurationCollection();
			recentFiles = new DocumentHistory();
		}
		
		/// <summary>
		/// The dialog settings and each plugin get new objects, and the recent files go into a new
		/// history, so edits to the copy's collections do not reach c. isWellKnownVersion is not
		/// copied and stays false.
		/// </summary>
		public
		ProgramConfiguration(ProgramConfiguration c)
		{
			Accessory.EnsureNotNull("c", c);
			showObjectInformation = c.showObjectInformation;
			highlightObjectColor = c.highlightObjectColor;
			renderObjectContours = c.renderObjectContours;
			renderObjectsFilled = c.renderObjectsFilled;
			defaultObjectColor = c.defaultObjectColor;
			splitterDistance = c.splitterDistance;
			windowBounds = c.windowBounds;
			windowState = c.WindowState;
			clientSize = c.clientSize;
			language = c.language;
			managePluginsDialog = new ManagePluginsDialogConfiguration(c.managePluginsDialog);
			plugins = new PluginConfigurationCollection();
			recentFiles = new DocumentHistory();

			for (int i = 0; i < c.plugins.Count; i++)
			{
				plugins.Add(new PluginConfiguration(c.plugins[i]));
			}
			
			recentFiles.AddRange(c.recentFiles.ToArray());
		}
		
		public static ProgramConfiguration
		Default
		{
			// Builds a new instance on each access, so FromXmlDoc can fill its result without
			// touching a shared object.
			get { return (new ProgramConfiguration()); }
		}

		public static ProgramConfiguration
		FromFile
		(
			string			filename
		)
		{
			// Errors from ReadAllBytes reach the caller unchanged; only XML parsing and reading
			// errors are turned into FileCorrupt.
			return (FromBuffer(File.ReadAllBytes(filename)));
		}
		
		public static ProgramConfiguration
		FromBuffer
		(
			byte[]			buffer
		)
		{
			ProgramConfiguration v;
			MemoryStream s = new MemoryStream(buffer);

			try
			{
				v = FromStream(s);
			}
			finally
			{
				// The finally block closes the stream even when FromStream throws, and the
				// exception then continues to the caller.
				s.Close();
				s.Dispose();
			}

			return (v);
		}
		
		public static ProgramConfiguration
		FromStream
		(
			Stream			s
		)
		{
			XmlDocument d = new XmlDocument();
			// With no resolver, loading does not fetch external DTDs or entities that a file
			// refers to.
			d.XmlResolver = null;

			try
			{
				d.Load(s);
			}
			catch (Exception)
			{
				// Any load failure, malformed XML included, is replaced by an exception that holds
				// only the localized FileCorrupt text.
				string msg = Internals.Strings[FileCorrupt];
				throw new Exception(msg);
			}

			return (FromXmlDoc(d));
		}
		
		public static ProgramConfiguration
		FromXmlDoc
		(
			XmlDocument		document
		)
		{
			// ReadContent10 overwrites every scalar default. The plugin and recent-file lists
			// start empty, so AddRange adds no duplicates.
			ProgramConfiguration result = Default;

			try
			{
				ParseXml(document, result);
			}
			catch (Exception)
			{
				// Any exception raised while reading ends up here, for example a bool.Parse on
				// "yes" or an int.Parse on an empty value, and is reported as FileCorrupt.
				string msg = Internals.Strings[FileCorrupt];
				throw new Exception(msg);
			}

			return result;
		}
		
		public void
		SaveToFile
		(
			string			filename
		)
		{
			File.WriteAllBytes(filename, SaveToBuffer());
		}
		
		public byte[]			 
		SaveToBuffer()
		{
			XmlDocument document = new XmlDocument();
			// Standalone is "yes" and the encoding argument is empty, so the declaration carries
			// no encoding attribute.
			document.AppendChild(document.CreateXmlDeclaration(WRITING_FILE_VERSION, "", "yes"));

			// The root element holds the Version attribute and one child per setting. Plugins are
			// added as repeated Plugin children directly under the root.
			XmlNode node = CreateNode(FormatName, document);
			CreateAttribute("Version", WRITING_FILE_VERSION, document, node);

			// Colours are stored as hex ARGB, bools as "True"/"False", and enums by member name,
			// for example "Maximized".
			CreateNode("HighlightObjectColor", ColorToString(highlightObjectColor), document, node);
			CreateNode("ShowObjectInformation", showObjectInformation.ToString(), document, node);
			CreateNode("DefaultObjectColor", ColorToString(defaultObjectColor), document, node);
			CreateNode("RenderObjectContours", renderObjectContours.ToString(), document, node);
			CreateNode("RenderObjectsFilled", renderObjectsFilled.ToString(), document, node);
			CreateNode("SplitterDistance", splitterDistance.ToString(), document, node);
			CreateNode("WindowState", WindowStateToString(windowState), document, node);
			CreateNode("Language", LanguageToString(language), document, node);
			CreateNode("WindowBounds", windowBounds, document, node);
			CreateNode("ClientSize", clientSize, document, node);
            CreateNode(managePluginsDialog, document, node);
			CreateNode(recentFiles, document, node);
			CreateNodes(plugins, document, node);

			MemoryStream ms = new MemoryStream();
			document.Save(ms);
			byte[] buffer = ms.ToArray();
			ms.Close();
			ms.Dispose();
			return buffer;
		}

		#region -- reading / writing --
		
		/// <summary>
		/// The version is recorded but not branched on: every file is read with the 1.0 layout, and
		/// IsWellKnownVersion tells callers whether the version matched.
		/// </summary>
		private static void ParseXml(XmlDocument document, ProgramConfiguration destination)
		{
			string version;
			XmlNode root = document.SelectSingleNode(FormatName);

			version = ReadAttribute("Version", root);
			destination.isWellKnownVersion = GetIsWellKnownVersion(version);

			ReadContent10(root, destination);
		}
		
		private static void ReadContent10(XmlNode root, ProgramConfiguration destination)
		{
			// Each value is found by element name, so the order of elements in the file does not
			// matter; only their presence and format do.
			destination.highlightObjectColor = StringToColor(ReadNode("HighlightObjectColor", root));
			destination.showObjectInformation = bool.Parse(ReadNode("ShowObjectInformation", root));
			destination.renderObjectContours = bool.Parse(ReadNode("RenderObjectContours", root));
			destination.defaultObjectColor = StringToColor(ReadNode("DefaultObjectColor", root));
			destination.renderObjectsFilled = bool.Parse(ReadNode("RenderObjectsFilled", root));
			destination.splitterDistance = int.Parse(ReadNode("SplitterDistance", root));
			destination.windowState = StringToWindowState(ReadNode("WindowState", root));
			destination.language = StringToLanguage(ReadNode("Language", root));
			destination.windowBounds = ReadRectangle("WindowBounds", root);
			destination.clientSize = ReadSize("ClientSize", root);
			Read(root, destination.managePluginsDialog);
			destination.plugins.AddRange(ReadPluginConfigurations(root));
			destination.recentFiles.AddRange(ReadRecentFiles(root));
		}

		private void
		CreateNode
		(
			string						name,
			Size						s,
			XmlDocument					document,
			XmlNode						parent
		)
		{
			// Writes, for example, ClientSize with Width="1008" Height="730", the attribute names
			// ReadSize looks for.
			XmlNode node =  CreateNode(name, document, parent);
			CreateAttribute("Width", s.Width.ToString(), document, node);
			CreateAttribute("Height", s.Height.ToString(), document, node);
		}
		
		private void
		CreateNode
		(
			string						name,
			Rectangle					r,
			XmlDocument					document,
			XmlNode						parent
		)
		{
			// The default bounds give X="0" Y="0" Width="1024" Height="768", and ReadRectangle
			// reads the same four names.
			XmlNode node =  CreateNode(name, document, parent);
			CreateAttribute("X", r.X.ToString(), document, node);
			CreateAttribute("Y", r.Y.ToString(), document, node);
			CreateAttribute("Width", r.Width.ToString(), document, node);
			CreateAttribute("Height", r.Height.ToString(), document, node);
		}
		
        private void
        CreateNode
        (
            ManagePluginsDialogConfiguration	c,
            XmlDocument	document,
            XmlNode		parent
        )
        {
            XmlNode node = CreateNode("ManagePluginsDialog", document, parent);

            CreateNode("Size", c.Size, document, node);
            CreateNode("LocationColumnWidth", c.LocationColumnWidth.ToString(), document, node);
            CreateNode("VersionColumnWidth", c.VersionColumnWidth.ToString(), document, node);
            CreateNode("StatusColumnWidth", c.StatusColumnWidth.ToString(), document, node);
            CreateNode("NameColumnWidth", c.NameColumnWidth.ToString(), document, node);
        }
		
		private void
		CreateNode
		(
			DocumentHistory				recentFiles,
			XmlDocument					document,
			XmlNode						parent
		)
		{
			// Writes one File element per history entry in index order, with Text and Url
			// attributes, and ReadRecentFiles restores them in that order. An empty history still
			// writes an empty RecentFiles element, which reading requires.
			XmlNode node = CreateNode("RecentFiles", document, parent);

			for (int i = 0; i < recentFiles.Count; i++)
			{
				XmlNode file;
				Link link = recentFiles[i];

				file = CreateNode("File", document, node);
				
				CreateAttribute("Text", link.Text, document, file);
				CreateAttribute("Url", link.Url, document, file);
			}
		}
		
		private void
		CreateNodes
		(
			PluginConfigurationCollection		plugins,
			XmlDocument							document,
			XmlNode								parent
		)
		{
			for (int i = 0; i < plugins.Count; i++)
			{
				PluginConfiguration pc = plugins[i];

				// Each Plugin element has a Name attribute, an Enabled child and a
				// ManagedConfiguration child with one Entry per pair. ManagedConfiguration is
				// written even when empty, because reading needs it.
				XmlNode node = CreateNode("Plugin", document, parent);
				CreateAttribute("Name", pc.Name, document, node);
				CreateNode("Enabled", pc.Enabled.ToString(), document, node);
				
				XmlNode managedConfigurationNode = CreateNode("ManagedConfiguration", document, node);
				
				for (int j = 0; j < pc.ManagedConfiguration.Count; j++)
				{
					KeyValuePair kvp = pc.ManagedConfiguration[j];

					XmlNode entryNode = CreateNode("Entry", document, managedConfigurationNode);
					CreateAttribute("Key", kvp.Key, document, entryNode);
					CreateAttribute("Value", kvp.Value, document, entryNode);
				}
			}
		}
		
		private static Size
		ReadSize
		(
			string						name,
			XmlNode						parent
		)
		{
			parent = parent.SelectSingleNode(name);

			int h = int.Parse(ReadAttribute("Height", parent));
			int w = int.Parse(ReadAttribute("Width", parent));

			return new Size(w, h);
		}

		private static Rectangle
		ReadRectangle
		(
			string						name,
			XmlNode						parent
		)
		{
			parent = parent.SelectSingleNode(name);

			int h = int.Parse(ReadAttribute("Height", parent));
			int w = int.Parse(ReadAttribute("Width", parent));
			int y = int.Parse(ReadAttribute("Y", parent));
			int x = int.Parse(ReadAttribute("X", parent));

			return new Rectangle(x, y, w, h);
		}
        
        private static void Read(XmlNode parent, ManagePluginsDialogConfiguration destination)
        {
            // If this element is missing, parent becomes null, ReadSize throws on it, and the load
            // fails as FileCorrupt.
            parent = parent.SelectSingleNode("ManagePluginsDialog");

			destination.Size = ReadSize("Size", parent);
			destination.LocationColumnWidth = int.Parse(ReadNode("LocationColumnWidth", parent));
			destination.VersionColumnWidth = int.Parse(ReadNode("VersionColumnWidth", parent));
			destination.StatusColumnWidth = int.Parse(ReadNode("StatusColumnWidth", parent));
			destination.NameColumnWidth = int.Parse(ReadNode("NameColumnWidth", parent));
		}
		
		private static Link[]
		ReadRecentFiles
		(
			XmlNode						parent
		)
		{
			List<Link> recentFiles = new List<Link>();
			// A missing RecentFiles element makes SelectNodes run on null, which throws and fails
			// the load. An empty element gives an empty history.
			XmlNodeList fileList = parent.SelectSingleNode("RecentFiles").SelectNodes("File");

			for (int i = 0; i < fileList.Count; i++)
			{
				XmlNode file = fileList[i];
				
				Link link;
				link = Link.Empty;
				link.Text = ReadAttribute("Text", file);
				link.Url = ReadAttribute("Url", file);
				
				recentFiles.Add(link);
			}

			return recentFiles.ToArray();
		}

		private static PluginConfiguration[]
		ReadPluginConfigurations
		(
			XmlNode						parent
		)
		{
			List<PluginConfiguration> plugins = new List<PluginConfiguration>();
			PluginConfiguration plc;
			// Only direct Plugin children of the root match, as CreateNodes writes them. Plugins
			// with the same Name are all kept, without merging.
			XmlNodeList pluginList = parent.SelectNodes("Plugin");

			for (int i = 0; i < pluginList.Count; i++)
			{
				XmlNodeList entryList;
				KeyValuePair kvp;
				XmlNode plugin, entryNode;
				string name;
				
				plugin = pluginList[i];
				name = ReadAttribute("Name", plugin);

				plc = new PluginConfiguration(name);
				plc.Enabled = bool.Parse(ReadNode("Enabled", plugin));
				
				// Each Plugin needs a ManagedConfiguration child, or the null result throws and
				// the load fails.
				entryList = plugin.SelectSingleNode("ManagedConfiguration").SelectNodes("Entry");

				for (int j = 0; j < entryList.Count; j++)
				{
					entryNode = entryList[j];

					kvp = KeyValuePair.Empty;
					kvp.Value = ReadAttribute("Value", entryNode);
					kvp.Key = ReadAttribute("Key", entryNode);

					plc.ManagedConfiguration.Add(kvp);
				}

				plugins.Add(plc);
			}

			return plugins.ToArray();
		}

		private static string
		ColorToString
		(
			Color				c
		)
		{
			// ToArgb packs alpha, red, green and blue into one int, and "X" prints it as hex, so
			// Color.Yellow gives "FFFFFF00".
			return c.ToArgb().ToString("X");
		}
		
		private static Color
		StringToColor
		(
			string				s
		)
		{
			// HexNumber maps eight hex digits back onto the signed int, so "FFFFFF00" becomes -256
			// and FromArgb rebuilds the same channels. The result is an unnamed ARGB colour, so it
			// does not compare equal to the named Color.Yellow.
			return (Color.FromArgb(int.Parse(s, NumberStyles.HexNumber)));
		}
	
		private static string
		LanguageToString
		(
			Language			 language
		)
		{
			return (language.ToString());
		}
	
		private static Language
		StringToLanguage
		(
			string				 s
		)
		{
			// Matches the member name that LanguageToString writes. Enum.Parse also accepts a
			// numeric string.
			return ((Language)Enum.Parse(typeof(Language), s));
		}

		private static string
		WindowStateToString
		(
			FormWindowState		windowState
		)
		{
			return (windowState.ToString());
		}
		
		private static FormWindowState
		StringToWindowState
		(
			string				s
		)
		{
			return ((FormWindowState)Enum.Parse(typeof(FormWindowState), s));
		}

		private static bool
		GetIsWellKnownVersion
		(
			string				version
		)
		{
			// Exact string comparison: "1.00" or "1.1" gives false, and such files are still read
			// with the 1.0 layout.
			if (version == WRITING_FILE_VERSION)
			{
				return true;
			}

			return false;
		}

		#endregion

	}
}
