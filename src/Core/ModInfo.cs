namespace PeldeBex.Core
{
    /// <summary>
    /// The mod's id, name and version, and the ids derived from them. Every derived id starts with
    /// the mod's id, so no other mod shares it, and each kind has its own infix, so a ZDO key, an
    /// RPC name and a Harmony id never equal each other.
    /// </summary>
    internal sealed class ModInfo
    {
        public readonly string Id;
        public readonly string Name;
        public readonly string Version;

        public ModInfo(string id, string name, string version)
        {
            Id = id;
            Name = name;
            Version = version;
        }

        public string ZdoKey(string raw) { return Id + ".zdo." + raw; }
        public string RpcName(string raw) { return Id + ".rpc." + raw; }
        public string HarmonyId(string group) { return Id + ".harmony." + group; }
    }
}
