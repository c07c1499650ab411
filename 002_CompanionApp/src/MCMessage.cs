/*
 * Send hands a message to the app's request queue with a priority, minimum delay and optional
 * callback; subclasses override SendRequest to pass themselves to the app's SendMessage, either
 * typed by response or one-way.
 */
using CompanionApp.MCJson;

namespace CompanionApp
{
	public abstract class MCMessage
	{
		public virtual MCRequest GetMCRequest()
		{
			return null;
		}

		public virtual void SendRequest()
		{
		}

		public static void Send(MCMessage request, MCRequestPriority priority = MCRequestPriority.Medium, float minDelay = 0f, MCRequestHandler.ShouldSendRequestCallback callback = null)
		{
			CompanionApp.Get().Requests.AddToQueue(request, priority, minDelay, callback);
		}
	}

	public abstract class Request<ResponseType> : MCMessage
	{
		public override void SendRequest()
		{
			CompanionApp.Get().SendMessage<ResponseType>(this);
		}
	}

	public abstract class RequestOneWay : MCMessage
	{
		public override void SendRequest()
		{
			CompanionApp.Get().SendMessage(this);
		}
	}
}
