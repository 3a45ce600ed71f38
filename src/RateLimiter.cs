using System;
using System.Collections.Generic;
using System.Linq;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// A per key sliding window limiter: at most <c>limit</c> hits per window for any one key.
    ///
    /// Pruning drops every key whose newest hit is older than the window, so the dictionary cannot
    /// grow without limit no matter how many keys pass through.
    /// </summary>
    internal sealed class RateLimiter
    {
        private readonly int _limit;
        private readonly double _window;
        private readonly int _maxKeys;
        private readonly Dictionary<long, Queue<double>> _hits = new Dictionary<long, Queue<double>>();

        public RateLimiter(int limit, double windowSeconds, int maxKeys = 256)
        {
            // Inputs are clamped: at least one hit, a window of at least 1 ms, at least one key.
            _limit = Math.Max(1, limit);
            _window = Math.Max(0.001, windowSeconds);
            _maxKeys = Math.Max(1, maxKeys);
        }

        /// <summary>Number of keys currently tracked.</summary>
        public int TrackedKeys
        {
            get { return _hits.Count; }
        }

        /// <summary>
        /// Record a hit at <paramref name="now"/> for <paramref name="key"/>.
        /// Returns false when the key has already used its allowance inside the window.
        /// </summary>
        public bool TryAcquire(long key, double now)
        {
            // A NaN or infinite time is refused and nothing is recorded.
            if (double.IsNaN(now) || double.IsInfinity(now))
            {
                return false;
            }

            Queue<double> queue;
            if (!_hits.TryGetValue(key, out queue))
            {
                // Pruning runs only when a new key would pass maxKeys. If every tracked key is
                // still inside its window, the new key is refused, while existing keys keep
                // working.
                if (_hits.Count >= _maxKeys)
                {
                    Prune(now);
                }
                if (_hits.Count >= _maxKeys)
                {
                    return false;
                }
                queue = new Queue<double>();
                _hits[key] = queue;
            }

            // A clock that stepped backwards leaves every stamp looking like it is still ahead,
            // so nothing would ever age out. Forget the key instead of counting forward.
            if (queue.Count > 0 && now < queue.Peek())
            {
                queue.Clear();
            }

            // A hit exactly one window old no longer counts. With limit 3 and window 10, hits at
            // 0, 1 and 2 block a hit at 9.9 but allow one at 10.
            while (queue.Count > 0 && now - queue.Peek() >= _window)
            {
                queue.Dequeue();
            }

            if (queue.Count >= _limit)
            {
                return false;
            }

            // Refused hits are never enqueued, so repeated tries do not extend a key's lockout.
            queue.Enqueue(now);
            return true;
        }

        public void Clear()
        {
            _hits.Clear();
        }

        private void Prune(double now)
        {
            var stale = new List<long>();
            foreach (KeyValuePair<long, Queue<double>> pair in _hits)
            {
                // Uses the newest stamp (Last), so a key stays while any of its hits is inside the
                // window. Empty queues and queues whose oldest stamp is ahead of now also go.
                if (pair.Value.Count == 0 || now < pair.Value.Peek() || now - pair.Value.Last() >= _window)
                {
                    stale.Add(pair.Key);
                }
            }
            foreach (long key in stale)
            {
                _hits.Remove(key);
            }
        }
    }
}
