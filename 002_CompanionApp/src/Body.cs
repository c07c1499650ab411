/*
 * Pairs an event name with its properties; Telemetry hashes the name into a type id.
 */
namespace CompanionApp
{
  class Body
  {
    public Body(string eventName, BaseProperties props) { EventName = eventName; Properties = props; }

    public string EventName;
    public BaseProperties Properties;
  }
}
