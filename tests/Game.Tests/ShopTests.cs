// Shop: the offers popup, purchases through the billing stand-in (it answers unpaid unless the test itself
// marks a product owned) and restore, driven through the shop's buttons as a player would.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    static UserData User => GameUIManager.UserData;
    const string Vip = "com.evvezo.db.vip", VipDiscount = "com.evvezo.db.vip_discount", RemoveAds = "com.evvezo.db.remove_ads";

    /// <summary>Boots with the weekly discount ending on the given day (from today), lasting the given hours.</summary>
    static void BootWithDiscount(int endInDays, int hours)
    {
        int endDay = ((int)DateTime.Today.DayOfWeek + endInDays) % 7;
        Play.Boot("{\"config\":{\"discountInHours\":" + hours + ",\"discountEndDayOfWeek\":" + endDay + "}}");
        Play.Do("click buttonShop", "wait 1");
    }

    [Fact]
    public void EveryPurchaseFailsAndGrantsNothingAndRestoreFindsNothing()
    {
        BootWithDiscount(0, 72);
        var screen = Play.Screen();
        var offers = new[] { ("buttonVipDisCount", VipDiscount), ("buttonVip", Vip), ("buttonRemoveAds", RemoveAds),
            ("buttonInfinity", "com.evvezo.db.infinite_lives"), ("buttonLives", "com.evvezo.db.lives") };
        foreach (var (button, _) in offers) Assert.Contains("Button " + button + "\n", screen);
        Assert.Contains("watchAdLifeTitle: \"Get 15 lives\"", screen);
        int lives = User.currentLife;

        foreach (var (button, id) in offers)
        {
            Play.Do("click " + button, "wait 1");
            Assert.Contains("IAP_Click: " + id, Play.Log);
            Assert.Contains("IAP_Failed: " + id, Play.Log);
            Assert.Contains("failed " + id + " PaymentDeclined", CodelessIAPStoreListener.Log);
        }
        Play.Do("click buttonRestore", "wait 1");

        Assert.Contains("restore: nothing found", CodelessIAPStoreListener.Log);
        Assert.DoesNotContain("RestoreDone", Play.Log);
        Assert.False(User.vip || User.removedAds);
        Assert.Equal(0, User.iapSuccess);
        Assert.Equal(0, User.infinityLifeCountDown);
        Assert.True(User.currentLife <= lives);
        Assert.Contains("Button buttonVip\n", Play.Screen());
    }

    // The window is read from the config: it ends tonight at 23:59:59 when its end day is today, and is not open
    // when it is a day three days away that lasts 24 hours.
    [Theory]
    [InlineData(0, 72, true)]
    [InlineData(3, 24, false)]
    public void DiscountOfferAndCountdownShowOnlyInsideTheConfiguredWindow(int endInDays, int hours, bool inside)
    {
        BootWithDiscount(endInDays, hours);
        var screen = Play.Screen();
        Assert.Equal(inside, screen.Contains("Button buttonVipDisCount"));
        Assert.Contains("Button buttonVip\n", screen);
        var countdown = Regex.Match(screen, @"discountTimeText: "".*end in -(\d+):(\d\d):(\d\d)""");
        Assert.Equal(inside, countdown.Success);
        if (!inside) return;
        var left = new TimeSpan(int.Parse(countdown.Groups[1].Value), int.Parse(countdown.Groups[2].Value), int.Parse(countdown.Groups[3].Value));
        Assert.InRange((DateTime.Today.AddSeconds(86399) - DateTime.Now - left).TotalSeconds, -5, 5);
    }

    [Fact]
    public void BoughtVipHidesTheOffersGivesInfiniteLivesAndSurvivesARestart()
    {
        BootWithDiscount(3, 24);
        CodelessIAPStoreListener.MarkOwnedForTest(Vip);
        Play.Do("click buttonVip", "wait 1");

        Assert.Contains("purchased " + Vip, CodelessIAPStoreListener.Log);
        Assert.DoesNotContain("IAP_Failed", Play.Log);
        Assert.True(User.vip && User.removedAds);
        Assert.True(User.infinityLifeCountDown >= 9998L * 3600);
        Assert.Equal(1, User.iapSuccess);
        var screen = Play.Screen();
        Assert.DoesNotContain("buttonVip", screen);
        Assert.DoesNotContain("buttonRemoveAds", screen);
        Assert.Contains("999+\\n<size=16>VIP</size>", screen);

        // The store forgets the purchase on restart (the test paid only once): what stays is the saved grant.
        Play.Restart();
        Assert.False(CodelessIAPStoreListener.IsOwned(Vip));
        Play.Do("click buttonShop", "wait 1");
        screen = Play.Screen();
        Assert.True(User.vip);
        Assert.DoesNotContain("buttonVip", screen);
        Assert.DoesNotContain("buttonRemoveAds", screen);
        Assert.Contains("999+\\n<size=16>VIP</size>", screen);
    }

    // Each store button hands its completed purchase to its own handler.
    [Theory]
    [InlineData("buttonRemoveAds", RemoveAds)]
    [InlineData("buttonInfinity", "com.evvezo.db.infinite_lives")]
    [InlineData("buttonLives", "com.evvezo.db.lives")]
    public void BoughtProductRunsItsOwnHandler(string button, string id)
    {
        BootWithDiscount(3, 24);
        int lives = User.currentLife;
        CodelessIAPStoreListener.MarkOwnedForTest(id);
        Play.Do("click " + button, "wait 1");

        Assert.Equal(1, User.iapSuccess);
        Assert.False(User.vip);
        Assert.Equal(button == "buttonRemoveAds", User.removedAds);
        Assert.Equal(button == "buttonRemoveAds", !Play.Screen().Contains("buttonRemoveAds"));
        Assert.InRange(User.infinityLifeCountDown, button == "buttonInfinity" ? 24 * 3600 - 60 : 0, button == "buttonInfinity" ? 24 * 3600 : 0);
        Assert.Equal(button == "buttonLives" ? lives + 50 : lives, User.currentLife);
    }

    // Outside the discount the discount button is hidden, so its restored product reaches the game only through
    // the restore button's OnRestore.
    [Theory]
    [InlineData(RemoveAds, false)]
    [InlineData(VipDiscount, true)]
    public void RestoreAppliesAnOwnedProduct(string id, bool vip)
    {
        BootWithDiscount(3, 24);
        CodelessIAPStoreListener.MarkOwnedForTest(id);
        Play.Do("click buttonRestore", "wait 1");

        Assert.Contains("restored " + id, CodelessIAPStoreListener.Log);
        Assert.Contains("RestoreDone: " + id, Play.Log);
        Assert.True(User.removedAds);
        Assert.Equal(vip, User.vip);
        Assert.Equal(vip, User.infinityLifeCountDown >= 9998L * 3600);
        var screen = Play.Screen();
        Assert.DoesNotContain("buttonRemoveAds", screen);
        Assert.Equal(vip, !screen.Contains("buttonVip"));
    }
}
