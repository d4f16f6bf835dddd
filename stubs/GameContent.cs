// Stand-in for the game's API (Vintagestory.GameContent): what the mod calls, and what a host needs
// to play the game's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent;

public interface IWorldMapManager { }

public enum EnumMapAppSide { Client, Server }

public class WorldMapManager : ModSystem, IWorldMapManager
{
    private readonly ICoreAPI api;
    private readonly List<(Type Type, double Position)> layerTypes = new();

    public List<MapLayer> MapLayers { get; } = new();

    public WorldMapManager(ICoreAPI api) => this.api = api;

    /// <summary>Records the layer type; OnLevelFinalize creates the layer.</summary>
    public void RegisterMapLayer<T>(string code, double position) where T : MapLayer => layerTypes.Add((typeof(T), position));

    public void OnLevelFinalize()
    {
        foreach (var layerType in layerTypes.OrderBy(x => x.Position))
        {
            MapLayers.Add((MapLayer)Activator.CreateInstance(layerType.Type, api, this)!);
        }
    }

    public override void Dispose()
    {
        foreach (var layer in MapLayers)
        {
            layer.Dispose();
        }

        MapLayers.Clear();
    }
}

public abstract class MapLayer
{
    /// <summary>
    /// Both arguments are dropped, unlike the game's MapLayer, which keeps them in its api and
    /// mapSink fields.
    /// </summary>
    protected MapLayer(ICoreAPI api, IWorldMapManager mapSink) { }

    public abstract string Title { get; }
    public abstract EnumMapAppSide DataSide { get; }
    public abstract string LayerGroupCode { get; }

    public virtual void Render(GuiElementMap mapElem, float dt) { }

    public virtual void OnMouseMoveClient(MouseEvent args, GuiElementMap mapElem, StringBuilder hoverText) { }

    public virtual void Dispose() { }
}

public abstract class MapComponent
{
    public ICoreClientAPI capi;

    protected MapComponent(ICoreClientAPI capi) => this.capi = capi;

    public abstract void Render(GuiElementMap map, float dt);

    public virtual void Dispose() { }
}

/// <summary>Bounds is where the map sits on screen; LeftWorldX and TopWorldZ are the world position at its
/// top left corner.</summary>
public class GuiElementMap
{
    private readonly WorldMapManager mapManager;

    public ElementBounds Bounds { get; } = new();
    public float ZoomLevel { get; set; } = 1;
    public double LeftWorldX { get; set; }
    public double TopWorldZ { get; set; }

    public GuiElementMap(WorldMapManager mapManager) => this.mapManager = mapManager;

    public void TranslateWorldPosToViewPos(Vec3d worldPos, ref Vec2f viewPos)
    {
        viewPos.X = (float)((worldPos.X - LeftWorldX) * ZoomLevel);
        viewPos.Y = (float)((worldPos.Z - TopWorldZ) * ZoomLevel);
    }

    public void RenderInteractiveElements(float deltaTime)
    {
        foreach (var layer in mapManager.MapLayers)
        {
            layer.Render(this, deltaTime);
        }
    }

    /// <summary>Returns the hover text of every layer.</summary>
    public string OnMouseMove(MouseEvent args)
    {
        var hoverText = new StringBuilder();
        foreach (var layer in mapManager.MapLayers)
        {
            layer.OnMouseMoveClient(args, this, hoverText);
        }

        return hoverText.ToString();
    }
}
