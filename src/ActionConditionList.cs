using Data = System.Collections.Generic.List<System.Object>;

/// <summary>
/// Action condition base class.
/// </summary>
[System.Serializable]
public class ActionCondition
{
    /// <summary>
    /// When set, the flags below are saved with the condition; only subclasses read the attacker
    /// and target flags.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bCheckAttacker = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bCheckTargets = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bNot = false;

    /// <summary>
    /// Not saved, so after a load every condition starts uninitialized and Initialize runs again.
    /// </summary>
    public bool m_bInitialized = false;

    public ActionCondition() {}
    public virtual void Initialize() { m_bInitialized = true; }
    /// <summary>
    /// The base condition always passes, so an unconfigured condition never blocks an action.
    /// </summary>
    public virtual bool Evaluate(GameActionContext a_pContext) { return true; }
    public bool IsNot { get { return m_bNot; } }
    public bool CheckAttacker { get { return m_bCheckAttacker; } set { m_bCheckAttacker = value; } }
    public bool CheckTargets { get { return m_bCheckTargets; } set { m_bCheckTargets = value; } }
};

/// <summary>
/// Action condition list. Groups action conditions together
/// </summary>
[System.Serializable]
public class ActionConditionList : ActionCondition
{
    /// <summary>
    /// Evaluation techniques for the set of conditions
    /// </summary>
    public enum EvaluationType { EVALUATE_AND, EVALUATE_OR };

    /// <summary>
    /// The method of evaluation.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public EvaluationType m_eEvaluation = EvaluationType.EVALUATE_AND;

    /// <summary>
    /// The total list of conditions.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList m_conditions = new SerializedList(typeof(ActionCondition));

    /// <summary>
    /// Constructor
    /// </summary>
    public ActionConditionList() {}

    /// <summary>
    /// Initialize
    /// </summary>
    public override void Initialize()
    {
        // Only uninitialized children are initialized, so a condition shared between lists is set
        // up once; the list's own m_bInitialized is never set here.
        foreach (ActionCondition pCondition in m_conditions)
        {
            if (!pCondition.m_bInitialized) { pCondition.Initialize(); }
        }
    }

    /// <summary>
    /// On load initialize.
    /// </summary>
    public void OnPostLoad()
    {
        m_conditions.SetListType(typeof(ActionCondition));
        m_conditions.LoadList();
    }

    /// <summary>
    /// Evaluate the conditions as tree.
    /// </summary>
    public override bool Evaluate(GameActionContext a_pContext)
    {
        // An empty list passes in both AND and OR modes.
        if (m_conditions.Count == 0)
        {
            return true;
        }

        bool result = true;
        foreach (ActionCondition pCond in m_conditions)
        {
            switch (m_eEvaluation)
            {
                case EvaluationType.EVALUATE_AND:
                    // XOR with IsNot inverts a negated child's result, e.g. m_bNot true with
                    // Evaluate false gives true. The first failing child ends AND evaluation, so
                    // later children are never evaluated.
                    if ((pCond.IsNot ^ pCond.Evaluate(a_pContext)) == false)
                    {
                        return false;
                    }
                    else
                    {
                        result = true;
                    }

                    break;
                case EvaluationType.EVALUATE_OR:
                    // The first passing child ends OR evaluation; reaching the end means every
                    // child failed.
                    if ((pCond.IsNot ^ pCond.Evaluate(a_pContext)) == true)
                    {
                        return true;
                    }
                    else
                    {
                        result = false;
                    }

                    break;
            }
        }

        // With a non-empty list, this is true only when every AND child passed and false only when
        // every OR child failed.
        return result;
    }

    /// <summary>
    /// Adds the condition.
    /// </summary>
    /// <param name="a_pCondition">Condition.</param>
    public void AddCondition(ActionCondition a_pCondition)
    {
        m_conditions.Add(a_pCondition);
    }

    /// <summary>
    /// Empty check
    /// </summary>
    public bool IsEmpty { get { return m_conditions.Count == 0; } }
};
