/*
 * A view that receives a time response together with the request it answers.
 */
namespace CompanionApp
{
    public interface IClockView : IView
    {
        void OnTimeResponse(TimeResponse response, TimeRequest request);
    }
}
