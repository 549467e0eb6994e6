/*
 * Checks whether this PC can reach the PRINOVIO Connect database and returns a LinkStatus for the
 * sign-in window. It works cheapest step first: is any network up, is a connection string set up,
 * and does a short query answer.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace connect_kiosk.Backend
{
    /// <summary>
    /// Offline means no network at all. NoInternet covers both a missing server setup and a server
    /// that doesn't answer. CheckAsync never returns Unknown.
    /// </summary>
    internal enum ServerLinkState
    {
        Unknown,
        Online,
        Offline,
        NoInternet
    }

    /// <summary>The outcome of one connection check, as the sign-in window shows it.</summary>
    internal class LinkStatus
    {
        public ServerLinkState State { get; set; }
        public string Message { get; set; }
        public int LatencyMs { get; set; }

        public bool CanSignIn
        {
            get { return State == ServerLinkState.Online; }
        }
    }

    /// <summary>Checks that this PC can reach the PRINOVIO Connect server.</summary>
    internal static class Connectivity
    {
        // Short enough that the check is over before the next one is due.
        private const int TimeoutSeconds = 5;

        public static async Task<LinkStatus> CheckAsync(CancellationToken token)
        {
            // A check that is already cancelled throws straight away.
            token.ThrowIfCancellationRequested();

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return new LinkStatus
                {
                    State = ServerLinkState.Offline,
                    Message = "This PC isn't connected to a network. Check the cable or wi-fi; Vantage connects by itself once it is back."
                };
            }

            string connectionString = SecureConfig.ReadConnectionString();
            if (connectionString == null)
            {
                return new LinkStatus
                {
                    State = ServerLinkState.NoInternet,
                    Message = SecureConfig.NotSetUpMessage
                };
            }

            // Started before the connection opens, so the latency counts opening the connection as
            // well as the query.
            var watch = Stopwatch.StartNew();
            try
            {
                // Both timeouts replace whatever the stored string says, so opening the connection
                // and running the query each give up after TimeoutSeconds.
                var builder = new NpgsqlConnectionStringBuilder(connectionString)
                {
                    Timeout = TimeoutSeconds,
                    CommandTimeout = TimeoutSeconds
                };
                using (var connection = new NpgsqlConnection(builder.ConnectionString))
                {
                    await connection.OpenAsync(token);
                    using (var command = new NpgsqlCommand("SELECT 1", connection))
                        await command.ExecuteScalarAsync(token);
                }

                return new LinkStatus
                {
                    State = ServerLinkState.Online,
                    Message = "Connected to PRINOVIO Connect",
                    LatencyMs = (int)watch.ElapsedMilliseconds
                };
            }
            catch (Exception) when (!token.IsCancellationRequested)
            {
                // Cancellation passes through the filter. Any other failure, including a malformed
                // connection string, is reported as an unreachable server and is not logged.
                return new LinkStatus
                {
                    State = ServerLinkState.NoInternet,
                    Message = "The PRINOVIO Connect server can't be reached right now. Vantage keeps trying every few seconds."
                };
            }
        }
    }
}
