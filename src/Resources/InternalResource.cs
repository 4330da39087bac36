/*
 * Pairs each internal resource identifier with an embedded file name through its EmbeddedResource
 * attribute.
 */
using ValvaRio.Resources;

using Path=System.IO.Path;

namespace ValvaRio.CognitionMaster.Resources {
	internal enum InternalResource {
		[EmbeddedResource("About_DE.png")]
		About_DE,
		[EmbeddedResource("About_EN.png")]
		About_EN,
		[EmbeddedResource("English.txt")]
		English,
		[EmbeddedResource("German.txt")]
		German,
		[EmbeddedResource("Icon.ico")]
		Icon
	}
}
