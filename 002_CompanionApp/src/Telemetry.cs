/*
 * Reports an app-close event. fireClose fills the close properties and hands them to fireEvent,
 * which adds a UTC timestamp, a type id hashed from the event name, a per-instance sequence number
 * and the app and session identity fields. It then wraps the event in a one-item batch and posts
 * it as JSON. Identity fields come from the last SetConnectedSession call and are null until then.
 * Posting failures are only logged, never thrown to the caller.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;

namespace CompanionApp
{
  public class Telemetry
  {
    uint mSequenceId = 0;
    /// <summary>
    /// A fresh id per instance, appended to the endpoint so all events of one run share one URL.
    /// </summary>
    string mSessionId = Guid.NewGuid().ToString();
    readonly string MaelstromUrl = SharedConstants.Production ? 
      "https://telemetry-prod.example/tenants/prod/routes/edu/" : 
      "https://telemetry-int.example/tenants/int/routes/test/";
    readonly string MaelstromContentType = "application/ms-maelstrom.v3+json;type=eventbatch;charset=utf-8";
    readonly int AppId = 1;
    string mUrlWithSession;
    
    private string mPlayerSessionId;
    private string mClientId;
    private string mUserId;

    public Telemetry()
    {
      mUrlWithSession = MaelstromUrl + mSessionId;
    }

    public void SetConnectedSession(string playerSessionId, string clientId, string userId )
    {
      mPlayerSessionId = playerSessionId;
      mClientId = clientId;
      mUserId = userId;
    }

    public async Task fireClose(int activeSeconds, RoleChecker.Role role)
    {
      var properties = new CloseProps();
      properties.ActiveSeconds = activeSeconds;
      properties.Role = RoleToInt(role);

      var body = new Body("CompanionAppEnd", properties);

      await fireEvent(body);
    }

    private class CloseProps : BaseProperties
    {
      public int ActiveSeconds;
      public int Role;
    }

    async Task fireEvent(Body body)
    {
      // Build an Event object from body
      var e = new Event();
      e.timestampUtc = getTimestamp();
      e.typeId = hashCode(body.EventName);
      e.body = body;
      // The post-increment numbers events 0, 1, 2 in send order.
      e.sequenceId = mSequenceId++;

      CompanionApp app = CompanionApp.Get();

      body.Properties.Build = app.Version;
      body.Properties.Plat  = app.Platform.ToString();
      body.Properties.CompanionAppId = AppId;
      body.Properties.PlayerSessionID = mPlayerSessionId;
      body.Properties.ClientID = mClientId;
      body.Properties.UserID = mUserId;

      var eventBatch = new HttpBody(e);

      var success = false;
      using (var client = CompanionApp.Get().CreateHttpClient())
      {
        var jsonContent = JsonConvert.SerializeObject(eventBatch);

        try
        {
          var content = new StringContent(jsonContent);
          // The default content type is replaced by the event-batch content type.
          content.Headers.Remove("Content-Type");
          content.Headers.Add("Content-Type", MaelstromContentType);

          var postTask = client.PostAsync(mUrlWithSession, content);
          // If the delay finishes first, the result is never read, success stays false and the
          // error is logged.
          if (postTask == (await Task.WhenAny(postTask, Task.Delay(1000)))) // Drop telemetry request if taking > 1s
          {
            success = postTask.Result.IsSuccessStatusCode;
          }
        }
        catch (Exception)
        {
          PostError();
          return;
        }

        if (!success)
        {
          PostError();
          return;
        }
      }
    }

    void PostError()
    {
      CompanionApp.Get().Platform.DebugLog("Error posting telemetry event");
    }

    string getTimestamp()
    {
      DateTime date = DateTime.UtcNow;
      return date.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }
    uint hashCode(string s)
    {
      int count = s.Length;
      uint hash = 0;
      for (int i = 0; i < count; ++i)
      {
        // Multiplies by 31 and adds the char, wrapping in the default unchecked context; for ab
        // this gives 97, then 97 times 31 plus 98, which is 3105.
        hash = ((hash << 5) - hash) + s[i];
      }

      return hash;
    }

    private int RoleToInt(RoleChecker.Role role)
    {
      // Teacher maps to 1, and every other role, including Student and Unknown, maps to 2.
      return role == RoleChecker.Role.Teacher ? 1 : 2;
    }
  }
}
