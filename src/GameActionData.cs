using UnityEngine;
  
/// <summary>
/// Wrapper class for command transient data for easier multi commands and inheritance types
/// </summary>
[System.Serializable]
public class CreateGameObjectData : CommandActionData
{
    public GameObject GameObject { get; set; }
    public int TID { get; set; }
    public Vector3 Position { get; set; }
    public Quaternion Rotation { get; set; }
}
/// <summary>
/// Wrapper class for deleting game objects
/// </summary>
[System.Serializable]
public class DeleteGameObjectData : CommandActionData
{
    public GameObject GameObject { get; set; }
}
/// <summary>
/// Wrapper class for manipulating game object data
/// </summary>
[System.Serializable]
public class GameObjectData : CommandActionData
{
    public GameObject GameObject { get; set; }
    public Vector3 ObjectPosition { get; set; }
}
/// <summary>
/// Wrapper class for storing cached values for zoom on object
/// </summary>
[System.Serializable]
public class CameraData : CommandActionData
{
    public Camera CameraObject { get; set; }
}

/// <summary>
/// Wrapper class for storing/overriding camera animation states during transitions to/from battle
/// </summary>
[System.Serializable]
public class CameraAnimOverrideData : CommandActionData
{
    public bool PlayCameraAnim { get; set; }
}

/// <summary>
/// Wrapper class for storing trackA prior to running an ability since
/// all abilities run the same action and don't individually store their own
/// trackA values.
/// </summary>
[System.Serializable]
public class AbilityData : CommandActionData
{
    public HeroAbilityTemplate AbilityTemplate { get; set; }
    public Vector3 HeroRotation { get; set; }
}
