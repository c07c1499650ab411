/*
 * One telemetry event record, serialized to JSON by Telemetry under these field names.
 */
namespace CompanionApp
{
  class Event
  {
    public Body body;
    public uint sequenceId;
    public string timestampUtc;
    public ulong typeId;
  }
}
