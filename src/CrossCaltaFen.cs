using Plugin.CaltaFen.Interfaces;

namespace Plugin.CaltaFen
{
    /// <summary>
    /// Entry point of the plugin: the one CaltaFen instance, created on first use.
    /// </summary>
    public static class CrossCaltaFen
    {
        private static readonly Lazy<IMTAdmob> Implementation = new(() => new CaltaFen());

        public static IMTAdmob Current => Implementation.Value;
    }
}
