/*
 * Holds one plugin's saved settings: a name fixed at construction, an enabled flag that starts
 * true, and a key/value list that callers fill through the ManagedConfiguration getter. The copy
 * constructor gives the new object a list of its own, filled with the source's entries.
 */
using System.Collections.Generic;
using System.Linq;
using ValvaRio.Collections;
using ValvaRio;

namespace ValvaRio.CognitionMaster.Configuration
{
    public sealed class PluginConfiguration
    {

        KeyValueCollection		managedConfiguration;
        bool					enabled;
        string					name;

        public bool
        Enabled
        {
            get { return (enabled); }
            set { enabled = value; }
        }

        public KeyValueCollection
        ManagedConfiguration
        {
            get { return (managedConfiguration); }
        }

        public string
        Name
        {
            get { return (name); }
        }

        public
        PluginConfiguration(string name)
        {
            this.name = name;
			enabled = true;
            managedConfiguration = new KeyValueCollection();
        }

        public
        PluginConfiguration
        (
            PluginConfiguration		c
        )
        {
            Accessory.EnsureNotNull("c", c);
			enabled = c.enabled;
            name = c.name;
            // A fresh collection is built here instead of sharing c's, so adding or removing
            // entries on the copy leaves the source's list unchanged.
            managedConfiguration = new KeyValueCollection();
            managedConfiguration.AddRange(c.managedConfiguration.ToArray());
        }

    }
}
