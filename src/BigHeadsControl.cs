/*
 * Keeps the local character's head scale and death count in a HeadTracker, writes them to the
 * player's ZDO so other machines can read them, and copies them into m_customData so they are
 * saved with the character. Init must run first, because it builds the ZDO keys and the RPC name,
 * and until then _cfg is null and most entry points return early. RegisterRpcs registers the roast
 * handler and clears the per-session state, and after that each Tick rebinds to the current local
 * player and advances the tracker. Deaths, boss kills, resets and manual sets all change the
 * tracker and then call PushLocal. Incoming roasts must pass rate limits, a protocol byte,
 * decoding and a sender-name check before Show draws them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// Keeps the local player's head size and death count, shares them with
    /// everyone, and shows the roasts.
    /// </summary>
    internal static class BigHeadsControl
    {
        /// <summary>
        /// What a roast needs to know about one death: the hit type as an int, the killer's name or
        /// localisation token, and the killer's prefab name. The strings default to empty so they
        /// never reach the wire as null.
        /// </summary>
        internal sealed class DeathInfo
        {
            public int HitType;
            public string Killer = "";
            public string Prefab = "";
        }

        /// <summary>
        /// The only holder of the local character's scale and deaths; every change goes through it
        /// before PushLocal copies the values out.
        /// </summary>
        private static readonly HeadTracker Tracker = new HeadTracker();

        private static ModConfig _cfg;
        private static Core.ModInfo _mod;
        /// <summary>
        /// Namespaced by Init through the mod's ZdoKey and RpcName; null before Init, which ScaleOf
        /// and DeathsOf check for.
        /// </summary>
        private static string _scaleKey, _deathsKey, _savedScaleKey, _savedDeathsKey, _roastRpc;
        /// <summary>
        /// Hash of _scaleKey, computed once for the GetFloat read in ScaleOf; the writes use the
        /// string key.
        /// </summary>
        private static int _scaleHash;

        /// <summary>
        /// The Player object the tracker is tied to. Any other object, such as a new body after a
        /// respawn, triggers Bind.
        /// </summary>
        private static Player _bound;
        /// <summary>
        /// Character id of the last bound player. It survives object recreation so Bind can merge
        /// instead of reset, and it is forgotten only when Game.instance is gone or RegisterRpcs
        /// runs.
        /// </summary>
        private static long _charId;
        private static bool _haveChar;
        /// <summary>
        /// Stops OnVanillaDeath from counting the same Player object's death twice; only a death on
        /// a different Player object counts again.
        /// </summary>
        private static Player _lastDeathPlayer;
        /// <summary>
        /// Both limiters must admit a remote roast. Everyone is always asked with key 0, so it
        /// limits all senders together, while PerSender is asked with each sender's id.
        /// </summary>
        private static readonly RateLimiter PerSender = new RateLimiter(3, 10d, 256);
        private static readonly RateLimiter Everyone = new RateLimiter(12, 10d, 256);

        /// <summary>
        /// -1 means nothing has been written yet, so the first comparison in PushLocal always
        /// differs. Bind puts these back to -1.
        /// </summary>
        private static float _pubScale = -1f, _savedScale = -1f;
        private static int _pubDeaths = -1, _savedDeaths = -1;

        /// <summary>
        /// After this many exceptions in a row, Tick or RPC_Roast sets its off flag; a success
        /// resets the count.
        /// </summary>
        private const int MaxConsecutiveFailures = 5;
        /// <summary>
        /// Smaller scale moves are not republished. For example, with 1.500 published, 1.497 (a
        /// difference of 0.003) is skipped and 1.496 is written.
        /// </summary>
        private const float WriteThreshold = 0.004f;
        private static int _tickFailures, _roastFailures;
        private static bool _tickOff, _roastOff;

        internal static float MyScale { get { return Tracker.Scale; } }
        internal static int MyDeaths { get { return Tracker.Deaths; } }
        internal static string LastRoast { get { return _lastRoast; } }
        private static string _lastRoast = "";

        /// <summary>
        /// Reads the scale any player published, defaulting to 1, and clamps it to at least 1 and
        /// at most the local cap. A remote 4.0 under a local cap of 3 is therefore drawn at 3.
        /// </summary>
        internal static float ScaleOf(Player player)
        {
            if (!IsLive(player) || _scaleKey == null) return 1f;
            return HeadMath.ClampScale(player.m_nview.GetZDO().GetFloat(_scaleHash, 1f), MaxScale);
        }

        internal static float AppliedScaleOf(Player player) { return HeadApplier.AppliedScaleOf(player); }

        internal static void SetMyScale(float scale)
        {
            // Passes the value and the cap to Tracker.Set, then forces both writes.
            if (_cfg == null) return;
            Tracker.Set(scale, MaxScale);
            PushLocal(true);
        }

        /// <summary>Settings &gt; Debug &gt; Simulate death. Goes through the exact same path a real death does.</summary>
        internal static void SimulateDeath(string killerToken)
        {
            Player player = Player.m_localPlayer;
            // The check on IsDead is absent here, so a living player can simulate a death.
            if (_cfg == null || player == null || !IsLive(player) || !FeatureOn)
            {
                Core.Log.Info("SimulateDeath ignored: the head feature is off or there is no local player.");
                return;
            }
            var info = new DeathInfo();
            // A null token becomes empty. An empty token leaves the default DeathInfo: hit type 0
            // and no killer.
            string token = (killerToken ?? "").Trim();
            int hit;
            // "hit:N", where HitKind parses N, sets only the hit type. Any other non-empty token
            // is treated as an enemy hit that names the token as the killer.
            if (token.StartsWith("hit:", StringComparison.OrdinalIgnoreCase) &&
                HitKind.TryParse(token.Substring("hit:".Length), out hit))
            {
                info.HitType = hit;
            }
            else if (token.Length > 0)
            {
                info.HitType = HitKind.EnemyHit;
                info.Killer = token;
                // A token starting with "$" is a localisation key; the killer keeps it whole so
                // Show can localise it, and the prefab gets the stripped form.
                info.Prefab = token.StartsWith("$", StringComparison.Ordinal) ? RoastBook.StripTokenMarker(token) : token;
            }
            // Unlike OnVanillaDeath, this does not set _lastDeathPlayer, so each simulation counts
            // as a new death.
            try { RecordDeath(player, info); }
            catch (Exception ex) { Core.Log.Warning("SimulateDeath failed: " + ex.Message); }
        }

        /// <summary>The escape hatch: your head back to normal and your deaths back to zero, right now.</summary>
        internal static void ResetMine()
        {
            if (_cfg == null) return;
            // Forced, so the zero count is written to both the ZDO and the save even when the
            // sentinels already match.
            Tracker.Reset();
            PushLocal(true);
        }

        internal static void Tick(float time)
        {
            if (_cfg == null || _tickOff) return;
            try
            {
                Player player = Player.m_localPlayer;
                // With no local player, the binding is dropped so the next player gets Bind. The
                // character is forgotten only when the game itself is gone, so a short gap before
                // a respawn still merges.
                if (player == null)
                {
                    _bound = null;
                    if (Game.instance == null) _haveChar = false;
                    return;
                }
                // The network object is not ready yet, so this frame is skipped without touching
                // the tracker.
                if (!IsLive(player)) return;
                // While the feature is off, the tracker is re-anchored at the current time instead
                // of updated.
                if (!FeatureOn) { Tracker.Anchor(time); return; }
                if (player != _bound) Bind(player, time);

                // The cap can come down, and a head already bigger than a lower cap has to follow it.
                Tracker.ClampTo(MaxScale);
                // The flag passed is whether the player is alive; the shrink rate and the cap come
                // from the config.
                Tracker.Update(time, !player.IsDead(), _cfg.Shrink, MaxScale);
                // Unforced, so the write happens only past WriteThreshold, at an edge, or when the
                // death count changed.
                PushLocal(false);
                _tickFailures = 0;
            }
            catch (Exception ex)
            {
                _tickFailures++;
                Core.Log.Warning("Head bookkeeping failed (" + _tickFailures + "/" + MaxConsecutiveFailures + "): " + ex.Message);
                // From the fifth consecutive failure on, Tick returns at its first check; no
                // method here clears _tickOff.
                if (_tickFailures >= MaxConsecutiveFailures)
                {
                    _tickOff = true;
                    Core.Log.Error("Head bookkeeping turned itself off for this session after repeated failures.");
                }
            }
        }

        /// <summary>
        /// Must run before every other entry point.
        /// </summary>
        internal static void Init(ModConfig cfg, Core.ModInfo mod)
        {
            _cfg = cfg;
            _mod = mod;
            _scaleKey = mod.ZdoKey(Names.ScaleKey);
            _scaleHash = _scaleKey.GetStableHashCode();
            _deathsKey = mod.ZdoKey(Names.DeathsKey);
            _savedScaleKey = mod.ZdoKey(Names.SavedScaleKey);
            _savedDeathsKey = mod.ZdoKey(Names.SavedDeathsKey);
            _roastRpc = mod.RpcName(Names.RoastRpc);
        }

        /// <summary>
        /// Puts back the bone scales HeadApplier changed and unbinds, so the next Tick rebinds from
        /// scratch.
        /// </summary>
        internal static void Shutdown() { HeadApplier.RestoreAll(); _bound = null; }

        internal static void RegisterRpcs()
        {
            var rpc = ZRoutedRpc.instance;
            // Needs a live routed-RPC instance and a prior Init.
            if (rpc == null || _mod == null) return;
            rpc.Register<ZPackage>(_roastRpc, RPC_Roast);
            // A new registration starts a new session, so the binding, the death guard and the
            // limiter history from the old one are cleared.
            _bound = null;
            _haveChar = false;
            _lastDeathPlayer = null;
            PerSender.Clear();
            Everyone.Clear();
        }

        // ------------------------------------------------------------------
        // Decisions: one place each, so what the mod does is not scattered.
        // ------------------------------------------------------------------

        internal static bool FeatureOn
        {
            // All four must hold: config loaded, plugin active, the head option on, and a
            // successful version handshake for this session.
            get { return _cfg != null && Plugin.Active && _cfg.HeadEnabled.Value && Core.VersionHandshake.SessionActive; }
        }

        private static bool RoastOn
        {
            // Also needs the network part applied, and goes false for good once _roastOff is set,
            // which stops both sending and showing roasts.
            get { return FeatureOn && _cfg.RoastEnabled.Value && !_roastOff && Plugin.Network != null && Plugin.Network.Applied; }
        }

        /// <summary>
        /// The default cap is used only before Init.
        /// </summary>
        private static float MaxScale { get { return _cfg == null ? HeadMath.DefaultMaxScale : _cfg.Max; } }

        internal static bool IsLive(Player player)
        {
            // Each step guards the next, because the ZDO is read straight after this check.
            return player != null && player.m_nview != null && player.m_nview.IsValid() && player.m_nview.GetZDO() != null;
        }

        /// <summary>
        /// The size a player is drawn at. The local player's own head stays
        /// normal when "Show my own head grown" is off; every head is normal
        /// when the feature is off.
        /// </summary>
        internal static float DesiredScale(Player player)
        {
            if (!FeatureOn) return 1f;
            // Only the local player's own head can be hidden by ShowMine.
            if (player == Player.m_localPlayer && !_cfg.ShowMine.Value) return 1f;
            return ScaleOf(player);
        }

        internal static int DeathsOf(Player player)
        {
            // The stored count is clamped to the range 0 to 1,000,000.
            if (!IsLive(player) || _deathsKey == null) return 0;
            return HeadMath.ClampDeaths(player.m_nview.GetZDO().GetInt(_deathsKey, 0));
        }

        // ------------------------------------------------------------------
        // Bookkeeping
        // ------------------------------------------------------------------

        private static void Bind(Player player, float time)
        {
            long id = player.GetPlayerID();
            float saved;
            int deaths;
            // Reads the character's saved values from m_customData, even when the same character
            // is being rebound.
            bool haveSaved = ReadSaved(player, out saved, out deaths);

            // A died-and-respawned body, or a reconnect, is the same character:
            // do not reset a runaway head just because the object was recreated.
            if (_haveChar && _charId == id)
            {
                // Same character, new object: the saved values are merged in, with 1 and 0
                // standing in when nothing was saved.
                Tracker.MergeSaved(haveSaved ? saved : 1f, haveSaved ? deaths : 0, MaxScale);
            }
            else if (haveSaved)
            {
                // A different character with saved data is loaded from that data.
                Tracker.Load(saved, deaths, MaxScale);
            }
            else
            {
                // A different character with no saved data starts at a normal head with zero
                // deaths.
                Tracker.Reset();
            }
            _charId = id;
            _haveChar = true;
            _bound = player;
            Tracker.Anchor(time);
            // Resetting the sentinels matters when a forced write is skipped because the player is
            // not the owner or has no m_customData: the next unforced push still writes once it
            // can.
            _pubScale = -1f; _pubDeaths = -1;
            _savedScale = -1f; _savedDeaths = -1;
            PushLocal(true);
            Core.Log.Debug("Bound to " + player.GetPlayerName() + ": head " + HeadMath.FormatPercent(Tracker.Scale) + ", " + Tracker.Deaths + " deaths.");
        }

        /// <summary>Reads the local save data from m_customData.</summary>
        private static bool ReadSaved(Player player, out float scale, out int deaths)
        {
            scale = 1f;
            deaths = 0;
            var data = player.m_customData;
            if (data == null) return false;
            string scaleText, deathsText;
            // Scale and deaths are parsed independently and the result is true if either one
            // parses. A value that is missing or invalid stays at 1 or 0, because the Try methods
            // set it before failing.
            bool hasScale = data.TryGetValue(_savedScaleKey, out scaleText) && HeadMath.TryParseScale(scaleText, out scale);
            bool hasDeaths = data.TryGetValue(_savedDeathsKey, out deathsText) && HeadMath.TryParseDeaths(deathsText, out deaths);
            return hasScale || hasDeaths;
        }

        private static void PushLocal(bool force)
        {
            // The ZDO and the save each keep their own last-written values, so one can be written
            // while the other is skipped.
            Player player = Player.m_localPlayer;
            if (!IsLive(player)) return;

            float scale = Tracker.Scale;
            int deaths = Tracker.Deaths;
            // At 1 or at the cap, any change is written even below the threshold. For example,
            // with 1.003 published, a drop to 1.0 is a difference of only 0.003 but is still
            // written, so the value settles exactly on normal.
            bool edge = scale <= HeadMath.NormalScale || scale >= MaxScale;

            // Only the owner writes the ZDO; ZNetView syncs it to everyone else.
            if (player.m_nview.IsOwner() &&
                (force || deaths != _pubDeaths || Math.Abs(scale - _pubScale) >= WriteThreshold || (edge && scale != _pubScale)))
            {
                ZDO z = player.m_nview.GetZDO();
                z.Set(_scaleKey, scale);
                z.Set(_deathsKey, deaths);
                _pubScale = scale;
                _pubDeaths = deaths;
            }
            // m_customData is checked for null separately, so saving can proceed even when this
            // machine does not own the ZDO.
            if (player.m_customData != null &&
                (force || deaths != _savedDeaths || Math.Abs(scale - _savedScale) >= WriteThreshold || (edge && scale != _savedScale)))
            {
                // The scale text goes through ScaleToText and the deaths through invariant-culture
                // ToString, which is the format TryParseScale and TryParseDeaths read back.
                player.m_customData[_savedScaleKey] = HeadMath.ScaleToText(scale);
                player.m_customData[_savedDeathsKey] = deaths.ToString(System.Globalization.CultureInfo.InvariantCulture);
                _savedScale = scale;
                _savedDeaths = deaths;
            }
        }

        // ------------------------------------------------------------------
        // Deaths and bosses
        // ------------------------------------------------------------------

        /// <summary>Called from the game's death path; records a death of the local player once.</summary>
        internal static void OnVanillaDeath(Player player)
        {
            try
            {
                // Only the local player's own death, on the machine that owns its ZDO, after the
                // game marks it dead.
                if (_cfg == null || player == null || player != Player.m_localPlayer) return;
                if (!IsLive(player) || !player.m_nview.IsOwner() || !player.IsDead()) return;
                // The duplicate guard comes before FeatureOn and is set only after it, so a death
                // while the feature is off is not remembered.
                if (_lastDeathPlayer == player) return;
                if (!FeatureOn) return;
                _lastDeathPlayer = player;
                RecordDeath(player, Describe(player));
            }
            catch (Exception ex)
            {
                Core.Log.Warning("Death bookkeeping failed; the game's death is untouched: " + ex.Message);
            }
        }

        /// <summary>
        /// Built from m_lastHit. A player killer gives its name; any other attacker gives m_name
        /// plus its object name without "(Clone)", so "Troll(Clone)" becomes "Troll". A self-hit
        /// leaves both strings empty.
        /// </summary>
        private static DeathInfo Describe(Player player)
        {
            var info = new DeathInfo();
            HitData hit = player.m_lastHit;
            if (hit != null) info.HitType = (int)hit.m_hitType;
            Character attacker = null;
            // An exception from GetAttacker is logged at debug level and treated as no attacker.
            try { attacker = hit != null ? hit.GetAttacker() : null; }
            catch (Exception ex) { Core.Log.Debug("No attacker: " + ex.Message); }
            if (attacker != null && attacker != player)
            {
                Player p = attacker as Player;
                if (p != null) info.Killer = p.GetPlayerName();
                else
                {
                    info.Killer = attacker.m_name ?? "";
                    info.Prefab = attacker.gameObject != null ? attacker.gameObject.name.Replace("(Clone)", "").Trim() : "";
                }
            }
            return info;
        }

        private static void RecordDeath(Player player, DeathInfo info)
        {
            if (player != _bound) Bind(player, Time.time);
            // The cap is read once so the growth and the AtMax flag use the same value.
            float max = MaxScale;
            Tracker.RecordDeath(_cfg.Growth, max);
            PushLocal(true);
            Core.Log.Info("Died. Head " + HeadMath.FormatPercent(Tracker.Scale) + ", " + HeadMath.FormatDeaths(Tracker.Deaths) + ".");
            // The death is counted and saved before this check, so it still counts when roasts are
            // off.
            if (!RoastOn) return;

            SendRoast(new RoastMessage
            {
                Name = player.GetPlayerName(),
                Killer = info.Killer,
                Prefab = info.Prefab,
                HitType = info.HitType,
                Scale = Tracker.Scale,
                Deaths = Tracker.Deaths,
                AtMax = Tracker.Scale >= max - 0.0001f,
                Seed = RoastBook.MakeSeed(player.GetPlayerName(), Tracker.Deaths, Environment.TickCount),
            });
        }

        private static void SendRoast(RoastMessage message)
        {
            string xml = RoastWire.Encode(message);
            var rpc = ZRoutedRpc.instance;
            // Without a routed-RPC instance, the roast is shown only on this machine.
            if (rpc == null) { Show(message); return; }
            var pkg = new ZPackage();
            // RPC_Roast drops any other protocol byte.
            pkg.Write((byte)Names.Protocol);
            pkg.Write(xml);
            // Target 0 is the routed-RPC broadcast id, so the roast goes to every peer and,
            // through RPC_Roast, to this machine as well.
            rpc.InvokeRoutedRPC(0L, _roastRpc, pkg);
        }

        /// <summary>Takes some of the local player's head back after a boss kill.</summary>
        internal static void OnBossKill(int bossNumber)
        {
            // A boss number of 0 or less is ignored.
            try
            {
                if (bossNumber <= 0 || _cfg == null || !FeatureOn) return;
                Player player = Player.m_localPlayer;
                if (!IsLive(player)) return;
                if (player != _bound) Bind(player, Time.time);
                float before = Tracker.Scale;
                // When RelieveBoss reports no change, nothing is written and no message is shown.
                if (!Tracker.RelieveBoss(_cfg.Relief, MaxScale)) return;
                PushLocal(true);
                player.Message(MessageHud.MessageType.TopLeft, "The boss is down. Some air leaves your head: " + HeadMath.FormatPercent(Tracker.Scale) + ".");
                Core.Log.Debug("Boss kill: head " + HeadMath.FormatPercent(before) + " to " + HeadMath.FormatPercent(Tracker.Scale) + ".");
            }
            catch (Exception ex) { Core.Log.Warning("Boss relief failed: " + ex.Message); }
        }

        /// <summary>
        /// Checks a roast before anything is shown: a message that comes too
        /// often, has another protocol, does not parse, or names someone other
        /// than its sender is dropped.
        /// </summary>
        private static void RPC_Roast(long sender, ZPackage pkg)
        {
            try
            {
                if (pkg == null || !RoastOn) return;
                // A message whose sender equals this machine's own routed-RPC id is local.
                bool local = ZRoutedRpc.instance != null && sender == ZRoutedRpc.instance.m_id;
                double now = Time.realtimeSinceStartup;
                // Roasts from other machines are rate limited; the local machine's own are not.
                if (!local && (!Everyone.TryAcquire(0L, now) || !PerSender.TryAcquire(sender, now)))
                {
                    Core.Log.Debug("Dropped a roast from " + sender + ": too many.");
                    return;
                }
                // The read order must match SendRoast: first the protocol byte, then the XML
                // string.
                int version = pkg.ReadByte();
                if (version != Names.Protocol)
                {
                    Core.Log.Debug("Dropped a roast with protocol " + version + ".");
                    return;
                }
                string xml = pkg.ReadString();
                RoastMessage message;
                string error;
                if (!RoastWire.TryDecode(xml, out message, out error))
                {
                    Core.Log.Debug("Dropped a roast from " + sender + ": " + error + ".");
                    return;
                }
                // RoastSender.Accept decides, given the local flag, whether message.Name matches
                // the names this sender is known by.
                if (!RoastSender.Accept(local, message.Name, NamesOf(sender)))
                {
                    Core.Log.Debug("Dropped a roast from " + sender + ": it names someone other than its sender.");
                    return;
                }
                Show(message);
                // Only a roast that is shown resets the failure count; dropped messages return
                // before this and leave it unchanged.
                _roastFailures = 0;
            }
            catch (Exception ex)
            {
                _roastFailures++;
                Core.Log.Warning("A roast could not be shown (" + _roastFailures + "/" + MaxConsecutiveFailures + "): " + ex.Message);
                if (_roastFailures >= MaxConsecutiveFailures)
                {
                    _roastOff = true;
                    Core.Log.Error("Roasts turned themselves off for this session after repeated failures.");
                }
            }
        }

        /// <summary>
        /// Every name the game knows for a routed-RPC sender, for the check that
        /// a "someone died" roast names one of the people it came from. The
        /// server's side comes from its peer list; ours from the player list,
        /// with the character's saved player name as a second answer.
        /// </summary>
        private static List<string> NamesOf(long sender)
        {
            // Holds up to two names. It is empty when there is no ZNet or the sender is 0.
            var names = new List<string>(2);
            var net = ZNet.instance;
            if (net == null || sender == 0) return names;

            ZDOID character = ZDOID.None;
            // A server looks the sender up by peer id, while a client scans the player list for a
            // character whose UserID is the sender.
            if (net.IsServer())
            {
                ZNetPeer peer = net.GetPeer(sender);
                if (peer != null)
                {
                    names.Add(peer.m_playerName);
                    character = peer.m_characterID;
                }
            }
            else
            {
                foreach (ZNet.PlayerInfo info in net.GetPlayerList())
                {
                    if (info.m_characterID.IsNone() || info.m_characterID.UserID != sender) continue;
                    names.Add(info.m_name);
                    character = info.m_characterID;
                    break;
                }
            }
            if (!character.IsNone() && ZDOMan.instance != null)
            {
                ZDO zdo = ZDOMan.instance.GetZDO(character);
                // The name stored on the character's ZDO is added as a second answer, and it can
                // be an empty string when the ZDO has none.
                if (zdo != null) names.Add(zdo.GetString(ZDOVars.s_playerName, ""));
            }
            return names;
        }

        /// <summary>Draws a roast in the centre of the screen.</summary>
        private static void Show(RoastMessage message)
        {
            string killer = message.Killer ?? "";
            // A token that does not localise, localises to itself, or comes back starting with "["
            // is shown with its marker stripped. So "$enemy_troll" that stays unchanged is shown
            // stripped.
            if (RoastBook.IsToken(killer))
            {
                string localised = null;
                try { if (Localization.instance != null) localised = Localization.instance.Localize(killer); }
                catch (Exception ex) { Core.Log.Debug("Localize failed: " + ex.Message); }
                killer = string.IsNullOrEmpty(localised) || localised == killer || localised.StartsWith("[", StringComparison.Ordinal)
                    ? RoastBook.StripTokenMarker(killer)
                    : localised;
            }
            string text = RoastBook.Build(new RoastInput
            {
                Name = message.Name,
                KillerToken = message.Killer,
                KillerText = killer,
                Prefab = message.Prefab,
                HitType = message.HitType,
                Scale = message.Scale,
                AtMax = message.AtMax,
                Seed = message.Seed,
            });
            // Kept for LastRoast before the HUD check, so it is recorded even when there is no
            // HUD.
            _lastRoast = text;
            Core.Log.Debug("Roast: " + text);
            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);
        }

        // ------------------------------------------------------------------
        // UI
        // ------------------------------------------------------------------

        /// <summary>The player hover line, or null when this feature adds nothing for this target.</summary>
        internal static string HoverLine(Player target)
        {
            // Returns null for the local player, who gets no hover line of their own.
            if (_cfg == null || target == null || target == Player.m_localPlayer) return null;
            if (!FeatureOn || !IsLive(target)) return null;
            return HeadMath.HoverLine(ScaleOf(target), DeathsOf(target));
        }

        internal static void RegisterCommand()
        {
            try
            {
                new Terminal.ConsoleCommand("bigheads", "[reset] - list every loaded player's head size, biggest first; reset puts your own head back to normal", args =>
                {
                    return RunCommand(args);
                });
            }
            catch (Exception ex) { Core.Log.Error("Could not add the bigheads command: " + ex); }
        }

        private static object RunCommand(Terminal.ConsoleEventArgs args)
        {
            try
            {
                if (_cfg == null || !FeatureOn)
                {
                    args.Context.AddString("Big Heads is not running here. It needs the head feature on and the same mod version as the server.");
                    return true;
                }
                // The argument is lowercased, so "RESET" also resets. No argument or "list" shows
                // the board, and anything else returns the usage text.
                string arg = args.Length >= 2 ? args[1].ToLowerInvariant() : "";
                if (arg == "reset")
                {
                    ResetMine();
                    args.Context.AddString("Your head is back to normal. Your death count is zero. Enjoy it while it lasts.");
                    return true;
                }
                if (arg.Length > 0 && arg != "list") return "Usage: bigheads | bigheads reset";

                var rows = new List<LeaderboardRow>();
                // Only players loaded on this machine are listed, and each is read from its ZDO
                // through ScaleOf and DeathsOf.
                var all = Player.GetAllPlayers();
                if (all != null)
                {
                    foreach (Player p in all)
                    {
                        if (!IsLive(p)) continue;
                        rows.Add(new LeaderboardRow { Name = p.GetPlayerName(), Scale = ScaleOf(p), Deaths = DeathsOf(p) });
                    }
                }
                List<LeaderboardRow> ranked = Leaderboard.Sort(rows);
                if (ranked.Count == 0)
                {
                    args.Context.AddString("No heads in range. Heads only count while the player is loaded on your machine.");
                    return true;
                }
                args.Context.AddString("Heads in range, biggest first:");
                for (int i = 0; i < ranked.Count; i++)
                    args.Context.AddString("  " + Leaderboard.FormatRow(i + 1, ranked[i]));
                return true;
            }
            catch (Exception ex)
            {
                Core.Log.Warning("The bigheads command failed: " + ex.Message);
                // Exceptions are logged and reported in the console instead of being thrown.
                return "Something went wrong with that command. See the log.";
            }
        }
    }
}
