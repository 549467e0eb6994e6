/*
 * Checks a kiosk sign-in against the PRINOVIO Connect database and reports the outcome as an
 * AuthResult. ValidateInput is the local check for empty fields. SignInAsync reads the connection
 * string from SecureConfig, runs one parameterised query, and turns a matching row, no row, or a
 * failure into a result. A result separates three cases: success, a refusal by the server
 * (CredentialsRejected), and a server that is not set up or not reached, where both flags stay
 * false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace connect_kiosk.Backend
{
    /// <summary>The server's answer to a sign-in.</summary>
    internal class AuthResult
    {
        /// <summary>
        /// False both for a refusal and for a server that is unconfigured or unreachable;
        /// CredentialsRejected tells those two apart.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>The server answered and refused; trying again won't change that.</summary>
        public bool CredentialsRejected { get; set; }

        public string Message { get; set; }

        /// <summary>Which server answered, for the log.</summary>
        public string Source { get; set; }

        /// <summary>The username as the server spells it.</summary>
        public string Username { get; set; }
        public string SiteLocation { get; set; }
        public string DashboardPath { get; set; }
    }

    /// <summary>
    /// Signs a kiosk account in against the PRINOVIO Connect database. The password is checked
    /// by the server, with crypt(), so its hash never leaves it.
    /// </summary>
    internal static class AuthService
    {
        /// <summary>
        /// SignInAsync reads the columns by position, so their order matters: username,
        /// site_location, dashboard_path and kiosk_enabled are indexes 0 to 3. crypt, given the
        /// stored hash as its salt, hashes the typed password the same way, so a row comes back
        /// only when the password matches. The username match ignores case.
        /// </summary>
        private const string SignInQuery =
            "SELECT username, site_location, dashboard_path, kiosk_enabled FROM kiosk_accounts " +
            "WHERE lower(username) = lower(@username) AND password_hash = crypt(@password, password_hash)";

        /// <summary>
        /// Returns the message to show, or null when both fields are filled. A username of only
        /// spaces is refused, while the password is only checked for being empty.
        /// </summary>
        public static string ValidateInput(string username, string password)
        {
            if (string.IsNullOrWhiteSpace(username))
                return "Enter your username.";
            if (string.IsNullOrEmpty(password))
                return "Enter your password.";
            return null;
        }

        public static async Task<AuthResult> SignInAsync(string username, string password, CancellationToken token)
        {
            string connectionString = SecureConfig.ReadConnectionString();
            if (connectionString == null)
            {
                return new AuthResult
                {
                    Source = "configuration",
                    Message = SecureConfig.NotSetUpMessage
                };
            }

            // Set before the try so the catch can name the server. The host is added inside the
            // try, so a malformed connection string is caught there too.
            string source = "PRINOVIO Connect";
            try
            {
                source += " (" + new NpgsqlConnectionStringBuilder(connectionString).Host + ")";
                using (var connection = new NpgsqlConnection(connectionString))
                {
                    await connection.OpenAsync(token);
                    using (var command = new NpgsqlCommand(SignInQuery, connection))
                    {
                        command.Parameters.AddWithValue("username", username);
                        command.Parameters.AddWithValue("password", password);
                        using (var reader = await command.ExecuteReaderAsync(token))
                        {
                            // No row means the username or the password is wrong.
                            if (!await reader.ReadAsync(token))
                            {
                                return Refused(source,
                                    "That username and password don't match a PRINOVIO Connect account. Check them and try again.");
                            }

                            // The account exists and the password matched, but the account may
                            // still not be allowed to run a kiosk.
                            if (!reader.GetBoolean(3))
                            {
                                return Refused(source,
                                    "This account isn't licensed to run a kiosk screen. Ask PRINOVIO to enable it for this site.");
                            }

                            return new AuthResult
                            {
                                Success = true,
                                Source = source,
                                Message = "Signed in",
                                Username = reader.GetString(0),
                                SiteLocation = reader.IsDBNull(1) ? null : reader.GetString(1),
                                DashboardPath = reader.GetString(2)
                            };
                        }
                    }
                }
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                // The filter lets cancellation reach the caller instead of being reported as a
                // network failure. Every other error lands here and is logged, including a bad
                // connection string.
                Log.Write("Sign-in could not reach " + source, ex);
                return new AuthResult
                {
                    Source = source,
                    Message = "Couldn't reach the PRINOVIO Connect server. Check the network and try again."
                };
            }
        }

        private static AuthResult Refused(string source, string message)
        {
            return new AuthResult { CredentialsRejected = true, Source = source, Message = message };
        }
    }
}
