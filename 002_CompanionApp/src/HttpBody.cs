/*
 * Wraps a single event in an events list, the batch shape Telemetry serializes and posts.
 */
using System.Collections.Generic;

namespace CompanionApp
{
  class HttpBody
  {
    public HttpBody(Event httpEvent)
    {
      events = new List<Event>();
      events.Add(httpEvent);
    }

    public List<Event> events;
  }
}
