/*
 * Static flags; Production selects which telemetry endpoint Telemetry posts to.
 */
namespace CompanionApp
{
  class SharedConstants
  {
    private const bool mForceAdal = false;
    public static readonly bool UseAdal = true || mForceAdal;
    public static readonly bool Production = true;
  }
}
