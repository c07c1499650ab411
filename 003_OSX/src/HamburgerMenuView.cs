/*
 * Settings panel of on/off switches, one row per game rule. ViewDidLoad builds eight rows from the
 * top of a 320-point panel downward. Each row has an icon, a two-position slider drawn by
 * CASliderCell and an On/Off label, and its controls are kept in a Setting. A slider change
 * updates the row and calls the registered rule-change callback, while SetRuleState updates a row
 * from outside without calling it. After each change, SizeToFit sets PreferredContentSize from the
 * union of all controls.
 */
using AppKit;
using CompanionApp;
using CompanionApp.Properties;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OSX
{
	/// <summary>
	/// Slider cell that acts as a two-position switch and draws its knob from an image.
	/// </summary>
	[Register("CASliderCell")]
	public class CASliderCell : NSSliderCell
	{
		NSImage knobImage;

		public CASliderCell()
		{
			initialize();
		}

		public CASliderCell(IntPtr handle) : base(handle)
		{
			initialize();
		}

		/// <summary>
		/// Runs from both constructors, so cells made in code and cells loaded from the interface
		/// file are set up alike.
		/// </summary>
		private void initialize()
		{
			knobImage = NSImage.ImageNamed("SliderKnob.png");
			knobImage.Flipped = true;
			// Two tick marks with values limited to ticks make the slider snap to its minimum or
			// maximum, which is read as off or on.
			TickMarks = 2;
			AllowsTickMarkValuesOnly = true;
			TickMarkPosition = NSTickMarkPosition.Left;
		}

		public override void DrawKnob(CGRect knobRect)
		{
			var normalizedKnobRect = new CGRect(knobRect.X, knobRect.Y - 0, knobRect.Width, knobRect.Height);
			// Draws the knob image over the knob rectangle at full opacity, in place of the
			// default knob.
			knobImage.DrawInRect(normalizedKnobRect, CGRect.Empty, NSCompositingOperation.SourceOver, 1f);
		}

		/// <summary>
		/// Reporting an empty rectangle for every tick mark leaves the ticks no area to draw in.
		/// </summary>
		public override CGRect RectOfTickMark(nint index) { return CGRect.Empty; }
	}


	[Register("HamburgerMenuView")]
	public class HamburgerMenuView : NSViewController, IHamburgerMenuView
	{
		private const float panelHeightInInterfaceBuilder = 320;
		private const float imageSize = 36;
		private const float rowHeight = 40;

		/// <summary>
		/// Links one rule to its controls and to the last value shown, which the Activated handler
		/// compares against.
		/// </summary>
		private class Setting
		{
			public MCGameRule GameRule;
			public bool MostRecentValue;

			public string ToolTip;
			public string ImageName;

			public NSTextField TextField;
			public NSSlider Slider;

			/// <summary>
			/// Keeps slider, label and stored value in step; the label is resized because On and
			/// Off differ in width.
			/// </summary>
			public void UpdateValue(bool value)
			{
				MostRecentValue = value;
				Slider.IntValue = value ? 1 : 0;
				TextField.StringValue = value ? Loc.ui_toggle_on : Loc.ui_toggle_off;
				TextField.SizeToFit();
			}
		}

		List<Setting> settings = new List<Setting>();
		readonly CGSize panelPadding = new CGSize(20, 4);
        /// <summary>
        /// Top edge of the next row, moving down by rowHeight for each row.
        /// </summary>
        nfloat currentRowY;
		Action<MCGameRule, bool> sliderChangedCallback;

		public HamburgerMenuView(IntPtr handle) : base(handle) { }



		#region IHamburgerMenu

		void IHamburgerMenuView.Show(bool isVisible)
		{
			// The container stays hidden with the menu, so the map beneath it takes the clicks.
			View.Hidden = View.Superview.Hidden = !isVisible;
		}

		#endregion

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			View.Hidden = true;
			// Rows start at the top of the panel; eight rows of 40 points use exactly 320 and end
			// at 0.
			currentRowY = panelHeightInInterfaceBuilder;
			AddSetting(MCGameRule.GlobalPause, "icon_globalpause",         Loc.rules_globalpause);
			AddSetting(MCGameRule.GlobalMute, "icon_chat",                Loc.rules_globalmute);
			AddSetting(MCGameRule.ClearWeather, "icon_weather",             Loc.rules_clearweather);
			AddSetting(MCGameRule.AllowMobs, "icon_peaceful",            Loc.rules_allowmobs);
			AddSetting(MCGameRule.AllowDestructiveObjects, "icon_tnt",                 Loc.rules_allowdestructiveobjects);
			AddSetting(MCGameRule.PlayerDamage, "icon_damage",            Loc.rules_playerdamage);
			AddSetting(MCGameRule.ImmutableWorld, "icon_immutableworld",      Loc.rules_immutableworld);
			AddSetting(MCGameRule.Pvp, "pvp",                      Loc.rules_pvp);
			// Sizes the panel once all rows exist; the labels are still empty here, so the panel
			// is sized again when values arrive.
			SizeToFit();
		}

		void AddSetting(MCGameRule rule, string imageName, string toolTip)
		{
			var setting = new Setting()
			{
				GameRule = rule,
				ImageName = imageName,
				ToolTip = toolTip
			};
			settings.Add(setting);
			// The row is laid out at the current currentRowY, so rows appear in the order
			// AddSetting is called.
			AddSettingToUI(setting);
		}

		void AddSettingToUI(Setting setting)
		{
			var image      = NSImage.ImageNamed(setting.ImageName);

			// Worked for the first row: currentRowY 320 puts the icon at y 320-36=284 and the
			// slider at y 280, and the next row's top becomes 280.
			var imageView  = new NSImageView(new CGRect(
			                                            x: 10,
			                                            y: currentRowY - imageSize,
			                                            width: imageSize,
			                                            height: imageSize
			                                           ));
			imageView.Image = image;
			imageView.ToolTip = setting.ToolTip;
			MenuContent.AddSubview(imageView);

			//create the slider
			var sliderView = new NSSlider(new CGRect(
			                                            x: 50,
			                                            y: currentRowY - imageSize - 4,
			                                            width: 41,
			                                            height: 40));
			sliderView.Cell = new CASliderCell();
			MenuContent.AddSubview(sliderView);

			// Only a real change is acted on, so a slider action that leaves the value as stored
			// sends no callback.
			sliderView.Activated += (object sender, EventArgs args) => {
				bool sliderNewValue = ((NSSlider)sender).IntValue > 0;
				if (sliderNewValue != setting.MostRecentValue)
				{
					setting.UpdateValue(sliderNewValue);
					sliderChangedCallback?.Invoke(setting.GameRule, sliderNewValue);
					SizeToFit();
				}
			};

			//Create on/off TextField
			var textField   = new MojanglesTextField(new CGRect(), pointSize:22);
			textField.Editable = false;
			textField.Bezeled  = false;
			textField.TextColor = NSColor.White;
			textField.DrawsBackground=false;
			textField.SizeToFit();
			var size = new CGSize(textField.Frame.Width, textField.Frame.Height);
			// Placed to the right of the slider, 4 points below the row top like the slider.
			textField.Frame = new CGRect(95, currentRowY - size.Height - 4, size.Width, size.Height);
			MenuContent.AddSubview(textField);

			currentRowY -= rowHeight;
			setting.TextField = textField;
			setting.Slider = sliderView;
		}

		void IHamburgerMenuView.SetRuleState(MCGameRule rule, bool value)
		{
			// An unknown rule matches nothing and is ignored. The callback is not invoked, so
			// values set here are not reported back as user changes.
			settings.Find(s => s.GameRule == rule)?.UpdateValue(value);
			SizeToFit();
		}

		void IHamburgerMenuView.RegisterOnRuleChange(Action<MCGameRule, bool> callback)
		{
			sliderChangedCallback = callback;
		}

		void SizeToFit()
		{
			// With no subviews there is no size to compute, and the preferred size is left
			// unchanged.
			if (MenuContent.Subviews.Length == 0 )
			{
				return;
			}
			var boundingRect = MenuContent.Subviews[0].Frame;
			foreach(var view in MenuContent.Subviews)
			{
				boundingRect = CGRect.Union(boundingRect, view.Frame);
			}
			// Adds 20 points of width and 4 of height to the union, so a 130 by 320 union gives
			// 150 by 324.
			PreferredContentSize = new CGSize(boundingRect.Width, boundingRect.Height) + panelPadding;
		}

		[Outlet]
		NSView MenuContent { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (MenuContent != null)
			{
				MenuContent.Dispose();
				MenuContent = null;
			}
		}
	}
}
