using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// Scales the head bone of every loaded player, and the helmet joint by the
    /// same factor when it is not under the head bone.
    ///
    /// A head whose eye point or a collider sits under the head bone is left
    /// alone.
    /// </summary>
    internal static class HeadApplier
    {
        /// <summary>
        /// This counts failed passes in a row. Any pass that gets through resets it to zero.
        /// </summary>
        private const int MaxConsecutiveFailures = 5;
        private static int _failures;
        private static bool _off;
        private static float _nextPrune;

        /// <summary>
        /// Base scales are read once, when the record is built. Every frame scales from the model's
        /// own size, and a restore puts back exactly that size.
        /// </summary>
        private sealed class Record
        {
            public Transform Head;
            public Vector3 HeadBase;
            public Transform Helmet;
            public Vector3 HelmetBase;
            public bool Touched;
            public bool Blocked;
            public float Applied = 1f;
        }

        private static readonly Dictionary<Player, Record> Records = new Dictionary<Player, Record>();
        private static readonly List<Player> Destroyed = new List<Player>();

        /// <summary>Scales every loaded player's head to the size it should be drawn at.</summary>
        internal static void Apply()
        {
            if (_off) return;
            try
            {
                var all = Player.GetAllPlayers();
                if (all != null)
                {
                    // One player throwing ends the whole pass and counts as a single failure.
                    for (int i = 0; i < all.Count; i++) ApplyTo(all[i]);
                }
                // Players are created and destroyed a lot. A dictionary keyed on
                // them alone would keep every one for the whole session.
                if (Time.unscaledTime >= _nextPrune)
                {
                    // Unscaled time keeps pruning going even when the game's time scale is zero.
                    _nextPrune = Time.unscaledTime + 5f;
                    Prune();
                }
                _failures = 0;
            }
            catch (Exception ex)
            {
                _failures++;
                Core.Log.Warning("Head scaling failed (" + _failures + "/" + MaxConsecutiveFailures + "): " + ex.Message);
                if (_failures >= MaxConsecutiveFailures)
                {
                    _off = true;
                    Core.Log.Error("Head scaling turned itself off for this session after repeated failures. Every head is back to normal.");
                    RestoreAll();
                }
            }
        }

        private static void ApplyTo(Player player)
        {
            if (player == null || !BigHeadsControl.IsLive(player)) return;
            float desired = BigHeadsControl.DesiredScale(player);

            Record r;
            if (!Records.TryGetValue(player, out r) || r.Head == null)
            {
                // A player who should be drawn normal never gets a record, so models that are
                // never grown are never written to. The small margin absorbs float noise around 1.
                if (desired <= 1.0001f) return;
                r = Build(player);
                if (r == null) return;
                Records[player] = r;
            }
            // Blocked records stay in the dictionary so the checks and warnings do not repeat
            // every frame.
            if (r.Blocked) return;

            if (desired <= 1.0001f)
            {
                if (r.Touched) Restore(r);
                return;
            }

            // The scale is base times factor, not current times factor. A base of 1 and a factor
            // of 2 stays 2 every frame instead of going 2, 4, 8.
            Set(r.Head, r.HeadBase * desired);
            if (r.Helmet != null) Set(r.Helmet, r.HelmetBase * desired);
            r.Touched = true;
            r.Applied = desired;
        }

        private static void Set(Transform transform, Vector3 scale)
        {
            // The write is skipped when the value already matches.
            if (transform != null && transform.localScale != scale) transform.localScale = scale;
        }

        private static Record Build(Player player)
        {
            Transform head = player.m_head;
            if (head == null && player.m_animator != null)
                head = player.m_animator.GetBoneTransform(HumanBodyBones.Head);
            if (head == null) return null;

            var r = new Record { Head = head, HeadBase = head.localScale };

            // The eye point under the head would move the camera when the head is scaled.
            if (player.m_eye != null && player.m_eye.IsChildOf(head))
            {
                // This returns before the helmet is looked at, so a blocked record never holds a
                // helmet.
                r.Blocked = true;
                Core.Log.Warning("The eye point of " + player.name + " sits under the head bone, so scaling the head would move the camera. That head is left alone.");
                return r;
            }

            // A collider under the head would be dragged through the world, and
            // for the local player it could change what gameplay collides with.
            if (head.GetComponentsInChildren<Collider>(true).Length > 0)
            {
                r.Blocked = true;
                Core.Log.Warning("There is a collider under the head bone of " + player.name + ", so scaling the head could change gameplay. That head is left alone.");
                return r;
            }

            // A helmet joint that is not under the head bone has to be scaled
            // separately by the same factor, or a hat stays at normal size.
            var vis = player.m_visEquipment;
            Transform helmet = vis != null ? vis.m_helmet : null;
            // A helmet already under the head scales with it. Scaling it again would square the
            // factor, so 2 would become 4.
            if (helmet != null && !helmet.IsChildOf(head))
            {
                r.Helmet = helmet;
                r.HelmetBase = helmet.localScale;
                Core.Log.Debug("The helmet joint of " + player.name + " is not under the head bone; it is scaled separately.");
            }
            return r;
        }

        private static void Restore(Record record)
        {
            if (record.Head != null) record.Head.localScale = record.HeadBase;
            if (record.Helmet != null) record.Helmet.localScale = record.HelmetBase;
            record.Touched = false;
            record.Applied = 1f;
        }

        internal static void RestoreAll()
        {
            foreach (var pair in Records)
            {
                // Each restore has its own try, so one broken record does not leave the rest
                // grown.
                try { if (pair.Value.Touched) Restore(pair.Value); }
                catch (Exception ex) { Core.Log.Debug("Restore failed: " + ex.Message); }
            }
        }

        /// <summary>How much this mod is actually applying right now, for the tooltip. 1 when it is not.</summary>
        internal static float AppliedScaleOf(Player player)
        {
            Record r;
            if (player == null || !Records.TryGetValue(player, out r) || r.Head == null || r.Blocked) return 1f;
            // Only the x axis is read. A zero base would divide by zero, so the method reports 1
            // instead.
            float baseScale = r.HeadBase.x;
            if (Mathf.Abs(baseScale) < 0.000001f) return 1f;
            return r.Head.localScale.x / baseScale;
        }

        private static void Prune()
        {
            Destroyed.Clear();
            foreach (var pair in Records)
            {
                // The key is a destroyed Unity object, which compares equal to null.
                if (pair.Key == null) Destroyed.Add(pair.Key);
            }
            // Removal happens after the loop, because changing a Dictionary while enumerating it
            // throws.
            for (int i = 0; i < Destroyed.Count; i++) Records.Remove(Destroyed[i]);
            Destroyed.Clear();
        }
    }
}
