namespace Platform.MissionSystem
{
  // determines how arcs are linked together
  public enum ArcType
  {
    // linear list - we must complete the current arc before completing others
    LINEAR,
    
    // a set of arcs - we can do the arcs in any order - however, all arcs must be completed
    SET,
  }
}
