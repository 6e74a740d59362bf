/*
 * Drives the canal master page over HTTP through Browser, then checks the SQLite database the site
 * writes to, whose path comes from the DATABASE environment variable. The usual path is: sign in,
 * post Show for a ULB and optionally a canal, then post Save with some fields changed. Assertions
 * then read the returned HTML, the form Fields would send, and rows in cdc_canals_mas and
 * dataupdate_canals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

namespace drainscanals.Tests
{
    /// <summary>
    /// xUnit runs the tests of one class one at a time, and all of them share one database, so a
    /// save in one test stays visible to the others; each check keys on a canal or marker value
    /// that no other test changes.
    /// </summary>
    public class PageTests
    {
        static List<string[]> Query(string sql)
        {
            // A new connection per call, so each query sees whatever the site has committed by
            // then.
            using (var db = new SqliteConnection("Data Source=" + Environment.GetEnvironmentVariable("DATABASE")))
            {
                db.Open();
                var command = db.CreateCommand();
                command.CommandText = sql;
                var rows = new List<string[]>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))).ToArray());
                return rows;
            }
        }

        static Browser ShowData(string ulb, string canal)
        {
            // Signing in at level UD lists every ULB, so any ULB can be picked; the first Show
            // loads that ULB's canals.
            var page = Browser.SignIn("UD", "Northpur").Post("btnShow", ("ddlULB", ulb));
            // With no canal given, the page stays on whichever canal the first Show filled in;
            // otherwise a second Show selects that canal.
            return canal == null ? page : page.Post("btnShow", ("ddlULB", ulb), ("ddlname_canal", canal));
        }

        [Fact]
        public void WithoutSessionRedirectsToLogin()
        {
            // A fresh Browser carries no session cookie, and the redirect is followed, so Address
            // is the login page.
            var page = new Browser().Get(Browser.Site);
            Assert.EndsWith("/login.aspx", page.Address.AbsolutePath);
        }

        [Theory]
        [InlineData("UD", "Southbank", "All,Eastgate,Northpur,Riverside,Southbank,Westmere")]
        [InlineData("SUA", "Northpur", "All,Eastgate,Northpur,Riverside")]
        [InlineData("KMDA", "Westmere", "All,Southbank,Westmere")]
        [InlineData("ULB", "Eastgate", "Eastgate")]
        public void SignedInShowsUserAndUlbListByLevel(string level, string ulb, string expected)
        {
            var page = Browser.SignIn(level, ulb);
            Assert.EndsWith("/dataentryeditcanalmaster.aspx", page.Address.AbsolutePath);
            Assert.Contains("<span id=\"lblUser\">asha</span>", page.Html);
            // Option texts are joined in page order, so both the set of ULBs and their order are
            // checked.
            Assert.Equal(expected, string.Join(",", page.Options("ddlULB")));
        }

        [Fact]
        public void ShowDataListsCanalsOfUlbAndFillsFormFromChosenCanal()
        {
            var first = ShowData("Northpur", null);
            Assert.Equal(new[] { "Lake Canal", "Mill Canal" }, first.Options("ddlname_canal"));
            // Before any canal is picked, the form is filled from the first listed canal.
            Assert.Equal("Lake Road", first.Fields()["txtfrom_location"]);

            var form = ShowData("Northpur", "Mill Canal").Fields();
            Assert.Equal("Mill Canal", form["ddlname_canal"]);
            Assert.Equal("Mill Gate", form["txtfrom_location"]);
            Assert.Equal("850.5", form["txtlength"]);
            Assert.Equal("01/09/2026", form["txtlast_cleaning_date"]);
            Assert.Equal("Silted near the mill", form["txtremarks"]);
            Assert.Equal("Kutcha", form["ddltype"]);
            Assert.Equal("KMDA", form["ddlmaintd_by"]);
            Assert.Equal("Quarterly", form["ddlcleaning_freq"]);
            // Only ticked ward boxes appear in Fields, as chkwards$ entries whose values are the
            // ward numbers, in page order.
            Assert.Equal(new[] { "2", "3" }, form.Where(f => f.Key.StartsWith("chkwards$")).Select(f => f.Value));
        }

        [Fact]
        public void SaveUpdatesRowAndAuditsFirstChangedField()
        {
            var page = ShowData("Southbank", null);
            Assert.Equal("Ferry Ghat", page.Fields()["txtfrom_location"]);
            // Post loads its response into the same Browser, so page.Html below is the reply to
            // Save; ticking chkwards$1 with value 2 adds ward 2.
            page.Post("btnSave", ("txtto_location", "New Pumping Station"), ("txtremarks", "Desilted"), ("ddltype", "Kutcha"), ("chkwards$1", "2"));

            Assert.Contains("alert('Data saved successfully.')", page.Html);
            // Ward 1 was already ticked and ward 2 is added, so wardsCovered reads "1,2".
            Assert.Equal(new[] { "New Pumping Station", "Kutcha", "1,2", "Desilted" },
                Query("select to_location, type, wardsCovered, remarks from cdc_canals_mas where canal_name='South Outfall Canal'").Single());
            var audit = Query("select ulb, txtfield, currentvalue, newlyupdatevalue, userid, mach_ip from dataupdate_canals where canal_name='South Outfall Canal'");
            // Four fields changed but there is exactly one audit row, for to_location; the machine
            // address is loopback because the test calls the site on the same host.
            Assert.Equal(new[] { "Southbank", "to_location", "Pumping Station", "New Pumping Station", "asha", "127.0.0.1" }, audit.Single());
        }

        [Theory]
        [InlineData("UD", "Westmere", "All")]
        [InlineData("SUA", "Northpur", "All")]
        [InlineData("SUA", "Eastgate", "Northpur")]
        public void SaveFindsCanalInItsOwnUlbAndKeepsItShown(string level, string ulb, string chosen)
        {
            // The second Show sends no ddlULB change, so the ULB chosen by the first Show is
            // carried over from the form.
            var page = Browser.SignIn(level, ulb).Post("btnShow", ("ddlULB", chosen)).Post("btnShow", ("ddlname_canal", "Mill Canal"));
            Assert.Equal("Mill Gate", page.Fields()["txtfrom_location"]);
            page.Post("btnSave", ("txtpoints_frqntly_blocked", level + ulb));

            Assert.Contains("alert('Data saved successfully.')", page.Html);
            Assert.Equal("Mill Canal", page.Fields()["ddlname_canal"]);
            Assert.Equal("Mill Gate", page.Fields()["txtfrom_location"]);
            // level + ulb is a marker unique to each case, so Single proves that exactly this
            // canal was saved.
            Assert.Single(Query("select * from cdc_canals_mas where points_frqntly_blocked='" + level + ulb + "'"));
            // The audit records the canal's own ULB even when the list shows All or a different
            // ULB.
            Assert.Equal(new[] { "Northpur", "Mill Canal", "points_frqntly_blocked" },
                Query("select ulb, canal_name, txtfield from dataupdate_canals where newlyupdatevalue='" + level + ulb + "'").Single());
        }

        [Fact]
        public void UlbWithoutCanalsShowsNoCanalAndSavesNothing()
        {
            var page = ShowData("Eastgate", null);
            Assert.Equal("Eastgate", page.Fields()["ddlULB"]);
            Assert.Empty(page.Options("ddlname_canal"));

            // A ULB with no canals leaves nothing to save, and the ULB must stay selected after
            // the postback.
            page.Post("btnSave");
            Assert.Equal("Eastgate", page.Fields()["ddlULB"]);
            Assert.DoesNotContain("Data saved successfully.", page.Html);
        }

        [Fact]
        public void SaveWithNothingChangedWritesNothing()
        {
            var page = ShowData("Northpur", null).Post("btnSave");
            Assert.Contains("alert('No data changed...')", page.Html);
            Assert.DoesNotContain("Data saved successfully.", page.Html);
            // The form was filled from the first listed canal, which no other test edits, so any
            // audit row for it would come from this Save.
            Assert.Empty(Query("select * from dataupdate_canals where canal_name='Lake Canal'"));
        }

        [Fact]
        public void LogoutEndsSession()
        {
            // A null button posts no submit name; setting __EVENTTARGET makes the postback come
            // from the logout link.
            var page = Browser.SignIn("UD", "Northpur").Post(null, ("__EVENTTARGET", "linkLogout"));
            Assert.EndsWith("/login.aspx", page.Address.AbsolutePath);
            // The cookies are kept, yet a fresh Get is still sent to login, so the session ended
            // on the server.
            Assert.EndsWith("/login.aspx", page.Get(Browser.Site).Address.AbsolutePath);
        }
    }
}
