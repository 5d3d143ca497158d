/*
 * Computes 32- and 64-bit FNV-1a hashes as HashAlgorithm subclasses: each instance starts its
 * state at the offset basis, folds every input byte in by XOR and then a multiply by the prime,
 * and emits the state with BitConverter in the platform's byte order. Fnv1a32Folding runs the
 * 64-bit variant and XORs the high half onto the low half to yield 32 bits.
 */
using System.Security.Cryptography;

namespace DentalConfig
{
    public class Fnv1a32 : HashAlgorithm
    {
        private static readonly uint _prime = 0x01000193;
        private static readonly uint _offset = 0x811c9dc5;

        /// <summary>
        /// Running state. Reset sets it to the offset basis, so hashing empty input returns the
        /// bytes of 0x811c9dc5 unchanged.
        /// </summary>
        private uint _hash;

        public Fnv1a32()
        {
            HashSizeValue = 32;
            this.Reset();
        }

        public override void Initialize()
        {
            this.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // Reads only the cbSize bytes starting at ibStart. The multiply relies on unchecked
            // uint wrap-around to keep the state within 32 bits.
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                this._hash ^= array[i];
                this._hash *= _prime;
            }
        }

        protected override byte[] HashFinal()
        {
            return System.BitConverter.GetBytes(this._hash);
        }

        private void Reset()
        {
            this._hash = _offset;
        }
    }

    public class Fnv1a64 : HashAlgorithm
    {
        private static readonly ulong _prime = 1099511628211;
        private static readonly ulong _offset = 14695981039346656037;

        private ulong _hash;

        public Fnv1a64()
        {
            HashSizeValue = 64;
            this.Reset();
        }

        public override void Initialize()
        {
            this.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                this._hash ^= array[i];
                // This is the same step as in the 32-bit class, but it wraps modulo 2^64.
                this._hash *= _prime;
            }
        }

        protected override byte[] HashFinal()
        {
            var result = this._hash;
            return System.BitConverter.GetBytes(result);
        }

        private void Reset()
        {
            this._hash = _offset;
        }
    }

    public class Fnv1a32Folding : HashAlgorithm
    {
        private static readonly ulong _prime = 1099511628211;
        private static readonly ulong _offset = 14695981039346656037;

        /// <summary>
        /// Keeps only the low 32 bits when folding.
        /// </summary>
        private static readonly uint _mask = uint.MaxValue;

        private ulong _hash;

        public Fnv1a32Folding()
        {
            HashSizeValue = 32;
            this.Reset();
        }

        public override void Initialize()
        {
            this.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                this._hash ^= array[i];
                this._hash *= _prime;
            }
        }

        protected override byte[] HashFinal()
        {
            // XOR-folds the two halves: a state of 0x0000000100000002 yields 1 ^ 2 = 3.
            var result = (uint)((this._hash >> 32) ^ (this._hash & _mask));
            return System.BitConverter.GetBytes(result);
        }

        private void Reset()
        {
            this._hash = _offset;
        }
    }
}
