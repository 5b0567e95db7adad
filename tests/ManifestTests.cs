/*
 * Checks that Manifest parses JSON content and splits bundles into same and different versions.
 * The assembly attribute turns off parallel runs for every test class, since the tests share
 * static game state that World.Reset rebuilds.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ManifestTests
{
    [Fact]
    public void CompareSplitsSameAndDifferentBundles()
    {
        var local = new Manifest();
        var remote = new Manifest();
        Assert.True(local.LoadByContent("{\"server\":\"http://127.0.0.1:1\",\"bundles\":[{\"name\":\"game-ui\",\"version\":\"1.0.0.1\"},{\"name\":\"lua-main\",\"version\":\"1.0.0.1\"}]}"));
        Assert.True(remote.LoadByContent("{\"server\":\"x\",\"bundles\":[{\"name\":\"game-ui\",\"version\":\"1.0.0.1\"},{\"name\":\"lua-main\",\"version\":\"1.0.0.2\"},{\"name\":\"model-a\",\"version\":\"1\"}]}"));
        // server is read from the content itself, so the local manifest keeps its own address.
        Assert.Equal("http://127.0.0.1:1", local.server);

        var sames = new List<ManifestBundle>();
        var diffs = new List<ManifestBundle>();
        local.Compare(remote, sames, diffs);

        Assert.Equal(new[] { "game-ui" }, sames.Select(b => b.name));
        Assert.Equal(new[] { "lua-main" }, diffs.Select(b => b.name));
    }
}
