using System;
using RSyncLib.DataPackages;
using System.Runtime.Serialization;


namespace RSyncLib.Exceptions
{
  /// <summary>
  /// Is thrown when the other partner has informed us something went wrong via a
  /// ErrorInfoPackage
  /// </summary>
  [Serializable]
  public class ErrorPackageRecievedException : RSyncProtocolException
  {
    [NonSerialized]
    private ErrorInfoPackage RecievedErrorPackage;

    /// <summary>
    /// Init an ErrorPackageRecievedException allowing protocol handlers to give more
    /// informations about the package we recieved
    /// </summary>
    /// <param name="recievedPackage">The error package we recieved</param>
    public ErrorPackageRecievedException(ErrorInfoPackage recievedPackage)
      : base(String.Format("The remote system reported an error with code '{0}' and message '{1}'",recievedPackage.ErrorCode, recievedPackage.ErrorId.ToString().ToUpper()))
    {
        // The base call has already read from recievedPackage, so a null argument fails there,
        // before this assignment.
        RecievedErrorPackage = recievedPackage;
    }

    /// <summary>
    /// Recreate the exception from serialized information
    /// StreamingContext is currently ignored
    /// </summary>
    /// <param name="info"></param>
    protected ErrorPackageRecievedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Gets the ErrorInfoPackage we recieved
    /// </summary>
    public ErrorInfoPackage RecievedPackage
    {
        // Null on an instance recreated from serialized data.
        get{return RecievedErrorPackage;}
    }
  }
}
