namespace PeldeBex.BigHeads
{
    /// <summary>
    /// Which template pool a roast reads from. There is one value per pool in RoastBook.Templates.
    /// </summary>
    internal enum RoastCategory
    {
        // RoastBook.Categories lists these in value order, so new values go at the end.
        Generic,
        Unknown,
        Fall,
        Drowning,
        Tree,
        Burning,
        Freezing,
        Poison,
        Self,
        Player,
        Tiny,
        MaxHead,
        Hazard
    }
}
