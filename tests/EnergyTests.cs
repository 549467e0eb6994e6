/*
 * Seeds energy_readings with one account's readings for today, one from yesterday and one from
 * another account. It then checks the day summary the service computes and the JSON the graph page
 * embeds, including how missing meter or inverter values appear.
 */
using System;
using System.Threading.Tasks;
using connect_kiosk.Backend;
using connect_kiosk.Branding;
using Xunit;

namespace connect_kiosk.Tests
{
    public class EnergyTests : KioskTest
    {
        /// <summary>
        /// Hours count from local midnight, so -1 lands yesterday; the local time is written as UTC
        /// with a +00 offset. The kW values are raw SQL text so NULL can pass through.
        /// </summary>
        private static string Reading(string username, double hours, string gridKw, string solarKw)
        {
            string at = DateTime.Today.AddHours(hours).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + "+00";
            return "('" + username + "', '" + at + "', " + gridKw + ", " + solarKw + ")";
        }

        [Fact]
        public async Task TodaysGraphTotalsTheAccountsReadingsAndKeepsTheGaps()
        {
            Sql("DELETE FROM energy_readings; INSERT INTO energy_readings VALUES " + string.Join(", ",
                Reading("Test.Kiosk", -1, "100", "100"),          // yesterday
                Reading("Test.Kiosk", 10, "10", "0"),
                Reading("Test.Kiosk", 11, "-10", "20"),           // exporting
                Reading("Test.Kiosk", 12, "NULL", "20"),          // the meter missed one
                Reading("Test.Kiosk", 13, "20", "NULL"),          // and so did the inverter
                Reading("Test.Kiosk", 14, "20", "10"),
                Reading("Test.Unlicensed", 10.5, "999", "999")));

            EnergyDay day = await EnergyDataService.GetTodayAsync("Test.Kiosk", "Test Site");

            Assert.Equal(DateTime.Today, day.Date);
            // Only the five readings from 10:00 to 14:00 count; yesterday's row and the other
            // account's row are left out.
            Assert.Equal(5, day.Points.Count);
            Assert.Null(day.Points[2].GridKw);
            // 30 matches the 10:00–11:00 (10 kWh) and 11:00–12:00 (20 kWh) trapezoids; hours
            // touching a NULL solar value add nothing.
            Assert.Equal(30, day.SolarKwh, 6);
            Assert.Equal(22.5, day.GridImportKwh, 6);   // 10 kW falling to nothing by 10:30, then 20 kW for an hour
            Assert.Equal(2.5, day.GridExportKwh, 6);
            // The expected 55 equals (30 − 2.5) / (30 + 22.5 − 2.5) as a percentage.
            Assert.Equal(55, day.SolarSharePercent, 6);
            Assert.Equal(20, day.PeakSolarKw);
            Assert.Equal(20, day.PeakGridKw);
            Assert.Equal(10, day.LatestSolarKw);
            Assert.Equal(20, day.LatestGridKw);

            string page = GraphPage.Build(day, "Test.Kiosk");
            Assert.Contains("\"site\":\"Test Site\"", page);
            Assert.Contains("\"solarKwh\":30,\"gridImportKwh\":22.5,\"gridExportKwh\":2.5,\"solarShare\":55", page);
            // 720 minutes after midnight is the 12:00 point, whose missing grid value stays null
            // rather than zero.
            Assert.Contains("{\"m\":720,\"g\":null,\"s\":20}", page);

            EnergyDay empty = await EnergyDataService.GetTodayAsync("Nobody", null);
            Assert.False(empty.HasData);
            Assert.Equal(0, empty.SolarSharePercent);
            // With no site name given, the page shows the username instead.
            Assert.Contains("\"site\":\"Nobody\"", GraphPage.Build(empty, "Nobody"));
        }
    }
}
