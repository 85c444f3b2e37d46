/*
 * Checks a license key string for the plugin and records a process-wide licensed flag.
 * SetLicenseKey first rebuilds an AES key and a hex GCM nonce from four constant fragments. It
 * then base64-decodes the key, decrypts and authenticates it with AES-GCM, and splits the
 * plaintext on '|' into fields. The package name must match the running app, either exactly or by
 * a trailing ".*" prefix, and the major version must match unless the all-versions flag is set.
 * DeriveKeys must run before ValidateLicenseKey, because it fills the fields that validation
 * reads.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Maui.ApplicationModel;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Plugin.CaltaFen;

internal sealed class License
{
    /// <summary>
    /// Shared by all instances and only ever set to true, so after one success a later failing
    /// SetLicenseKey call still returns true.
    /// </summary>
    private static          bool     _isLicensed;
    private static          License  _instance;
    
    /// <summary>
    /// Filled by DeriveKeys; its UTF-8 bytes become the AES key, so AES requires them to be 16, 24
    /// or 32 bytes long.
    /// </summary>
    private        string   _eK; // Encryption key
    /// <summary>
    /// Every two hex characters become one nonce byte, so "0a1b" gives the bytes 0x0A, 0x1B.
    /// </summary>
    private        string   _nK; // GCM nonce (hex)

    /// <summary>
    /// Joined in order E1 to E4 and then unscrambled by DeriveKeys.
    /// </summary>
    private const string E1 = "PLACEHOLDER1";
    private const string E2 = "PLACEHOLDER2";
    private const string E3 = "PLACEHOLDER3";
    private const string E4 = "PLACEHOLDER4";
    
    // Proprietà statiche per accedere alono stato
    public static bool IsLicensed
    {
        get { return _isLicensed; }
    }

    public static License Instance
    {
        // Created on first access and reused afterwards.
        get { return _instance ?? (_instance = new License()); }
    }

    // Metodo per impostare la license key
    public bool SetLicenseKey(string key)
    {
        // A null or empty key returns before key derivation and leaves the flag unchanged.
        if (string.IsNullOrEmpty(key))
        {
            Console.WriteLine("License key not found. Free version will be used.");
            return false;
        }

        // Must come before validation, which reads _eK and _nK.
        DeriveKeys();

        if (ValidateLicenseKey(key))
        {
            Console.WriteLine("MTAdmob correctly licensed");
            _isLicensed = true;
        }
        else
        {
            Console.WriteLine("Invalid license key. The free version will be used.");
        }

        return _isLicensed;
    }

    // Convalida
    private bool ValidateLicenseKey(string licenseKey)
    {
        if (_eK == null || _nK == null)
        {
            Console.WriteLine("Impossible to validate the key. Please contact the developer.");
            return false;
        }

        // Null covers bad base64, input that is too short and a failed tag check, since each
        // failure path in AESGCMDecrypt returns null.
        string jsonLicense = AESGCMDecrypt(licenseKey, _eK, _nK);

        if (jsonLicense == null)
        {
            Console.WriteLine("License key is not valid!");
            return false;
        }

        // Expected form is "licenseVersion|package|appVersion|flag|ticks"; only "1" in the flag
        // field means all versions, the last field is read as DateTime ticks, and fields past
        // index 4 are ignored.
        string[] splittedLicense = jsonLicense.Split('|');

        LicenseData licenseData = new()
        {
            LicenseVersion = Int32.Parse(splittedLicense[0]),
            PackageName = splittedLicense[1],
            AppVersion = splittedLicense[2],
            IsValidForAllVersions = splittedLicense[3] == "1",
            PurchaseDate = new DateTime(Int64.Parse(splittedLicense[4]))
        };
        
        // The package is checked first, so a key for another app reports the package message even
        // when the version also differs.
        if (!IsPackageNameValid(licenseData.PackageName))
        {
            Console.WriteLine($"The key is not valid for the current package name. You need a new license key for the current package name ({AppInfo.PackageName}).");
            return false;
        }

        if (!IsVersionValid(licenseData.AppVersion, licenseData.IsValidForAllVersions))
        {
            Console.WriteLine(
                $"The key was issued for version {licenseData.AppVersion} of the plugin and is not valid for version {CaltaFen.Version.Split('+')[0]}. You need a new license key for this major version, or keep using version {licenseData.AppVersion.Split('.')[0]}.x.");
            return false;
        }

        return true;
    }

    private bool IsVersionValid(string version, bool isValidForAllVersions)
    {
        if(isValidForAllVersions) return true;
        
        if(String.IsNullOrWhiteSpace(version)) return false;
        
        // Only the first dot-separated segment is compared, as text: "2.5" against "2.1.0" passes,
        // while "2" against "02" fails.
        var licenseVersions = version.Split('.');
        var appVersions = CaltaFen.Version.Split('.');

        return licenseVersions[0] == appVersions[0];
    }
    
    private bool IsPackageNameValid(string packageName)
    {
        if(string.IsNullOrWhiteSpace(packageName)) return false;
        
        if(packageName.Equals(AppInfo.PackageName, StringComparison.OrdinalIgnoreCase)) return true;
        
        var keySplit = packageName.Split('.');
        // For "com.example.*" the app name needs at least two segments whose first two equal "com"
        // and "example" ignoring case, so "com.example.app" passes and "com.other.app" fails. A
        // lone "*" has one segment and falls through to false.
        if(keySplit.Length > 1 && keySplit.Last().Equals("*"))
        {
            var appKeySplit = AppInfo.PackageName.Split('.');
            if(appKeySplit.Length < keySplit.Length - 1) return false;
            for(int i = 0; i <= keySplit.Length - 2; i++)
            {
                if(!keySplit[i].Equals(appKeySplit[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
        
        return false;
    }
    
    // DECRITTA la licenza con eKey e nKey
    private string AESGCMDecrypt(string encryptedText, string eKey, string nKey)
    {
        try
        {
            AeadParameters aeadParams = GetAeadParameters(eKey, nKey);
            // The outer catch also handles input shorter than 16 bytes, because the negative array
            // size throws, and a malformed nonce hex from GetAeadParameters.
            var encryptedData = Convert.FromBase64String(encryptedText);

            // C'è una parte del messaggio troncato, perchè include la ciphertext + una tag (16 bytes) di autenticazione
            // Questa verifica che il messaggio sia ancora integro e autentico. 
            // La tag può essere trovata a fine messaggio. Si deve rimuovere per estrarre la ciphertext.
            // Per questo, bisogna estrarre le due parti separatamente.
            byte[] cipherText = new byte[encryptedData.Length - 16];
            // The last 16 bytes are the tag: a 40-byte input gives 24 bytes of ciphertext and 16
            // of tag.
            byte[] tag = new byte[16];
            Buffer.BlockCopy(encryptedData, 0, cipherText, 0, cipherText.Length);
            Buffer.BlockCopy(encryptedData, cipherText.Length, tag, 0, tag.Length);

            byte[] decryptedData = new byte[cipherText.Length];

            try
            {
                GcmBlockCipher aesGcm = new GcmBlockCipher(new AesEngine());
                aesGcm.Init(false, aeadParams); // false -> for decrypting, true -> for encrypting

                // The parts are rejoined because GCM decryption expects the tag at the end of its
                // input; the split only sizes decryptedData to the plaintext length.
                var encryptedDataWithTag = cipherText.Concat(tag).ToArray();
                // ProcessBytes holds back the final 16 bytes as the tag. DoFinal then writes the
                // remaining plaintext at offset decrypted and throws on a tag mismatch, which the
                // inner catch turns into null.
                var decrypted = aesGcm.ProcessBytes(encryptedDataWithTag, 0, encryptedDataWithTag.Length, decryptedData, 0);

                // Per convalidare l'autenticità della query, va eseguito il doFinal che valida la tag.
                aesGcm.DoFinal(decryptedData, decrypted);
            }
            catch (Exception)
            {
                Console.WriteLine("Invalid Key format. Please check your key or buy a correct one.");
                return null;
            }

            return Encoding.UTF8.GetString(decryptedData);
        }
        catch (Exception)
        {
            Console.WriteLine("Invalid key.");
            return null;
        }
    }

    private AeadParameters GetAeadParameters(string eKey, string nKey)
    {
        // Trasforma la chiave di criptazione in Key Parameter
        var keyParameter = ParameterUtilities.CreateKeyParameter("AES", Encoding.UTF8.GetBytes(eKey));
        // Trasforma il nonce esadecimale in array di bytes
        var iv = Enumerable.Range(0, nKey.Length / 2)
            .Select(x => Convert.ToByte(nKey.Substring(x * 2, 2), 16))
            .ToArray();
        // 128 è la dimensione della tag di autenticazione. 128 bit.
        return new AeadParameters(keyParameter, 128, iv);
    }

    private void DeriveKeys()
    {
        // Recupera le chiavi e le combina.
        string combinedKey = E1 + E2 + E3 + E4;
        
        // Riordina le chiavi
        combinedKey = Unscramble(combinedKey);

        // Separa la key1 e la key2 mischiate
        int totalLength = combinedKey.Length;
        // Even indexes feed key1 and odd ones key2, so the combined length must be even.
        int keyLength = totalLength / 2;
        
        char[] key1Chars = new char[keyLength];
        char[] key2Chars = new char[keyLength];

        // Splitta le chiavi
        for (int c = 0; c < totalLength; c += 2)
        {
            // Each pair is shifted down by its pair number modulo 128. At c=4, pair 2, 'e' (101)
            // gives (101-2+128)%128 = 99, 'c'; adding 128 keeps the result non-negative.
            key1Chars[c / 2] = (char)((combinedKey[c] - c / 2 + 128) % 128);
            key2Chars[c / 2] = (char)((combinedKey[c + 1] - c / 2 + 128) % 128);
        }

        // Finalizza la chiave di criptazione e quella di iniziazione
        _eK = new string(key1Chars);
        _nK = new string(key2Chars);
    }
    
    private string Unscramble(string input)
    {
        // The first four chunks are length/5 long and the fifth takes the remainder, so 23
        // characters give chunks of 4 and a fifth of 7. Parts 1 and 4 are kept as they are.
        int chunkSize = input.Length / 5;
        string part1 = input.Substring(0, chunkSize);
        string part2 = ReverseString(input.Substring(chunkSize, chunkSize));
        string part3 = SwapPairs(input.Substring(2 * chunkSize, chunkSize));
        string part4 = input.Substring(3 * chunkSize, chunkSize);
        string part5 = ReverseString(SwapPairs(input.Substring(4 * chunkSize)));
        
        return part1 + part2 + part3 + part4 + part5;
    }

    private string ReverseString(string input)
    {
        char[] charArray = input.ToCharArray();
        Array.Reverse(charArray);
        return new string(charArray);
    }

    private string SwapPairs(string input)
    {
        char[] charArray = input.ToCharArray();
        
        // With an odd length the last character stays in place: "abcde" becomes "badce".
        for (int i = 0; i < charArray.Length - 1; i += 2)
        {
            char temp = charArray[i];
            charArray[i] = charArray[i + 1];
            charArray[i + 1] = temp;
        }

        return new string(charArray);
    }
}
