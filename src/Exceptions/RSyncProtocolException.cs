using System;
using System.Runtime.Serialization;

namespace RSyncLib.Exceptions
{

  /// <summary>
  /// Base class for all the protocol relevant exceptions
  /// </summary>
  [Serializable]
  public class RSyncProtocolException : System.Exception
  {
    /// <summary>
    /// Init a RSyncProtocolException
    /// </summary>
    /// <param name="message"></param>
    public RSyncProtocolException(string message) : this(message,null)
    {
    }

    /// <summary>
    /// Init a RSyncProtocolException wrapping an inner exceptionation
    /// </summary>
    /// <param name="message"></param>
    /// <param name="innerException"></param>
    public RSyncProtocolException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    /// <summary>
    /// Recreate the exception from serialized information
    /// StreamingContext is currently ignored
    /// </summary>
    /// <param name="info"></param>
    protected RSyncProtocolException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

  }
}
