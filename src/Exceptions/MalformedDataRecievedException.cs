using System;
using RSyncLib.DataPackages;
using System.Runtime.Serialization;



namespace RSyncLib.Exceptions
{
  /// <summary>
  /// This exception is thrown when wrong/corrupted data is recieved
  /// </summary>
  /// <remarks>
  /// Do not use this exception to indicate a problem that does not directly origin
  /// from the data that was recieved (e.g. the platform does not offer MD4, so
  /// signatures can not be verified
  /// </remarks>
  [Serializable]
  public class MalformedDataRecievedException : RSyncProtocolException
  {
    /// <summary>
    /// Init a MalformedDataRecievedException
    /// </summary>
    /// <param name="message">A message indicating what failed</param>
    public MalformedDataRecievedException(string message) : base(message)
    {
    }

    /// <summary>
    /// Recreate the exception from serialized information
    /// StreamingContext is currently ignored
    /// </summary>
    /// <param name="info"></param>
    protected MalformedDataRecievedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
