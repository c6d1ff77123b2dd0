// Stand-in for the outside TORDALOR.Utility library (RTMVersionAttribute), which cannot be had.
using System;

namespace TORDALOR.Utility.Reflection
{
  /// <summary>The release (RTM) version an installed build comes from.</summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  public sealed class RTMVersionAttribute : Attribute
  {
    public RTMVersionAttribute(string Version)
    {
      this.Version = Version;
    }

    public string Version { get; private set; }
  }
}
