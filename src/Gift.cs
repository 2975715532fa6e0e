/// <summary>
/// What a mail's gift holds: one of the four currencies or store items. NONE (also named
/// GIFT_TYPE_NONE) means the mail carries no gift.
/// </summary>
public enum Gift
{
	NONE,
	GIFT_TYPE_NONE = NONE,
	GOLD,
	ESSENCES,
	GEMS,
	SKILLPOINTS,
	ITEMS
}
