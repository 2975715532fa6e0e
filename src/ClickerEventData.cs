/*
 * Payload classes derived from EventData, each carrying the values one kind of event passes to its
 * handlers, such as a level change, a quest hero, an item with a quantity, or a pressed key. They
 * only hold state: constructors are empty and properties or public fields start at their defaults,
 * so a sender sets them before attaching the object to an event.
 */
using System.Collections.Generic;
using UnityEngine;
using ServerShared;

public class HeroAnimationEventData : EventData
{

	public HeroAnimationEventData()
	{
	}

	public GameObject Owner { get; set; }

	public AnimationEventManager AnimationEventManager { get; set; }
}
public class KeyPressData : EventData
{
	/// <summary>
	/// Starts empty rather than null, so GetKey returns an empty string until SetKey is called.
	/// </summary>
	private string m_key = string.Empty;

	public KeyPressData()
	{
	}

	public string GetKey()
	{
		return m_key;
	}

	public void SetKey(string a_key)
	{
		m_key = a_key;
	}
}

public class GameObjectEventData : EventData
{
	public GameObjectEventData()
	{
	}

	public GameObject GameObject { get; set; }
}

public class LevelEventData : EventData
{
	public LevelEventData()
	{
	}

	public long PreviousLevel { get; set; }
	public long CurrentLevel { get; set; }
	public bool DisplayBanner { get; set; }
}

public class QuestEventData : EventData
{
	public QuestEventData()
	{
	}

	public HeroInstance Hero { get; set; }
	public bool PlayTransition { get; set; }
}

public class ItemEventData : EventData
{
	public ItemEventData()
	{
	}
	
	public ItemAsset Item { get; set; }
	public int Quantity { get; set; }
}

public class QuestUnlockEventData : EventData
{
	public QuestUnlockEventData()
	{
	}

	public HeroInstance HeroQuestUnlocked { get; set; }
}

public class HeroEventData : EventData
{
	public HeroEventData()
	{
	}

	public HeroInstance HeroData { get; set; }
	public int EventCount { get; set; }
}

public class ItemPackCreateData : EventData
{
	/// <summary>
	/// Public fields rather than properties; both stay null until the sender assigns them.
	/// </summary>
	public List<ItemAsset> m_itemPackResult;
	public HeroTemplateAsset m_hero;

	public ItemPackCreateData()
	{
	}
}

public class TutorialCompleteData : EventData
{
	public EverClickerPopupSequenceContainer m_container;

	public TutorialCompleteData()
	{
	}
}

public class HeroAwakenEventData : EventData
{
	public HeroAwakenEventData()
	{
	}

	public HeroInstance HeroData { get; set; }
	public bool FirstLifetimeAwaken { get; set; }
}

public class BackButtonEventData : EventData
{
	public BackButtonEventData()
	{
	}

	public bool Complete { get; set; }
}


public class TransitionToGameEventData : EventData
{
	public TransitionToGameEventData()
	{
	}

	public bool DueToPause { get; set; }
}
