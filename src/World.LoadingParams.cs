/*
 * Per-load state: start position, gradient, wedges awaiting load, and one wedge preloaded
 * afterward.
 */
using System.Collections.Generic;

public partial class World
{
	private class LoadingParams
	{
		public CombatPosition m_startPosition;
		public int m_gradientID;
		public WedgeParams m_startPrelolading;
		public List<WedgeParams> m_loadingWedges = new List<WedgeParams>();
	}
}
