// Plays the game's part on the stand-in from stubs/ and runs the mod: one game event a line from
// standard input (see README), then one frame, then what the game would show.
using System;
using System.Linq;
using IxmeZo.Client;
using IxmeZo.Shared.ClaimMap;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

// Mod configs are read from and written to a ModConfig folder under the working directory.
var api = new ClientApi("ModConfig");
var mod = new IxmeZoClientModSystem();
// StartClientSide runs only if the mod agrees to load on the client, as the game would decide.
if (mod.ShouldLoad(EnumAppSide.Client))
{
    mod.StartClientSide(api);
}

// The ClientApi constructor has already added this WorldMapManager, so the lookup finds it.
var mapManager = api.ModLoader.GetModSystem<WorldMapManager>();
// The map's top left corner sits at screen (100, 50) and shows world X 0, Z 0, at zoom 2.
var map = new GuiElementMap(mapManager) { ZoomLevel = 2 };
map.Bounds.renderX = 100;
map.Bounds.renderY = 50;

// The JSON becomes a packet of type T; an unregistered channel name throws.
void Send<T>(string json) => api.Network.ReceiveServerPacket("ixmezo.claimmap", JsonConvert.DeserializeObject<T>(json)!);

void PrintModifiers() => Console.WriteLine(api.Ambient.CurrentModifiers.Count == 0 ? "no modifier" : string.Join("\n",
    api.Ambient.CurrentModifiers.Select(m => $"modifier {m.Key}: scene brightness {m.Value.SceneBrightness.Value:0.###} at weight {m.Value.SceneBrightness.Weight}")));

string? line;
while ((line = Console.ReadLine()) != null)
{
    // Splits at the first space only, so spaces inside the JSON after "share" stay in rest.
    var words = line.Trim().Split(' ', 2);
    string rest = words.Length > 1 ? words[1] : "";
    switch (words[0])
    {
        case "share": Send<ClaimMapSharePacket>(rest); break;
        case "clear": Send<ClaimMapClearPacket>(rest); break;
        case "sync": Send<ClaimMapSyncPacket>(rest); break;
        case "ready":
            mapManager.OnLevelFinalize();
            api.World.Player = new Player();
            break;
        // Case is ignored, so "winter" works; an unknown season name throws and ends the run.
        case "season": api.World.Calendar.Season = Enum.Parse<EnumSeason>(rest, true); break;
        case "tick":
            // One second fires each listener with an interval of up to 1000 ms, a 250 ms one four
            // times.
            api.Event.PassTime(1000);
            PrintModifiers();
            break;
        case "map":
            api.Render.Draws.Clear();
            map.RenderInteractiveElements(0);
            foreach (var draw in api.Render.Draws)
            {
                Console.WriteLine($"{draw} colour {api.Render.Textures[draw.TextureId].Pixels[0]:X8}");
            }

            Console.WriteLine($"{api.Render.Draws.Count} drawn");
            break;
        case "mouse":
            var xy = rest.Split(' ').Select(int.Parse).ToArray();
            Console.WriteLine("hover: " + map.OnMouseMove(new MouseEvent(xy[0], xy[1])).ReplaceLineEndings("; "));
            break;
        default:
            Console.WriteLine($"unknown event: {line}");
            break;
    }

    // Runs the main-thread tasks queued while handling this line before the next one is read.
    api.Event.RunFrame();
}

// The map manager disposes its layers after the mod, so the count printed shows any textures still
// held.
mod.Dispose();
mapManager.Dispose();
Console.WriteLine($"shut down: {api.Render.Textures.Count} textures loaded");
PrintModifiers();
