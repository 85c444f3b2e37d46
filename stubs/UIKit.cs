// Stand-in for the iOS UIKit namespace: the application, its scene and key window, views and
// view controllers, keeping real state (hierarchy, presentation, application state). Nothing is
// drawn and there is no layout engine or run loop.
using CoreFoundation;
using CoreGraphics;
using Foundation;

namespace UIKit;

public enum UIApplicationState
{
    Active,
    Inactive,
    Background
}

public class UIApplication : NSObject
{
    private readonly List<EventHandler<NSNotificationEventArgs>> _didBecomeActive = new();
    private UIApplicationState _applicationState = UIApplicationState.Inactive;

    public static UIApplication SharedApplication { get; } = new();

    public UIScene[] ConnectedScenes { get; } = { new UIWindowScene() };

    public UIApplicationDelegate? Delegate { get; private set; }

    public UIWindow? KeyWindow => ConnectedScenes.OfType<UIWindowScene>().SelectMany(s => s.Windows).FirstOrDefault(w => w.IsKeyWindow);

    /// <summary>Becoming active posts DidBecomeActive to its observers.</summary>
    public UIApplicationState ApplicationState
    {
        get => _applicationState;
        set
        {
            var becameActive = value == UIApplicationState.Active && _applicationState != UIApplicationState.Active;
            _applicationState = value;
            if (!becameActive)
                return;
            EventHandler<NSNotificationEventArgs>[] observers;
            lock (_didBecomeActive)
                observers = _didBecomeActive.ToArray();
            foreach (var observer in observers)
                observer(this, new NSNotificationEventArgs());
        }
    }

    /// <summary>
    /// Starts the app on the calling thread, which becomes the main thread: creates the app
    /// delegate, calls FinishedLaunching while inactive, then makes the app active. With no run
    /// loop it returns once the app is active.
    /// </summary>
    public static void Main(string[]? args, Type? principalClass, Type? delegateClass)
    {
        DispatchQueue.SetMainThread();
        MauiPlatform.Attach();
        var app = SharedApplication;
        if (delegateClass != null)
        {
            app.Delegate = (UIApplicationDelegate)Activator.CreateInstance(delegateClass)!;
            app.Delegate.FinishedLaunching(app, new NSDictionary());
        }
        app.ApplicationState = UIApplicationState.Active;
    }

    public static class Notifications
    {
        public static NSObject ObserveDidBecomeActive(EventHandler<NSNotificationEventArgs> handler)
        {
            var observers = SharedApplication._didBecomeActive;
            lock (observers)
                observers.Add(handler);
            return new Observer(() =>
            {
                lock (observers)
                    observers.Remove(handler);
            });
        }
    }

    private sealed class Observer(Action remove) : NSObject
    {
        protected override void Dispose(bool disposing) => remove();
    }
}

public class UIApplicationDelegate : NSObject
{
    public virtual UIWindow? Window { get; set; }

    public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions) => true;

    public UIWindow? GetWindow() => Window;
}

public class UIScene : NSObject
{
}

public class UIWindowScene : UIScene
{
    private readonly List<UIWindow> _windows = new();

    public UIWindow[] Windows => _windows.ToArray();

    internal void MakeKey(UIWindow window)
    {
        if (!_windows.Contains(window))
            _windows.Add(window);
        foreach (var other in _windows)
            other.IsKeyWindow = other == window;
    }
}

public class UIScreen : NSObject
{
    public static UIScreen MainScreen { get; } = new();

    /// <summary>
    /// These bounds are fixed in this stub, unlike UIKit, which reports the size of the device's
    /// screen.
    /// </summary>
    public CGRect Bounds { get; } = new(0, 0, 390, 844);
}

public class UIDevice : NSObject
{
    public static UIDevice CurrentDevice { get; } = new();

    /// <summary>
    /// Always 17.0 in this stub, unlike UIKit, which reports the running iOS version.
    /// </summary>
    public string SystemVersion => "17.0";

    public bool CheckSystemVersion(int major, int minor)
    {
        var version = Version.Parse(SystemVersion);
        return version.Major > major || (version.Major == major && version.Minor >= minor);
    }
}

public class UIView : NSObject
{
    private readonly List<UIView> _subviews = new();

    public UIView()
    {
    }

    public UIView(CGRect frame) => Frame = frame;

    public CGRect Frame { get; set; }

    public CGRect Bounds => new(0, 0, Frame.Width, Frame.Height);

    public UIView? Superview { get; private set; }

    public UIView[] Subviews => _subviews.ToArray();

    public string? AccessibilityIdentifier { get; set; }

    public bool Hidden { get; set; }

    public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

    public NSLayoutYAxisAnchor TopAnchor => new();

    public NSLayoutYAxisAnchor BottomAnchor => new();

    public NSLayoutXAxisAnchor LeadingAnchor => new();

    public NSLayoutXAxisAnchor TrailingAnchor => new();

    public void AddSubview(UIView view)
    {
        view.RemoveFromSuperview();
        _subviews.Add(view);
        view.Superview = this;
    }

    public void RemoveFromSuperview()
    {
        Superview?._subviews.Remove(this);
        Superview = null;
    }

    /// <summary>There is no layout engine: layout requests are accepted and do nothing.</summary>
    public void SetNeedsLayout()
    {
    }

    public void LayoutIfNeeded()
    {
    }
}

public class UIWindow : UIView
{
    public UIWindow(CGRect frame) : base(frame)
    {
    }

    public bool IsKeyWindow { get; internal set; }

    public UIViewController? RootViewController { get; set; }

    public UIWindowScene? WindowScene { get; private set; }

    /// <summary>Joins the app's first connected window scene and becomes its key window.</summary>
    public void MakeKeyAndVisible()
    {
        WindowScene ??= UIApplication.SharedApplication.ConnectedScenes.OfType<UIWindowScene>().First();
        WindowScene.MakeKey(this);
        Hidden = false;
    }
}

public class UIViewController : NSObject
{
    private UIView? _view;

    public UIView View => _view ??= new UIView(UIScreen.MainScreen.Bounds);

    public UIViewController? PresentedViewController { get; private set; }

    public UIViewController? PresentingViewController { get; private set; }

    /// <summary>A controller that is already presenting another one does not present.</summary>
    public void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action? completionHandler)
    {
        if (PresentedViewController != null)
            return;
        PresentedViewController = viewControllerToPresent;
        viewControllerToPresent.PresentingViewController = this;
        completionHandler?.Invoke();
    }

    /// <summary>
    /// Dismisses the controller this one presents or, when it presents none, this one itself,
    /// together with any controllers presented above it.
    /// </summary>
    public void DismissViewController(bool animated, Action? completionHandler)
    {
        var presenter = PresentedViewController != null ? this : PresentingViewController;
        var dismissed = presenter?.PresentedViewController;
        if (presenter != null && dismissed != null)
        {
            dismissed.PresentedViewController?.DismissViewController(animated, null);
            presenter.PresentedViewController = null;
            dismissed.PresentingViewController = null;
            dismissed.ViewDidDisappear(animated);
        }
        completionHandler?.Invoke();
    }

    public virtual void ViewDidDisappear(bool animated)
    {
    }
}

public class UINavigationController : UIViewController
{
    public UIViewController? VisibleViewController { get; set; }
}

public class UITabBarController : UIViewController
{
    public UIViewController? SelectedViewController { get; set; }
}

public class UILabel : UIView
{
    public string? Text { get; set; }
}

public enum UIControlState
{
    Normal = 0
}

public class UIButton : UIView
{
    private readonly Dictionary<UIControlState, string?> _titles = new();

    public void SetTitle(string? title, UIControlState forState) => _titles[forState] = title;

    public string? Title(UIControlState state) => _titles.GetValueOrDefault(state);
}

public class UIImage : NSObject
{
    /// <summary>An image file named so (PNG) beside the program, or null.</summary>
    public static UIImage? FromBundle(string name)
    {
        // Unlike UIKit, this stub searches no asset catalogs and no other file names.
        return File.Exists(Path.Combine(AppContext.BaseDirectory, name + ".png")) ? new UIImage() : null;
    }
}

public class UIImageView : UIView
{
    public UIImage? Image { get; set; }
}

public class UIStackView : UIView
{
    /// <summary>
    /// Every subview counts as arranged in this stub, unlike UIKit, where arranged subviews are a
    /// separate list kept by AddArrangedSubview.
    /// </summary>
    public UIView[] ArrangedSubviews => Subviews;
}

public class NSLayoutConstraint : NSObject
{
    public bool Active { get; set; }

    public static void ActivateConstraints(NSLayoutConstraint[] constraints)
    {
        foreach (var constraint in constraints)
            constraint.Active = true;
    }
}

public class NSLayoutAnchor<TAnchor> : NSObject
{
    /// <summary>
    /// The constraint keeps neither anchor nor constant in this stub, unlike UIKit, so activating
    /// it only sets Active and moves no view.
    /// </summary>
    public NSLayoutConstraint ConstraintEqualTo(TAnchor anchor, double constant) => new();
}

public class NSLayoutXAxisAnchor : NSLayoutAnchor<NSLayoutXAxisAnchor>;

public class NSLayoutYAxisAnchor : NSLayoutAnchor<NSLayoutYAxisAnchor>;
