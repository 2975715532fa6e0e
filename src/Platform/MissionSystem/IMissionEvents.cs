namespace Platform.MissionSystem
{
  // interface that's used to describe mission events
  public interface IMissionEvent
  {
    // method to describe this event
    string GetEventName();
  }

  // interface that's used to describe holding methods (should be consumable too!)
  public interface IMissionResource
  {
    // method to describe this resource
    string GetResourceName();
  }
}
