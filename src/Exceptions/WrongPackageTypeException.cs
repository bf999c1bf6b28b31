using System;
using RSyncLib.DataPackages;
using System.Runtime.Serialization;

namespace RSyncLib.Exceptions
{
  /// <summary>
  /// Is thrown when a protocol handler encounters the wrong package type (which
  /// indicates a protocol violation
  /// </summary>
  [Serializable]
  public class WrongPackageTypeException : RSyncProtocolException
  {
    /// <summary>
    /// Not serialized, so ReceivedPackage is null after deserialization while the message built
    /// below survives.
    /// </summary>
    [NonSerialized]
    private RawPackage _ReceivedPackage;

    static String MergeTypeToStringInformation(UInt16 receivedPackageType, PackageTypes expectedPackageType)
    {
      // Enum.IsDefined throws ArgumentException when the value's type differs from the enum's
      // underlying type, so this needs PackageTypes backed by UInt16.
      bool ptype_defined = Enum.IsDefined(typeof (PackageTypes), receivedPackageType);

      String message;
      if (ptype_defined)
      {
        // Casting only known ids lets the message show the member name; {1:X} prints the id in
        // hex, e.g. 31 as "0x1F".
        PackageTypes rpackage = (PackageTypes) receivedPackageType;
        message = String.Format(
          "Wrong package type. We received a '{0}' package (having id '0x{1:X}') " +
          "but expected a '{2}'  package (having id '0x{3:X}')",
          rpackage, receivedPackageType, expectedPackageType, (UInt16) expectedPackageType);
      }
      else
      {
        message = String.Format(
          "Wrong package type. We received an unspecified package type having Id '0x{0:X}' " +
          "but expected a '{1}'  (having id '0x{2:X} package",
          receivedPackageType, expectedPackageType, (UInt16) expectedPackageType);
      }
      return message;
    }

    /// <summary>
    /// For callers that describe the problem themselves; no enum lookup is done, so any id is
    /// accepted.
    /// </summary>
    static String MergeTypeToStringInformation(UInt16 receivedPackageType, String message)
    {
      var completeMessage = String.Format(
        "Wrong package Type. We received package type '0x{0:X}'. {1}",
        receivedPackageType, message);

      return completeMessage;
    }
    
    /// <summary>
    /// Init the WrongPackageType exception based on the complete packages we recieved
    /// </summary>
    /// <param name="receivedPackage"></param>
    /// <param name="expectedPackageType"></param>
    public WrongPackageTypeException(RawPackage receivedPackage, PackageTypes expectedPackageType)
      : base(MergeTypeToStringInformation(receivedPackage.PackageType, expectedPackageType))
    {
      // receivedPackage was already read in the base call, so null fails before this point.
      _ReceivedPackage = receivedPackage;
    }

    /// <summary>
    /// Recreate the exception from serialized information
    /// StreamingContext is currently ignored
    /// </summary>
    /// <param name="info"></param>
    protected WrongPackageTypeException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Init a WrongPackageTypeException based on a string representation of a wrong package, NOT the id of 
    /// an unknown package
    /// </summary>
    /// <param name="receivedPackage">The package that caused the failure</param>
    /// <param name="message">A description where the problem lies (the type id will be prepended)</param>
    public WrongPackageTypeException(RawPackage receivedPackage, String message)
     :base(MergeTypeToStringInformation(receivedPackage.PackageType, message))
    {
      _ReceivedPackage = receivedPackage;
    }

    /// <summary>
    /// Gets the package recevied that was not of the expected type
    /// </summary>
    public RawPackage ReceivedPackage
    {
      get { return _ReceivedPackage; }
    }
  }
}
