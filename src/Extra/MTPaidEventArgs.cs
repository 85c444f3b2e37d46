using System;

namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// The value of a paid impression, copied from the SDK so subscribers need no SDK types.
    /// </summary>
    public class MTPaidEventArgs : EventArgs
    {
        public decimal Value { get; set; }
        public string? CurrencyCode { get; set; }
        public int Precision { get; set; }
        public MTAdFormat AdFormat { get; set; }
        public string? AdUnitId { get; set; }
        public string? ResponseId { get; set; }
    }
}
