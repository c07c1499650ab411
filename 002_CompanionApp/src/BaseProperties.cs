/*
 * Field holder for the shared properties Telemetry fills into each event body.
 */
namespace CompanionApp
{
  class BaseProperties
  {
    public string PlayerSessionID;
    public string ClientID;
    public string UserID;
    public string Plat;
    public string Build;
    public int CompanionAppId;
  }
}
