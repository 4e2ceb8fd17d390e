/*
 * Tests report forms, the maintenance banner and exception reporting. SendReport opens one of the
 * six report windows through the Reports component's 1-based buttons, fills in its description and
 * sends it. It then parses the last report_bug request into a string dictionary, so tests can
 * check department ids and form fields. The maintenance tests feed a shutdown time through the
 * server settings or a pushed message, advance time, and check the countdown text and the banner's
 * y position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SupportTests
{
    /// <summary>
    /// Turns a component into the scene path that the harness's Click and Type take.
    /// </summary>
    static string PathOf(Component c) => Engine.PathOf(c.gameObject);

    // Opens report window 1..6 from the categories, describes the problem and sends it; the form the server got.
    static Dictionary<string, string> SendReport(Run run, int window, string description)
    {
        Reports reports = Run.Find<Reports>();
        reports.Show();
        // The window number is 1-based, while the buttons, the description fields and the send
        // buttons are indexed from 0 in matching order.
        run.Game.Click(PathOf(reports.ReportsButtons[window - 1]));
        // The third window needs the bad-behaviour choice before its description is typed.
        if (window == 3) run.Game.Click(PathOf(reports.reportBadBehaviour));
        InputField[] descriptions = { reports.ReportOtherDescription, reports.ReportSuggestionsDescription, reports.ReportPlayerDescription,
            reports.ReportGameDescription, reports.ReportSubscriptionDescription, reports.ReportPointsDescription };
        run.Game.Type(PathOf(descriptions[window - 1]), description);
        run.Game.Click(PathOf(reports.SendButtons[window - 1]));
        // Last throws if no report was sent, so even a report the server refuses must still
        // produce a request.
        string line = run.Server.Received.Last(r => r.StartsWith("web report_bug "));
        // Deserializing into a string dictionary throws if any form value is not a JSON string.
        return JsonSerializer.Deserialize<Dictionary<string, string>>(line.Substring("web report_bug ".Length));
    }

    [Fact]
    public void GameReportFromMenuSendsPickedDateAndTimeAndConfirms()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        run.Game.Call("Menu.OnButtonReportClick");
        // ReportsButtons3 is the fourth window, the game report, and department 18 matches the
        // fourth entry of this account's list in the per-type test.
        run.Game.Click("Canvas/Reports/ReportCategories/content/ReportsButtons3");
        run.Game.Click("Canvas/Reports/ReportGame/content/ReportGameProblemDatePicker");
        run.Game.Wait(1);
        run.Game.Click("Canvas/Reports/datePicker/CloseButton");
        run.Game.Click("Canvas/Reports/ReportGame/content/ReportGameProblemTimePicker");
        run.Game.Wait(1);
        run.Game.Click("Canvas/Reports/timePicker/CloseButton");
        // Closing the pickers leaves today's local date, and problem_time must add a 12-hour time
        // with AM or PM.
        string today = DateTime.Now.ToString("dd/MM/yyyy");
        run.Shows("ReportGameProblemDatePicker/InputText: \"" + today + "\"");
        run.Game.Type("Canvas/Reports/ReportGame/content/ReportGameDescription", "Cards froze");
        run.Game.Click("Canvas/Reports/ReportGame/content/SendButtons3");
        var form = JsonSerializer.Deserialize<Dictionary<string, string>>(run.Server.Received.Last().Substring("web report_bug ".Length));
        Assert.Matches("^" + today + " \\d\\d:\\d\\d [AP]M$", form["problem_time"]);
        Assert.Equal(("Cards froze", "ahmad@example.com", "18"), (form["description"], form["user_email"], form["department_id"]));
        run.Shows("MessageLabel: \"Report sent. Response will be sent to ahmad@example.com\"");
    }

    [Fact]
    public void ReportWithoutDescriptionShowsServerErrorAndSendComesBack()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        // An empty description is still sent. The error comes from the server, and the send button
        // returns afterward.
        SendReport(run, 1, "");
        run.Shows("Canvas/ErrorPopup/content/errorBody: \"Please describe the problem.\"");
        run.Shows("button Canvas/Reports/ReportOther/content/SendButtons0");
        run.Hides("Sending...");
        // From here on the test server fails report_bug, and its 500 status text is shown in the
        // error popup.
        run.Server.Failing.Add("report_bug");
        SendReport(run, 1, "Cards froze");
        run.Shows("Canvas/ErrorPopup/content/errorBody: \"500 Internal Server Error\"");
        run.Shows("button Canvas/Reports/ReportOther/content/SendButtons0");
        run.Hides("Sending...");
    }

    [Fact]
    public void PlayerReportFromTableSendsRoomChat()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        run.Game.Call("Menu.OnButtonPlayClick");
        run.Scene("05 Game");
        // The chat line is said before the report opens, so the form carries it as chat_message
        // and the sender as "id: name" in users_info.
        run.Game.Say("Fahad", "play faster");
        run.Game.Click("Canvas/Topbar/ReportButton");
        run.Shows("ReportCategories/content/Title: \"Report a problem\"");
        var form = SendReport(run, 3, "Insults in chat");
        Assert.Equal("21", form["department_id"]);
        Assert.Matches("^\\d+: Fahad$", form["users_info"]);
        Assert.Equal("Fahad: play faster", form["chat_message"]);
    }

    [Fact]
    public void ReportFormsCarryTheirDepartmentAndFieldsPerType()
    {
        if (Fresh.Run(this)) return;
        // Each form must carry exactly the common fields plus its window's own fields. The sorted
        // key lists are compared, so a missing or extra key fails the test.
        string[] common = { "user_name", "department_id", "from", "device_model", "device_name", "operating_system", "device_type", "app_version", "server_number", "speed", "description" };
        string[][] fields = {
            new[] { "user_email" }, new[] { "user_email" }, new[] { "problem_time", "player_name", "user_email", "users_info", "chat_message" },
            new[] { "problem_time", "user_email" },
            new[] { "sms_time", "phone", "user_email", "subscription_channel", "transaction_number" },
            new[] { "problem_time", "points_before", "points_after", "user_email" } };
        // The two accounts get different department ids for the same six windows.
        foreach (var (login, password, departments) in new[] { ("ahmad", "secret1", new[] { 19, 20, 21, 18, 23, 22 }), ("sara", "secret2", new[] { 17, 16, 14, 15, 13, 12 }) })
        {
            using Run run = Run.AtMenu(login, password);
            for (int window = 1; window <= 6; window++)
            {
                var form = SendReport(run, window, "Problem " + window);
                Assert.Equal(departments[window - 1].ToString(), form["department_id"]);
                Assert.Equal(common.Concat(fields[window - 1]).OrderBy(f => f), form.Keys.OrderBy(f => f));
            }
        }
    }

    [Fact]
    public void MaintenanceInRemoteConfigCountsDownToShutdownMessage()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu(prepare: s => s.Settings.Maintenance = new Maintenance { DownTimeString = "30 minutes", ShutdownDatetime = DateTime.Now.AddMinutes(2), ShutdownMessage = "Going down now" });
        Transform banner = Run.Find<MaintenanceNotice>().transform;
        run.Shows("noticeTextMeshPro: \"Maintenance scheduled for 30 minutes after  second");
        Assert.Equal(480, banner.localPosition.y);
        // After 60 units the "minutes 1" text is gone, and 64 more units pass the two-minute
        // shutdown, so the shutdown message replaces the countdown and the banner moves up.
        run.Game.Wait(60);
        run.Hides("minutes 1\"");
        run.Game.Wait(64);
        Assert.Equal("Going down now", Run.Find<MaintenanceNotice>().noticeTextMeshPro.text);
        Assert.Equal(650, banner.localPosition.y);
        run.Hides("Going down now");
    }

    [Fact]
    public void MaintenanceMessageShowsBannerAndCloseHidesIt()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        // The shutdown is 2 hours 5 minutes ahead, and the countdown shows 2 hours and 4 minutes,
        // since a few seconds pass before the text is drawn.
        string at = DateTime.Now.AddHours(2).AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss");
        run.Game.Send("{\"maintenance\":{\"downTimeString\":\"1 hour\",\"shutdownDatetime\":\"" + at + "\",\"shutdownMessage\":\"Bye\"}}");
        run.Shows("\"Maintenance scheduled for 1 hour after  second");
        run.Shows("minutes 4 hours 2\"");
        // Closing moves the banner to 650, the same hidden position the countdown reaches at
        // shutdown.
        run.Game.Click("Canvas/MaintenanceNotice/Close");
        Assert.Equal(650, Run.Find<MaintenanceNotice>().transform.localPosition.y);
        run.Hides("Maintenance scheduled");
    }

    [Fact]
    public void MaintenanceDaysAheadCountInTheHoursAndPlatformsAreRead()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        // A shutdown one day and 30 seconds ahead shows as 24 hours, since days are counted in the
        // hours. After 30 units it reads 23.
        string at = KUtil.Now.AddDays(1).AddSeconds(30).ToString("yyyy-MM-dd HH:mm:ss");
        run.Game.Send("{\"maintenance\":{\"downTimeString\":\"1 hour\",\"shutdownDatetime\":\"" + at + "\",\"shutdownMessage\":\"Bye\",\"platforms\":[\"android\",\"ios\"]}}");
        run.Shows("\"Maintenance scheduled for 1 hour after  second");
        run.Shows(" hour 24\"");
        run.Game.Wait(30);
        run.Shows(" hour 23\"");
    }

    [Fact]
    public void ExceptionsGoToAnalytics()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        var output = new StringWriter();
        Engine.Output = output;
        // "soon" cannot be parsed by DateTime.ParseExact. The exception is written to the
        // analytics output as fatal.
        run.Game.Send("{\"maintenance\":{\"shutdownDatetime\":\"soon\"}}");
        Assert.Contains("[GA] exception (fatal):    at System.DateTime.ParseExact", output.ToString());
    }
}
