using UnityEngine;

using Platform.Utility;

/// <summary>
/// Delete game object action. Pull GameObject data by type from action context to remove pool object
/// </summary>
public class DeleteGameObject : KeyFrameAction
{
    /// <summary>
    /// Constructor
    /// </summary>
    public DeleteGameObject() {}

    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null) { return true; }
        var deleteData = a_context.GetDataByType<DeleteGameObjectData>();
        // Missing data or a missing pool manager skips the delete without reporting failure.
        if (deleteData == null || deleteData.GameObject == null || !MonoSingleton<GameClient>.HasInstance || MonoSingleton<GameClient>.Instance.PoolManager == null) { return true; }
        // The object goes back to the pool and is not destroyed, so anything that still holds it
        // may see it reused.
        MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(deleteData.GameObject);
        return true;
    }
};
