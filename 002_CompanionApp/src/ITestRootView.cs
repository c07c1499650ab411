/*
 * A test root view with one registration method per button: map, test commands, printing
 * outstanding items and telemetry, telemetry test, server list, authentication and server wait.
 */
using System;

namespace CompanionApp
{
    public interface ITestRootView : IRootView
    {
        void RegisterOnMapButton(Action callback);
        void RegisterOnTestCommandsButton(Action callback);
        void RegisterOnPrintOutstanding(Action callback);
        void RegisterOnPrintOutstandingTelemetry(Action callback);
        void RegisterOnTestTelemetryButton(Action callback);
        void RegisterOnServerListButton(Action callback);
        void RegisterOnAuthenticationButton(Action callback);
        void RegisterOnWSServerWaitButton(Action callback);
    }
}
