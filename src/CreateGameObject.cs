/*
 * Spawns a pooled object under the source object's transform, chosen from the context's create
 * data, then raises a client event carrying the new object.
 */
using UnityEngine;

using Platform.Utility;

/// <summary>
/// Create game objects action. Gathers TID from GameObjectData provided by action context
/// to create a new game object
/// </summary>
public class CreateGameObject : KeyFrameAction
{
    /// <summary>
    /// Constructor
    /// </summary>
    public CreateGameObject() {}

    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null) { return true; }
        var owner = a_context.SourceGameObject;
        if (!owner) { return true; }

        var createData = a_context.GetDataByType<CreateGameObjectData>();
        // Without create data or a pool manager, nothing is spawned.
        if (createData == null || !MonoSingleton<GameClient>.HasInstance || MonoSingleton<GameClient>.Instance.PoolManager == null) { return true; }
        GameObject newObject = null;
        // A set template id takes priority; the prefab reference is used only when the id is null.
        if (!tid.IsNull(createData.TID))
        {
            newObject = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject((uint)createData.TID, a_context.SourceGameObject.transform);
        }
        else if (createData.GameObject != null)
        {
            newObject = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(createData.GameObject, a_context.SourceGameObject.transform);
        }

        // If neither source is set, or the pool returns nothing, no event is raised.
        if (newObject == null) { return true; }

        EventParticipant participant = new EventParticipant();
          GameObjectEventData createdObjectData = new GameObjectEventData()
          {
              GameObject = newObject
          };
        participant.AddData(createdObjectData);

        // notify client
        if (MonoSingleton<GameClient>.Instance.ClientEventManager)
        {
            // Listeners receive the spawned object through the participant's game-object event
            // data. The event is skipped when there is no client event manager.
            MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(
                ClickerEvents.EVENT_ON_CREATE_GAMEOBJECT, participant);
        }

        // Every path returns true, including the early exits.
        return true;
    }
};
