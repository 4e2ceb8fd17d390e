using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartWithoutServerShowsErrorAndTriesAgain()
    {
        if (Fresh.Run(this)) return;
        using var run = new Run();
        run.Start(server: false);
        run.Scene("00 Fetch Servers");
        run.Shows("hidden: Canvas");
        run.Game.Wait(11);
        run.Shows("Check your internet connection, and try again later.");
        run.Shows("Couldn't connect to Kammelna");
        ServerFetcher fetcher = Run.Find<ServerFetcher>();
        fetcher.tryAgainButton.onClick.Invoke();
        Assert.True(fetcher.loading.activeSelf);
        Assert.False(fetcher.errorContainer.activeSelf);
        run.Game.Wait(11);
        Assert.True(fetcher.errorContainer.activeSelf);
    }
}
