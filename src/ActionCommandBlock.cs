using UnityEngine;

using Commands = System.Collections.Generic.List<System.Object>;

/// <summary>
/// Action Command Block.
/// </summary>
[System.Serializable]
public class ActionCommandBlock
{
    /// <summary>
    /// List of commands to be executed.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList m_commandList = new SerializedList(typeof(KeyFrameAction));

    /// <summary>
    /// Constructor
    /// </summary>
    public ActionCommandBlock() {}

	/// <summary>
	/// On post load. Used to reconstruct any poly-morphic types.
	/// </summary>
	public void OnPostLoad()
    {
        // The list type is set again before loading so that loaded entries come back as
        // KeyFrameAction subclasses rather than the base type.
        m_commandList.SetListType(typeof(KeyFrameAction));
        m_commandList.LoadList();
    }

    /// <summary>
    /// The block's duration is the sum of its commands' durations, so commands are treated as
    /// running one after another; an empty list gives 0.
    /// </summary>
    public virtual float GetDuration(GameActionContext a_pContext)
    {
        float result = 0;

        foreach (KeyFrameAction pAction in m_commandList)
        {
            result += pAction.GetDuration(a_pContext);
        }

        return result;
    }

    /// <summary>
    /// Get the command list
    /// </summary>
    public SerializedList GetCommandList() { return m_commandList; }

    /// <summary>
    /// Initializes the action.
    /// </summary>
    /// <param name="a_owner">game object which owns the action.</param>
    /// <param name="a_parent">key frame which holds the action</param>
    public virtual void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        foreach (KeyFrameAction command in m_commandList)
        {
            command.InitializeAction(a_owner, a_parent);
        }
    }

    /// <summary>
    /// Executes the commands.
    /// </summary>
    /// <returns><c>true</c>, if commands is executed, <c>false</c> otherwise.</returns>
    /// <param name="a_pContext">Act context.</param>
    /// <param name="a_pAction">Action.</param>
    /// <param name="a_pSource">Source.</param>
    public bool ExecuteCommands(GameActionContext a_pContext, GameAction a_pAction, GameObject a_pSource)
    {
        // A missing or destroyed source object skips every command but still reports success, so
        // callers cannot tell a skip from a run.
        if (!a_pSource)
        {
            return true;
        }

        // Commands run in list order and every RunCommand result is ignored; a command returning
        // false does not stop the rest.
        foreach (KeyFrameAction command in m_commandList)
        {
            command.RunCommand(a_pContext);
        }
        
        return true;
    }

    public virtual void Stop(GameActionContext a_pContext)
    {
        foreach (KeyFrameAction command in m_commandList)
        {
            command.Stop(a_pContext);
        }
    }
};
