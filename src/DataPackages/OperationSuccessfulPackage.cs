namespace RSyncLib.DataPackages
{
    /// <summary>
    /// Tells the partner that the operation succeeded; it carries no data.
    /// </summary>
    public class OperationSuccessfulPackage : DataPackage
    {
        public OperationSuccessfulPackage()
            : base(PackageTypes.OperationSuccessfulPackage)
        {
        }
    }
}
