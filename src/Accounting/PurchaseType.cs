namespace Accounting
{
    /// <summary>
    /// How a purchased item behaves once bought; the store sends it as "consumable", "resource",
    /// "entitlement" (Durable) or "subscription".
    /// </summary>
    public enum PurchaseType
    {
        Unknown,
        Consumable,
        Resource,
        Durable,
        Subscription
    }
}
