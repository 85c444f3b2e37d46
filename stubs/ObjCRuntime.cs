// Stand-in for the iOS ObjCRuntime namespace: the native handle that every NSObject carries.
namespace ObjCRuntime;

public readonly struct NativeHandle
{
    private readonly IntPtr _handle;

    public NativeHandle(IntPtr handle) => _handle = handle;

    public static implicit operator IntPtr(NativeHandle value) => value._handle;
}
