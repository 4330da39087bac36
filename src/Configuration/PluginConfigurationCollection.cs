/*
 * Typed collection of per-plugin settings that adds no members to its base.
 */
using ValvaRio.Collections;

namespace ValvaRio.CognitionMaster.Configuration
{
    public sealed class PluginConfigurationCollection : Collection<PluginConfiguration>
    {
        public
		PluginConfigurationCollection()
        {
        }
    }
}
