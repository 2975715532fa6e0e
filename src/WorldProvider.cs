/*
 * WorldProvider gives wrap-around indexed access to an array of worlds, and WorldProviderStack
 * layers providers so that lookups and Count use the most recently added one.
 */
using System.Collections.Generic;

public class WorldProvider
{
	private World [] m_worlds;

	public WorldProvider()
	{
		m_worlds = new World[0];
	}
	
	public WorldProvider( World [] a_worlds )
	{
		m_worlds = a_worlds;
	}

	public WorldProvider( World a_world )
	{
		m_worlds = new World[1];
		m_worlds[0] = a_world;
	}

	public World this[long a_index]
	{
		get {
			if(m_worlds == null || m_worlds.Length == 0)
				return null;
			// Negative indexes read the first world, and other indexes wrap, so with 3 worlds
			// index 7 returns the world at 1.
			if(a_index<0)
				a_index = 0;
			return m_worlds[a_index%m_worlds.Length];
		}
	}

	public int Count { get { return m_worlds.Length; } }
}

public class WorldProviderStack
{
	List<WorldProvider> m_layers = new List<WorldProvider>();

	public WorldProviderStack()
	{
	}

	public void AddLayer( WorldProvider a_provider )
	{
		if( a_provider != null )
			m_layers.Add( a_provider );
	}

	public void SetFirstElement( WorldProvider a_provider )
	{
		if( a_provider == null )
			return;

		if( m_layers.Count == 0 )
			AddLayer( a_provider );
		else
			m_layers[ 0 ] = a_provider;
	}

	public void PopLayer()
	{
		// The bottom layer is never popped, so once a layer is added at least one remains;
		// SetFirstElement replaces that bottom layer.
		if( m_layers.Count > 1 )
			m_layers.RemoveAt( m_layers.Count - 1 );
	}

	public World this[long a_index]
	{
		get {
			return m_layers[ m_layers.Count - 1 ][ a_index ];
		}
	}
	
	public int Count { get { return m_layers[ m_layers.Count - 1 ].Count; } }
}
