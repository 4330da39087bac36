/*
 * Provides the assembly's localized strings and embedded resources through static properties. The
 * static constructor builds the resource loader first, because LoadLanguagePack reads it through
 * the Resources property. It then loads the pack for Accessory.Language and reloads it on every
 * LanguageChanged event, so Strings follows the current language.
 */
using System.Reflection;
using ValvaRio.Resources;
using ValvaRio.Globalization;
using ValvaRio;

namespace ValvaRio.CognitionMaster
{
    internal static class Internals
    {
        const string						RESOURCE_PATH = "Resources.InternalResources";
        const string						ASSEMBLY_ROOT = "#Accessory.CognitionMaster";

		static EmbeddedResourceLoader		resources;
		static LanguagePack					strings;

		internal static LanguagePack
		Strings
		{
			get { return (strings); }
		}
		
		internal static EmbeddedResourceLoader
		Resources
		{
			get { return (resources); }
		}

		static
		Internals()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			// Concatenation gives "#Accessory.CognitionMaster.Resources.InternalResources".
			string resourcePath = ASSEMBLY_ROOT + "." + RESOURCE_PATH;

			resources = new EmbeddedResourceLoader(assembly, resourcePath, typeof(Resources.InternalResource));
			strings = LoadLanguagePack(Accessory.Language);

			Accessory.LanguageChanged +=
			delegate
			{
				strings = LoadLanguagePack(Accessory.Language);
			};
		}
		
		private static LanguagePack
		LoadLanguagePack
		(
			Language			language
		)
		{
			byte[] languagePackData;

			// German selects the German pack; every other language value falls back to English.
			switch (language)
			{
				case Language.German:
					languagePackData = Resources.Load(CognitionMaster.Resources.InternalResource.German);
					break;

				default:
					languagePackData = Resources.Load(CognitionMaster.Resources.InternalResource.English);
					break;
			}

			return (LanguagePack.FromBuffer(languagePackData));
		}

	}
}
