/*
 * Exercises the online gallery, posting, craft downloads and reward codes against a GalleryServer
 * started in the constructor. xUnit builds a new instance for each test, so every test gets a
 * fresh server with CraftService.BaseUrl pointed at it. Dispose restores the earlier URL and stops
 * the server. Crafts by other players are placed with Post, a direct multipart request that
 * returns the new id, and the game reaches them through menu clicks. UNITY_NETWORK set to off cuts
 * the game's network, and it is cleared in finally blocks so later steps run online.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>The gallery through CraftService, against the gallery server stand-in started here.</summary>
public class GalleryTests : IDisposable
{
    const string Address = "http://127.0.0.1:18080";
    readonly GalleryServer server = new GalleryServer(Address);
    /// <summary>
    /// Field initialisers run before the constructor body, so this holds the URL in use before the
    /// constructor overwrites it, and Dispose puts that URL back.
    /// </summary>
    readonly string previous = CraftService.BaseUrl;

    public GalleryTests()
    {
        server.StartAsync().Wait();
        CraftService.BaseUrl = Address;
    }

    public void Dispose()
    {
        CraftService.BaseUrl = previous;
        server.DisposeAsync().AsTask().Wait();
    }

    /// <summary>Puts a craft on the server as another player would; returns its id.</summary>
    static string Post(string title, string appVersion = "1.0", string isSale = "1", string costMoney = "100")
    {
        using (var client = new HttpClient())
        {
            var form = new MultipartFormDataContent
            {
                { new StringContent(title), "title" }, { new StringContent("someone"), "udid" }, { new StringContent(appVersion), "app_version" },
                { new StringContent(isSale), "is_sale" }, { new StringContent(costMoney), "cost_money" }, { new StringContent("0"), "cost_gold" },
                { new ByteArrayContent(Player.Catalogue.Template("Buggy").resource.bytes), "content", "content" },
                { new ByteArrayContent(Texture2D.BlankPng), "thumbnail", "thumbnail" },
            };
            // Blocks on the request and on its body, then reads the id property of the JSON
            // answer. The form sends the fixed udid someone, the Buggy template's bytes as content
            // and a blank PNG as thumbnail.
            var answer = client.PostAsync(Address + "/api/craft/data/add", form).Result.Content.ReadAsStringAsync().Result;
            return System.Text.Json.JsonDocument.Parse(answer).RootElement.GetProperty("id").GetString();
        }
    }

    static GameRun InGallery(GameRun game)
    {
        game.Do("click ShareButton");
        game.Do("click GalleryButton");
        return game;
    }

    [Fact]
    public void PostingChecksTheFormThenUploadsTheCarWithItsThumbnail()
    {
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click ShareButton");
            game.Do("click PostButton");
            // The title is typed empty while the name and picture are given, so the first submit
            // must be refused with the form's rule message.
            game.Do("type titleField");
            game.Do("type usernameField Bob");
            game.Do("click CameraButton");
            game.Do("click TakeButton");
            game.Do("click SubmitButton");
            Assert.Contains("Please enter a title (up to 30 letters) and your name (up to 15 letters), and take a picture.", game.Look());
            game.Do("click yesButton");

            // Only the title is filled in on the second try. The earlier name and picture still
            // count, so the submit succeeds, and the new post comes first in both the default and
            // mine lists.
            game.Do("type titleField Speedy");
            game.Do("click SubmitButton");
            Assert.Contains("Your car was posted.", game.Look());
            game.Do("click yesButton");

            InGallery(game);
            Assert.Equal("Speedy", game.Text("titleText"));
            game.Do("click mineButton");
            Assert.Equal("Speedy", game.Text("titleText"));
        }
    }

    [Fact]
    public void TheGalleryListsNewHotBookmarkedAndMineAndPagesByCursor()
    {
        // 101 posts fill a first page of 100, newest first, and leave a second page holding only
        // Craft 0. The right and left buttons move between the two pages by cursor.
        for (int i = 0; i < 101; i++) Post("Craft " + i);
        using (var game = InGallery(new GameRun().ToMenu()))
        {
            Assert.Equal(100, UIGalleryPanel.Instance.listPanel.TableData.Count);
            Assert.Equal("Craft 100", UIGalleryPanel.Instance.listPanel.TableData[0].title);
            Assert.True(Player.Commands.Find<UnityEngine.UI.Button>("GalleryPanel/rightButton").interactable);
            game.Do("click GalleryPanel/rightButton");
            Assert.Equal(new[] { "Craft 0" }, UIGalleryPanel.Instance.listPanel.TableData.Select(i => i.title));
            game.Do("click GalleryPanel/leftButton");
            Assert.Equal(100, UIGalleryPanel.Instance.listPanel.TableData.Count);

            // The list is newest first, so item #3 is Craft 98. After it is bookmarked, the hot
            // list puts it first and the bookmark list holds only it.
            game.Do("click GalleryItem/bookmarkButton#3");
            game.Do("click yesButton");
            Assert.Contains("Bookmarked.", game.Look());
            game.Do("click yesButton");
            game.Do("click hotButton");
            Assert.Equal("Craft 98", UIGalleryPanel.Instance.listPanel.TableData[0].title);
            game.Do("click GalleryPanel/bookmarkButton");
            Assert.Equal(new[] { "Craft 98" }, UIGalleryPanel.Instance.listPanel.TableData.Select(i => i.title));
            // With the network off the hot list loads nothing, so no download button is shown. The
            // finally block restores the network even if the click throws.
            Environment.SetEnvironmentVariable("UNITY_NETWORK", "off");
            try { game.Do("click hotButton"); }
            finally { Environment.SetEnvironmentVariable("UNITY_NETWORK", null); }
            Assert.DoesNotContain("downloadButton", game.Look());
            // Every craft here was posted under another udid, so the mine list is empty.
            game.Do("click mineButton");
            Assert.Empty(UIGalleryPanel.Instance.listPanel.TableData);
        }
    }

    [Fact]
    public void BookmarkingTwiceOffersToRemoveTheBookmark()
    {
        Post("Mine to keep");
        using (var game = InGallery(new GameRun().ToMenu()))
        {
            // Two yes clicks confirm the bookmark and close its result. The second bookmark click
            // on the same item then offers removal.
            game.Do("click GalleryItem/bookmarkButton");
            Assert.Contains("Bookmark this car?", game.Look());
            game.Do("click yesButton");
            game.Do("click yesButton");
            game.Do("click GalleryItem/bookmarkButton");
            Assert.Contains("Remove this bookmark?", game.Look());
            game.Do("click yesButton");
            Assert.Contains("The bookmark was removed.", game.Look());
        }
    }

    [Fact]
    public void DownloadingChargesThePriceAndAddsTheCar()
    {
        Post("Fast one", costMoney: "2500");
        using (var game = InGallery(new GameRun().ToMenu()))
        {
            game.Do("click downloadButton");
            Assert.Contains("Download this car for 2500 coins and 0 gems?", game.Look());
            game.Do("click yesButton");

            Assert.Contains("The car was added to your garage.", game.Look());
            // The fresh run's 9363636 coins drop by the posted price of 2500, and the car joins
            // the garage under its title. The download then counts once in the hot list's total.
            Assert.Equal(9363636L - 2500L, MoneyDataManager.Instance.Amount);
            Assert.Contains(BuildDataDataManager.Instance.GetAll(), c => c.name == "Fast one");
            game.Do("click yesButton");
            game.Do("click hotButton");
            Assert.Equal("1", game.Text("totalDownloadsText"));
        }
    }

    [Fact]
    public void DownloadsAreRefusedForANewerVersionANotForSaleCarAShortPurseOrFullSlots()
    {
        Post("Plenty", costMoney: "99999999");
        Post("Private", isSale: "0");
        Post("Future", appVersion: "9.0");
        using (var game = InGallery(new GameRun().ToMenu()))
        {
            // The list is newest first, so #1 is Future, #2 Private and #3 Plenty. The newer app
            // version asks for an update and the not-for-sale craft's button is disabled. The
            // price of 99999999 passes the confirmation but then fails on the purse.
            game.Do("click GalleryItem/downloadButton#1");
            Assert.Contains("Please update the app to use this.", game.Look());
            game.Do("click yesButton");
            Assert.False(Player.Commands.Find<UnityEngine.UI.Button>("GalleryItem/downloadButton#2").interactable);
            game.Do("click GalleryItem/downloadButton#3");
            game.Do("click yesButton");
            Assert.Contains("You don't have enough coins or gems. Open the shop?", game.Look());
            game.Do("click yesButton");
            // Closing the shop returns an empty string, meaning the command met no refusal.
            Assert.Equal("", game.Do("click ShopPanel/closeButton"));

            // Nineteen copies of slot 0 plus the starter car fill the 20 slots. The slot refusal
            // then appears on the download click itself, before any confirmation, and the coins
            // stay untouched.
            for (int i = 1; i < 20; i++)
            {
                int id;
                BuildDataDataManager.Instance.Add(new CarEntity { name = "Car " + i, data = BuildDataDataManager.Instance.Get(0).data }, out id);
            }
            game.Do("click GalleryItem/downloadButton#3");
            Assert.Contains("All your garage slots are full.", game.Look());
            Assert.Equal(9363636L, MoneyDataManager.Instance.Amount);
        }
    }

    [Fact]
    public void ACraftIsDownloadedByItsIdAndAWrongIdIsRefused()
    {
        var id = Post("By id");
        using (var game = new GameRun().ToMenu())
        {
            game.Do("click ShareButton");
            game.Do("click DownloadButton");
            game.Do("type inputField 999");
            game.Do("click yesButton");
            Assert.Contains("Please enter a valid ID.", game.Look());
            game.Do("click yesButton");

            game.Do("click ShareButton");
            game.Do("click DownloadButton");
            game.Do("type inputField " + id);
            // The first yes confirms the id and the second confirms the download, which leaves the
            // starter car and this one.
            game.Do("click yesButton");
            game.Do("click yesButton");
            Assert.Contains("The car was added to your garage.", game.Look());
            Assert.Equal(2, BuildDataDataManager.Instance.GetAllCount());
        }
    }

    [Fact]
    public void ACraftIsSharedOrOpenedInTheBrowser()
    {
        var id = Post("Shared");
        using (var game = InGallery(new GameRun().ToMenu()))
        {
            game.Do("click shareButton");
            // The share line starts with the server address, /craft/ and the id, then a tag, and
            // ends with [picture]. Opening needs a yes before OpenURL is logged.
            Assert.Contains(game.Log, l => l.StartsWith("Share (Share Craft): " + Address + "/craft/" + id + " #battlecarcraft") && l.EndsWith(" [picture]"));
            game.Do("click openButton");
            game.Do("click yesButton");
            Assert.Contains("OpenURL: " + Address + "/craft/" + id, game.Log);
        }
    }

    [Fact]
    public void ACodeWithThePrefixKnownToTheServerGivesItsRewardOnce()
    {
        // The server holds GIFT, but the bare GIFT is refused and only sr_GIFT pays. A second use
        // of sr_GIFT is refused.
        server.AddSecretReward("GIFT", 5000, 3);
        using (var game = new GameRun().ToMenu())
        {
            foreach (var (code, answer) in new[] { ("GIFT", "That code is not valid."), ("sr_NOPE", "That code is not valid."),
                ("sr_GIFT", "You received 5000 coins and 3 gems."), ("sr_GIFT", "That code is not valid.") })
                Assert.Contains(answer, Redeem(game, code));
            // Gems reach 5, the 2 a fresh run starts with plus the reward's 3.
            Assert.Equal(9363636L + 5000L, MoneyDataManager.Instance.Amount);
            Assert.Equal(5L, GemDataManager.Instance.Amount);
        }
    }

    static string Redeem(GameRun game, string code)
    {
        game.Do("click OptionButton");
        game.Do("click CodeButton");
        game.Do("type inputField " + code);
        game.Do("click yesButton");
        // The answer is read while the result alert is still open, before the yes click closes it.
        var answer = game.Look();
        game.Do("click yesButton");
        return answer;
    }

    [Fact]
    public void WithoutANetworkTheGalleryPostingAndCodesChangeNothingAndNoRequestGoesOut()
    {
        server.AddSecretReward("GIFT", 5000, 3);
        using (var game = new GameRun().ToMenu())
        {
            // Offline, the gallery and the post form each stop at the no-connection alert, the
            // form is never shown, and the code is refused with coins unchanged.
            Environment.SetEnvironmentVariable("UNITY_NETWORK", "off");
            try
            {
                game.Do("click ShareButton");
                game.Do("click GalleryButton");
                Assert.Contains("No internet connection.", game.Look());
                game.Do("click yesButton");
                game.Do("click PostButton");
                Assert.Contains("No internet connection.", game.Look());
                Assert.DoesNotContain("titleField", game.Look());
                game.Do("click yesButton");
                game.Do("click CancelButton");
                Assert.Contains("That code is not valid.", Redeem(game, "sr_GIFT"));
                Assert.Equal(9363636L, MoneyDataManager.Instance.Amount);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_NETWORK", null);
            }
            // Back online, the same code still pays out, so the offline attempt did not use it up.
            Assert.Contains("You received 5000 coins and 3 gems.", Redeem(game, "sr_GIFT"));
        }
    }

    [Fact]
    public void CodesFromTheSettingAreGivenOnceToEachPlayer()
    {
        // Each code is written as name=coins:gems, so sr_WELCOME gives 25000 coins and 4 gems. The
        // settings are set before GalleryServer.Start.
        Environment.SetEnvironmentVariable("GALLERY_SERVER", "http://127.0.0.1:18081");
        Environment.SetEnvironmentVariable("GALLERY_CODES", "sr_WELCOME=25000:4,sr_SPRING=0:10");
        var gallery = GalleryServer.Start();
        CraftService.BaseUrl = gallery.Address;
        try
        {
            // Each pass builds a new GameRun with its own data folder. Both players therefore
            // receive the code once and are refused the second time, while the server keeps
            // running across passes.
            foreach (var player in new[] { 1, 2 })
                using (var game = new GameRun().ToMenu())
                {
                    Assert.Contains("You received 25000 coins and 4 gems.", Redeem(game, "sr_WELCOME"));
                    Assert.Contains("That code is not valid.", Redeem(game, "sr_WELCOME"));
                    Assert.Equal(9363636L + 25000L, MoneyDataManager.Instance.Amount);
                }
        }
        finally
        {
            Environment.SetEnvironmentVariable("GALLERY_SERVER", null);
            Environment.SetEnvironmentVariable("GALLERY_CODES", null);
            gallery.DisposeAsync().AsTask().Wait();
        }
    }
}
