/*
 * Compression choices stored in one byte, where Uncompressed is 0 and Deflate is 1.
 */
namespace RSyncLib.DataPackages.InitTaskPackages
{
    public enum CompressionType : byte
    {
        Uncompressed,
        Deflate
    }
}
