using Plugin.CaltaFen.Interfaces;

namespace Plugin.CaltaFen
{
    /// <summary>
    /// Entry point of the plugin: the one CaltaFen instance, created on first use.
    /// </summary>
    public static class CrossCaltaFen
    {
        private static IMTAdmob? _current;

        public static IMTAdmob Current => LazyInitializer.EnsureInitialized(ref _current, () => new CaltaFen());
    }
}
