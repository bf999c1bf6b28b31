/*
 * Outcome codes stored as a ushort whose values are the character codes of 'S', 'W' and 'E'.
 */
namespace RSyncLib.DataPackages.InitTaskPackages.SynchronizationSatisfactionNeed
{
    public enum SSNOutcome: ushort
    {
        Success = (ushort)'S',
        Warning = (ushort)'W',
        Error = (ushort)'E'
    }
}
