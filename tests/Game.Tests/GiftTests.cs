// The gift box and its clamp (infinite lives), notification payloads turned into a gift at launch, reminders
// scheduled on suspend and quit, push messages.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class GiftTests
{
    // Lives refill one each 30 minutes: one life short is worth a "lives are full" notification (5 minutes or more).
    const string SlowLives = "{\"config\": {\"lifeMax\": 15, \"lifeBySeconds\": 1800}}";

    // Seconds of infinite lives the lives button shows ("999+\n<size=16>hh:mm:ss</size>"), else -1.
    static int InfiniteSeconds()
    {
        var m = Regex.Match(Play.Screen(), "Text  Lives: \"999\\+\\\\n<size=16>(\\d+):(\\d\\d):(\\d\\d)");
        return m.Success ? int.Parse(m.Groups[1].Value) * 3600 + int.Parse(m.Groups[2].Value) * 60 + int.Parse(m.Groups[3].Value) : -1;
    }

    static void AssertInfinite(int minutes) => Assert.InRange(InfiniteSeconds(), minutes * 60 - 20, minutes * 60);

    // Plays the first track: its tap spends a life. The road is built on a worker thread: the frames wait for it in real time.
    static void StartPlay()
    {
        Play.Load();
        Play.Do("tap", "wait 0.5");
        Assert.Equal(UIAnimation.State.IsHide, GameUIManager.instance.menuTop.state);
    }

    // One life short of slow lives, the player plays a while, then the app goes to the background or quits.
    static void PlayThenLeave(string command)
    {
        Play.Boot(SlowLives);
        Play.Restart(); // the lives' pace is read from the saved config
        StartPlay();
        Play.Do("wait 3", command);
    }

    static void AssertAt(DateTime expected, string name) =>
        Assert.InRange(AndroidJavaObject.ScheduledNotifications.Single(n => n.name == name).fireAt, expected.AddSeconds(-2), expected.AddSeconds(2));

    [Theory]
    [InlineData("suspend")]
    [InlineData("quit")]
    public void SuspendAndQuitScheduleRemindersLivesFullAndTheDailyGift(string command)
    {
        PlayThenLeave(command);

        var names = AndroidJavaObject.ScheduledNotifications.Select(n => n.name).OrderBy(n => n);
        Assert.Equal(new[] { "DailyBonus", "LiveIsFull", "RemiderOne", "RemiderThree", "RemiderTwo" }, names);
        // Reminders at 19:30 one, two and three days ahead; the gift's at its 20:00 slot; full lives in about 30 minutes.
        AssertAt(DateTime.Today.AddDays(1).AddHours(19.5), "RemiderOne");
        AssertAt(DateTime.Today.AddDays(2).AddHours(19.5), "RemiderTwo");
        AssertAt(DateTime.Today.AddDays(3).AddHours(19.5), "RemiderThree");
        AssertAt(DateTime.Today.AddDays(DateTime.Now.Hour < 20 ? 0 : 1).AddHours(20), "DailyBonus");
        Assert.InRange(AndroidJavaObject.ScheduledNotifications.Single(n => n.name == "LiveIsFull").fireAt, DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(30));
    }

    [Fact]
    public void ShownNotificationsGiveTheirMinutesAsAGiftAtTheNextLaunchOnce()
    {
        PlayThenLeave("suspend");
        // The device shows them all; each reaches the running game's notifier handler.
        Assert.Equal(5, AndroidJavaObject.DeliverNotifications(DateTime.Now.AddDays(4)));
        Play.Do("resume", "wait 1");
        Assert.Equal(5, Regex.Matches(Play.Log, @"\[NotifiHelper\] OnReceive: \{").Count);
        int coins = -1; // the payloads carry infinite lives, no coins
        NotifiHelper.CheckNotifiData((v, n) => coins = v, NotifiHelper.NotifiType.Coin, false, false, false);
        Assert.Equal(0, coins);

        Play.Restart();
        var screen = Play.Screen();
        Assert.Contains("clampButtonStatus: \"<size=26>INFINITE LIVES</size>\\nGet\"", screen);
        Play.Do("click hideButton", "wait 1"); // a gift given must be clamped
        Assert.Contains("clampButton", Play.Screen());
        Play.Do("click clampButton", "wait 2");
        AssertInfinite(15 + 30 + 45 + 30); // the three reminders and the daily gift; "lives are full" carries none
        Assert.DoesNotContain("clampButton", Play.Screen());

        Play.Restart(); // payloads are read once
        Assert.DoesNotContain("clampButton", Play.Screen());
        AssertInfinite(120);
    }

    [Fact]
    public void TheDailyGiftOpensAtItsTimeAndClampsOnce()
    {
        Play.Boot();
        Play.Do("click showButton", "wait 1", "click clampButton", "wait 2");
        Assert.Contains("Lives: \"15/15\"", Play.Screen()); // not yet: it counts down
        Assert.Matches("showButtonStatus: \"<size=16>HAPPY TIME</size>\\\\n\\d\\d:\\d\\d", Play.Screen());
        Play.Do("click hideButton", "wait 1");
        Assert.DoesNotContain("clampButton", Play.Screen());

        // The clock reaches the slot (the time is kept in PlayerPrefs; the box reads it again once its cache is dropped).
        PlayerPrefs.SetString("giftDataTimeClamp", DateTime.Now.AddHours(-2).Ticks.ToString());
        GiftHelper.ResetGiftData(false);
        Play.Do("wait 1");
        Assert.Contains("showButtonStatus: \"<size=16>HAPPY TIME</size>\\nGet\"", Play.Screen());
        Play.Do("click showButton", "wait 1", "click clampButton", "wait 2");
        AssertInfinite(30);

        // The next slot is 20:00 again: a second clamp gives nothing.
        Assert.True(GiftHelper.GiftData.dateTimeClamp > DateTime.Now);
        Play.Do("click showButton", "wait 1", "click clampButton", "wait 2");
        AssertInfinite(30);
    }

    [Fact]
    public void PushesOnTheListGiveHoursAtOnceAndOpenAddresses()
    {
        Play.Boot();
        var printed = Play.Printed(() => Play.Do("push infinityLife 2", "push openUrl http://localhost/"));
        AssertInfinite(120);
        Assert.Contains("[OpenURL] http://localhost/", printed);
        Play.Do("push infinityLife abc"); // not a number: one hour
        AssertInfinite(180);
    }

    [Fact]
    public void APushDuringPlayIsKeptForTheNextLoadWhichGivesItAsAGift()
    {
        Play.Boot();
        StartPlay();
        Play.Do("push infinityLife 3", "wait 3"); // then the run ends
        Assert.Equal(0, GameUIManager.UserData.infinityLifeCountDown);

        // Reset data reloads the game as at launch: the box gets the hours, its clamp grants them.
        Play.Do("click buttonSettings", "wait 1", "click buttonReset", "wait 1", "click okButton", "wait 10");
        Assert.Equal(180, GiftHelper.GiftData.value);
        Assert.True(GiftHelper.clampToClose);
        GiftHelper.Clamp(); // the menus stay hidden after a reset: the box can't be clicked
        Play.Do("wait 2");
        Assert.InRange(GameUIManager.UserData.infinityLifeCountDown, 180 * 60 - 20, 180 * 60);
    }
}
