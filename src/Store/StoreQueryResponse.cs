namespace Store
{
    /// <summary>
    /// Result codes of the store steps of a purchase: 0 is success, Invalid marks a step that has
    /// not answered yet, and Pending (the store's code 4) a purchase the store has not finished.
    /// </summary>
    public enum StoreQueryResponse
    {
        Invalid = -1,
        Success = 0,
        Pending = 4
    }
}
