/*
 * Draws one claim area on the world map as a solid rectangle in the share's colour and tells
 * whether the mouse is over it. The constructor builds a texture with one pixel per block and
 * fills every pixel with share.Rgba. Render draws that texture at the area's minimum corner,
 * scaled by the map zoom, and ContainsMouse tests the same rectangle in view coordinates. Dispose
 * must run to free the texture.
 */
using IxmeZo.Shared.ClaimMap;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IxmeZo.Client.ClaimMap;

public class ClaimMapAreaComponent : MapComponent
{
    private Vec2f viewPos = new();
    private readonly ClaimMapAreaPacket area;
    private readonly Vec3d worldPos;
    private readonly int width;
    private readonly int height;
    private LoadedTexture texture;

    public string OwnerName { get; }
    public string DisplayName { get; }

    public ClaimMapAreaComponent(ICoreClientAPI capi, ClaimMapSharePacket share, ClaimMapAreaPacket area) : base(capi)
    {
        this.area = area;
        OwnerName = share.OwnerName;
        DisplayName = share.DisplayName;
        // Bounds are inclusive, so MinX 10 and MaxX 19 give a width of 10 blocks.
        width = area.MaxX - area.MinX + 1;
        height = area.MaxZ - area.MinZ + 1;
        worldPos = new Vec3d(area.MinX, 0, area.MinZ);
        texture = new LoadedTexture(capi, 0, width, height);
        int[] rgba = new int[width * height];
        for (int i = 0; i < rgba.Length; i++)
        {
            rgba[i] = share.Rgba;
        }

        capi.Render.LoadOrUpdateTextureFromRgba(rgba, false, 0, ref texture);
    }

    public override void Render(GuiElementMap map, float dt)
    {
        map.TranslateWorldPosToViewPos(worldPos, ref viewPos);
        capi.Render.Render2DTexture(texture.TextureId, (float)(map.Bounds.renderX + viewPos.X), (float)(map.Bounds.renderY + viewPos.Y), width * map.ZoomLevel, height * map.ZoomLevel, 50);
    }

    public bool ContainsMouse(MouseEvent args, GuiElementMap map)
    {
        var a = new Vec2f();
        var b = new Vec2f();
        map.TranslateWorldPosToViewPos(new Vec3d(area.MinX, 0, area.MinZ), ref a);
        // Max+1 reaches the far edge of the last block. The min and max below accept the two
        // corners in either order, and the mouse position is first made relative to the map's
        // render origin.
        map.TranslateWorldPosToViewPos(new Vec3d(area.MaxX + 1, 0, area.MaxZ + 1), ref b);
        double x = args.X - map.Bounds.renderX;
        double y = args.Y - map.Bounds.renderY;
        double left = Math.Min(a.X, b.X);
        double right = Math.Max(a.X, b.X);
        double top = Math.Min(a.Y, b.Y);
        double bottom = Math.Max(a.Y, b.Y);
        return x >= left && x <= right && y >= top && y <= bottom;
    }

    public override void Dispose()
    {
        texture.Dispose();
        base.Dispose();
    }
}
