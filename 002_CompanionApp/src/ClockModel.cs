/*
 * An empty model that gives the clock controller a model type.
 */
namespace CompanionApp
{
    public class ClockModel : IModel
    {
        public ClockModel()
        {

        }
    }
}
