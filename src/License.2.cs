/*
 * Decides whether the plugin runs licensed and records that in a process-wide flag. SetLicenseKey
 * first rebuilds two secret strings from the split constants, then ValidateLicenseKey decrypts the
 * Base64 key with AES-GCM and splits the plaintext on '|' into a LicenseData. The key's package
 * name must match the running app, exactly or by a trailing ".*" prefix pattern. Its major version
 * must also equal the plugin's, unless the key is flagged valid for all versions or is less than a
 * year past its purchase date. Rejections are written to the console and leave the flag unset.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Maui.ApplicationModel;

namespace Plugin.CaltaFen;
internal sealed class License
{
    #region InstanceSingleton
    /// <summary>
    /// Static and only ever set to true; a later failed SetLicenseKey call does not clear it.
    /// </summary>
    private static bool _isLicensed;
    public static bool IsLicensed => License._isLicensed;

    private static License _instance = null;
    /// <summary>
    /// Creates the instance on first access and reuses it afterwards.
    /// </summary>
    public static License Instance => _instance ?? (_instance = new License());
    #endregion

    /// <summary>
    /// UTF-8 text whose bytes become the AES key; null until InitializeKeys runs.
    /// </summary>
    private string _ek;
    /// <summary>
    /// Hex text parsed into the GCM nonce; null until InitializeKeys runs.
    /// </summary>
    private string _nk;

    #region Encrypted Keys
    private const string E1 = "KEY_PART_1__";
    private const string E2 = "KEY_PART_2__";
    private const string E3 = "KEY_PART_3__";
    private const string E4 = "KEY_PART_4__";
    #endregion

    public bool SetLicenseKey(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            Console.WriteLine("License key not found. Free version will be used.");
            return false;
        }
        // Keys must exist before validation, since ValidateLicenseKey rejects while either is
        // null.
        InitializeKeys();
        if (ValidateLicenseKey(key))
        {
            Console.WriteLine("MTAdmob correctly licensed");
            _isLicensed = true;
        }
        else
        {
            Console.WriteLine("Invalid license key. The free version will be used.");
        }
        return false;
    }
    private bool ValidateLicenseKey(string licenseKey)
    {
        if (_ek == null || _nk == null)
        {
            Console.WriteLine("Impossible to validate the key. Please contact the developer.");
            return false;
        }
        string decryptedText = AESGCMDecrypt(licenseKey, _ek, _nk);
        if (decryptedText == null)
        {
            Console.WriteLine("License key is not valid!");
            return false;
        }
        // Only decryption is inside a try, so fewer than five fields, or a non-numeric first or
        // fifth field, throws from here.
        var raw = decryptedText.Split('|');
        // The fifth field is a tick count; only the exact text "1" in the fourth field means all
        // versions.
        var licenseData = new LicenseData
        {
            LicenseVersion = int.Parse(raw[0]),
            PackageName = raw[1],
            AppVersion = raw[2],
            IsValidForAllVersions = raw[3] == "1",
            PurchaseDate = new DateTime(long.Parse(raw[4]))
        };
        //check the package name
        if (!IsPackageNameValid(licenseData.PackageName))
        {
            Console.WriteLine($"The key is not valid for the current package name. You need a new license key for the current package name ({AppInfo.PackageName}).");
            return false;
        }
        //check the version of the plugin for which the license is valid
        if (!IsVersionValid(licenseData.AppVersion, licenseData.IsValidForAllVersions))
        {
            //the key stays usable for one year from the purchase date
            if (licenseData.PurchaseDate.AddYears(1) > DateTime.Today)
            {
                Console.WriteLine($"The key is not valid for the current plugin version and you need a new license key. However you will be able to use this plugin until {licenseData.PurchaseDate.AddYears(1)}");
                return true;
            }
            else
            {
                Console.WriteLine($"The key is not valid for the current plugin version. You need a new license key.");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Compares only the first dot-separated part, as text: key "2.5.1" passes against plugin "2.0"
    /// but fails against "3.0".
    /// </summary>
    private bool IsVersionValid(string version, bool isValidForAllVersions)
    {
        if (isValidForAllVersions)
        {
            return true;
        }
        if (string.IsNullOrWhiteSpace(version))
        {
            return false;
        }
        var splittedVersionInKey = version.Split('.');
        var splittedPluginVersion = CaltaFen.Version.Split('.');
        //for now we accept any update as long as the main version is the same
        return splittedVersionInKey[0] == splittedPluginVersion[0];
    }

    /// <summary>
    /// An exact, case-insensitive match wins; otherwise only a pattern ending in ".*" can match,
    /// and the app's leading segments must equal the pattern's segments before the star.
    /// </summary>
    private bool IsPackageNameValid(string packageName)
    {
        if (string.IsNullOrWhiteSpace(packageName))
        {
            return false;
        }
        if (packageName.Equals(AppInfo.PackageName, StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }

        var splittedPackageName = packageName.Split('.');
        // "com.example.*" matches "com.example.app" and also "com.example", but not
        // "com.other.app"; a bare "*" has one segment and fails.
        if (splittedPackageName.Length > 1 && splittedPackageName[splittedPackageName.Length - 1].Equals("*"))
        {
            var splittedPackageNameOfThisApp = AppInfo.PackageName.Split('.');
            // Ensures the comparison loop below never indexes past the app's segments.
            if (splittedPackageNameOfThisApp.Length < splittedPackageName.Length - 1)
            {
                return false;
            }
            for (int i = 0; i <= splittedPackageName.Length - 2; i++)
            {
                if (!splittedPackageName[i].Equals(splittedPackageNameOfThisApp[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Expects Base64 of ciphertext followed by a 16-byte tag. Any failure, such as bad Base64,
    /// input under 16 bytes or a tag mismatch, yields null.
    /// </summary>
    private string AESGCMDecrypt(string encryptedText, string eKey, string nKey)
    {
        try
        {
            // AesGcm needs the key's UTF-8 byte count to be 16, 24 or 32.
            using var aesGCM = new AesGcm(Encoding.UTF8.GetBytes(eKey), 16);
            const int tagLength = 16;
            // Each hex pair becomes one byte, so "0A1B" gives {0x0A, 0x1B}; AesGcm needs a 12-byte
            // nonce, so 24 hex characters.
            var nonce = Enumerable.Range(0, nKey.Length / 2)
                                    .Select(x => Convert.ToByte(nKey.Substring(x * 2, 2), 16))
                                    .ToArray();
            var encryptedBytes = Convert.FromBase64String(encryptedText);
            var cipherBytes = new byte[encryptedBytes.Length - tagLength];
            var tag = new byte[tagLength];
            Buffer.BlockCopy(encryptedBytes, 0, cipherBytes, 0, cipherBytes.Length);
            Buffer.BlockCopy(encryptedBytes, cipherBytes.Length, tag, 0, tag.Length);
            var plaintext = new byte[cipherBytes.Length];

            aesGCM.Decrypt(nonce, cipherBytes, tag, plaintext);

            return Encoding.UTF8.GetString(plaintext);
        }
        catch (Exception)
        {
            Console.WriteLine("Invalid Key format. Please check your key or buy a correct one.");
            return null;
        }
    }
    /// <summary>
    /// Even positions of the unscrambled string feed _ek and odd ones _nk, each shifted down by its
    /// pair index modulo 128. At i = 4, 'e' (101) becomes (101 - 2 + 128) % 128 = 99, 'c'.
    /// </summary>
    private void InitializeKeys()
    {
        var k1 = E1 +
                            E2 +
                            E3 +
                            E4;
        k1 = Decode(k1);
        int t = k1.Length;
        int hl = t / 2;
        char[] part1 = new char[hl];
        char[] part2 = new char[hl];
        // Needs an even length, otherwise k1[i + 1] runs past the end.
        for (int i = 0; i < t; i += 2)
        {
            part1[i / 2] = (char)((k1[i] - (i / 2) + 128) % 128);
            part2[i / 2] = (char)((k1[i + 1] - (i / 2) + 128) % 128);
        }
        _ek = new string(part1);
        _nk = new string(part2);
    }

    /// <summary>
    /// Splits into five parts of length / 5, the last taking the remainder; for length 23 the parts
    /// are 4, 4, 4, 4 and 7. Parts one and four pass through unchanged.
    /// </summary>
    private string Decode(string input)
    {
        int lS = input.Length / 5;
        string p1 = input.Substring(0, lS);
        string p2 = Reverse(input.Substring(lS, lS));
        string p3 = SwapPairs(input.Substring(2 * lS, lS));
        string p4 = input.Substring(3 * lS, lS);
        string p5 = Reverse(SwapPairs(input.Substring(4 * lS)));
        return p1 + p2 + p3 + p4 + p5;
    }

    private string Reverse(string input)
    {
        char[] charArray = input.ToCharArray();
        Array.Reverse(charArray);
        return new string(charArray);
    }
    /// <summary>
    /// A trailing odd character stays in place: "abcde" becomes "badce".
    /// </summary>
    private string SwapPairs(string input)
    {
        char[] charArray = input.ToCharArray();
        for (int i = 0; i < charArray.Length - 1; i += 2)
        {
            char temp = charArray[i];
            charArray[i] = charArray[i + 1];
            charArray[i + 1] = temp;
        }
        return new string(charArray);
    }
}
