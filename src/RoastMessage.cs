namespace PeldeBex.BigHeads
{
    /// <summary>
    /// The inputs a roast is built from, as they travel between clients.
    /// </summary>
    internal sealed class RoastMessage
    {
        /// <summary>
        /// Killer is one field here, unlike RoastInput's token and text. Deaths has no RoastInput
        /// field.
        /// </summary>
        public string Name = "";
        public int HitType;
        public string Killer = "";
        public string Prefab = "";
        public float Scale = 1f;
        public int Deaths;
        public bool AtMax;
        public int Seed;
    }
}
