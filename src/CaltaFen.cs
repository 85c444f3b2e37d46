using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using MT.GMA.iOS;
using MT.UMP.iOS;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using Plugin.CaltaFen.Platforms.iOS;
using UIKit;

namespace Plugin.CaltaFen
{
	/// <summary>
	/// iOS implementation of IMTAdmob
	/// </summary>
	internal sealed class CaltaFen : IMTAdmob
	{
		/// <summary>
		/// Set only at the end of Init and never cleared here.
		/// </summary>
		private bool _isPluginInitialised = false;
		private bool _isConsentInitialised = false;
		private bool _isMobileAdsReady = false;
		/// <summary>
		/// Gate for banner loading; it turns true only in MOnMobileAdsInitialized or
		/// MOnConsentInfoUpdateSuccess.
		/// </summary>
		private bool _canLoadBanners = false;
		private InterstitialService? _interstitialService;
		private RewardService? _rewardService;
		private RewardedInterstitialService? _rewardedInterstitialService;
		/// <summary>
		/// Created only on the licensed Init path and null otherwise.
		/// </summary>
		private UMPImplementation? _ump;

		/// <summary>
		/// Raw Objective-C bindings used by SetAppMuted and SetAppVolume to send setters straight
		/// to the shared GADMobileAds instance. objc_msgSend has no fixed signature, so each extern
		/// declares the exact argument type its target selector takes. A mismatched type would pass
		/// the value at the wrong size.
		/// </summary>
		[DllImport("libobjc.A.dylib", EntryPoint = "sel_registerName")]
		private static extern IntPtr RegisterSelector(string selectorName);

		/// <summary>
		/// Bound to selectors that take a single BOOL argument, such as setApplicationMuted:.
		/// </summary>
		[DllImport("libobjc.A.dylib", EntryPoint = "objc_msgSend")]
		private static extern void SendMessageBool(IntPtr receiver, IntPtr selector, bool value);

		/// <summary>
		/// Bound to selectors that take a single float argument, such as setApplicationVolume:. The
		/// value must stay a 32-bit float, not a double.
		/// </summary>
		[DllImport("libobjc.A.dylib", EntryPoint = "objc_msgSend")]
		private static extern void SendMessageFloat(IntPtr receiver, IntPtr selector, float value);

		#region Properties
		/// <summary>
		/// Gets if plugin is initialised.
		/// </summary>
		public bool IsPluginInitialised => _isPluginInitialised;

		/// <summary>
		/// Gets if consent has been initialised.
		/// </summary>
		public bool IsConsentInitialised => _isConsentInitialised;

		/// <summary>
		/// Gets or sets a value indicating whether we can skip consent even if it has been initialised.
		/// </summary>
		/// <value>
		///   <c>true</c> if skipping consent; otherwise, <c>false</c>.
		/// </value>
		public bool SkipConsent { get; set; }

		/// <summary>
		/// Gets if Mobile Ads has finished initialising.
		/// </summary>
		public bool IsMobileAdsReady => _isMobileAdsReady;

		/// <summary>
		/// Gets if we can load banners.
		/// </summary>
		public bool CanLoadBanners => _canLoadBanners;

		/// <summary>
		/// Gets a value indicating whether this instance is licensed.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is licensed; otherwise, <c>false</c>.
		/// </value>
		public bool IsLicensed => License.IsLicensed;
		#endregion

		#region *** Properties ***
		/// <summary>
		/// Gets the version of the plugin
		/// </summary>
		public static string Version => typeof(CaltaFen).Assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "Unknown";

		/// <summary>
		/// Banner ads identifier
		/// </summary>
		public string? BannerAdsId { get; set; }

		/// <summary>
		/// Enable or disable immersive mode for fullscreen ads (Android only)
		/// </summary>
		public bool IsImmersiveModeEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether open ads are enabled or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if [open ads enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool AreOpenAdsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to use ad manager for native ads.
		/// </summary>
		/// <value>
		///   <c>true</c> if [use ad manager for native ads]; otherwise, <c>false</c>.
		/// </value>
		public bool UseAdManagerForNativeAds { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether ads shown are personalised or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if [user personalized ads]; otherwise, <c>false</c>.
		/// </value>
		public bool UserPersonalizedAds { get; set; }

		/// <summary>
		/// Gets or sets the test device ids.
		/// </summary>
		/// <value>
		/// The test device ids.
		/// </value>
		public List<string>? TestDevices { get; set; } = null;

		/// <summary>
		/// Gets or sets advert position on top right, top left, bottom left, or bottom right position.
		/// </summary>
		/// <value>
		/// The ad choices corner.
		/// </value>
		public AdChoicesCorner AdChoicesCorner { get; set; } = AdChoicesCorner.ADCHOICES_TOP_RIGHT;

		/// <summary>
		/// Gets or sets a value indicating whether [use restricted data processing].
		/// </summary>
		/// <value>
		/// <c>true</c> if [use restricted data processing]; otherwise, <c>false</c>.
		/// </value>
		public bool UseRestrictedDataProcessing { get; set; }

		/// <summary>
		/// Gets or sets the media aspect ratio of native ads.
		/// </summary>
		/// <value>
		/// The media aspect ratio of native ads.
		/// </value>
		public AdMediaAspectRatio AdMediaAspectRatio { get; set; } = AdMediaAspectRatio.Any;

		/// <summary>
		/// Do we want to restrict ads from kids using our apps
		/// </summary>
		public bool ComplyWithFamilyPolicies { get; set; }

		/// <summary>
		/// Gets or sets the total number of ads cached.
		/// </summary>
		/// <value>
		/// The total number of ads cached.
		/// </value>
		public int MaximumNumberOfAdsCached { get; set; }

		/// <summary>
		/// Gets or sets how long to wait between two open ads.
		/// </summary>
		/// <value>
		/// The minutes between open ads.
		/// </value>
		public int MinutesBetweenOpenAds { get; set; } = 30;

		/// <summary>
		/// Default collapsible banner ad display mode
		/// </summary>
		public CollapsibleBannerMode DefaultBannerMode { get; set; }

		/// <summary>
		/// Sets the tag for child-directed treatment
		/// </summary>
		public MTTagForChildDirectedTreatment TagForChildDirectedTreatment { get; set; } = MTTagForChildDirectedTreatment.TagForChildDirectedTreatmentUnspecified;

		/// <summary>
		/// Sets the tag for users under age of consent
		/// </summary>
		public MTTagForUnderAgeOfConsent TagForUnderAgeOfConsent { get; set; } = MTTagForUnderAgeOfConsent.TagForUnderAgeOfConsentUnspecified;

		/// <summary>
		/// Privacy options status
		/// </summary>
		public PrivacyOptionStatus PrivacyOptionStatus { get; set; } = PrivacyOptionStatus.Unknown;

		/// <summary>
		/// Publisher privacy personalization state applied to the request configuration.
		/// </summary>
		public MTPublisherPrivacyPersonalizationState PublisherPrivacyPersonalizationState { get; set; }

		/// <summary>Optional URL describing a placement's contents (AdMob request hint).</summary>
		public string? ContentUrl { get; set; }

		/// <summary>Optional list of neighbouring content URLs for the current placement.</summary>
		public List<string>? NeighboringContentUrls { get; set; }

		/// <summary>Optional key-value custom targeting dictionary added to every ad request.</summary>
		public Dictionary<string, string>? CustomTargeting { get; set; }

		/// <summary>
		/// Maximum ad content rating applied to the request configuration.
		/// </summary>
		public MTMaxAdContentRating MaxAdContentRating { get; set; }

		/// <summary>
		/// Allows dumping logs to the console window.
		/// </summary>
		public bool DebugMode { get; set; }
		#endregion

		#region *** Public Events ***

		/// <summary>
		/// Event raised when an interstitial is loaded
		/// </summary>
		public event EventHandler? OnInterstitialLoaded;

		/// <summary>
		/// Event raised when an interstitial is opened
		/// </summary>
		public event EventHandler? OnInterstitialOpened;

		/// <summary>
		/// Event raised when an interstitial is closed
		/// </summary>
		public event EventHandler? OnInterstitialClosed;

		/// <summary>
		/// Event raised when an interstitial failed to load
		/// </summary>
		public event EventHandler<MTEventArgs>? OnInterstitialFailedToLoad;

		/// <summary>
		/// Event raised when an interstitial failed to open
		/// </summary>
		public event EventHandler<MTEventArgs>? OnInterstitialFailedToShow;

		/// <summary>
		/// Event raised when an interstitial displays an impression
		/// </summary>
		public event EventHandler? OnInterstitialImpression;

		/// <summary>
		/// Event raised when an interstitial is clicked
		/// </summary>
		public event EventHandler? OnInterstitialClicked;
		/// <summary>
		/// Event raised when a rewarded ad is loaded
		/// </summary>
		public event EventHandler? OnRewardedLoaded;

		/// <summary>
		/// Event raised when a rewarded ad failed to load
		/// </summary>
		public event EventHandler<MTEventArgs>? OnRewardedFailedToLoad;

		/// <summary>
		/// Event raised when a rewarded ad is opened
		/// </summary>
		public event EventHandler? OnRewardedOpened;

		/// <summary>
		/// Event raised when a rewarded ad is closed
		/// </summary>
		public event EventHandler? OnRewardedClosed;

		/// <summary>
		/// Event raised when a rewarded ad failed to open
		/// </summary>
		public event EventHandler<MTEventArgs>? OnRewardedFailedToShow;

		/// <summary>
		/// Event raised when a rewarded ad displays an impression
		/// </summary>
		public event EventHandler? OnRewardedImpression;

		/// <summary>
		/// Event raised when the rewarded ad is clicked
		/// </summary>
		public event EventHandler? OnRewardedClicked;

		/// <summary>
		/// Event raised when user earned a reward after watching a video successfully
		/// </summary>
		public event EventHandler<MTEventArgs>? OnUserEarnedReward;

		/// <summary>
		/// Event raised when app open ad is loaded
		/// </summary>
		public event EventHandler? OnAppOpenAdLoaded;

		/// <summary>
		/// Event raised when app open ad is opened
		/// </summary>
		public event EventHandler? OnAppOpenOpened;

		/// <summary>
		/// Event raised when app open ad is closed
		/// </summary>
		public event EventHandler? OnAppOpenClosed;

		/// <summary>
		/// Event raised when app open ad failed to load
		/// </summary>
		public event EventHandler<MTEventArgs>? OnAppOpenFailedToLoad;

		/// <summary>
		/// Event raised when app open ad failed to show
		/// </summary>
		public event EventHandler<MTEventArgs>? OnAppOpenFailedToShow;

		/// <summary>
		/// Event raised when app open ad displays an impression
		/// </summary>
		public event EventHandler? OnAppOpenImpression;

		/// <summary>
		/// Event raised when app open ad is clicked
		/// </summary>
		public event EventHandler? OnAppOpenClicked;

		/// <summary>
		/// Event raised when a native ad is loaded.
		/// </summary>
		public event EventHandler? OnNativeAdLoaded;

		/// <summary>
		/// Event raised when a native ad is opened.
		/// </summary>
		public event EventHandler? OnNativeAdOpened;

		/// <summary>
		/// Event raised when a native ad is closed.
		/// </summary>
		public event EventHandler? OnNativeAdClosed;

		/// <summary>
		/// Event raised when a native ad fails to load.
		/// </summary>
		public event EventHandler<MTEventArgs>? OnNativeAdFailedToLoad;

		/// <summary>
		/// Event raised when a native ad fails to show
		/// </summary>
		public event EventHandler<MTEventArgs>? OnNativeAdFailedToShow;

		/// <summary>
		/// Event raised when a native displays an impression
		/// </summary>
		public event EventHandler? OnNativeAdImpression;

		/// <summary>
		/// Event raised when a native ad is clicked.
		/// </summary>
		public event EventHandler? OnNativeAdClicked;

		/// <summary>
		/// Event raised when UMP consent info is correctly updated
		/// </summary>
		public event EventHandler? OnConsentInfoUpdateSuccess;

		/// <summary>
		/// Event raised when UMP consent info failed to update
		/// </summary>
		public event EventHandler<MTEventArgs>? OnConsentInfoUpdateFailure;

		/// <summary>
		/// Event raised when UMP consent form is dismissed
		/// </summary>
		public event EventHandler<MTEventArgs>? OnConsentFormDismissed;

		/// <summary>
		/// Event raised when UMP consent form is successfully loaded
		/// </summary>
		public event EventHandler? OnConsentFormLoadSuccess;

		/// <summary>
		/// Event raised when an UMP consent form failed to load
		/// </summary>
		public event EventHandler<MTEventArgs>? OnConsentFormLoadFailure;

		/// <summary>
		/// Event raised when mobile ads are initialised
		/// </summary>
		public event EventHandler? OnMobileAdsInitialized;

		/// <summary>
		/// Event raised when the ad inspector activity is closed.
		/// </summary>
		public event EventHandler<MTEventArgs>? OnAdInspectorClosed;

		/// <summary>
		/// Event raised when an ad generates a paid event.
		/// </summary>
		public event EventHandler<MTPaidEventArgs>? OnAdPaid;
		#endregion

		internal void MOnAdPaid(MTPaidEventArgs e)
		{
			// Raised on the caller's thread; with no subscriber the call does nothing.
			OnAdPaid?.Invoke(this, e);
		}

		internal void MOnAdInspectorClosed(MTEventArgs e)
		{
			OnAdInspectorClosed?.Invoke(this, e);
		}

		/// <summary>
		/// Marks consent as initialised
		/// </summary>
		public void SetConsentInitialisation()
		{
			// This is a one-way switch: nothing in this class resets it. Once it is set,
			// GetRequest and GetAdMRequest stop returning null for licensed builds at the consent
			// gate.
			_isConsentInitialised = true;
		}

		// Called from platform code
		public void MOnInterstitialLoaded() => OnInterstitialLoaded?.Invoke(this, EventArgs.Empty);
		public void MOnInterstitialOpened() => OnInterstitialOpened?.Invoke(this, EventArgs.Empty);
		public void MOnInterstitialClosed() => OnInterstitialClosed?.Invoke(this, EventArgs.Empty);
		/// <summary>
		/// The NSError code, description and domain are copied into MTEventArgs, so subscribers
		/// need no Foundation types.
		/// </summary>
		public void MOnInterstitialFailedToLoad(NSError error)
			=> OnInterstitialFailedToLoad?.Invoke(this, new MTEventArgs
			{
				ErrorCode = (int?)error.Code,
				ErrorMessage = error.Description,
				ErrorDomain = error.Domain
			});

		public void MOnInterstitialFailedToShow(NSError error)
			=> OnInterstitialFailedToShow?.Invoke(this, new MTEventArgs
			{
				ErrorCode = (int?)error.Code,
				ErrorMessage = error.Description,
				ErrorDomain = error.Domain
			});
		public void MOnInterstitialImpression() => OnInterstitialImpression?.Invoke(this, EventArgs.Empty);

		public void MOnInterstitialClicked() => OnInterstitialClicked?.Invoke(this, EventArgs.Empty);

		public void MOnRewardLoaded() => OnRewardedLoaded?.Invoke(this, EventArgs.Empty);
		public void MOnRewardOpened() => OnRewardedOpened?.Invoke(this, EventArgs.Empty);
		public void MOnRewardClosed() => OnRewardedClosed?.Invoke(this, EventArgs.Empty);
		public void MOnRewardFailedToLoad(MTEventArgs error) => OnRewardedFailedToLoad?.Invoke(this, error);
		public void MOnRewardFailedToShow(MTEventArgs error) => OnRewardedFailedToShow?.Invoke(this, error);
		public void MOnRewardImpression() => OnRewardedImpression?.Invoke(this, EventArgs.Empty);
		public void MOnRewardedClicked() => OnRewardedClicked?.Invoke(this, EventArgs.Empty);

		public void MOnAppOpenAdLoaded() => OnAppOpenAdLoaded?.Invoke(this, EventArgs.Empty);
		public void MOnAppOpenOpened() => OnAppOpenOpened?.Invoke(this, EventArgs.Empty);
		public void MOnAppOpenClosed() => OnAppOpenClosed?.Invoke(this, EventArgs.Empty);
		public void MOnAppOpenFailedToLoad(NSError error)
			=> OnAppOpenFailedToLoad?.Invoke(this, new MTEventArgs
			{
				ErrorCode = (int?)error.Code,
				ErrorMessage = error.Description,
				ErrorDomain = error.Domain
			});
		public void MOnAppOpenFailedToShow(NSError error)
			=> OnAppOpenFailedToShow?.Invoke(this, new MTEventArgs
			{
				ErrorCode = (int?)error.Code,
				ErrorMessage = error.Description,
				ErrorDomain = error.Domain
			});
		public void MOnAppOpenImpression() => OnAppOpenImpression?.Invoke(this, EventArgs.Empty);
		public void MOnAppOpenClicked() => OnAppOpenClicked?.Invoke(this, EventArgs.Empty);

		public void MOnNativeAdClicked() => OnNativeAdClicked?.Invoke(this, EventArgs.Empty);
		public void MOnNativeAdImpression() => OnNativeAdImpression?.Invoke(this, EventArgs.Empty);
		public void MOnNativeAdLoaded() => OnNativeAdLoaded?.Invoke(this, EventArgs.Empty);
		public void MOnNativeAdFailedToLoad(NSError error)
			=> OnNativeAdFailedToLoad?.Invoke(this, new MTEventArgs
			{
				ErrorCode = (int?)error.Code,
				ErrorMessage = error.Description,
				ErrorDomain = error.Domain
			});
		public void MOnNativeAdClosed() => OnNativeAdClosed?.Invoke(this, EventArgs.Empty);
		public void MOnNativeAdOpened() => OnNativeAdOpened?.Invoke(this, EventArgs.Empty);
		public void MOnUserEarnedReward(MTEventArgs reward) => OnUserEarnedReward?.Invoke(this, reward);

		public void MOnConsentInfoUpdateSuccess()
		{
			// Only the licensed path opens banners here; unlicensed builds open them from
			// MOnMobileAdsInitialized instead.
			if (License.IsLicensed)
			{
				_canLoadBanners = true;
			}

			// Raised after the banner flag is updated, so handlers already see CanLoadBanners.
			OnConsentInfoUpdateSuccess?.Invoke(this, EventArgs.Empty);
		}

		public void MOnConsentInfoUpdateFailure(MTEventArgs error) => OnConsentInfoUpdateFailure?.Invoke(this, error);
		public void MOnConsentFormDismissed(MTEventArgs error) => OnConsentFormDismissed?.Invoke(this, error);
		public void MOnConsentFormLoadSuccess() => OnConsentFormLoadSuccess?.Invoke(this, EventArgs.Empty);
		public void MOnConsentFormLoadFailure(MTEventArgs error) => OnConsentFormLoadFailure?.Invoke(this, error);

		public void MOnMobileAdsInitialized()
		{
			_isMobileAdsReady = true;
			// Banners may load once Mobile Ads is ready if the build is unlicensed, consent is
			// skipped, or consent was already initialised. Otherwise the licensed path waits for
			// MOnConsentInfoUpdateSuccess to set the flag. Nothing in this class ever clears it.
			if (!License.IsLicensed || CrossCaltaFen.Current.SkipConsent || _isConsentInitialised)
			{
				_canLoadBanners = true;
			}
			// Raised after both flags are updated, so handlers can already read IsMobileAdsReady
			// and CanLoadBanners.
			OnMobileAdsInitialized?.Invoke(this, EventArgs.Empty);
		}
		#region *** Public Implementations ***
		/// <summary>
		/// Initialises the plugin, consent and mobile ads
		/// </summary>
		public void Init(string? license = null, string? nativeAdsId = null, string? openAdsId = null, bool enableOpenAds = false, bool tagForUnderAgeOfConsent = false, string[]? testDeviceIds = null, DebugGeography geography = DebugGeography.DEBUG_GEOGRAPHY_DISABLED, bool initiliseConsentAtStartup = true, bool debugMode = false, bool handleTrackingAuthorization = true)
		{
			DebugMode = debugMode;

			// The key must be applied before IsLicensed is read below, since that check chooses
			// between the consent path and starting Mobile Ads directly.
			License.Instance.SetLicenseKey(license);

			if (License.IsLicensed)
			{
				AreOpenAdsEnabled = enableOpenAds;
				// Licensed builds hand consent and ad setup to the UMP implementation. _ump stays
				// null on the unlicensed path, which is why the Ad Manager and consent members
				// below fall back to defaults instead of throwing.
				_ump = new UMPImplementation(this, nativeAdsId, openAdsId, tagForUnderAgeOfConsent, testDeviceIds, (UMPDebugGeography)geography, initiliseConsentAtStartup, handleTrackingAuthorization);
			}
			else
			{
				// Unlicensed builds skip consent entirely and start the SDK straight away. The
				// completion handler marks Mobile Ads ready and raises OnMobileAdsInitialized.
				GADMobileAds.SharedInstance.Start(new GADInitializationCompletionHandler(s => MOnMobileAdsInitialized()));
			}

			// The services are created on both paths. CheckInit relies on all three being set, so
			// every member guarded by it throws until this point is reached.
			_interstitialService = new InterstitialService(this);
			_rewardService = new RewardService(this);
			_rewardedInterstitialService = new RewardedInterstitialService(this);
			_isPluginInitialised = true;
		}

		/// <summary>
		/// Gets the ad request.
		/// </summary>
		/// <param name="bannerMode">The banner mode.</param>
		public static GADRequest? GetRequest(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
		{
			try
			{
				// Licensed builds refuse to build a request until consent is initialised and
				// return null instead; unlicensed builds always pass this gate. Callers must treat
				// null as no request.
				if (!CrossCaltaFen.Current.IsConsentInitialised && CrossCaltaFen.Current.IsLicensed)
				{
					if (CrossCaltaFen.Current.DebugMode)
						Console.WriteLine("Consent not initialised. You need to initialise it using InitialiseConsent before loading an ad.");
					return null;
				}

				// A null request or shared SDK instance is logged in debug mode and yields null
				// rather than throwing.
				var request = GADRequest.Request();
				if (request == null)
				{
					if (CrossCaltaFen.Current.DebugMode)
						Console.WriteLine("Ad Request is null. Cannot generate a new request");
					return null;
				}
				if (GADMobileAds.SharedInstance == null)
				{
					if (CrossCaltaFen.Current.DebugMode)
						Console.WriteLine("GADMobileAds.SharedInstance is null. Cannot generate a new request");
					return null;
				}

				var hasExtras = false;
				var extras = new Dictionary<string, string>();

				// These writes change the SDK-wide RequestConfiguration, not this request, so they
				// affect every later ad load too. Only the explicit True values map to true;
				// Unspecified and False both send false.
				GADMobileAds.SharedInstance.RequestConfiguration.TagForChildDirectedTreatment = CrossCaltaFen.Current.TagForChildDirectedTreatment == MTTagForChildDirectedTreatment.TagForChildDirectedTreatmentTrue;
				GADMobileAds.SharedInstance.RequestConfiguration.TagForUnderAgeOfConsent = CrossCaltaFen.Current.TagForUnderAgeOfConsent == MTTagForUnderAgeOfConsent.TagForUnderAgeOfConsentTrue;
				GADMobileAds.SharedInstance.RequestConfiguration.MaxAdContentRating = CrossCaltaFen.Current.GetAdContentRatingString();

				if (CrossCaltaFen.Current.TestDevices != null)
				{
					// A null list leaves whatever identifiers an earlier call put on the shared
					// configuration in place.
					GADMobileAds.SharedInstance.RequestConfiguration.TestDeviceIdentifiers = CrossCaltaFen.Current.TestDevices.ToArray();
				}
				// With personalised ads off, the extras carry npa=1 so the request asks for
				// non-personalised ads.
				if (!CrossCaltaFen.Current.UserPersonalizedAds)
				{
					extras.Add(new NSString("npa"), new NSString("1"));
					hasExtras = true;
				}
				if (CrossCaltaFen.Current.UseRestrictedDataProcessing)
				{
					extras.Add(new NSString("rdp"), new NSString("1"));
					hasExtras = true;

					//Set the NSUserDefaults key "gad_rdp" to true to indicate the user’s
					//request for RDP treatment; otherwise, set "gad_rdp" to false for a DDU request.
					NSUserDefaults.StandardUserDefaults.SetBool(true, "gad_rdp");
				}
				else
					NSUserDefaults.StandardUserDefaults.SetBool(false, "gad_rdp");
				if (CrossCaltaFen.Current.ComplyWithFamilyPolicies)
				{
					// This replaces the rating written above with G while ComplyWithFamilyPolicies
					// is on; the app's MaxAdContentRating stays for the requests made once it is off.
					GADMobileAds.SharedInstance.RequestConfiguration.MaxAdContentRating = GADMaxAdContentRating.General.ToString();
					hasExtras = true;
				}
				// Collapsible placement is licensed only. Top and Bottom each add the single
				// "collapsible" key, so this Add cannot hit a duplicate key.
				if(CrossCaltaFen.Current.IsLicensed && bannerMode != CollapsibleBannerMode.None)
				{
					switch (bannerMode)
					{
						case CollapsibleBannerMode.Bottom:
							extras.Add(new NSString("collapsible"), new NSString("bottom"));

							break;
						case CollapsibleBannerMode.Top:
							extras.Add(new NSString("collapsible"), new NSString("top"));
							break;
						default:
							break;
					}
					hasExtras = true;
				}
				// Any state other than Enabled or Disabled, including the default value, maps to
				// the SDK default.
				GADMobileAds.SharedInstance.RequestConfiguration.PublisherPrivacyPersonalizationState = CrossCaltaFen.Current.PublisherPrivacyPersonalizationState switch
				{
					MTPublisherPrivacyPersonalizationState.Enabled => GADPublisherPrivacyPersonalizationState.Enabled,
					MTPublisherPrivacyPersonalizationState.Disabled => GADPublisherPrivacyPersonalizationState.Disabled,
					_ => GADPublisherPrivacyPersonalizationState.Default
				};

				// Content URL, neighbouring URLs and custom targeting are set on the request
				// object itself, separately from the extras below.
				ApplyRequestOptions(request);

				if (hasExtras)
				{
					var extra = new GADExtras
					{
						AdditionalParameters = NSDictionary.FromObjectsAndKeys(extras.Values.ToArray(), extras.Keys.ToArray())
					};
					request.RegisterAdNetworkExtras(extra);

				}

				return request;
			}
			catch (Exception ex)
			{
				if (CrossCaltaFen.Current.DebugMode)
					Console.WriteLine("Error generating the Ad Request: " + ex.Message);
			}
			return null;
		}

		private static void ApplyRequestOptions(GADRequest request)
		{
			var self = CrossCaltaFen.Current;
			// Blank or whitespace-only URLs are ignored rather than sent.
			if (!string.IsNullOrWhiteSpace(self.ContentUrl))
			{
				request.ContentURL = self.ContentUrl;
			}

			var neighbors = self.NeighboringContentUrls;
			// An empty list, like null, leaves the request's value untouched; the same holds for
			// targeting below.
			if (neighbors != null && neighbors.Count > 0)
			{
				request.NeighboringContentURLs = neighbors.ToArray();
			}

			var targeting = self.CustomTargeting;
			if (targeting != null && targeting.Count > 0)
			{
				// Values are wrapped as NSString and upcast to NSObject to fit the dictionary's
				// value type. Keys and values come from the same dictionary, so their order
				// matches.
				request.CustomTargeting = NSDictionary<NSString, NSObject>.FromObjectsAndKeys(
					targeting.Values.Select(v => (NSObject)new NSString(v)).ToArray(),
					targeting.Keys.Select(k => new NSString(k)).ToArray());
			}
		}

		/// <summary>
		/// Opens the ad inspector.
		/// </summary>
		public void OpenAdInspector()
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// The Ad Inspector is presented from a view controller, so both the lookup and the
				// presentation run on the main thread.
				var vc = GetViewController();
				if (vc is null)
				{
					// With no controller to present from, the closed event is raised at once with
					// error code -1, so callers waiting on it still get a result.
					MOnAdInspectorClosed(new MTEventArgs
					{
						ErrorCode = -1,
						ErrorMessage = "No view controller to present the Ad Inspector from."
					});
					return;
				}

				GADMobileAds.SharedInstance.PresentAdInspector(vc, error =>
				{
					// A null error means the inspector closed normally and yields empty event
					// args.
					var args = error is not null
						? new MTEventArgs
						{
							ErrorCode = (int?)error.Code,
							ErrorMessage = error.LocalizedDescription,
							ErrorDomain = error.Domain
						}
						: new MTEventArgs();

					// The completion is not assumed to run on the main thread, so the event is
					// marshalled back before subscribers run.
					MainThread.BeginInvokeOnMainThread(() => MOnAdInspectorClosed(args));
				});
			});
		}

		/// <summary>
		/// Gets the ad request.
		/// </summary>
		/// <param name="bannerMode">The banner mode.</param>
		public static GADRequest? GetAdMRequest(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
		{
			// This repeats the steps and gates of GetRequest. A change to one should be made to
			// both so AdMob and Ad Manager requests stay aligned.
			try
			{
				if (!CrossCaltaFen.Current.IsConsentInitialised && CrossCaltaFen.Current.IsLicensed)
				{
					if (CrossCaltaFen.Current.DebugMode)
						Console.WriteLine("Consent not initialised. You need to initialise it using InitialiseConsent before loading an ad.");
					return null;
				}

				var request = GADRequest.Request();
				if (request == null)
				{
					if (CrossCaltaFen.Current.DebugMode)
						Console.WriteLine("Ad Request is null. Cannot generate a new request");
					return null;
				}
				if (GADMobileAds.SharedInstance == null)
				{
					if (CrossCaltaFen.Current.DebugMode)
						Console.WriteLine("GADMobileAds.SharedInstance is null. Cannot generate a new request");
					return null;
				}

				var hasExtras = false;
				var extras = new Dictionary<string, string>();

				GADMobileAds.SharedInstance.RequestConfiguration.TagForChildDirectedTreatment = CrossCaltaFen.Current.TagForChildDirectedTreatment == MTTagForChildDirectedTreatment.TagForChildDirectedTreatmentTrue;
				GADMobileAds.SharedInstance.RequestConfiguration.TagForUnderAgeOfConsent = CrossCaltaFen.Current.TagForUnderAgeOfConsent == MTTagForUnderAgeOfConsent.TagForUnderAgeOfConsentTrue;
				GADMobileAds.SharedInstance.RequestConfiguration.MaxAdContentRating = CrossCaltaFen.Current.GetAdContentRatingString();

				if (CrossCaltaFen.Current.TestDevices != null)
				{
					GADMobileAds.SharedInstance.RequestConfiguration.TestDeviceIdentifiers = CrossCaltaFen.Current.TestDevices.ToArray();
				}
				if (!CrossCaltaFen.Current.UserPersonalizedAds)
				{
					extras.Add(new NSString("npa"), new NSString("1"));
					hasExtras = true;
				}
				if (CrossCaltaFen.Current.UseRestrictedDataProcessing)
				{
					extras.Add(new NSString("rdp"), new NSString("1"));
					hasExtras = true;

					//Set the NSUserDefaults key "gad_rdp" to true to indicate the user’s
					//request for RDP treatment; otherwise, set "gad_rdp" to false for a DDU request.
					NSUserDefaults.StandardUserDefaults.SetBool(true, "gad_rdp");
				}
				else
					NSUserDefaults.StandardUserDefaults.SetBool(false, "gad_rdp");
				if (CrossCaltaFen.Current.ComplyWithFamilyPolicies)
				{
					GADMobileAds.SharedInstance.RequestConfiguration.MaxAdContentRating = GADMaxAdContentRating.General.ToString();
					hasExtras = true;
				}
				if (CrossCaltaFen.Current.IsLicensed && bannerMode != CollapsibleBannerMode.None)
				{
					switch (bannerMode)
					{
						case CollapsibleBannerMode.Bottom:
							extras.Add(new NSString("collapsible"), new NSString("bottom"));

							break;
						case CollapsibleBannerMode.Top:
							extras.Add(new NSString("collapsible"), new NSString("top"));
							break;
						default:
							break;
					}
					hasExtras = true;
				}
				GADMobileAds.SharedInstance.RequestConfiguration.PublisherPrivacyPersonalizationState = CrossCaltaFen.Current.PublisherPrivacyPersonalizationState switch
				{
					MTPublisherPrivacyPersonalizationState.Enabled => GADPublisherPrivacyPersonalizationState.Enabled,
					MTPublisherPrivacyPersonalizationState.Disabled => GADPublisherPrivacyPersonalizationState.Disabled,
					_ => GADPublisherPrivacyPersonalizationState.Default
				};

				ApplyRequestOptions(request);
				if (hasExtras)
				{
					var extra = new GADExtras
					{
						AdditionalParameters = NSDictionary.FromObjectsAndKeys(extras.Values.ToArray(), extras.Keys.ToArray())
					};
					request.RegisterAdNetworkExtras(extra);

				}

				return request;
			}
			catch (Exception ex)
			{
				if (CrossCaltaFen.Current.DebugMode)
					Console.WriteLine("Error generating the Ad Request: " + ex.Message);
			}
			return null;
		}
		#endregion

		#region *** Interstitial Ads ***

		/// <summary>
		/// MemberNotNull tells the compiler that all three services are non-null once this returns,
		/// which is why callers dereference them without null checks.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(_interstitialService), nameof(_rewardService), nameof(_rewardedInterstitialService))]
		private void CheckInit()
		{
			// Init has not run; fail here with a clear message rather than let a null service
			// surface later.
			if (_interstitialService is null || _rewardService is null || _rewardedInterstitialService is null)
			{
				throw new InvalidOperationException(
					"MTAdmob not initialised. Call CrossCaltaFen.Current.Init(...) in AppDelegate.FinishedLaunching before using the plugin.");
			}
		}

		private static void RunOnMainThread(Action action)
		{
			// On the main thread the action runs synchronously. Otherwise it is queued, and the
			// caller returns before the ad is shown.
			if (MainThread.IsMainThread)
			{
				action();
			}
			else
			{
				MainThread.BeginInvokeOnMainThread(action);
			}
		}

		/// <summary>
		/// Returns true if an interstitial ad is loaded and ready to be displayed
		/// </summary>
		/// <returns>IsInterstitialLoaded</returns>
		public bool IsInterstitialLoaded()
		{
			CheckInit();
			return _interstitialService.IsLoaded();
		}

		/// <summary>
		/// Number of loaded interstitials
		/// </summary>
		public int GetNumberOfInterstitialsLoaded()
		{
			CheckInit();
			return _interstitialService.GetNumberOfInterstitialsLoaded();
		}

		/// <summary>
		/// Loads an interstitial ad
		/// </summary>
		/// <param name="adUnit">The ad unit.</param>
		public void LoadInterstitial(string? adUnit)
		{
			CheckInit();
			_interstitialService.LoadInterstitial(adUnit);
		}

		/// <summary>
		/// Shows the interstitial if loaded
		/// </summary>
		public void ShowInterstitial()
		{
			CheckInit();
			RunOnMainThread(_interstitialService.ShowInterstitial);
		}

		/// <summary>
		/// Empties the ads list
		/// </summary>
		public void EmptyInterstitialAdsList()
		{
			CheckInit();
			_interstitialService.EmptyAdList();
		}
		#endregion

		#region *** Ad Manager Interstitial ***

		/// <summary>
		/// Determines whether [is ad manager interstitial loaded].
		/// </summary>
		public bool IsAdManagerInterstitialLoaded()
		{
			// CheckInit still throws before Init. After Init an unlicensed build has no UMP
			// instance, so this reports false, and the sibling Ad Manager members likewise return
			// 0 or do nothing.
			CheckInit();
			return _ump?.IsAdManagerInterstitialLoaded() ?? false;
		}

		/// <summary>
		/// Gets the number of ad manager interstitials loaded.
		/// </summary>
		public int GetNumberOfAdManagerInterstitialsLoaded()
		{
			CheckInit();
			return _ump?.GetNumberOfAdManagerInterstitialsLoaded() ?? 0;
		}

		/// <summary>
		/// Loads the ad manager interstitial.
		/// </summary>
		/// <param name="adUnit">The ad unit.</param>
		public void LoadAdManagerInterstitial(string? adUnit)
		{
			CheckInit();
			_ump?.LoadAdManagerInterstitial(adUnit);
		}

		/// <summary>
		/// Shows the ad manager interstitial.
		/// </summary>
		public void ShowAdManagerInterstitial()
		{
			CheckInit();
			// The local copy fixes which UMP instance the queued action uses, even if the field
			// changes before it runs.
			var ump = _ump;
			RunOnMainThread(() => ump?.ShowAdManagerInterstitial());
		}

		/// <summary>
		/// Empties the ad manager interstitial ads list.
		/// </summary>
		public void EmptyAdManagerInterstitialAdsList()
		{
			CheckInit();
			_ump?.EmptyAdManagerInterstitialAdsList();
		}

		/// <summary>
		/// Determines whether [is ad manager rewarded loaded].
		/// </summary>
		public bool IsAdManagerRewardedLoaded()
		{
			CheckInit();
			return _ump?.IsAdManagerRewardedLoaded() ?? false;
		}

		/// <summary>
		/// Gets the number of ad manager rewarded loaded.
		/// </summary>
		public int GetNumberOfAdManagerRewardedLoaded()
		{
			CheckInit();
			return _ump?.GetNumberOfAdManagerRewardedLoaded() ?? 0;
		}

		/// <summary>
		/// Loads the ad manager rewarded.
		/// </summary>
		/// <param name="adUnit">The ad unit.</param>
		/// <param name="options">The options.</param>
		public void LoadAdManagerRewarded(string? adUnit, MTRewardedAdOptions? options = null)
		{
			CheckInit();
			_ump?.LoadAdManagerRewarded(adUnit, options);
		}

		/// <summary>
		/// Shows the ad manager rewarded.
		/// </summary>
		public void ShowAdManagerRewarded()
		{
			CheckInit();
			var ump = _ump;
			RunOnMainThread(() => ump?.ShowAdManagerRewarded());
		}

		/// <summary>
		/// Empties the ad manager rewarded ads list.
		/// </summary>
		public void EmptyAdManagerRewardedAdsList()
		{
			CheckInit();
			_ump?.EmptyAdManagerRewardedAdsList();
		}

		/// <summary>
		/// Determines whether [is ad manager reward interstitial loaded].
		/// </summary>
		public bool IsAdManagerRewardInterstitialLoaded()
		{
			CheckInit();
			return _ump?.IsAdManagerRewardInterstitialLoaded() ?? false;
		}

		/// <summary>
		/// Gets the number of ad manager reward interstitials loaded.
		/// </summary>
		public int GetNumberOfAdManagerRewardInterstitialsLoaded()
		{
			CheckInit();
			return _ump?.GetNumberOfAdManagerRewardInterstitialsLoaded() ?? 0;
		}

		/// <summary>
		/// Loads the ad manager reward interstitial.
		/// </summary>
		/// <param name="adUnit">The ad unit.</param>
		/// <param name="options">The options.</param>
		public void LoadAdManagerRewardInterstitial(string? adUnit, MTRewardedAdOptions? options = null)
		{
			CheckInit();
			_ump?.LoadAdManagerRewardInterstitial(adUnit, options);
		}

		/// <summary>
		/// Shows the ad manager reward interstitial.
		/// </summary>
		public void ShowAdManagerRewardInterstitial()
		{
			CheckInit();
			var ump = _ump;
			RunOnMainThread(() => ump?.ShowAdManagerRewardInterstitial());
		}

		/// <summary>
		/// Empties the ad manager reward interstitial ads list.
		/// </summary>
		public void EmptyAdManagerRewardInterstitialAdsList()
		{
			CheckInit();
			_ump?.EmptyAdManagerRewardInterstitialAdsList();
		}
		#endregion

		#region *** Rewarded Ads ***
		/// <summary>
		/// Returns true if a rewarded ad is loaded, ready for display
		/// </summary>
		/// <returns>IsRewardedLoaded</returns>
		public bool IsRewardedLoaded(string queueId = "default")
		{
			CheckInit();
			return _rewardService.IsRewardedLoaded(queueId);
		}

		/// <summary>
		/// Number of loaded rewarded ads
		/// </summary>
		/// <param name="queueId">The queue identifier.</param>
		public int GetNumberOfRewardedLoaded(string queueId = "default")
		{
			CheckInit();
			return _rewardService.GetNumberOfRewardedLoaded(queueId);
		}

		/// <summary>
		/// Loads the rewarded ad
		/// </summary>
		/// <param name="adUnit">Ad unit id</param>
		/// <param name="options">Options to configure the rewarded ad</param>
		/// <param name="queueId">The queue identifier.</param>
		public void LoadRewarded(string? adUnit, MTRewardedAdOptions? options = null, string queueId = "default")
		{
			CheckInit();
			_rewardService.LoadRewarded(adUnit, options, queueId);
		}

		/// <summary>
		/// Shows the rewarded ad if loaded
		/// </summary>
		public void ShowRewarded(string queueId = "default")
		{
			CheckInit();
			// Captured into a local so the lambda, which may run later on the main thread, uses
			// the service checked by CheckInit.
			var service = _rewardService;
			RunOnMainThread(() => service.ShowRewarded(queueId));
		}

		/// <summary>
		/// Empties the ads list
		/// </summary>
		public void EmptyRewardedAdsList(string queueId = "default")
		{
			CheckInit();
			_rewardService.EmptyRewardedAdsList(queueId);
		}

		/// <summary>
		/// Gets the ad content rating string.
		/// </summary>
		public string GetAdContentRatingString()
		{
			// Any rating without a case, including an unset value, falls back to General below.
			switch (MaxAdContentRating)
			{
				case MTMaxAdContentRating.MaxAdContentRatingG:
					return GADMaxAdContentRating.General.ToString();
				case MTMaxAdContentRating.MaxAdContentRatingPg:
					return GADMaxAdContentRating.ParentalGuidance.ToString();
				case MTMaxAdContentRating.MaxAdContentRatingT:
					return GADMaxAdContentRating.Teen.ToString();
				case MTMaxAdContentRating.MaxAdContentRatingMa:
					return GADMaxAdContentRating.MatureAudience.ToString();
			}
			return GADMaxAdContentRating.General.ToString();
		}

		/// <summary>
		/// Sets the mute state for all videos in the app (defaults to true - sound off)
		/// </summary>
		/// <param name="muted"></param>
		public void SetAppMuted(bool muted)
		{
			var admob = GADMobileAds.SharedInstance;
			// sel_registerName returns the same selector for the same name on every call, so
			// looking it up per call only costs a lookup. The message goes to the native handle,
			// so the shared instance must exist when this runs.
			var sel = RegisterSelector("setApplicationMuted:");
			SendMessageBool(admob.Handle, sel, muted);
		}

		/// <summary>
		/// Sets the volume for all videos in the app (defaults to 1)
		/// </summary>
		/// <param name="volume"></param>
		public void SetAppVolume(float volume)
		{
			var admob = GADMobileAds.SharedInstance;
			var sel = RegisterSelector("setApplicationVolume:");
			// The volume is passed through unchanged; no range check is applied here.
			SendMessageFloat(admob.Handle, sel, volume);
		}
		#endregion

		#region *** Reward Interstitial ***
		/// <summary>
		/// Returns true if an rewarded interstitial ad is loaded and ready to be displayed
		/// </summary>
		/// <returns>IsInterstitialLoaded</returns>
		public bool IsRewardInterstitialLoaded(string queueId = "default")
		{
			CheckInit();
			return _rewardedInterstitialService.IsRewardedInterstitialLoaded(queueId);
		}

		/// <summary>
		/// Number of loaded rewarded interstitial ads
		/// </summary>
		/// <param name="queueId">The queue identifier.</param>
		public int GetNumberOfRewardedInterstitialsLoaded(string queueId = "default")
		{
			CheckInit();
			return _rewardedInterstitialService.GetNumberOfRewardedInterstitialsLoaded(queueId);
		}

		/// <summary>
		/// Loads an rewarded interstitial ad
		/// </summary>
		/// <param name="adUnit">Ad Unit</param>
		/// <param name="options">Options</param>
		/// <param name="queueId">The queue identifier.</param>
		public void LoadRewardInterstitial(string? adUnit, MTRewardedAdOptions? options = null, string queueId = "default")
		{
			CheckInit();
			_rewardedInterstitialService.LoadRewardedInterstitial(adUnit, options, queueId);
		}

		/// <summary>
		/// Shows the interstitial if loaded
		/// </summary>
		public void ShowRewardInterstitial(string queueId = "default")
		{
			CheckInit();
			var service = _rewardedInterstitialService;
			RunOnMainThread(() => service.ShowRewardedInterstitial(queueId));
		}

		/// <summary>
		/// Empties the ads list
		/// </summary>
		/// <param name="queueId">The queue identifier.</param>
		public void EmptyRewardInterstitialAdsList(string queueId = "default")
		{
			CheckInit();
			_rewardedInterstitialService.EmptyRewardedInterstitialAdsList(queueId);
		}
		#endregion

		#region UMP
		/// <summary>
		/// Shows the UMP consent privacy options form
		/// </summary>
		public void ShowPrivacyOptionsForm()
		{
			// Without a UMP instance, which is the case when unlicensed or before Init, these
			// consent calls do nothing.
			_ump?.ShowPrivacyOptionsForm();
		}

		/// <summary>
		/// Reset current consent infos
		/// </summary>
		public void Reset()
		{
			_ump?.Reset();
		}

		/// <summary>
		/// To get the current consent status
		/// </summary>
		public ConsentStatus? GetConsentStatus() => _ump != null ? _ump.GetConsentStatus() : ConsentStatus.Unknown;

		/// <summary>
		/// To check if consent allows to show personalised ads
		/// </summary>
		public bool? CanShowPersonalisedAds() => _ump?.CanShowPersonalisedAds();

		/// <summary>
		/// To check if consent allows to show non personalised ads
		/// </summary>
		public bool? CanShowNonPersonalisedAds() => _ump?.CanShowNonPersonalisedAds();

		/// <summary>
		/// To check if consent allows to show limited ads
		/// </summary>
		public bool? CanShowLimitedAds() => _ump?.CanShowLimitedAds();

		/// <summary>
		/// Called when the app comes back into the foreground
		/// </summary>
		public void OnResume() => _ump?.OnResume();

		/// <summary>
		/// To load a native ad
		/// </summary>
		public void LoadNativeAd() => _ump?.LoadNativeAd();

		/// <summary>
		/// To load native ads
		/// </summary>
		public void LoadNativeAds(int numberOfAds) => _ump?.LoadNativeAds(numberOfAds);

		/// <summary>
		/// To initialise consent on the fly without using the full init method
		/// </summary>
		/// <param name="tagForUnderAgeOfConsent">Does the app tag ads as child directed</param>
		/// <param name="testDeviceIds">Test devices you want to use</param>
		/// <param name="forceTesting">if you want to force testing</param>
		/// <param name="geography">Debug geography to use</param>
		public void InitialiseConsent(bool? tagForUnderAgeOfConsent = null, string[]? testDeviceIds = null, bool? forceTesting = null, DebugGeography? geography = null)
			=> _ump?.InitialiseConsent(tagForUnderAgeOfConsent, testDeviceIds, geography.HasValue ? (UMPDebugGeography)(int)geography.Value : null);

		/// <summary>
		/// Method to initialise consent if it hasn't been done already and show the consent form
		/// </summary>
		public void InitialiseAndShowConsentForm()
		{
			// Consent is only available to licensed builds. A second call after consent is
			// initialised does nothing but log in debug mode.
			if (IsLicensed)
			{
				if (!IsConsentInitialised)
				{
					CrossCaltaFen.Current.InitialiseConsent();
				}
				else
				{
					if (CrossCaltaFen.Current.DebugMode)
						Console.WriteLine("Consent already initialised");
				}
			}
			else
			{
				if (CrossCaltaFen.Current.DebugMode)
					Console.WriteLine("Consent not available in the unlicensed version");
			}
		}

		/// <summary>
		/// Gets or sets the is tracking authorized.
		/// </summary>
		/// <value>
		/// The is tracking authorized.
		/// </value>
		public bool? IsTrackingAuthorized { get; set; }

		/// <summary>
		/// Gets the Google Mobile Ads SDK version.
		/// </summary>
		public string GetSdkVersion()
		{
			var sdkVersion = GADMobileAds.SharedInstance.VersionNumber;
			// Formats as major.minor.patch; for example 11, 2 and 0 give "11.2.0".
			return $"{sdkVersion.MajorVersion}.{sdkVersion.MinorVersion}.{sdkVersion.PatchVersion}";
		}

		/// <summary>
		/// Request tracking authorization from the user. This should be called from a Controller, ViewController or a Page.
		/// </summary>
		public async Task<bool> RequestTrackingAuthorizationAsync()
		{
			// Unlicensed builds, and licensed ones with no UMP instance, both report false without
			// prompting.
			if (!IsLicensed)
			{
				if (DebugMode)
					Console.WriteLine("RequestTrackingAuthorizationAsync is only available in the licensed version");
				return false;
			}
			return await (_ump?.RequestTrackingAuthorizationAsync() ?? Task.FromResult(false));
		}

		/// <summary>
		/// Gets the tracking authorization status.
		/// </summary>
		public bool? GetTrackingAuthorizationStatus() => IsTrackingAuthorized;

		/// <summary>
		/// Gets or sets the value of IsEnabled.
		/// </summary>
		/// <value>
		/// The IsEnabled.
		/// </value>
		public bool IsEnabled { get; set; } = true;

		/// <summary>
		/// Gets the controller.
		/// </summary>
		public UIViewController? GetViewController()
		{
			UIWindow? targetWindow = null;

			// On iOS 13 and later, windows belong to scenes, and the key window of the first
			// connected scene that has one is used. Older versions use the application-wide key
			// window.
			if (UIDevice.CurrentDevice.CheckSystemVersion(13, 0))
			{
				foreach (var scene in UIApplication.SharedApplication.ConnectedScenes)
				{
					if (scene is UIWindowScene windowScene)
					{
						targetWindow = windowScene.Windows.FirstOrDefault(w => w.IsKeyWindow);
						if (targetWindow != null)
							break;
					}
				}
			}
			else
			{
				targetWindow = UIApplication.SharedApplication.KeyWindow;
			}

			// Without a key window there is nothing to present from, so callers must handle null.
			if (targetWindow == null)
				return null;

			UIViewController? vc = targetWindow.RootViewController;
			// Walk to the topmost presented controller, because UIKit will not present from a
			// controller that is already presenting another.
			while (vc?.PresentedViewController != null)
			{
				vc = vc.PresentedViewController;
			}

			return vc;
		}

		#endregion
	}
}
