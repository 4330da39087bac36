/*
 * Holds the size and four list column widths of a plugin-management dialog as plain mutable
 * values, which ProgramConfiguration writes to and reads from its XML file. The parameterless
 * constructor supplies defaults, the copy constructor duplicates all five values, and Default
 * builds a new instance on each access, so callers may change it freely.
 */
using System.Drawing;
using ValvaRio;

namespace ValvaRio.CognitionMaster.Configuration
{
    public sealed class ManagePluginsDialogConfiguration
    {

        int			locationColumnWidth;
        int			versionColumnWidth;
        int			statusColumnWidth;
        int			nameColumnWidth;
        Size		size;

        public Size
        Size
        {
            get { return (size); }
            set { size = value; }
        }

        public int
        NameColumnWidth
        {
            get { return (nameColumnWidth); }
            set { nameColumnWidth = value; }
        }

        public int
        StatusColumnWidth
        {
            get { return (statusColumnWidth); }
            set { statusColumnWidth = value; }
        }

        public int
        VersionColumnWidth
        {
            get { return versionColumnWidth; }
            set { versionColumnWidth = value; }
        }

        public int
        LocationColumnWidth
        {
            get { return (locationColumnWidth); }
            set { locationColumnWidth = value; }
        }


        public
        ManagePluginsDialogConfiguration()
        {
            // The default column widths add up to 370 + 100 + 100 + 200 = 770, which leaves 30
            // units of the 800 default width unassigned.
            locationColumnWidth = 370;
            size = new Size(800, 500);
            versionColumnWidth = 100;
            statusColumnWidth = 100;
            nameColumnWidth = 200;
        }

        public
        ManagePluginsDialogConfiguration
        (
            ManagePluginsDialogConfiguration		c
        )
        {
            Accessory.EnsureNotNull("c", c);
            locationColumnWidth = c.locationColumnWidth;
            versionColumnWidth = c.versionColumnWidth;
            statusColumnWidth = c.statusColumnWidth;
            nameColumnWidth = c.nameColumnWidth;
            // Size is a struct, so the copy holds its own value, and a later change on either side
            // does not reach the other.
            size = c.size;
        }

        public static ManagePluginsDialogConfiguration
        Default
        {
            get { return new ManagePluginsDialogConfiguration(); }
        }

    }
}
