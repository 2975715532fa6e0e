/// <summary>
/// The feast hall furniture an upgrade changes. The ones before UPGRADE_RANDOM_COUNT are those an
/// upgrade spell picks from at random; the cauldron follows the cauldron level instead.
/// </summary>
public enum FHUpgradeActionType
{
	UPGRADE_TABLE,
	UPGRADE_CHAIRS,
	UPGRADE_HALL,
	UPGRADE_DECOR,
	UPGRADE_RANDOM_COUNT,
	UPGRADE_CAULDRON,
	UPGRADE_NONE
}
