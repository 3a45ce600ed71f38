using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace PeldeBex.Core
{
    /// <summary>
    /// Config entries that the server shares. The server sends every synced value to each client it
    /// accepts, and again whenever one changes; a client reads the server's values until it
    /// disconnects, then its own again.
    /// </summary>
    internal sealed class SyncedConfig
    {
        private readonly ModInfo _mod;
        private readonly ConfigFile _file;
        private readonly List<SyncedEntryBase> _entries = new List<SyncedEntryBase>();
        private readonly List<ZRpc> _clients = new List<ZRpc>();
        private string _lastState;
        private float _nextTick;

        public SyncedConfig(ModInfo mod, ConfigFile file)
        {
            _mod = mod;
            _file = file;
        }

        /// <summary>The RPC that carries the values, on each peer's connection.</summary>
        public string RpcName { get { return _mod.RpcName("Config"); } }

        public SyncedEntry<T> Bind<T>(string section, string key, T defaultValue, string description, AcceptableValueBase range = null)
        {
            var entry = new SyncedEntry<T>(_file.Bind(section, key, defaultValue, new ConfigDescription(description, range)));
            _entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// On the server, about once a second: when a value differs from what was last seen, every
        /// accepted client gets them all again. Unscaled time keeps this going while the game is paused.
        /// </summary>
        public void Tick(float unscaledTime)
        {
            if (unscaledTime < _nextTick) return;
            _nextTick = unscaledTime + 1f;
            string state = string.Join("\n", Values());
            if (_lastState != null && state != _lastState)
            {
                Log.Debug("A synced value changed; sending them to " + _clients.Count + " clients.");
                foreach (ZRpc client in _clients) Send(client);
            }
            _lastState = state;
        }

        /// <summary>The server accepted this client: it gets every value now and after each change.</summary>
        public void AddClient(ZRpc rpc)
        {
            if (!_clients.Contains(rpc)) _clients.Add(rpc);
            Send(rpc);
        }

        public void RemoveClient(ZRpc rpc) { _clients.Remove(rpc); }

        /// <summary>Takes the server's values. A key not bound here, or a value that does not parse or is out of range, is skipped.</summary>
        public void Receive(ZPackage pkg)
        {
            int count = pkg.ReadInt();
            for (int i = 0; i < count; i++)
            {
                string section = pkg.ReadString(), key = pkg.ReadString(), text = pkg.ReadString();
                SyncedEntryBase entry = _entries.Find(e => e.Local.Definition.Section == section && e.Local.Definition.Key == key);
                if (entry == null) Log.Debug("Skipped the server's value for unknown key [" + section + "] " + key + ".");
                else if (!entry.TakeRemote(text)) Log.Debug("Skipped the server's value '" + text + "' for [" + section + "] " + key + ".");
            }
        }

        /// <summary>After a disconnect every entry reads the local .cfg again.</summary>
        public void ForgetRemote()
        {
            foreach (SyncedEntryBase entry in _entries) entry.ForgetRemote();
        }

        /// <summary>Forgets the clients too, when the world is left.</summary>
        public void Reset()
        {
            _clients.Clear();
            _lastState = null;
            ForgetRemote();
        }

        private IEnumerable<string> Values()
        {
            foreach (SyncedEntryBase entry in _entries) yield return entry.Local.GetSerializedValue();
        }

        private void Send(ZRpc rpc)
        {
            var pkg = new ZPackage();
            pkg.Write(_entries.Count);
            foreach (SyncedEntryBase entry in _entries)
            {
                pkg.Write(entry.Local.Definition.Section);
                pkg.Write(entry.Local.Definition.Key);
                pkg.Write(entry.Local.GetSerializedValue());
            }
            rpc.Invoke(RpcName, pkg);
        }
    }

    /// <summary>The untyped side of a synced entry, for sending and receiving.</summary>
    internal abstract class SyncedEntryBase
    {
        public abstract ConfigEntryBase Local { get; }
        public abstract bool TakeRemote(string text);
        public abstract void ForgetRemote();
    }

    /// <summary>A config entry whose Value is the server's while a server has sent one, else the local .cfg value.</summary>
    internal sealed class SyncedEntry<T> : SyncedEntryBase
    {
        private readonly ConfigEntry<T> _local;
        private T _remote;
        private bool _hasRemote;

        public SyncedEntry(ConfigEntry<T> local) { _local = local; }

        public override ConfigEntryBase Local { get { return _local; } }

        public T Value { get { return _hasRemote ? _remote : _local.Value; } }

        /// <summary>Invariant-culture text, taken only when it parses and fits the entry's range.</summary>
        public override bool TakeRemote(string text)
        {
            T value;
            try { value = (T)TomlTypeConverter.ConvertToValue(text, typeof(T)); }
            catch (Exception) { return false; }
            AcceptableValueBase range = _local.Description.AcceptableValues;
            if (range != null && !range.IsValid(value)) return false;
            _remote = value;
            _hasRemote = true;
            return true;
        }

        public override void ForgetRemote() { _hasRemote = false; }
    }
}
