/*
 * Chat views: one displays incoming player and command messages, the other hands typed text to a
 * registered send callback.
 */
namespace CompanionApp
{
    public interface IChatBoxView : IView
    {
        void OnPlayerMessage(PlayerMessage message);
        void OnCommandMessage(string message);
    }

    public interface IChatMessageSenderView : IView
    {
        void Clear();
        void RegisterOnSendMessage(System.Action<string> callback);
        void StartTell(string playerName);
    }
}
