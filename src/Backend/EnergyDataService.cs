/*
 * Loads one day of grid and solar readings for an account and works out the figures the energy
 * graph shows. GetTodayAsync queries the window of today's local day. It turns each row into an
 * EnergyPoint, keeping missing values as null, and hands the time-ordered list to the EnergyDay
 * constructor. The constructor computes every total, share, peak and latest value once, and the
 * properties stay read-only afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace connect_kiosk.Backend
{
    /// <summary>One reading; either value may be missing.</summary>
    internal class EnergyPoint
    {
        public DateTime Time { get; set; }

        /// <summary>kW drawn from the grid; negative while exporting.</summary>
        public double? GridKw { get; set; }
        public double? SolarKw { get; set; }
    }

    /// <summary>A site's readings for one day, and the totals the energy graph shows.</summary>
    internal class EnergyDay
    {
        public DateTime Date { get; private set; }
        public string SiteLocation { get; private set; }
        public List<EnergyPoint> Points { get; private set; }

        public bool HasData { get { return Points.Count > 0; } }
        public double SolarKwh { get; private set; }
        public double GridImportKwh { get; private set; }
        public double GridExportKwh { get; private set; }

        /// <summary>The share of what the site used that came from its own solar.</summary>
        public double SolarSharePercent { get; private set; }
        public double PeakSolarKw { get; private set; }
        public double PeakGridKw { get; private set; }
        public double LatestSolarKw { get; private set; }
        public double LatestGridKw { get; private set; }

        public EnergyDay(DateTime date, string siteLocation, List<EnergyPoint> points)
        {
            Date = date;
            SiteLocation = siteLocation;
            Points = points;

            // Only points that have a value count toward the peaks and the latest values.
            List<EnergyPoint> solar = points.Where(p => p.SolarKw.HasValue).ToList();
            List<EnergyPoint> grid = points.Where(p => p.GridKw.HasValue).ToList();

            // Energy is the area under the kW readings, taken only between neighbouring readings
            // that both have a value, so a gap in the data stays a gap in the totals too.
            for (int i = 1; i < points.Count; i++)
            {
                EnergyPoint a = points[i - 1], b = points[i];
                // Points must be in time order, as the query's ORDER BY returns them. Example:
                // solar at 2 kW at 10:00 and 4 kW at 10:30 gives (2 + 4) / 2 × 0.5 h = 1.5 kWh.
                double hours = (b.Time - a.Time).TotalHours;
                if (a.SolarKw.HasValue && b.SolarKw.HasValue)
                    SolarKwh += Math.Max(0, (a.SolarKw.Value + b.SolarKw.Value) / 2 * hours);
                if (a.GridKw.HasValue && b.GridKw.HasValue)
                    AddGrid(a.GridKw.Value, b.GridKw.Value, hours);
            }

            // What the site used is what it imported plus what solar made, less what it sent back.
            // Example: solar 10, import 5 and export 2 kWh give 13 kWh used and a share of (10 −
            // 2) / 13 ≈ 61.5 %. The share is held between 0 and 100, and is 0 when nothing was
            // used.
            double used = GridImportKwh + SolarKwh - GridExportKwh;
            SolarSharePercent = used > 0 ? Math.Max(0, Math.Min(100, (SolarKwh - GridExportKwh) / used * 100)) : 0;

            PeakSolarKw = solar.Count > 0 ? solar.Max(p => p.SolarKw.Value) : 0;
            // Clamped at 0, so a day that only exported shows no grid peak.
            PeakGridKw = grid.Count > 0 ? Math.Max(0, grid.Max(p => p.GridKw.Value)) : 0;
            // Taken from the last reading that has a value, which need not be the last reading of
            // the day.
            LatestSolarKw = solar.Count > 0 ? solar[solar.Count - 1].SolarKw.Value : 0;
            LatestGridKw = grid.Count > 0 ? grid[grid.Count - 1].GridKw.Value : 0;
        }

        // A stretch that crosses zero is split where it crosses, so import and export each get
        // only their own part of it.
        private void AddGrid(double from, double to, double hours)
        {
            // A stretch with both ends at zero lands here and adds nothing.
            if (from >= 0 && to >= 0)
            {
                GridImportKwh += (from + to) / 2 * hours;
            }
            else if (from <= 0 && to <= 0)
            {
                // Both readings are zero or below, so their average is too, and subtracting it
                // adds a positive amount to the export.
                GridExportKwh -= (from + to) / 2 * hours;
            }
            else
            {
                // Reached only when the two ends have opposite signs, so from − to is never zero.
                // Example: 3 kW falling to −1 kW over 1 h crosses zero after 3 / 4 = 0.75 h. The
                // first part is 3 / 2 × 0.75 = 1.125 kWh of import. The second part is −1 / 2 ×
                // 0.25 = −0.125, counted as 0.125 kWh of export.
                double crossing = from / (from - to) * hours;
                double first = from / 2 * crossing, second = to / 2 * (hours - crossing);
                GridImportKwh += Math.Max(first, 0) + Math.Max(second, 0);
                GridExportKwh -= Math.Min(first, 0) + Math.Min(second, 0);
            }
        }
    }

    /// <summary>Reads today's readings for an account from the PRINOVIO Connect database.</summary>
    internal static class EnergyDataService
    {
        private const string TodayQuery =
            "SELECT read_at, grid_kw, solar_kw FROM energy_readings " +
            "WHERE username = @username AND read_at >= @from AND read_at < @to ORDER BY read_at";

        public static async Task<EnergyDay> GetTodayAsync(string username, string siteLocation)
        {
            string connectionString = SecureConfig.ReadConnectionString();
            // Unlike the sign-in and the connection check, a missing setup throws here instead of
            // returning a status.
            if (connectionString == null)
                throw new InvalidOperationException(SecureConfig.NotSetUpMessage);

            // Today is the local calendar day. Its midnight and the next midnight are converted to
            // UTC for the timestamptz comparison, giving a window that includes the first midnight
            // and excludes the second.
            DateTime today = DateTime.Today;
            var points = new List<EnergyPoint>();

            using (var connection = new NpgsqlConnection(connectionString))
            {
                await connection.OpenAsync();
                using (var command = new NpgsqlCommand(TodayQuery, connection))
                {
                    command.Parameters.AddWithValue("username", username);
                    command.Parameters.AddWithValue("from", NpgsqlDbType.TimestampTz, today.ToUniversalTime());
                    command.Parameters.AddWithValue("to", NpgsqlDbType.TimestampTz, today.AddDays(1).ToUniversalTime());

                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            // Each time is converted to local time to match the local day the
                            // window was built from. A null column stays a missing value, not a
                            // zero.
                            points.Add(new EnergyPoint
                            {
                                Time = reader.GetDateTime(0).ToLocalTime(),
                                GridKw = reader.IsDBNull(1) ? (double?)null : reader.GetDouble(1),
                                SolarKw = reader.IsDBNull(2) ? (double?)null : reader.GetDouble(2)
                            });
                        }
                    }
                }
            }

            return new EnergyDay(today, siteLocation, points);
        }
    }
}
