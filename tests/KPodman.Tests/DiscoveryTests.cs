using KPodman.Core.Models;
using KPodman.Core.Services;

namespace KPodman.Tests;

public class DiscoveryTests
{
    [Fact]
    public void DiscoverListsGameRootPodsRelativeAndExtraPodsFull()
    {
        using var game = new TempDir();
        using var extra = new TempDir();
        game.File("ui.pod", "");
        game.File("B.pod", "");
        game.File("notes.txt", "");
        game.File("addons/deep/c.pod", "");
        game.File("addons/a.POD", "");
        extra.File("x.pod", "");
        // "UI.POD" mounted hides ui.pod from the first two results, so mount matching ignores
        // case.
        PodMountList mounted = PodMountList.Of(["UI.POD"], 99);

        IReadOnlyList<string> all = PodDiscoveryService.Discover(game.Path, [extra.Path], AppPreferences.UnlimitedFolderDepth, mounted);
        IReadOnlyList<string> shallow = PodDiscoveryService.Discover(game.Path, null!, 1, mounted);
        IReadOnlyList<string> top = PodDiscoveryService.Discover(game.Path, [], 0, PodMountList.Empty());

        string extraPod = System.IO.Path.Combine(extra.Path, "x.pod");
        // Game pods come first, relative with forward slashes and sorted ignoring case. Extra pods
        // follow as full paths. notes.txt is skipped.
        Assert.Equal(["addons/a.POD", "addons/deep/c.pod", "B.pod", extraPod], all);
        // Depth 1 reaches addons but not addons/deep. Depth 0 lists only the root.
        Assert.Equal(["addons/a.POD", "B.pod"], shallow);
        Assert.Equal(["B.pod", "ui.pod"], top);
        Assert.Equal(extraPod, PodDiscoveryService.ResolveMountedPath(game.Path, extraPod));
        Assert.Equal(System.IO.Path.Combine(game.Path, "addons", "a.pod"), PodDiscoveryService.ResolveMountedPath(game.Path, "addons/a.pod"));
    }
}
