/*
 * Polls the game's daytime and passes each response to the clock view. The first request is sent
 * at high priority on Init. Each response schedules the next request, so polling continues for as
 * long as responses arrive.
 */
namespace CompanionApp
{
    public class ClockController : ViewController
    {
        private const float PollDelay = 2; // seconds

        public void Init(IClockView view, DashboardRootController root)
        {
            base.Init(view, root);

            // The handler is assigned with = rather than +=, so it replaces any handler already
            // set on the subscriber.
            root.Subscriber.OnTimeResponse = OnTimeResponse;
            MCMessage.Send(new TimeRequest(MCTimeType.Daytime), MCRequestPriority.High);
        }

        public override void UnInit()
        {
            base.UnInit();
        }

        private void OnTimeResponse(TimeResponse res, TimeRequest req)
        {
            // The next request goes out at low priority after the two-second PollDelay, and it is
            // sent before the view update.
            MCMessage.Send(new TimeRequest(MCTimeType.Daytime), MCRequestPriority.Low, PollDelay);

            GetView().OnTimeResponse(res, req);
        }

        private IClockView GetView()
        {
            return mView as IClockView;
        }

        private ClockModel GetModel()
        {
            return mModel as ClockModel;
        }
    }
}
