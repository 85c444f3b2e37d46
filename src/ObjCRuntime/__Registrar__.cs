/*
 * Answers id-based lookups against two fixed tables. Unmanaged function ids are routed by their
 * tens digit to range-specific lookup methods, and eleven plugin iOS types are mapped to ids 0 to
 * 10 and back again. The forward and reverse type tables must agree, so adding or renumbering a
 * type means editing both LookupType and LookupTypeId. Wrapper registration and object
 * construction add or build nothing here.
 */
using System;
using System.Collections.Generic;
using ObjCRuntime;
using Foundation;

namespace ObjCRuntime {
	public sealed partial class __Registrar__ : IManagedRegistrar {
		/// <summary>
		/// Integer division picks the bucket. For example, id 37 gives 3 and goes to the 30–39
		/// method, while id 52 gives 5 and goes to the 50–54 method. Any quotient outside 1 to 5,
		/// including 0 for ids 0–9, falls to the default branch and the 0–9 method. The symbol is
		/// passed through unchanged.
		/// </summary>
		static IntPtr LookupUnmanagedFunctionImpl (string symbol, int id)
		{
			switch (id / 10) {
			case 1:
				return LookupUnmanagedFunction_2_2__10_19__ (symbol, id);
			case 2:
				return LookupUnmanagedFunction_2_2__20_29__ (symbol, id);
			case 3:
				return LookupUnmanagedFunction_2_2__30_39__ (symbol, id);
			case 4:
				return LookupUnmanagedFunction_2_2__40_49__ (symbol, id);
			case 5:
				return LookupUnmanagedFunction_2_2__50_54__ (symbol, id);
			default:
				return LookupUnmanagedFunction_2_2__0_9__ (symbol, id);
			}
		}

		/// <summary>
		/// Only forwards to the static implementation, so both entry points share one routing
		/// table.
		/// </summary>
		IntPtr IManagedRegistrar.LookupUnmanagedFunction (string symbol, int id)
		{
			return LookupUnmanagedFunctionImpl (symbol, id);
		}

		/// <summary>
		/// Ids 1 to 10 each name one type. Every other id, 0 included, returns
		/// AdMInterstitialService, so an unknown id never throws and always yields that type.
		/// </summary>
		RuntimeTypeHandle IManagedRegistrar.LookupType (uint id)
		{
			switch (id) {
			case 1: // Plugin.CaltaFen.Platforms.iOS.AppOpenAdManager
				return typeof (Plugin.CaltaFen.Platforms.iOS.AppOpenAdManager).TypeHandle;
			case 2: // Plugin.CaltaFen.Platforms.iOS.InterstitialService
				return typeof (Plugin.CaltaFen.Platforms.iOS.InterstitialService).TypeHandle;
			case 3: // Plugin.CaltaFen.Platforms.iOS.MyNativeAd
				return typeof (Plugin.CaltaFen.Platforms.iOS.MyNativeAd).TypeHandle;
			case 4: // Plugin.CaltaFen.Platforms.iOS.NativeAdManager
				return typeof (Plugin.CaltaFen.Platforms.iOS.NativeAdManager).TypeHandle;
			case 5: // Plugin.CaltaFen.Platforms.iOS.AdMMTAdViewHandler+MTGAMBannerViewDelegate
				return typeof (Plugin.CaltaFen.Platforms.iOS.AdMMTAdViewHandler.MTGAMBannerViewDelegate).TypeHandle;
			case 6: // Plugin.CaltaFen.Platforms.iOS.AdMRewardInterstitialService
				return typeof (Plugin.CaltaFen.Platforms.iOS.AdMRewardInterstitialService).TypeHandle;
			case 7: // Plugin.CaltaFen.Platforms.iOS.AdMRewardService
				return typeof (Plugin.CaltaFen.Platforms.iOS.AdMRewardService).TypeHandle;
			case 8: // Plugin.CaltaFen.Platforms.iOS.MTAdViewHandler+MTGADBannerViewDelegate
				return typeof (Plugin.CaltaFen.Platforms.iOS.MTAdViewHandler.MTGADBannerViewDelegate).TypeHandle;
			case 9: // Plugin.CaltaFen.Platforms.iOS.RewardedInterstitialService
				return typeof (Plugin.CaltaFen.Platforms.iOS.RewardedInterstitialService).TypeHandle;
			case 10: // Plugin.CaltaFen.Platforms.iOS.RewardService
				return typeof (Plugin.CaltaFen.Platforms.iOS.RewardService).TypeHandle;
			default: // Plugin.CaltaFen.Platforms.iOS.AdMInterstitialService
				return typeof (Plugin.CaltaFen.Platforms.iOS.AdMInterstitialService).TypeHandle;
			}
		}

		/// <summary>
		/// Works as the inverse of LookupType: for n from 0 to 10, LookupTypeId(LookupType(n))
		/// returns n. Handles are compared one at a time in id order, and any type not listed here
		/// yields uint.MaxValue.
		/// </summary>
		uint IManagedRegistrar.LookupTypeId (System.RuntimeTypeHandle handle)
		{
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.AdMInterstitialService).TypeHandle))
				return 0;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.AppOpenAdManager).TypeHandle))
				return 1;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.InterstitialService).TypeHandle))
				return 2;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.MyNativeAd).TypeHandle))
				return 3;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.NativeAdManager).TypeHandle))
				return 4;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.AdMMTAdViewHandler.MTGAMBannerViewDelegate).TypeHandle))
				return 5;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.AdMRewardInterstitialService).TypeHandle))
				return 6;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.AdMRewardService).TypeHandle))
				return 7;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.MTAdViewHandler.MTGADBannerViewDelegate).TypeHandle))
				return 8;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.RewardedInterstitialService).TypeHandle))
				return 9;
			if (handle.Equals (typeof (Plugin.CaltaFen.Platforms.iOS.RewardService).TypeHandle))
				return 10;
			return uint.MaxValue;
		}

		/// <summary>
		/// Adds nothing to the given dictionary, so this registrar contributes no wrapper type
		/// pairs.
		/// </summary>
		void IManagedRegistrar.RegisterWrapperTypes (Dictionary<RuntimeTypeHandle, RuntimeTypeHandle> type)
		{
		}

		/// <summary>
		/// Returns null for every type and handle, so no object is constructed through this path.
		/// </summary>
		INativeObject IManagedRegistrar.ConstructNSObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle)
		{
			return null;
		}

		/// <summary>
		/// Likewise returns null whatever the owns flag is, and builds no native object.
		/// </summary>
		INativeObject IManagedRegistrar.ConstructINativeObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns)
		{
			return null;
		}
	}
}
