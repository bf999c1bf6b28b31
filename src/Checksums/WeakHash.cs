namespace RSyncLib.Checksums
{
    /// <summary>
    /// The rsync rolling checksum of a block: the sum of its bytes in the low 16 bits, the sum of
    /// each byte weighted by its distance from the block end in the high 16 bits.
    /// </summary>
    public static class WeakHash
    {
        public static uint ComputeHash(byte[] data)
        {
            return WeakHash.ComputeHash(data, 0, data.Length);
        }

        public static uint ComputeHash(byte[] data, int offset, int count)
        {
            uint sum = 0;
            uint weightedSum = 0;
            for (var i = 0; i < count; i++)
            {
                sum += data[offset + i];
                weightedSum += (uint)(count - i) * data[offset + i];
            }

            return (sum & 0xFFFF) | (weightedSum << 16);
        }

        /// <summary>
        /// Moves the block one byte on: the checksum of the block without its first byte and with
        /// the next byte after it.
        /// </summary>
        /// <param name="hash">the checksum of the block</param>
        /// <param name="removed">the first byte of the block</param>
        /// <param name="added">the byte that follows the block</param>
        /// <param name="count">the block length</param>
        public static uint Roll(uint hash, byte removed, byte added, int count)
        {
            var sum = (hash - removed + added) & 0xFFFF;
            var weightedSum = ((hash >> 16) - (uint)count * removed + sum) & 0xFFFF;
            return sum | (weightedSum << 16);
        }
    }
}
