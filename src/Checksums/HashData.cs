/*
 * Holds the block index, weak checksum and strong hash of one block of the old copy. The sender
 * groups these by WeakHash and accepts a window only when its StrongHash bytes are equal too.
 */
namespace RSyncLib.Checksums
{
    /// <summary>
    /// The checksums of one block of the old copy.
    /// </summary>
    public class HashData
    {
        private readonly int blockIndex;
        private readonly uint weakHash;
        private readonly byte[] strongHash;

        public HashData(int blockIndex, uint weakHash, byte[] strongHash)
        {
            this.blockIndex = blockIndex;
            this.weakHash = weakHash;
            // The array is stored as given, not copied.
            this.strongHash = strongHash;
        }

        public int BlockIndex
        {
            get { return this.blockIndex; }
        }

        public uint WeakHash
        {
            get { return this.weakHash; }
        }

        public byte[] StrongHash
        {
            get { return this.strongHash; }
        }
    }
}
