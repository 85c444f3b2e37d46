// Stand-in for MAUI's iOS platform layer. It hands the app's main thread (see DispatchQueue) to
// MAUI, whose platform-neutral MainThread cannot tell it, and gives the host's part plain handlers
// that turn the MAUI views of a page or native-ad template into the UIKit stand-ins, with each
// view's AutomationId as its AccessibilityIdentifier.
using System.Reflection;
using CoreFoundation;
using Foundation;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace UIKit;

public static class MauiPlatform
{
    internal static void Attach()
    {
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, new object[] { (Func<bool>)(() => NSThread.IsMain), (Action<Action>)DispatchQueue.MainQueue.DispatchAsync });
    }

    /// <summary>Registers the UIKit handlers of layouts, pages, labels, buttons and images.</summary>
    public static MauiAppBuilder UseUIKitHandlers(this MauiAppBuilder builder)
    {
        ViewHandler.ViewMapper.AppendToMapping(nameof(IView.AutomationId), (handler, view) =>
        {
            if (handler.PlatformView is UIView platformView)
                platformView.AccessibilityIdentifier = view.AutomationId;
        });
        return builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<Layout, ContainerHandler>();
            handlers.AddHandler<ContentPage, ContainerHandler>();
            handlers.AddHandler<Label, PlainHandler<UILabel>>();
            handlers.AddHandler<Button, PlainHandler<UIButton>>();
            handlers.AddHandler<Image, PlainHandler<UIImageView>>();
        });
    }

    private class PlainHandler<TPlatformView>() : ViewHandler<IView, TPlatformView>(ViewMapper) where TPlatformView : UIView, new()
    {
        protected override TPlatformView CreatePlatformView() => new();
    }

    /// <summary>A layout's children, or a page's content, become subviews.</summary>
    private class ContainerHandler() : ViewHandler<IView, UIView>(ViewMapper)
    {
        protected override UIView CreatePlatformView() => new();

        protected override void ConnectHandler(UIView platformView)
        {
            base.ConnectHandler(platformView);
            var children = VirtualView is IContentView { PresentedContent: { } content } ? new[] { content } : (VirtualView as Microsoft.Maui.ILayout)?.ToArray() ?? Array.Empty<IView>();
            foreach (var child in children)
                platformView.AddSubview((UIView)child.ToPlatform(MauiContext!));
        }
    }
}
