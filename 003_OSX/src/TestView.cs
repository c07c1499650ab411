/*
 * Test screen whose buttons move to other screens through callbacks that CompanionApp registers.
 * Each registration method stores its callback, and the matching button action invokes it
 * directly, so registration has to happen before the buttons are used. Four registration methods
 * ignore their callback, and those callbacks have no button action here.
 */
using AppKit;
using Foundation;
using System;

namespace OSX
{
    [Register ("TestView")]
    public class TestView : AppKit.NSViewController, CompanionApp.ITestRootView
    {
		Action goToAuthenticationCallback;
		Action goToServerListCallback;
		Action goToWSServerWaitCallback;
		Action goToDashboardCallback;

		public TestView (IntPtr handle) : base (handle)
		{
		}

		void CompanionApp.ITestRootView.RegisterOnAuthenticationButton (Action callback)
		{
			goToAuthenticationCallback = callback;
		}

		void CompanionApp.ITestRootView.RegisterOnMapButton (Action callback)
		{
			goToDashboardCallback = callback;
		}

		/// <summary>
		/// The print-outstanding, telemetry and test-command callbacks are accepted but not kept.
		/// </summary>
		void CompanionApp.ITestRootView.RegisterOnPrintOutstanding (Action callback)
		{
			
		}

		void CompanionApp.ITestRootView.RegisterOnPrintOutstandingTelemetry (Action callback)
		{
			
		}

		void CompanionApp.ITestRootView.RegisterOnServerListButton (Action callback)
		{
			goToServerListCallback = callback;
		}

		void CompanionApp.ITestRootView.RegisterOnTestCommandsButton (Action callback)
		{
			
		}

		void CompanionApp.ITestRootView.RegisterOnTestTelemetryButton (Action callback)
		{
			
		}

		void CompanionApp.ITestRootView.RegisterOnWSServerWaitButton (Action callback)
		{
			goToWSServerWaitCallback = callback;
		}


		[Action ("GoToAuthenticationClicked:")]
		void GoToAuthenticationClicked(NSObject sender)
		{
			goToAuthenticationCallback ();	
		}

		/// <summary>
		/// The map button runs the callback registered through RegisterOnMapButton.
		/// </summary>
		[Action ("GoToMapViewClicked:")]
		void GoToMapViewClicked(NSObject sender)
		{
			goToDashboardCallback ();	
		}

		[Action ("GoToServerListClicked:")]
		void GoToServerListClicked(NSObject sender)
		{
			goToServerListCallback ();	
		}

		[Action ("GoToWSServerWaitClicked:")]
		void GoToWSServerWaitClicked (NSObject sender)
		{
			goToWSServerWaitCallback ();
		}
	}
}
