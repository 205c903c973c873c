/*
 * Builds a fixed list of three onboarding pages once, at construction, and exposes it through
 * Pages. Background images follow the current culture, French or else English, and the bottom
 * icons follow the light or dark theme read at that moment, so a later theme change does not swap
 * them.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Lorvevo.Core.Resources;
using System;

namespace Lorvevo.ViewModels
{
	public partial class OnBoardingViewModel : BaseViewModel
	{
		public Command GotItCommand { get; private set; }

		List<Models.OnBoardingPageContent> _pages;
		public List<Models.OnBoardingPageContent> Pages
		{
			get => _pages;
			set => SetProperty(ref _pages, value);
		}

		public bool PresentationMode { get; set; }

		public OnBoardingViewModel()
		{
			GotItCommand = new Command(OnGotIt);

			// Only a two-letter code of "fr" selects the French backgrounds; any other language
			// gets the English set.
			bool isFrench = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower().Equals("fr");
			Models.OnBoardingPageContent onePage = new Models.OnBoardingPageContent
			{
				BackgroundImage = (isFrench ? "onboarding_screen_1_fr.png" : "onboarding_screen_1_en.png"),
				TopIconImage = "on_boarding_top1.png",
				BottomIconImage = (Application.Current.RequestedTheme == AppTheme.Light ? "hand_tap_medium.png" : "hand_tap_medium_white.png"),
				Title = CommonStrings.on_boarding_page1_title,
				Text = CommonStrings.on_boarding_page1_text,
				HasOkButton = false
			};
			List<Models.OnBoardingPageContent> allPages = new List<Models.OnBoardingPageContent>();
			allPages.Add(onePage);

			onePage = new Models.OnBoardingPageContent
			{
				BackgroundImage = (isFrench ? "onboarding_screen_2_fr.png" : "onboarding_screen_2_en.png"),
				TopIconImage = "on_boarding_top2.png",
				BottomIconImage = (Application.Current.RequestedTheme == AppTheme.Light ? "switch_medium.png" : "switch_medium_white.png"),
				Title = CommonStrings.on_boarding_page2_title,
				Text = CommonStrings.on_boarding_page2_text,
				HasOkButton = false
			};
			allPages.Add(onePage);

			// Only this third page sets HasOkButton, which marks it as the last page of the
			// sequence.
			onePage = new Models.OnBoardingPageContent
			{
				BackgroundImage = (isFrench ? "onboarding_screen_3_fr.png" : "onboarding_screen_3_en.png"),
				TopIconImage = "on_boarding_top3.png",
				BottomIconImage = (Application.Current.RequestedTheme == AppTheme.Light ? "share_medium.png" : "share_medium_white.png"),
				Title = CommonStrings.on_boarding_page3_title,
				Text = CommonStrings.on_boarding_page3_text,
				HasOkButton = true
			};
			allPages.Add(onePage);

			// Assigned once through SetProperty after all three pages are built, so bindings see
			// the complete list in a single change.
			Pages = allPages;
		}
	}
}
