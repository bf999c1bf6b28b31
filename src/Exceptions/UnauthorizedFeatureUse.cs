using System;
using System.Runtime.Serialization;

namespace RSyncLib.Exceptions
{
  /// <summary>
  /// This Exception is useful when a user tries to use a feature that is not allowed
  /// at that point i.e. because the partner did not send a welcome package
  /// </summary>
  [Serializable]
  public class UnauthorizedFeatureUse : RSyncProtocolException
  {
    /// <summary>
    /// Init an unauthorized feature use exception
    /// </summary>
    /// <param name="message">The message indicating what feature was use
    /// unauthorized</param>
    public UnauthorizedFeatureUse(string message) :  base(message)
    {
    }

    /// <summary>
    /// Recreate the exception from serialized information
    /// StreamingContext is currently ignored
    /// </summary>
    /// <param name="info"></param>
    protected UnauthorizedFeatureUse(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
