namespace Platform.CrossPromo
{
  // enum to track the status of a promotion.
  public enum PromotionState
  {
    // not set up
    None      = 0,
	  
    // ready to promote
    Active    = 1,
	
    // not to be promoted
    Disabled  = 2,
  }
}
