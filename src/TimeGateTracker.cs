/*
 * Shows a vertical leaderboard for one time gate. Other participants are ranked by total kills or
 * by best kill streak against the local player's progress, alongside a fill meter and a top-player
 * badge. Init stores the gate and subscribes to gate, store and combat events. After that, each
 * gate update or fight win rebuilds the entries, recomputes a shared ceiling and floor, and places
 * every marker at its score's fraction of that range. The ceiling, floor and previous local score
 * persist between updates, and both the fill meter and the top-player check read them. Markers
 * live in a dictionary keyed by user handle ID and are reused across updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZenvaTor;
using Platform.Logging;
using Platform.Utility;
using Platform.Login.AuthV1;

public class TimeGateTracker : MonoBehaviour
{
    /// <summary>
    /// Tag passed with every log message from this class.
    /// </summary>
    private const string SUBSYSTEM = "TimeGateTracker";

    /// <summary>
    /// Selects the participant stat that drives every score here. GetScoreForEntry,
    /// GetCurrentProgressScore and GetSavedTopEntry all branch on it.
    /// </summary>
    public enum TrackerType
    {
        TotalScore,
        BestStreak,
    }

    [SerializeField] private TrackerType m_trackerType;
    [SerializeField] private Text m_highestTotalText;
    [SerializeField] private Text m_lowestTotalText;

    /// <summary>
    /// The base ceiling is the lowest the ceiling can go, and also the top score a participant must
    /// reach before the badge appears. With 25, a best score of 12 still gives a ceiling of 25 and
    /// hides the badge.
    /// </summary>
    [Header("Tracker Values")]
    [SerializeField] private int m_baseCeilingValue = 25;
    /// <summary>
    /// Both distances are applied only when the floor is first computed. The floor is moved so that
    /// ceiling minus floor lies between the min and the max, and a max of zero or less pins the
    /// floor at 0.
    /// </summary>
    [Tooltip("Farthest the ceiling/floor values can be for the tracker")]
    [SerializeField] private int m_maxTrackerDistance = 150;
    [Tooltip("Closest the ceiling/floor values can be for the tracker")]
    [SerializeField] private int m_minTrackerDistance = 20;

    [Header("Local Player Settings")]
    [SerializeField] private GameObject m_playerTrackerPrefab;
    [SerializeField] private RectTransform m_playerTrackerParent;
    /// <summary>
    /// Passed to SetArrowDirection when the local marker is created; the friend flag does the same
    /// for every friend marker.
    /// </summary>
    [SerializeField] private bool m_playerArrowRight;

    [Header("Friend Settings")]
    [SerializeField] private GameObject m_friendTrackerPrefab;
    [SerializeField] private RectTransform m_friendTrackerParent;
    [SerializeField] private bool m_friendArrowRight;

    [Header("Top Player")]
    [SerializeField] private GameObject m_topPlayerParent;
    [SerializeField] private RawImage m_topPlayerImage;

    [Header("Fill Meter")]
    [SerializeField] private Image m_fillMeter;
    [SerializeField] private RectTransform m_fillFXTrans;
    /// <summary>
    /// Seconds after which the animated fill's lerp fraction reaches 1 and the meter lands on its
    /// target.
    /// </summary>
    [SerializeField] private float m_fillMoveSpeed = 1.0f;

    [Header("FX")]
    [SerializeField] private ParticleSystem m_passPlayerFX;
    [SerializeField] private GenericSoundGroup m_passPlayerSound;
    [SerializeField] private ParticleSystem m_newTopPlayerFX;
    [SerializeField] private GenericSoundGroup m_newTopPlayerSound;

    private TimeGateInstance m_timeGate;
    /// <summary>
    /// The local player's marker, created once by UpdateTrackerEntries. While it is null, the fill
    /// fraction is 0, the local score gets no kill total added, and the local player cannot become
    /// top player.
    /// </summary>
    private TimeGateTrackerEntry m_currentProgressTracker;
    /// <summary>
    /// Local score from the previous UpdateTrackerPositions, used to detect the local player moving
    /// past another marker.
    /// </summary>
    private int m_previousProgressScore;
    /// <summary>
    /// Entry currently shown in the top-player badge. Its own marker stays hidden while it holds
    /// the spot.
    /// </summary>
    private TimeGateTrackerEntry m_currentTopPlayer;
    /// <summary>
    /// Non-null while a fill routine is running, which blocks UpdateScoreCounter from starting a
    /// second one.
    /// </summary>
    private Coroutine m_fillMeterRoutine;
    /// <summary>
    /// Target fill fraction and matching effect height. The running fill routine reads both every
    /// frame, so a later UpdateScoreCounter retargets it.
    /// </summary>
    private float m_fillMeterTotalValue;
    private float m_fillMeterFXPos;

    /// <summary>
    /// One friend marker per user handle ID. A participant seen again updates its existing marker
    /// rather than getting a new one.
    /// </summary>
    private Dictionary<string, TimeGateTrackerEntry> m_trackedEntries = new Dictionary<string, TimeGateTrackerEntry>();

    /// <summary>
    /// The ceiling is recomputed on every position update. The floor is computed once and then held
    /// fixed by m_floorValueSet.
    /// </summary>
    private int m_ceilingValue;
    private int m_floorValue;
    private bool m_floorValueSet;

    #region Init

    //=========================================================================

    private void OnDestroy()
    {
        // TimeGateInstance.OnInstanceDataUpdated is static, so without this removal it would keep
        // calling a destroyed tracker.
        UnregisterEvents();
    }

    private void OnDisable()
    {
        // Unity stops coroutines when the object is deactivated, so the handle is cleared here.
        m_fillMeterRoutine = null;
    }

    /// <summary>
    /// Order matters: entries must exist before positions are computed, because
    /// UpdateTrackerPositions places the local player's entry only once it has been created.
    /// </summary>
    public void Init(TimeGateInstance a_timeGate)
    {
        m_timeGate = a_timeGate;

        RegisterEvents();

        UpdateTrackerEntries();

        UpdateTrackerPositions(false, false);
        // This runs after the position update because the fill fraction depends on the ceiling and
        // floor that UpdateTrackerPositions has just set. Animation and FX are off, so the first
        // layout snaps into place silently.
        UpdateScoreCounter(false);
    }

    private void RegisterEvents()
    {
        // The event is raised for every gate instance; OnTimeGateUpdated ignores instances other
        // than m_timeGate.
        TimeGateInstance.OnInstanceDataUpdated += OnTimeGateUpdated;

        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_STORE_OPENED, OnHideFX);
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_STORE_CLOSED, OnShowFX);

        // Fight wins are heard only if Game and its Combat already exist when Init runs.
        if (Game.instance != null && Game.instance.Combat != null)
        {
            Game.instance.Combat.OnTimeGateFightWin += OnTimeGateFightWin;
        }
    }

    private void UnregisterEvents()
    {
        TimeGateInstance.OnInstanceDataUpdated -= OnTimeGateUpdated;

        // Guarded by HasInstance, so unregistering touches the client event manager only while a
        // GameClient exists.
        if (MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_STORE_OPENED, OnHideFX);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_STORE_CLOSED, OnShowFX);
        }

        if (Game.instance != null && Game.instance.Combat != null)
        {
            Game.instance.Combat.OnTimeGateFightWin -= OnTimeGateFightWin;
        }
    }

    #endregion

    #region Updates

    //=========================================================================

    private void UpdateScoreCounter(bool a_animate)
    {
        // This is 0 until the local marker exists, so the meter starts empty on a first Init
        // without a local participant.
        m_fillMeterTotalValue = GetCurrentProgressPercent();

        // The effect sits at the same fraction of the meter's height: a 300-high meter at 0.4 puts
        // it at 120.
        m_fillMeterFXPos = m_fillMeter.rectTransform.rect.height * m_fillMeterTotalValue;

        // Only one fill routine runs at a time, and the animate flag of the running routine stays
        // in force until it finishes. A routine with nothing to fill ends inside StartCoroutine and
        // would leave its handle set.
        if (m_fillMeterRoutine == null && !Mathf.Approximately(m_fillMeter.fillAmount, m_fillMeterTotalValue))
        {
            m_fillMeterRoutine = StartCoroutine(FillScoreMeter(a_animate));
        }
    }

    private IEnumerator FillScoreMeter(bool a_animate)
    {
        if (m_fillMeter != null)
        {
            // Elapsed time since this start drives the easing fraction, so the motion finishes
            // after m_fillMoveSpeed seconds however far it must go.
            float startTime = Time.time;

            while (!Mathf.Approximately(m_fillMeter.fillAmount, m_fillMeterTotalValue))
            {
                if (a_animate)
                {
                    //Lerp amount based on time values
                    float per = Mathf.Clamp01((Time.time - startTime) / m_fillMoveSpeed);
                    // Each frame moves from the current fill toward the target by a growing
                    // fraction. With a speed of 1, at 0.5 s it covers half of the remaining gap,
                    // which gives an ease-out. At 1 s the fraction is 1 and the fill lands
                    // exactly.
                    m_fillMeter.fillAmount = Mathf.Lerp(m_fillMeter.fillAmount, m_fillMeterTotalValue, per);

                    if (m_fillFXTrans != null)
                    {
                        float fxPer = Mathf.Clamp01((Time.time - startTime) / m_fillMoveSpeed);

                        Vector2 anchorYPos = m_fillFXTrans.anchoredPosition;

                        // The effect handle uses the same ease from its current height toward
                        // m_fillMeterFXPos.
                        float fxMoveYPos = Mathf.Lerp(anchorYPos.y, m_fillMeterFXPos, fxPer);

                        m_fillFXTrans.anchoredPosition = new Vector2(m_fillFXTrans.anchoredPosition.x, fxMoveYPos);
                    }
                }
                else
                {
                    // Without animation the target is set at once, and the loop ends on the next
                    // check.
                    m_fillMeter.fillAmount = m_fillMeterTotalValue;

                    if (m_fillFXTrans != null)
                    {
                        m_fillFXTrans.anchoredPosition = new Vector2(m_fillFXTrans.anchoredPosition.x, m_fillMeterFXPos);
                    }
                }

                // Waiting a frame lets the loop condition see a target that another
                // UpdateScoreCounter call may have changed meanwhile.
                yield return null;
            }

            //Make sure we are 100% correct
            m_fillMeter.fillAmount = m_fillMeterTotalValue;

            if (m_fillFXTrans != null)
            {
                m_fillFXTrans.anchoredPosition = new Vector2(m_fillFXTrans.anchoredPosition.x, m_fillMeterFXPos);
            }
        }

        // Clearing the handle lets the next UpdateScoreCounter start a fresh routine.
        m_fillMeterRoutine = null;
    }

    private void UpdateTrackerEntries()
    {
        if (m_timeGate == null)
        {
            return;
        }

        // The local user comes from Unity's Social API. Without a valid player handle nothing is
        // built, so no markers or local tracker exist yet.
        KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;
        if (localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
        {
            return;
        }

        TimeGateParticipantData localParticipant = null;

        List<TimeGateTrackerEntry> newSortOrder = new List<TimeGateTrackerEntry>();

        foreach (TimeGateParticipantData participant in m_timeGate.GetParticipants())
        {
            if (participant == null)
            {
                continue;
            }

            // In TotalScore mode the local player gets no friend marker, because the player marker
            // already shows it. In BestStreak mode it also gets a friend marker once its best
            // streak is above zero.
            if (participant.m_userHandleID == localUser.playerHandle.id)
            {
                localParticipant = participant;

                if (m_trackerType == TrackerType.TotalScore)
                {
                    continue;
                }

                if (localParticipant.BestKillStreak <= 0)
                {
                    continue;
                }
            }

            TimeGateTrackerEntry friendEntry;
            // Markers are looked up by handle ID, so a marker created on an earlier update is
            // reused and only its participant and score are refreshed.
            if (!m_trackedEntries.TryGetValue(participant.m_userHandleID, out friendEntry))
            {
                friendEntry = CreateFriendTrackerEntry();
                m_trackedEntries.Add(participant.m_userHandleID, friendEntry);
            }

            friendEntry.SetParticipant(participant);
            friendEntry.UpdateScore(GetScoreForEntry(friendEntry));

            newSortOrder.Add(friendEntry);
        }

        //Sort to make sure they are the same after playing each other
        newSortOrder.Sort((TimeGateTrackerEntry lhs, TimeGateTrackerEntry rhs) =>
        {
            return GetScoreForEntry(lhs).CompareTo(GetScoreForEntry(rhs));
        });

        int newSortIndex = 0;
        foreach (TimeGateTrackerEntry entry in newSortOrder)
        {
            // Markers without a RectTransform are skipped and do not take up a sibling index.
            if (entry.RectTrans != null)
            {
                entry.RectTrans.SetSiblingIndex(newSortIndex);
                newSortIndex++;
            }
        }

        //Set any local values
        if (localParticipant != null &&
            m_currentProgressTracker == null)
        {
            // Created only the first time the local participant is found; later updates keep the
            // same marker.
            m_currentProgressTracker = CreatePlayerTrackerEntry();
            m_currentProgressTracker.SetParticipant(localParticipant);
        }
    }

    private void UpdateTrackerPositions(bool a_animate, bool a_allowUpdateFX)
    {
        //
        //Get the high/low values for our values
        //

        int highestTotal = 0;
        // A value of -1 means no lowest score yet, so the first score seen always replaces it.
        int lowestTotal = -1;

        // The local score joins the high and low search even though, in TotalScore mode, it has no
        // friend marker.
        int currentProgressScore = GetCurrentProgressScore();

        if (currentProgressScore > highestTotal)
        {
            highestTotal = currentProgressScore;
        }

        if (currentProgressScore < lowestTotal || lowestTotal == -1)
        {
            lowestTotal = currentProgressScore;
        }

        foreach (TimeGateTrackerEntry entry in m_trackedEntries.Values)
        {
            if (entry == null ||
                entry.Participant == null)
            {
                continue;
            }

            int entryScore = GetScoreForEntry(entry);

            if (entryScore > highestTotal)
            {
                highestTotal = entryScore;
            }

            if (entryScore < lowestTotal || lowestTotal == -1)
            {
                lowestTotal = entryScore;
            }
        }

        // The ceiling is the higher of the top score and the base ceiling. The floor is computed
        // only on the first call and kept after that.
        UpdateCeilingValue(highestTotal);
        UpdateFloorValue(lowestTotal);

        //
        //Show our ceiling and floor values
        //

        if (m_highestTotalText != null)
        {
            m_highestTotalText.text = m_ceilingValue.ToString();
        }

        if (m_lowestTotalText != null)
        {
            m_lowestTotalText.text = m_floorValue.ToString();
        }

        //
        //Move all our entries to a valid position
        //

        bool shouldPlayNewTopFX = false;

        // This range is shared by every marker, so all of them scale against the same ceiling and
        // floor.
        float floorToCeilingDiff = m_ceilingValue - m_floorValue;
        foreach (TimeGateTrackerEntry entry in m_trackedEntries.Values)
        {
            if (entry == null ||
                entry.Participant == null)
            {
                continue;
            }

            int entryScore = GetScoreForEntry(entry);

            int scoreDiff = entryScore - m_floorValue;

            float per;
            // A zero or negative range puts the marker at the top.
            if (floorToCeilingDiff <= 0)
            {
                per = 1.0f;
            }
            else
            {
                // With a floor of 5, a ceiling of 25 and a score of 15, the fraction is 10/20 =
                // 0.5. Scores outside the range clamp to 0 or 1.
                per = Mathf.Clamp01(scoreDiff / (float)floorToCeilingDiff);
            }

            // Friend markers are scaled by the friend parent's height; the local marker below uses
            // the player parent's height.
            float moveYPos = m_friendTrackerParent.rect.height * per;

            //Set our new score
            entry.ChangePosition(moveYPos, a_animate);
            entry.UpdateScore(entryScore);

            // Fires when the local score rose past this entry without reaching the ceiling. With a
            // previous score of 8, an entry at 10, a current score of 12 and a ceiling of 25, it
            // plays. At a current score of 25 it does not.
            if (currentProgressScore > m_previousProgressScore &&
                m_previousProgressScore <= entryScore &&
                currentProgressScore > entryScore &&
                currentProgressScore != m_ceilingValue)
            {
                shouldPlayNewTopFX = true;
            }
        }

        //
        //Set our local player
        //

        float moveLocalYPerc = GetCurrentProgressPercent();

        // The same fraction as the fill meter, applied to the player parent's height.
        float moveLocalYPos = m_playerTrackerParent.rect.height * moveLocalYPerc;

        // The local entry is created by UpdateTrackerEntries; it is null if the local
        // participant was not found or the player prefab was missing.
        if (m_currentProgressTracker != null)
        {
            m_currentProgressTracker.ChangePosition(moveLocalYPos, a_animate);
            m_currentProgressTracker.UpdateScore(GetCurrentProgressScore());
        }

        if (shouldPlayNewTopFX)
        {
            // Init passes false here, so the first layout never plays the pass effect.
            if (a_allowUpdateFX)
            {
                PlayPassPlayerFX();
            }
        }

        // Stored only after the loop, so every pass check above compared against the old score.
        m_previousProgressScore = currentProgressScore;

        //
        //Set new top player
        //

        UpdateTopPlayer(a_allowUpdateFX);
    }

    /// <summary>
    /// The saved top player from the gate is the starting candidate. A marker replaces it only with
    /// a strictly higher score, so ties keep the saved holder. With no saved holder, the first
    /// valid marker is taken.
    /// </summary>
    private void UpdateTopPlayer(bool a_allowUpdateFX)
    {
        //Get saved top player for our tracker
        TimeGateTrackerEntry topEntry = GetSavedTopEntry();

        //Get current high value
        int highTotal = GetScoreForEntry(topEntry);

        //Loop through all other trackers to find the highest
        foreach (TimeGateTrackerEntry entry in m_trackedEntries.Values)
        {
            if (entry == null ||
                entry.Participant == null)
            {
                continue;
            }

            int entryScore = GetScoreForEntry(entry);
            if (topEntry == null ||
                entryScore > highTotal)
            {
                topEntry = entry;
                highTotal = entryScore;
            }
        }

        //Check to see if the player's score is higher
        int localProgressScore = GetCurrentProgressScore();

        // The local player wins only with a strictly higher score and only once its marker exists.
        if (m_currentProgressTracker != null && localProgressScore > highTotal)
        {
            topEntry = m_currentProgressTracker;
            highTotal = localProgressScore;
        }

        //Check minimum score
        if (highTotal < m_baseCeilingValue)
        {
            // Below the base ceiling the badge is hidden. m_currentTopPlayer is left unchanged, so
            // its marker stays hidden.
            m_topPlayerParent.SetActive(false);
        }
        else
        {
            //Check to see if we need to change our visuals
            if (m_currentTopPlayer == null)
            {
                //We are setting our top player for the first time
                if (a_allowUpdateFX)
                {
                    PlayNewTopPlayerFX();
                }

                // The holder's marker is hidden because its avatar now appears in the badge.
                topEntry.SetEntryEnabled(false, false);
                m_topPlayerParent.SetActive(true);
                m_topPlayerImage.texture = topEntry.DisplayedAvatarImage;
            }
            else if (topEntry != m_currentTopPlayer)
            {
                // When the top changes, the previous holder's marker is shown again before the new
                // holder's marker is hidden and its avatar moves into the badge.
                if (a_allowUpdateFX)
                {
                    PlayNewTopPlayerFX();
                }

                //Let our previous player re-enable
                m_currentTopPlayer.SetEntryEnabled(true, true);

                //Set our new player
                topEntry.SetEntryEnabled(false, false);
                m_topPlayerParent.SetActive(true);
                m_topPlayerImage.texture = topEntry.DisplayedAvatarImage;
            }

            // Recorded even when nothing changed, so the next call compares against this holder.
            m_currentTopPlayer = topEntry;
        }
    }

    #endregion

    #region Events

    //=========================================================================

    private void OnTimeGateUpdated(TimeGateInstance a_instance)
    {
        // Updates for other gate instances are ignored.
        if (m_timeGate == a_instance)
        {
            UpdateTrackerEntries();

            UpdateTrackerPositions(true, true);
        }
    }

    private void OnTimeGateFightWin()
    {
        // The counter runs before positions, so it uses the ceiling and floor from the previous
        // position update.
        UpdateScoreCounter(true);
        UpdateTrackerPositions(true, true);
    }

    #endregion

    #region Helpers

    //=========================================================================

    private TimeGateTrackerEntry CreatePlayerTrackerEntry()
    {
        return CreateTrackerEntry(m_playerTrackerPrefab, m_playerTrackerParent, m_playerArrowRight);
    }

    private TimeGateTrackerEntry CreateFriendTrackerEntry()
    {
        return CreateTrackerEntry(m_friendTrackerPrefab, m_friendTrackerParent, m_friendArrowRight);
    }

    /// <summary>
    /// Logs an error and returns null when the prefab is missing or has no TimeGateTrackerEntry.
    /// Otherwise it reparents the new marker under a_parent when one is given and sets its arrow
    /// direction.
    /// </summary>
    private TimeGateTrackerEntry CreateTrackerEntry(GameObject a_trackerPrefab, Transform a_parent, bool a_arrowRight)
    {
        if (a_trackerPrefab == null)
        {
            Logger.LogError(SUBSYSTEM, "CreateTrackerEntry - Unable to create tracker entry because prefab is null!");
            return null;
        }

        GameObject obj = GameObject.Instantiate<GameObject>(a_trackerPrefab);

        TimeGateTrackerEntry trackerEntry = obj.GetComponent<TimeGateTrackerEntry>();
        if (trackerEntry == null)
        {
            Logger.LogError(SUBSYSTEM, "CreateTrackerEntry - TimeGateTrackerEntry component not on prefab - " + obj);
            return null;
        }

        if (a_parent != null)
        {
            EverUIUtils.SetParent(trackerEntry.RectTrans, a_parent);
        }

        trackerEntry.SetArrowDirection(a_arrowRight);

        return trackerEntry;
    }

    /// <summary>
    /// Finds the marker for the gate's saved leader: most kills in TotalScore mode, longest streak
    /// in BestStreak mode. It does a linear search and returns null when there is no ID or no
    /// matching marker.
    /// </summary>
    private TimeGateTrackerEntry GetSavedTopEntry()
    {
        string topHandleID = null;
        if (m_timeGate != null)
        {
            if (m_trackerType == TrackerType.TotalScore)
            {
                topHandleID = m_timeGate.GetMostKillsHandleID();
            }
            else if (m_trackerType == TrackerType.BestStreak)
            {
                topHandleID = m_timeGate.GetLongestStreakHandleID();
            }
        }

        if (string.IsNullOrEmpty(topHandleID))
        {
            return null;
        }

        TimeGateTrackerEntry topEntry = null;
        foreach (KeyValuePair<string, TimeGateTrackerEntry> pair in m_trackedEntries)
        {
            if (pair.Value != null &&
                pair.Value.Participant != null &&
                pair.Value.Participant.m_userHandleID == topHandleID)
            {
                topEntry = pair.Value;
                break;
            }
        }

        return topEntry;
    }

    #endregion

    #region Getters

    //=========================================================================

    private int GetScoreForEntry(TimeGateTrackerEntry a_trackerEntry)
    {
        // Missing entries score 0, so UpdateTopPlayer with no saved holder starts from 0.
        if (a_trackerEntry == null)
        {
            return 0;
        }

        int score;
        if (m_trackerType == TrackerType.TotalScore)
        {
            score = a_trackerEntry.TotalScore;
        }
        else
        {
            score = a_trackerEntry.BestStreak;
        }

        return score;
    }

    private int GetCurrentProgressScore()
    {
        // With TimeGateCurrentBattle at 4 the base is 3. In TotalScore mode, a local marker
        // TotalScore of 10 makes it 13.
        int score = (int)GlobalStats.TimeGateCurrentBattle - 1;

        if (m_trackerType == TrackerType.TotalScore && m_currentProgressTracker != null)
        {
            // Only added once m_currentProgressTracker is set.
            score += m_currentProgressTracker.TotalScore;
        }

        return score;
    }

    private float GetCurrentProgressPercent()
    {
        if (m_currentProgressTracker == null)
        {
            return 0.0f;
        }

        // Uses the same formula as the friend markers, so the fill meter and the local marker
        // agree on height.
        int floorToCeilingDiff = m_ceilingValue - m_floorValue;

        int localScore = GetCurrentProgressScore();
        int scoreDiff = localScore - m_floorValue;

        float per;
        if (floorToCeilingDiff <= 0)
        {
            per = 1.0f;
        }
        else
        {
            per = Mathf.Clamp01(scoreDiff / (float)floorToCeilingDiff);
        }

        return per;
    }

    #endregion

    #region Setters

    //=========================================================================

    private int UpdateCeilingValue(int a_highestTotal)
    {
        // With a highest total of 12 and a base of 25 the ceiling is 25; a highest total of 40
        // gives 40.
        m_ceilingValue = Math.Max(a_highestTotal, m_baseCeilingValue);

        return m_ceilingValue;
    }

    private int UpdateFloorValue(int a_lowestTotal)
    {
        // After the first call the floor never moves, even as the ceiling rises.
        if (m_floorValueSet)
        {
            return m_floorValue;
        }

        if (m_maxTrackerDistance > 0)
        {
            //Make sure our floor is not too low on the ceiling (spread too large)
            int newFloor = a_lowestTotal;
            // With a ceiling of 200 and a lowest of 10, the gap of 190 is over 150, so the floor
            // becomes 50. With a ceiling of 25 and a lowest of 20, the gap of 5 is under 20, so
            // the floor becomes 5.
            int ceilingFloorDiff = m_ceilingValue - a_lowestTotal;
            if (ceilingFloorDiff > m_maxTrackerDistance)
            {
                newFloor = m_ceilingValue - m_maxTrackerDistance;
            }
            else if (ceilingFloorDiff < m_minTrackerDistance)
            {
                newFloor = m_ceilingValue - m_minTrackerDistance;
            }

            // The floor never goes below 0; a ceiling of 25 pulled down by a distance of 30 still
            // gives 0.
            m_floorValue = Math.Max(newFloor, 0);
        }
        else
        {
            m_floorValue = 0;
        }

        m_floorValueSet = true;

        return m_floorValue;
    }

    #endregion

    #region FX

    //=========================================================================

    private void PlayPassPlayerFX()
    {
        Logger.LogStatus(SUBSYSTEM, string.Format("PlayPassPlayerFX - Tracker[{0}]",
                                                  m_trackerType));

        // An open modal popup suppresses only the particles; the sound still plays.
        if (!Game.instance.ModalPopupOpen)
        {
            if (m_passPlayerFX != null)
            {
                m_passPlayerFX.Play();
            }
        }

        if (m_passPlayerSound != null)
        {
            m_passPlayerSound.Play(null);
        }
    }

    private void PlayNewTopPlayerFX()
    {
        Logger.LogStatus(SUBSYSTEM, string.Format("PlayNewTopPlayerFX - Tracker[{0}]",
                                                  m_trackerType));

        if (!Game.instance.ModalPopupOpen)
        {
            if (m_newTopPlayerFX != null)
            {
                m_newTopPlayerFX.Play();
            }
        }

        if (m_newTopPlayerSound != null)
        {
            m_newTopPlayerSound.Play(null);
        }
    }

    #endregion

    #region Events

    //=========================================================================

    private void OnHideFX(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Hides the fill effect while the store is open, and OnShowFX brings it back when the
        // store closes.
        GameUtils.ShowParticleFX(false, m_fillFXTrans);
    }

    private void OnShowFX(EventParticipant a_participant, ClickerEvents a_event)
    {
        GameUtils.ShowParticleFX(true, m_fillFXTrans);
    }

    #endregion
}
