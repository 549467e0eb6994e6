using System;
using System.Security.Cryptography;

namespace connect_kiosk.Backend
{
    /// <summary>
    /// A salted verifier of the signed-in password, so the kiosk can check it at the exit
    /// without holding the password itself for that.
    /// </summary>
    internal static class PasswordSecurity
    {
        private const int Iterations = 20000;
        private const int SaltBytes = 16;
        private const int HashBytes = 32;

        public static string Hash(string password)
        {
            byte[] salt = new byte[SaltBytes];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);

            return Iterations + "$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(Derive(password, salt, Iterations));
        }

        public static bool Matches(string password, string verifier)
        {
            if (password == null || string.IsNullOrEmpty(verifier))
                return false;

            string[] parts = verifier.Split('$');
            int iterations;
            if (parts.Length != 3 || !int.TryParse(parts[0], out iterations) || iterations <= 0)
                return false;

            try
            {
                byte[] expected = Convert.FromBase64String(parts[2]);
                byte[] actual = Derive(password, Convert.FromBase64String(parts[1]), iterations);

                // Every byte is compared, so the time taken says nothing about how close a guess was.
                int difference = expected.Length ^ actual.Length;
                for (int i = 0; i < Math.Min(expected.Length, actual.Length); i++)
                    difference |= expected[i] ^ actual[i];
                return difference == 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static byte[] Derive(string password, byte[] salt, int iterations)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
                return kdf.GetBytes(HashBytes);
        }
    }
}
