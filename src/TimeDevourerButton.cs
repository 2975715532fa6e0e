/*
 * Keeps the early-summon button in step with the game. It is hidden while no new game has been
 * started, and otherwise its animator is set to not inactive. This check runs at start, when a
 * boss, normal or time gate fight begins, and when the early-summon stat changes. Clicking opens
 * the early summon window.
 */
using UnityEngine;

public class TimeDevourerButton : IconAlertControl
{
    [SerializeField]
    protected Animator m_animator;

    protected override void Start()
    {
        base.Start();
        UpdateButton();
        Game.instance.Combat.OnBeginBossFight += UpdateButtonStateHandler;
        Game.instance.Combat.OnBeginNormalFight += UpdateButtonStateHandler;
        Game.instance.Combat.OnTimeGateFightStart += UpdateButtonStateHandler;
        GlobalStats.TimeDevourerEarlySummon.Stat.OnStatValueChangedEvent += EarlySummonValueChangedHandler;
    }

    private void OnDestroy()
    {
        // Guarded because Game.instance or its Combat can be null at this point.
        if (Game.instance != null && Game.instance.Combat != null)
        {
            Game.instance.Combat.OnBeginBossFight -= UpdateButtonStateHandler;
            Game.instance.Combat.OnBeginNormalFight -= UpdateButtonStateHandler;
            Game.instance.Combat.OnTimeGateFightStart -= UpdateButtonStateHandler;
        }

        GlobalStats.TimeDevourerEarlySummon.Stat.OnStatValueChangedEvent -= EarlySummonValueChangedHandler;
    }

    public void SummonButtonClickedHandler()
    {
        TimeDevourerEarlySummonControl.DisplayWindow();
    }

    protected void UpdateButtonStateHandler()
    {
        UpdateButton();
    }

    protected void EarlySummonValueChangedHandler(long a_prevValue, long a_newValue)
    {
        // The previous and new values are not used; any change just reruns the check.
        UpdateButton();
    }

    private void UpdateButton()
    {
        if (GlobalStats.NewGameCount.Value == 0)
        {
            gameObject.SetActive(false);
        }
        else
        {
            m_animator.SetBool("Inactive", false);
        }
    }
}
