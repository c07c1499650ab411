/*
 * Drives the settings menu that the hamburger button opens. It asks the game for its rules, pause
 * state and immutable-world state on Init and again each time the menu opens, and pushes the
 * answers into the menu view. Toggles in the view become set requests. Some menu entries map to
 * one or more underlying game rules. The mInGameRuleResponse flag stops the states pushed in from
 * responses from being sent back to the game as changes.
 */
using System.Linq;

namespace CompanionApp
{
    public class HamburgerMenuModel : IModel
    {
    }

    public class HamburgerMenuController : ViewController
    {
        public DashboardRootController GetRootController()
        {
            return mRootController as DashboardRootController;
        }

        /// <summary>
        /// The root must be a DashboardRootController, because the subscriptions go through
        /// GetRootController, which casts to that type.
        /// </summary>
        public void Init(IHamburgerMenuView view, IHamburgerButtonView buttonView, RootViewController root)
        {
            base.Init(view, root);

            mButtonView = buttonView;
            mButtonView.RegisterOnButtonPress(ButtonPress);
            GetMenuView().RegisterOnRuleChange(OnRuleChange);

            GetRootController().Subscriber.OnGetGameRuleResponse += OnGetGameRuleResponse;
            GetRootController().Subscriber.OnGetGlobalPauseResponse += OnGetPausedResponse;
            GetRootController().Subscriber.OnGetImmutableWorldResponse += OnGetImmutableWorldResponse;

            SendRuleRequests();
        }

        public override void UnInit()
        {
            base.UnInit();
        }

        /// <summary>
        /// Shows or hides the menu. Opening it sends the requests again so the switches reflect the
        /// game's current state.
        /// </summary>
        public void ButtonPress(bool pressed)
        {
            GetMenuView().Show(pressed);
            if (pressed)
            {
                SendRuleRequests();
            }
        }

        private IHamburgerMenuView GetMenuView()
        {
            return mView as IHamburgerMenuView;
        }

        private void SendRuleRequests()
        {
            MCMessage.Send(new GetGameRuleRequest(MCGameRule.All), MCRequestPriority.High);
            MCMessage.Send(new GetGlobalPauseRequest(), MCRequestPriority.High);
            MCMessage.Send(new GetImmutableWorldRequest(), MCRequestPriority.High);
        }

        private HamburgerMenuModel GetMenuModel()
        {
            return mModel as HamburgerMenuModel;
        }

        /// <summary>
        /// If the view raises a rule change while a response is setting states, the change is
        /// ignored, so a state shown from the game is not sent back as a new request.
        /// </summary>
        private void OnRuleChange(MCGameRule rule, bool newValue)
        {
            if (mInGameRuleResponse)
                return;

            MCMessage requestMessage;
            switch (rule)
            {
                case MCGameRule.GlobalPause:
                    requestMessage = new SetGlobalPauseRequest(newValue);
                    break;
                case MCGameRule.ImmutableWorld:
                    requestMessage = new SetImmutableWorldRequest(newValue);
                    break;
                // Clearing the weather sends a clear-weather request with the value 1000 and then
                // sets DoWeatherCycle to false. Unclearing sends only DoWeatherCycle set to true.
                case MCGameRule.ClearWeather:
                    // Turning off the weather cycle when clearing persists weather indefinitely
                    // If unclearing the weather, turn the weather cycle rule back on
                    if (newValue) // Clear Weather
                    {
                        MCMessage.Send(new SetWeatherRequest(MCWeatherType.Clear, 1000), MCRequestPriority.High);
                    }
                    requestMessage = new SetGameRuleRequest(MCGameRule.DoWeatherCycle, !newValue); // Inverting this in ClearWeather rule
                    break;
                // PlayerDamage stands for three rules: fall, drowning and fire damage are each set
                // to the same value.
                case MCGameRule.PlayerDamage:
                    MCMessage.Send(new SetGameRuleRequest(MCGameRule.FallDamage, newValue), MCRequestPriority.High);
                    MCMessage.Send(new SetGameRuleRequest(MCGameRule.DrowningDamage, newValue), MCRequestPriority.High);
                    MCMessage.Send(new SetGameRuleRequest(MCGameRule.FireDamage, newValue), MCRequestPriority.High);
                    return; // Return early to avoid additional SetRuleRequest
                default:
                    requestMessage = new SetGameRuleRequest(rule, newValue);
                    break;
            }

            MCMessage.Send(requestMessage, MCRequestPriority.High);
        }

        private void OnGetGameRuleResponse(GetGameRuleResponse res, GetGameRuleRequest req)
        {
            mInGameRuleResponse = true;
            var view = GetMenuView();
            foreach (var val in res.Rules)
            {
                view.SetRuleState(val.Key, val.Value);
            }

            // ClearWeather is the inverse of do_weather_cycle
            bool doWeatherCycle;
            if (res.Rules.TryGetValue(MCGameRule.DoWeatherCycle, out doWeatherCycle))
            {
                view.SetRuleState(MCGameRule.ClearWeather, !doWeatherCycle);
            }

            // If any damage rule is true, flag player damage as true
            bool fallDamage, fireDamage, drowningDamage;
            // PlayerDamage shows true only if all three damage rules are present and at least one
            // is true. For example, fall true with fire and drowning false gives true, and a
            // response missing FireDamage gives false.
            if (res.Rules.TryGetValue(MCGameRule.FallDamage, out fallDamage) &&
                res.Rules.TryGetValue(MCGameRule.FireDamage, out fireDamage) &&
                res.Rules.TryGetValue(MCGameRule.DrowningDamage, out drowningDamage) &&
                (fallDamage || fireDamage || drowningDamage))
            {
                view.SetRuleState(MCGameRule.PlayerDamage, true);
            }
            else
            {
                view.SetRuleState(MCGameRule.PlayerDamage, false);
            }

            mInGameRuleResponse = false;
        }

        private void OnGetPausedResponse(GetGlobalPauseResponse res, GetGlobalPauseRequest req)
        {
            mInGameRuleResponse = true;
            GetMenuView().SetRuleState(MCGameRule.GlobalPause, res.IsPaused);
            mInGameRuleResponse = false;
        }

        private void OnGetImmutableWorldResponse(GetImmutableWorldResponse res, GetImmutableWorldRequest req)
        {
            mInGameRuleResponse = true;
            GetMenuView().SetRuleState(MCGameRule.ImmutableWorld, res.IsImmutable);
            mInGameRuleResponse = false;
        }

        private IHamburgerButtonView mButtonView;

        /// <summary>
        /// This flag is true only while a response handler is writing rule states into the view,
        /// and OnRuleChange checks it.
        /// </summary>
        private bool mInGameRuleResponse;
    }
}
