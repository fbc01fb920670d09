/*
 * Identifies the installed Xamarin.Forms version from a fingerprint of five reflection counts by
 * matching it against a fixed table of known signatures. Each signature lists all the version
 * strings that share the same counts, so one match can name several versions. Callers compute the
 * counts and pass them to GetFormsVersion. It returns the version list together with a flag that
 * tells whether all five counts matched or a fallback was chosen.
 */
namespace UXDivers.Gorilla
{
	static class FormsVersionDetector
	{
		/// <summary>
		/// Immutable record of one fingerprint: the counts of types, properties, inherited
		/// properties, methods and inherited methods, plus the versions that produce exactly those
		/// counts.
		/// </summary>
		class FormsVersionSignature
		{
			public FormsVersionSignature (string[] versions, int typeCount, int propertyCount, int inheritedPropertyCount, int methodCount, int inheritedMethodCount)
			{
				Versions = versions;

				TypeCount = typeCount;
				PropertyCount = propertyCount;
				InheritedPropertyCount = inheritedPropertyCount;
				MethodCount = methodCount;
				InheritedMethodCount = inheritedMethodCount;
			}

			public string[] Versions { get; }

			public int TypeCount { get; }

			public int PropertyCount { get; }

			public int InheritedPropertyCount { get; }

			public int MethodCount { get; }

			public int InheritedMethodCount { get; }
		}

		/// <summary>
		/// Entries appear in ascending version order. The lookup scans from the end, so a later
		/// entry wins when type counts tie, and the final entry is the fallback when nothing
		/// matches; a signature appended at the end becomes that default.
		/// </summary>
		static FormsVersionSignature[] _signatures = new[] {
			new FormsVersionSignature (new[] { "1.3.2.6316" }, 215, 434, 2085, 1820, 9393),
			new FormsVersionSignature (new[] { "1.3.3.6323" }, 215, 435, 2085, 1822, 9393),
			new FormsVersionSignature (new[] { "1.3.4.6332", "1.3.4.6332"}, 215, 435, 2085, 1847, 9609),
			new FormsVersionSignature (new[] {"1.3.5.6333-pre1", "1.3.5.6335", "1.3.5.6337"}, 215, 435, 2085, 1849, 9611),
			new FormsVersionSignature (new[] {"1.4.0.6336-pre1", "1.4.0.6340-pre2"}, 225, 461, 2089, 1946, 9670),
			new FormsVersionSignature (new[] {"1.4.0.6341", "1.4.1.6342-pre1", "1.4.1.6347-pre2", "1.4.1.6349"}, 226, 463, 2089, 1950, 9683),
			new FormsVersionSignature (new[] {"1.4.2.6350-pre1", "1.4.2.6350-pre1", "1.4.2.6353-pre2", "1.4.2.6355", "1.4.2.6359"}, 227, 464, 2134, 1957, 9843),
			new FormsVersionSignature (new[] {"1.4.3.6356-pre1", "1.4.3.6358-pre2"}, 227, 465, 2134, 1959, 9831),
			new FormsVersionSignature (new[] {"1.4.3.6364-pre3", "1.4.3.6372", "1.4.3.6374", "1.4.3.6376"}, 227, 465, 2134, 1966, 9833),
			new FormsVersionSignature (new[] {"1.4.4.6377-pre1", "1.4.4.6378-pre2", "1.4.4.6379-pre3", "1.4.4.6387", "1.4.4.6391", "1.4.4.6392"}, 227, 465, 2134, 1972, 9904),
			new FormsVersionSignature (new[] {"1.4.4.6443", "1.4.4.6449"}, 227, 465, 2134, 1859, 9904),
			new FormsVersionSignature (new[] {"1.5.0.6396-pre1", "1.5.0.6401-pre2", "1.5.0.6404-pre3"}, 227, 466, 2134, 1861, 9905),
			new FormsVersionSignature (new[] {"1.5.0.6446", "1.5.0.6447"}, 226, 465, 2089, 1854, 9744),
			new FormsVersionSignature (new[] {"1.5.1.6455-pre1", "1.5.1.6460-pre2", "1.5.1.6468", "1.5.1.6471"}, 226, 467, 2089, 1861, 9742),
			new FormsVersionSignature (new[] {"1.5.2.6469-pre1"}, 229, 477, 2203, 1904, 10101),
			new FormsVersionSignature (new[] {"1.5.2.6477-pre2", "1.5.2.6478-pre3", "2.0.0.6482"}, 240, 498, 2250, 1969, 10286),
			new FormsVersionSignature (new[] {"2.0.0.6484"}, 245, 498, 2250, 1984, 10358),
			new FormsVersionSignature (new[] {"2.0.0.6490"}, 245, 498, 2250, 1985, 10414),
			new FormsVersionSignature (new[] {"2.0.1.6492-pre1", "2.0.1.6495", "2.0.1.6505"}, 247, 504, 2259, 1999, 10493),
			new FormsVersionSignature (new[] {"2.1.0.6500-pre1", "2.1.0.6501-pre1", "2.1.0.6503-pre2", "2.1.0.6508-pre3"}, 260, 525, 2612, 2084, 11481),
			new FormsVersionSignature (new[] {"2.1.0.6513-pre4"}, 260, 525, 2614, 2085, 11485),
			new FormsVersionSignature (new[] {"2.1.0.6517-pre5", "2.1.0.6521", "2.1.0.6524", "2.1.0.6526", "2.1.0.6529"}, 260, 525, 2614, 2086, 11485),
			new FormsVersionSignature (new[] {"2.2.0.4-pre1"}, 270, 543, 2864, 2136, 12424),
			new FormsVersionSignature (new[] {"2.2.0.5-pre2"}, 270, 543, 2864, 2137, 12424),
			new FormsVersionSignature (new[] {"2.2.0.18-pre3", "2.2.0.23-pre4"}, 270, 544, 2875, 2139, 12435),
			new FormsVersionSignature (new[] {"2.2.0.31", "2.2.0.45"}, 268, 542, 2818, 2117, 12241),
			new FormsVersionSignature (new[] {"2.3.0.34-pre1", "2.3.0.38-pre2", "2.3.0.46-pre3"}, 276, 561, 2777, 2163, 12164),
		};

		internal static string[] GetFormsVersion (
			int typeCount, int propertyCount, int inheritedPropertyCount, int methodCount, int inheritedMethodCount,
			out bool exactMatch)
		{
			// Holds the first entry, scanning from the end, whose type count alone matches; it is
			// used only when no entry matches all five counts.
			FormsVersionSignature typeCountMatch = null;

			// Example: typeCount 227 with other counts that match nothing. The first entry with
			// 227 seen from the end is the one listing the 1.5.0 pre-release versions, so those
			// are returned with exactMatch false.
			for (int i = _signatures.Length - 1; i >= 0; i--) {
				var sig = _signatures [i];

				if (sig.TypeCount == typeCount) {
					// good type count match
					if (typeCountMatch == null) {
						// Only the first type-count match from the end is kept; older entries with
						// the same count never replace it.
						typeCountMatch = sig;
					}

					// An exact match also requires the type count checked above and returns at
					// once, before any older entry is examined.
					if (sig.PropertyCount == propertyCount && sig.InheritedPropertyCount == inheritedPropertyCount
					    && sig.MethodCount == methodCount && sig.InheritedMethodCount == inheritedMethodCount) {
						// exact match
						exactMatch = true;
						return sig.Versions;
					}
				}
			}

			// we couldn't find an exact match, so use the type count match or the last known signature
			exactMatch = false;

			// No entry shares the type count, for example typeCount 999, so the newest signature
			// in the table is returned.
			if (typeCountMatch == null) {
				typeCountMatch = _signatures [_signatures.Length - 1];
			}

			return typeCountMatch.Versions;
		}
	}
}
