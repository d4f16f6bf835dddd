/*
 * Drives the client mod through the stubbed game API as the game would, then checks what it draws,
 * shows on hover, stores and sets. Start runs StartClientSide and, unless told otherwise, Ready;
 * Send delivers a packet on the mod's channel and runs the queued frame tasks; Draw and Hover read
 * the map back. Winter tests start a second mod on a second ClientApi over the same config folder,
 * after first overwriting the config file there.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxmeZo.Shared.ClaimMap;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;
using Xunit;

namespace IxmeZo.Client.Tests;

/// <summary>Each test plays the game's part on the stand-in from stubs/; the map sits at screen (100, 50)
/// and shows world X 0, Z 0 at its top left corner, at zoom 2.</summary>
public class ClientModTests
{
    private const string ModifierKey = "ixmezo-winter-visibility";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty config folder.
    /// </summary>
    private readonly string configFolder = Directory.CreateTempSubdirectory().FullName;
    private readonly ClientApi api;
    private readonly WorldMapManager mapManager;
    private readonly GuiElementMap map;
    private readonly IxmeZoClientModSystem mod = new();

    public ClientModTests()
    {
        api = new ClientApi(configFolder);
        mapManager = api.ModLoader.GetModSystem<WorldMapManager>();
        map = new GuiElementMap(mapManager) { ZoomLevel = 2 };
        map.Bounds.renderX = 100;
        map.Bounds.renderY = 50;
    }

    private void Start(bool levelReady = true)
    {
        mod.StartClientSide(api);
        if (levelReady)
        {
            Ready();
        }
    }

    /// <summary>
    /// OnLevelFinalize creates only the layers registered so far, so the mod must have started
    /// first; a player is needed for the winter ticks.
    /// </summary>
    private void Ready()
    {
        mapManager.OnLevelFinalize();
        api.World.Player = new Player();
    }

    private void Send(object packet)
    {
        api.Network.ReceiveServerPacket("ixmezo.claimmap", packet);
        // Runs the tasks queued during delivery, so work a handler hands to the main thread is
        // done before the test looks.
        api.Event.RunFrame();
    }

    private TextureDraw[] Draw()
    {
        api.Render.Draws.Clear();
        map.RenderInteractiveElements(0);
        return api.Render.Draws.ToArray();
    }

    private int[] DrawnColours() => Draw().Select(d => api.Render.Textures[d.TextureId].Pixels[0]).ToArray();

    /// <summary>
    /// Every line ending becomes "|", so each hover line ends in one.
    /// </summary>
    private string Hover(int x, int y) => map.OnMouseMove(new MouseEvent(x, y)).ReplaceLineEndings("|");

    private static ClaimMapSharePacket Share(string id, int rgba, params (int MinX, int MinZ, int MaxX, int MaxZ)[] areas) => new()
    {
        ShareId = id,
        OwnerName = "Ann",
        DisplayName = "Farm " + id,
        Rgba = rgba,
        Areas = areas.Select(a => new ClaimMapAreaPacket { MinX = a.MinX, MinZ = a.MinZ, MaxX = a.MaxX, MaxZ = a.MaxZ }).ToList(),
    };

    /// <summary>Starts another mod in winter, beside a modifier of 0.5 at weight 0.4, on a config file.</summary>
    private ClientApi StartInWinter(string configJson)
    {
        File.WriteAllText(Path.Combine(configFolder, "ixmezoclient.json"), configJson);
        var other = new ClientApi(configFolder);
        other.World.Player = new Player();
        other.World.Calendar.Season = EnumSeason.Winter;
        other.Ambient.CurrentModifiers["fog"] = new AmbientModifier().EnsurePopulated();
        other.Ambient.CurrentModifiers["fog"].SceneBrightness.Set(0.5f, 0.4f);
        new IxmeZoClientModSystem().StartClientSide(other);
        // Lets every tick listener of up to 1000 ms fire before the test reads the modifier.
        other.Event.PassTime(1000);
        return other;
    }

    private static WeightedFloat? Modifier(ClientApi onApi) => onApi.Ambient.CurrentModifiers.GetValueOrDefault(ModifierKey)?.SceneBrightness;

    private WeightedFloat? TickIn(EnumSeason season)
    {
        api.World.Calendar.Season = season;
        api.Event.PassTime(1000);
        return Modifier(api);
    }

    [Fact]
    public void LoadsOnTheClientSideOnly()
    {
        Assert.True(mod.ShouldLoad(EnumAppSide.Client));
        Assert.False(mod.ShouldLoad(EnumAppSide.Server));
    }

    [Fact]
    public void FirstStartWritesTheDefaultConfigAndLaterStartsReadIt()
    {
        Start();
        var written = JObject.Parse(File.ReadAllText(Path.Combine(configFolder, "ixmezoclient.json")));
        Assert.True((bool)written["EnableWinterVisibility"]!);
        Assert.Equal(1.15f, (float)written["WinterSceneBrightnessMultiplier"]!);
        // The later file turns winter visibility off, so no modifier appears.
        Assert.Null(Modifier(StartInWinter("{\"EnableWinterVisibility\": false}")));
    }

    [Fact]
    public void ShareDrawsEachAreaInItsColourAndReplacesAnEarlierShare()
    {
        Start();
        Send(Share("a", 0x11223344, (0, 0, 9, 4), (20, 30, 20, 30)));
        // Zoom 2 makes blocks (0..9, 0..4) 20 by 10 at (100, 50), and block (20, 30) 2 by 2 at
        // (140, 110); texture ids count from 1.
        Assert.Equal([new(1, 100, 50, 20, 10), new(2, 140, 110, 2, 2)], Draw());
        Assert.All(api.Render.Textures.Values.SelectMany(t => t.Pixels), p => Assert.Equal(0x11223344, p));

        Send(Share("a", 0x55667788, (1, 1, 1, 1)));
        Assert.Equal([0x55667788], DrawnColours());
        // The one texture left shows the first share's two textures were freed.
        Assert.Single(api.Render.Textures);

        Send(Share("a", 0x55667788));
        // A share with no areas draws nothing and holds no texture.
        Assert.Empty(Draw());
        Assert.Empty(api.Render.Textures);
    }

    [Fact]
    public void HoverNamesEveryAreaUnderTheMouse()
    {
        Start();
        Send(Share("a", 1, (0, 0, 9, 9)));
        Send(Share("b", 2, (5, 5, 14, 14)));
        // Screen (100 + 2x, 50 + 2z) shows world block (x, z).
        Assert.Equal("Farm a (Ann)|", Hover(119, 56));
        // (119, 56) is world (9.5, 3), in block 9 of a only; (116, 66) is (8, 8), in both, listed
        // a then b; (99, 60) is x -0.5, left of every area.
        Assert.Equal("Farm a (Ann)|Farm b (Ann)|", Hover(116, 66));
        Assert.Equal("", Hover(99, 60));
    }

    [Fact]
    public void ClearRemovesOnlyThatShare()
    {
        Start();
        Send(Share("a", 1, (0, 0, 9, 9)));
        Send(Share("b", 2, (20, 20, 29, 29)));
        Send(new ClaimMapClearPacket { ShareId = "a" });
        // Clearing an id that was never shared changes nothing and does not throw.
        Send(new ClaimMapClearPacket { ShareId = "unknown" });
        Assert.Equal([2], DrawnColours());
        Assert.Single(api.Render.Textures);
    }

    [Fact]
    public void SyncReplacesEveryShareAndIsHeldUntilTheLayerExists()
    {
        Start(levelReady: false);
        Send(new ClaimMapSyncPacket { Entries = [Share("old", 1, (0, 0, 0, 0))] });
        // Sent before the layer exists; this sync replaces "old", and share e is added on top.
        Send(new ClaimMapSyncPacket { Entries = [Share("a", 2, (0, 0, 0, 0)), Share("b", 3, (1, 1, 1, 1))] });
        Send(Share("e", 6, (2, 2, 2, 2)));
        Ready();
        Send(new ClaimMapClearPacket { ShareId = "a" });
        // One second of ticks passes before drawing; b and e remain, a being cleared after Ready.
        api.Event.PassTime(1000);
        Assert.Equal([3, 6], DrawnColours());

        // A later sync drops b and e and frees their textures, leaving c and the share d sent
        // after it.
        Send(new ClaimMapSyncPacket { Entries = [Share("c", 4, (0, 0, 0, 0))] });
        Send(Share("d", 5, (0, 0, 0, 0)));
        api.Event.PassTime(1000);
        Assert.Equal([4, 5], DrawnColours());
        Assert.Equal(2, api.Render.Textures.Count);
    }

    [Fact]
    public void WinterRaisesSceneBrightnessOverTheOtherModifiers()
    {
        var winter = StartInWinter("{}");
        // 0.92 is 0.8 times the default multiplier 1.15, since "{}" sets neither field.
        Assert.Equal(0.92f, Modifier(winter)!.Value, 4);
        Assert.Equal(1f, Modifier(winter)!.Weight);
        winter.Event.PassTime(1000);
        // A second tick gives the same value, so the multiplier is not applied on top of its own
        // result.
        Assert.Equal(0.92f, Modifier(winter)!.Value, 4);
        // 0.8 times the factor 3 cut to 2.
        Assert.Equal(1.6f, Modifier(StartInWinter("{\"WinterSceneBrightnessMultiplier\": 3}"))!.Value, 4);

        Start();
        // The modifier is set in winter, removed in summer, and absent in winter once there is no
        // player.
        Assert.NotNull(TickIn(EnumSeason.Winter));
        Assert.Null(TickIn(EnumSeason.Summer));
        TickIn(EnumSeason.Winter);
        api.World.Player = null;
        Assert.Null(TickIn(EnumSeason.Winter));
    }

    [Fact]
    public void ShutdownStopsTheTicksRemovesTheModifierAndFreesEveryTexture()
    {
        Start();
        Send(Share("a", 1, (0, 0, 9, 9)));
        TickIn(EnumSeason.Winter);
        // After Dispose, ticks no longer set the modifier; disposing the map manager then frees
        // the share's texture.
        mod.Dispose();
        Assert.Null(TickIn(EnumSeason.Winter));
        mapManager.Dispose();
        Assert.Empty(api.Render.Textures);
    }
}
