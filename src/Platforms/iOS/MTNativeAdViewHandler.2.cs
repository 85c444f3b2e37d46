/*
 * Shows a native ad inside a GADNativeAdView by inflating the virtual view's ContentTemplate,
 * filling its tagged child views from the ad that NativeAdManager returns, and registering those
 * views as the ad's asset views. ConnectHandler subscribes to the virtual view's SizeChanged
 * event, and DisconnectHandler unsubscribes and drops the native references. After ShowNativeAd
 * succeeds, MeasureAndApplyHeight writes a measured and capped height into HeightRequest. It runs
 * again on later size changes, and GetDesiredSize measures the same inflated content.
 */
using Foundation;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Plugin.CaltaFen.Controls;
using Plugin.CaltaFen.Interfaces;
using MT.GMA.iOS;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    internal class MTNativeAdViewHandler : ViewHandler<IMTNativeAdView, GADNativeAdView>, IMTNativeAdViewHandler
    {
        /// <summary>
        /// Concrete virtual view, cast in ConnectHandler; it stays null if VirtualView is some
        /// other IMTNativeAdView, and then ShowNativeAd returns at once.
        /// </summary>
        private MTNativeAdView? _mView;
        private GADNativeAdView? _nativeAdView;
        private UIView? _contentNative;
        /// <summary>
        /// MAUI view inflated from the template; while it is null, MeasureAndApplyHeight returns
        /// early and GetDesiredSize uses the base measurement.
        /// </summary>
        private IView? _contentLogical;
        /// <summary>
        /// Set only at the end of a successful ShowNativeAd; it lets size changes trigger a
        /// remeasure only once content exists.
        /// </summary>
        private bool _adLoaded;

        public MTNativeAdViewHandler() : base(MTNativeAdViewMapper)
        {
        }

        public MTNativeAdViewHandler(IPropertyMapper mapper, CommandMapper? commandMapper = null) : base(mapper,
            commandMapper)
        {
        }

        protected override void ConnectHandler(GADNativeAdView platformView)
        {
            // Subscribing before base.ConnectHandler means any size change raised while the base
            // connects is already observed.
            _mView = VirtualView as MTNativeAdView;
            if (_mView != null)
            {
                _mView.SizeChanged += OnVirtualSizeChanged;
            }

            base.ConnectHandler(platformView);
        }

        protected override void DisconnectHandler(GADNativeAdView platformView)
        {
            if (_mView != null)
            {
                _mView.SizeChanged -= OnVirtualSizeChanged;
            }

            // The inflated logical view is kept, so GetDesiredSize can still measure it after
            // disconnect.
            _contentNative = null;
            _nativeAdView = null;
            base.DisconnectHandler(platformView);
        }

        protected override GADNativeAdView CreatePlatformView()
        {
            _nativeAdView = new GADNativeAdView();
            return _nativeAdView;
        }

        private void OnVirtualSizeChanged(object? sender, EventArgs e)
        {
            // Width is not positive until layout has assigned a size, so earlier notifications are
            // ignored.
            if (_adLoaded && _mView?.Width > 0)
            {
                MeasureAndApplyHeight();
            }
        }

        public void ShowNativeAd()
        {
            if (_mView?.ContentTemplate == null)
            {
                return;
            }
            // UIKit views must be changed on the main thread; the method re-posts itself there and
            // returns, and the re-run repeats the template check.
            if (!NSThread.IsMain)
            {
                UIApplication.SharedApplication.InvokeOnMainThread(ShowNativeAd);
                return;
            }

            var nativeAd = NativeAdManager.GetNativeAd();
            if (nativeAd == null || MauiContext == null)
            {
                return;
            }

            // Clearing earlier subviews makes a repeated call replace the old template content
            // instead of stacking a second copy.
            foreach (var subview in _nativeAdView!.Subviews)
            {
                subview.RemoveFromSuperview();
            }

            _contentNative = null;
            _contentLogical = (IView)_mView.ContentTemplate.CreateContent();
            var contentView = (UIView)_contentLogical!.ToPlatform(MauiContext);
            _contentNative = contentView;

            // With the autoresizing mask off, the four anchor constraints alone pin the content
            // edge to edge in the ad view.
            contentView.TranslatesAutoresizingMaskIntoConstraints = false;
            _nativeAdView.AddSubview(contentView);
            NSLayoutConstraint.ActivateConstraints(new[]
            {
                contentView.TopAnchor.ConstraintEqualTo(_nativeAdView.TopAnchor, 0),
                contentView.LeadingAnchor.ConstraintEqualTo(_nativeAdView.LeadingAnchor, 0),
                contentView.BottomAnchor.ConstraintEqualTo(_nativeAdView.BottomAnchor, 0),
                contentView.TrailingAnchor.ConstraintEqualTo(_nativeAdView.TrailingAnchor, 0),
            });

            // Each lookup searches the whole tree by AccessibilityIdentifier; an 'as' cast yields
            // null when the tagged view has another type, and that asset is then skipped.
            var adAttributionView = GetChildByContentDescription(_nativeAdView, "Attribution");
            var headlineView = GetChildByContentDescription(_nativeAdView, "Headline") as UILabel;
            var bodyView = GetChildByContentDescription(_nativeAdView, "Body") as UILabel;
            var mediaView = GetChildByContentDescription(_nativeAdView, "Media") as GADMediaView;
            var ctaView = GetChildByContentDescription(_nativeAdView, "CallToAction") as UIButton;
            var starRatingView = GetChildByContentDescription(_nativeAdView, "StarRating") as UIStackView;
            var storeView = GetChildByContentDescription(_nativeAdView, "Store") as UILabel;
            var priceView = GetChildByContentDescription(_nativeAdView, "Price") as UILabel;
            var advertiserView = GetChildByContentDescription(_nativeAdView, "Advertiser") as UILabel;
            var iconView = GetChildByContentDescription(_nativeAdView, "Icon") as UIImageView;
            var imageView = GetChildByContentDescription(_nativeAdView, "Image") as UIImageView;

            // Headline, body, media and call-to-action are filled without checking the ad's value;
            // the optional assets below hide their view when the ad has no value.
            if (headlineView != null)
            {
                headlineView.Text = nativeAd.Headline;
                _nativeAdView.HeadlineView = headlineView;
            }

            if (bodyView != null)
            {
                bodyView.Text = nativeAd.Body;
                _nativeAdView.BodyView = bodyView;
            }

            if (mediaView != null)
            {
                _nativeAdView.MediaView = mediaView;
            }

            if (ctaView != null)
            {
                ctaView.SetTitle(nativeAd.CallToAction, UIControlState.Normal);
                _nativeAdView.CallToActionView = ctaView;
            }

            if (starRatingView != null)
            {
                if (nativeAd.StarRating != null)
                {
                    var star = 0;
                    foreach (var v in starRatingView.ArrangedSubviews)
                    {
                        if (v is UIImageView imageViewRating)
                        {
                            // Each arranged image is one star, shown once the rating reaches it: a
                            // rating of 2 shows two stars. A missing "star_filled" resource leaves
                            // a null image.
                            imageViewRating.Image = UIImage.FromBundle("star_filled");
                            imageViewRating.Hidden = nativeAd.StarRating < ++star;
                        }
                    }

                    _nativeAdView.StarRatingView = starRatingView;
                }
                else
                {
                    starRatingView.Hidden = true;
                }
            }

            if (storeView != null)
            {
                // Store and price treat an empty string as missing, while advertiser and icon
                // check only for null.
                if (!string.IsNullOrEmpty(nativeAd.Store))
                {
                    storeView.Text = nativeAd.Store;
                    _nativeAdView.StoreView = storeView;
                }
                else
                {
                    storeView.Hidden = true;
                }
            }

            if (priceView != null)
            {
                if (!string.IsNullOrEmpty(nativeAd.Price))
                {
                    priceView.Text = nativeAd.Price;
                    _nativeAdView.PriceView = priceView;
                }
                else
                {
                    priceView.Hidden = true;
                }
            }

            if (advertiserView != null)
            {
                if (nativeAd.Advertiser != null)
                {
                    advertiserView.Text = nativeAd.Advertiser;
                    _nativeAdView.AdvertiserView = advertiserView;
                }
                else
                {
                    advertiserView.Hidden = true;
                }
            }

            if (iconView != null)
            {
                if (nativeAd.Icon != null)
                {
                    iconView.Image = nativeAd.Icon.Image;
                    _nativeAdView.IconView = iconView;
                }
                else
                {
                    iconView.Hidden = true;
                }
            }

            if (imageView != null)
            {
                // Only the first image of the ad is shown.
                if (nativeAd.Images != null && nativeAd.Images.Any())
                {
                    imageView.Image = nativeAd.Images[0].Image;
                    _nativeAdView.ImageView = imageView;
                }
                else
                {
                    imageView.Hidden = true;
                }
            }

            _nativeAdView.NativeAd = nativeAd;
            // The flag is set before measuring so that later size changes also remeasure; the
            // invalidate calls afterwards make MAUI lay out again with the new HeightRequest.
            _adLoaded = true;
            MeasureAndApplyHeight();
            _nativeAdView.SetNeedsLayout();
            _nativeAdView.LayoutIfNeeded();
            VirtualView?.InvalidateMeasure();
        }

        private void MeasureAndApplyHeight()
        {
            if (_mView == null || _contentLogical == null)
            {
                return;
            }

            // Width falls back in order: own width, then superview width, then 320; for example,
            // own width -1 with superview width 0 gives 320.
            var width = _mView.Width > 0
                ? _mView.Width
                : (_nativeAdView?.Superview?.Bounds.Width > 0 ? _nativeAdView.Superview.Bounds.Width : 320);
            var desired = _contentLogical.Measure(width, double.PositiveInfinity);
            // Height is capped by the superview height, or by 100 with no superview; for example,
            // content measuring 250 under a 180-high superview gives 180.
            var parentH = (double)(_nativeAdView?.Superview?.Bounds.Height ?? 100);
            desired.Height = Math.Min(parentH, desired.Height);
            // Setting HeightRequest can raise SizeChanged, which calls back here; the 0.5
            // tolerance stops rewrites of nearly equal values, so 120.3 against 120.6 is left
            // alone.
            if (desired.Height > 0 && Math.Abs(_mView.HeightRequest - desired.Height) > 0.5)
            {
                _mView.HeightRequest = desired.Height;
                _mView.InvalidateMeasure();
            }
        }

        public override Microsoft.Maui.Graphics.Size GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            if (_contentLogical == null)
            {
                return base.GetDesiredSize(widthConstraint, heightConstraint);
            }

            // An unbounded or non-positive width constraint is replaced by 320 before measuring.
            var w = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 320 : widthConstraint;
            var desired = _contentLogical.Measure(w, double.PositiveInfinity);
            var maxH = (double)(_nativeAdView?.Superview?.Bounds.Height ?? 100);
            // The height cap matches MeasureAndApplyHeight, so both paths agree on the reported
            // height.
            return new Microsoft.Maui.Graphics.Size(desired.Width, Math.Min(maxH, desired.Height));
        }

        /// <summary>
        /// Depth-first search in subview order that does not test the parent itself; with duplicate
        /// identifiers, the first match found wins.
        /// </summary>
        private UIView? GetChildByContentDescription(UIView parent, string contentDescription)
        {
            foreach (var subview in parent.Subviews)
            {
                if (subview.AccessibilityIdentifier == contentDescription)
                {
                    return subview;
                }

                if (subview.Subviews.Length > 0)
                {
                    var foundView = GetChildByContentDescription(subview, contentDescription);
                    if (foundView != null)
                    {
                        return foundView;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only the base ViewMapper entries are mapped; no ad-specific properties are added.
        /// </summary>
        static readonly PropertyMapper<IMTNativeAdView, MTNativeAdViewHandler> MTNativeAdViewMapper =
            new PropertyMapper<IMTNativeAdView, MTNativeAdViewHandler>(ViewMapper);
    }
}
