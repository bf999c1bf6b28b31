using System;
using System.Runtime.Serialization;


namespace RSyncLib.Exceptions
{
  /// <summary>
  /// Will be thrown when recieving an ErrorPackage using an invalid error id code
  /// </summary>
  [Serializable]
  public class UnknownErrorCodeException : Exception
  {
    /// <summary>
    /// Exception serializes through ISerializable and nothing here adds this field to it, so it
    /// reads 0 after deserialization.
    /// </summary>
    private int _UnknownErrorCode;

    /// <summary>
    /// Create an new UnknownErrorCodeException
    /// </summary>
    /// <param name="errorCode"></param>
    public UnknownErrorCodeException(int errorCode)
    {
      // Derives from Exception, not RSyncProtocolException, so handlers catching that base miss
      // this; the message is the default.
      _UnknownErrorCode = errorCode;
    }

    /// <summary>
    /// Recreate the exception from serialized information
    /// StreamingContext is currently ignored
    /// </summary>
    /// <param name="info"></param>
    protected UnknownErrorCodeException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Gives back the error code that was passed to us
    /// </summary>
    public int UnknownErrorCode
    {
      get { return _UnknownErrorCode; }
    }
  }
}
