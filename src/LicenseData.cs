/*
 * Holds the five fields split from a decrypted license key, in the order ValidateLicenseKey reads
 * them.
 */
using System;

namespace Plugin.CaltaFen;
internal sealed class LicenseData
{
    public int LicenseVersion { get; set; }
    public required string PackageName { get; init; }
    public required string AppVersion { get; init; }
    public bool IsValidForAllVersions { get; init; }
    public DateTime PurchaseDate { get; init; }
}
