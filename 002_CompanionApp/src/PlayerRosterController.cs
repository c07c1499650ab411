/*
 * Keeps the player roster view in step with the dashboard's player tracker. Player-change events
 * and ability replies rebuild a PlayerRosterModel snapshot and push it to the view. A two-second
 * background poll, run on the main thread, asks the server for each player's abilities, and mute
 * toggles are applied locally and then sent.
 */
using static CompanionApp.MCAPI;

namespace CompanionApp
{
    public class PlayerRosterController : ViewController
    {
        /// <summary>
        /// Seconds between ability polls, scaled to milliseconds for BackgroundUpdate.
        /// </summary>
        const int AbilityPollSeconds = 2;

        public void Init(IView view, IMapView mapView, IChatMessageSenderView chatMessageView, RootViewController root)
        {
            base.Init(view, root);
            mModel = new PlayerRosterModel(root as DashboardRootController);

            DashboardRootController dash = root as DashboardRootController;
            MCAPISubscriber sub = (root as DashboardRootController).Subscriber;
            sub.OnPlayersChanged += PlayersChanged;

            IPlayerRosterView roster = GetView();
            roster.Init(mapView, chatMessageView);

            roster.RegisterToggleMute(ToggleMute);

            dash.Subscriber.OnGetAbilityResponse += GetAbilityRes;
            mAbilityPoll = new BackgroundUpdate(AbilityPollSeconds * 1000, delegate
            {
                CompanionApp.Get().Platform.CallOnMainThread(PollAbility);
            }, true);
        }

        BackgroundUpdate mAbilityPoll;

        /// <summary>
        /// mAbilityPoll is set to null so that a PollAbility call already queued on the main thread
        /// does nothing.
        /// </summary>
        public override void UnInit()
        {
            base.UnInit();

            mAbilityPoll.UnInit();
            mAbilityPoll = null;
        }

        /// <summary>
        /// Muted is flipped locally first, so the request carries the new value and the view
        /// updates at once. An unknown ID leaves player null and nothing happens.
        /// </summary>
        private void ToggleMute(string playerID)
        {
            var dash = mRootController as DashboardRootController;

            dash.ActivePlayers.IdToPlayer.TryGetValue(playerID, out Player player);
            if (player != null)
            {
                player.Abilities.Muted = !player.Abilities.Muted;
                MCMessage.Send(new AbilityRequest(player.Name, MCAbility.Muted, player.Abilities.Muted));
                PlayersChanged();
            }
        }

        IPlayerRosterView GetView()
        {
            return mView as IPlayerRosterView;
        }

        PlayerRosterModel GetModel()
        {
            return mModel as PlayerRosterModel;
        }

        private void PlayersChanged()
        {
            PlayerRosterModel model = GetModel();

            model.UpdateFromController();
            GetView().UpdatePlayers(model.IdToPlayer, model.RemovedPlayers, model.AddedPlayers);
        }

        private void GetAbilityRes(GetAbilityResponse res, GetAbilityRequest req)
        {
            PlayersChanged();
        }

        /// <summary>
        /// Sends one GetAbilityRequest per tracked player. Each reply reaches GetAbilityRes and
        /// triggers a full PlayersChanged rebuild.
        /// </summary>
        private void PollAbility()
        {
            if (mAbilityPoll != null)
            {
                var dash = mRootController as DashboardRootController;
                foreach (var entry in dash.ActivePlayers.IdToPlayer)
                {
                    MCMessage.Send(new GetAbilityRequest(entry.Value.Name));
                }

                mAbilityPoll.UpdateComplete();
            }
        }
    }
}
