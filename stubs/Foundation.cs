// Stand-in for the iOS Foundation namespace: the objects the plug-in uses, keeping real state in
// memory (user defaults, Info.plist values, dictionaries) instead of in the operating system.
using CoreFoundation;
using ObjCRuntime;

namespace Foundation;

public class NSObject : IDisposable
{
    private static long _lastHandle;

    /// <summary>
    /// Handle is a per-process counter value here, not a pointer to a native Objective-C object as
    /// in .NET for iOS.
    /// </summary>
    public NSObject() => Handle = new NativeHandle(new IntPtr(Interlocked.Increment(ref _lastHandle)));

    public NativeHandle Handle { get; }

    public virtual string Description => GetType().Name;

    /// <summary>
    /// Runs the action at once on the calling thread, where .NET for iOS runs it on the main thread
    /// and blocks until it finishes.
    /// </summary>
    public void InvokeOnMainThread(Action action) => DispatchQueue.MainQueue.DispatchAsync(action);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}

public class NSString : NSObject
{
    private readonly string _value;

    public NSString(string value) => _value = value;

    public static implicit operator string(NSString value) => value._value;

    public override string Description => _value;

    public override string ToString() => _value;

    public override bool Equals(object? obj) => obj is NSString other && other._value == _value;

    public override int GetHashCode() => _value.GetHashCode();
}

public class NSError : NSObject
{
    public NSError()
    {
        Domain = string.Empty;
        LocalizedDescription = string.Empty;
    }

    public NSError(string domain, nint code, string localizedDescription)
    {
        Domain = domain;
        Code = code;
        LocalizedDescription = localizedDescription;
    }

    public string Domain { get; }

    public nint Code { get; }

    public string LocalizedDescription { get; }

    public override string Description => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
}

public class NSDictionary : NSObject
{
    protected readonly Dictionary<NSObject, NSObject> Items = new();

    public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys)
    {
        var dictionary = new NSDictionary();
        dictionary.Add(objects, keys);
        return dictionary;
    }

    public NSObject? this[string key] => Items.GetValueOrDefault(new NSString(key));

    protected void Add(object[] objects, object[] keys)
    {
        if (objects.Length != keys.Length)
            throw new ArgumentException("The number of objects and keys differ.");
        for (var i = 0; i < keys.Length; i++)
            Items[Wrap(keys[i])] = Wrap(objects[i]);
    }

    /// <summary>
    /// Numbers and other non-NSObject values become NSString text here, where .NET for iOS wraps
    /// numbers and bools as NSNumber.
    /// </summary>
    private static NSObject Wrap(object value) => value as NSObject ?? new NSString(value.ToString() ?? string.Empty);
}

public class NSDictionary<TKey, TValue> : NSDictionary where TKey : NSObject where TValue : NSObject
{
    public static NSDictionary<TKey, TValue> FromObjectsAndKeys(TValue[] objects, TKey[] keys)
    {
        var dictionary = new NSDictionary<TKey, TValue>();
        dictionary.Add(objects, keys);
        return dictionary;
    }
}

/// <summary>Values stored per key for the life of the process; a missing key reads as 0 or null.</summary>
public class NSUserDefaults : NSObject
{
    private readonly Dictionary<string, object> _values = new();

    public static NSUserDefaults StandardUserDefaults { get; } = new();

    public void SetBool(bool value, string defaultName) => Set(defaultName, value);

    public void SetInt(nint value, string defaultName) => Set(defaultName, value);

    public void SetString(string value, string defaultName) => Set(defaultName, value);

    public void RemoveObject(string defaultName)
    {
        lock (_values)
            _values.Remove(defaultName);
    }

    /// <summary>
    /// A stored string such as "YES" or "true" reads as false here, while Apple's boolForKey reads
    /// it as true.
    /// </summary>
    public bool BoolForKey(string defaultName) => IntForKey(defaultName) != 0;

    public nint IntForKey(string defaultName)
    {
        return Get(defaultName) switch
        {
            nint number => number,
            bool flag => flag ? 1 : 0,
            string text when nint.TryParse(text, out var parsed) => parsed,
            _ => 0
        };
    }

    public string? StringForKey(string defaultName)
    {
        return Get(defaultName) switch
        {
            string text => text,
            nint number => number.ToString(),
            _ => null
        };
    }

    private void Set(string defaultName, object value)
    {
        lock (_values)
            _values[defaultName] = value;
    }

    private object? Get(string defaultName)
    {
        lock (_values)
            return _values.GetValueOrDefault(defaultName);
    }
}

public class NSThread : NSObject
{
    public static bool IsMain => DispatchQueue.IsMain;
}

/// <summary>The app bundle; its Info.plist values are set by the host's part.</summary>
public class NSBundle : NSObject
{
    public static NSBundle MainBundle { get; } = new();

    public Dictionary<string, string> InfoDictionary { get; } = new();

    public NSObject? ObjectForInfoDictionary(string key)
    {
        lock (InfoDictionary)
            return InfoDictionary.TryGetValue(key, out var value) ? new NSString(value) : null;
    }
}

public class NSNotificationEventArgs : EventArgs
{
}
