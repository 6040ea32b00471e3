using System;

namespace Discord
{
    /// <summary>
    /// A small xorshift generator whose whole state is one uint. Seed reads that state and
    /// Reinitialise writes it, so a peer given the shooter's Seed draws the same next values.
    /// The state is never 0, so a Seed of 0 can mean "no seed".
    /// </summary>
    public class FastRandom
    {
        uint _state;

        public FastRandom(int seed)
        {
            Reinitialise((uint)seed);
        }

        public uint Seed
        {
            get { return _state; }
        }

        public void Reinitialise(uint seed)
        {
            _state = seed == 0 ? 0x9E3779B9u : seed;
        }

        public uint NextUInt()
        {
            uint x = _state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            _state = x;
            return x;
        }

        /// <summary>
        /// A double in [0, 1).
        /// </summary>
        public double NextDouble()
        {
            return NextUInt() / 4294967296.0;
        }
    }
}
