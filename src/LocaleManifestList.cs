/*
 * Plain records for the XML locale manifest: each entry pairs a non-localized asset path with its
 * localized file name.
 */
using System.Collections.Generic;

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class LMEntry {
	public string ap;
	public string nm;
}

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class LMList {
	public List< LMEntry > items = new List< LMEntry >();
}
