using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace connect_kiosk.Backend
{
    /// <summary>
    /// The PRINOVIO Connect database's connection string: protected in App.config, or held in
    /// this machine's own vault, which takes precedence.
    /// </summary>
    internal static class SecureConfig
    {
        private const string SettingKey = "Vantage.Db";

        /// <summary>What the screen and the log say when ReadConnectionString finds nothing.</summary>
        public const string NotSetUpMessage = "This PC has no PRINOVIO Connect server set up yet. Ask your PRINOVIO contact to set it up.";

        // Ties protected values to Vantage, so no other program's data can be mistaken for them.
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("PRINOVIO Connect Vantage");

        private static string VaultPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "PRINOVIO", "Vantage", "vault.bin");
            }
        }

        /// <summary>
        /// The value for App.config. App.config travels from PC to PC, so this can't use a
        /// machine's own key: it keeps the string out of plain sight, and the vault is the
        /// place for a credential that must stay on one machine.
        /// </summary>
        public static string Protect(string connectionString)
        {
            using (var aes = CreateCipher())
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(connectionString);
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] packed = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, packed, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, packed, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(packed);
                }
            }
        }

        public static void WriteVault(string connectionString)
        {
            byte[] stored = ProtectedData.Protect(Encoding.UTF8.GetBytes(connectionString), Entropy,
                DataProtectionScope.LocalMachine);
            Directory.CreateDirectory(Path.GetDirectoryName(VaultPath));
            File.WriteAllBytes(VaultPath, stored);
        }

        public static void ClearVault()
        {
            if (File.Exists(VaultPath))
                File.Delete(VaultPath);
        }

        /// <summary>The vault first, else App.config's protected value, else null.</summary>
        public static string ReadConnectionString()
        {
            try
            {
                if (File.Exists(VaultPath))
                {
                    byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(VaultPath), Entropy,
                        DataProtectionScope.LocalMachine);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception ex)
            {
                Log.Write("The machine credential store could not be read", ex);
            }

            string configured = ConfigurationManager.AppSettings[SettingKey];
            if (string.IsNullOrWhiteSpace(configured))
                return null;

            try
            {
                byte[] packed = Convert.FromBase64String(configured.Trim());
                using (var aes = CreateCipher())
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Buffer.BlockCopy(packed, 0, iv, 0, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(packed, iv.Length, packed.Length - iv.Length));
                }
            }
            catch (Exception ex)
            {
                Log.Write("App.config's " + SettingKey + " is not a value that --protect made", ex);
                return null;
            }
        }

        private static Aes CreateCipher()
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Entropy);
            return aes;
        }
    }
}
