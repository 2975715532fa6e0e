/*
 * Base for spirit talents. Setting Level stores it and calls the subclass's UpdateLevel, which
 * pushes the new bonus into game state. The two abstract methods supply the text for the current
 * and next level.
 */
using UnityEngine;

public abstract class SpiritTalentTemplate : MonoBehaviour {

    private int m_level;
    public int Level {
        get {
            return m_level;
        }
        set {
            m_level = value;
            // UpdateLevel runs on every set, even when the value has not changed, so subclasses
            // must handle repeated calls.
            UpdateLevel();
        }
    }

    protected abstract void UpdateLevel();
    public abstract string GetDescriptionValue();
    public abstract string GetNextLevelDescriptionValue();

	public virtual void ResetData(){}
}
