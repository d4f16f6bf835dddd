/*
 * Keeps the shared claims by share id, each with the area components built from its packet, and
 * draws and hit-tests all of them on the map. SetShare replaces one share and ReplaceAll rebuilds
 * the whole set from a sync. Both dispose the old components first, so their textures are released
 * before new ones are made.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxmeZo.Shared.ClaimMap;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace IxmeZo.Client.ClaimMap;

public class ClaimMapLayer : MapLayer
{
    private readonly ICoreClientAPI capi;
    private readonly Dictionary<string, ClaimMapSharePacket> shares = new();
    private readonly Dictionary<string, List<ClaimMapAreaComponent>> componentsByShare = new();

    public ClaimMapLayer(ICoreAPI api, IWorldMapManager mapSink) : base(api, mapSink)
    {
        capi = (ICoreClientAPI)api;
    }

    public override string Title => "Galrinor Claims";
    public override EnumMapAppSide DataSide => EnumMapAppSide.Client;
    public override string LayerGroupCode => "ixmezo";

    public void SetShare(ClaimMapSharePacket packet)
    {
        // Clearing first makes a repeated share id replace the earlier entry instead of keeping
        // its old components alive; an unknown id changes nothing.
        ClearShare(packet.ShareId);
        shares[packet.ShareId] = packet;
        // There is one component per area, so a share with no areas is stored with an empty list.
        componentsByShare[packet.ShareId] = packet.Areas.Select(area => new ClaimMapAreaComponent(capi, packet, area)).ToList();
    }

    public void ReplaceAll(IEnumerable<ClaimMapSharePacket> entries)
    {
        ClearAll();
        foreach (var entry in entries)
        {
            SetShare(entry);
        }
    }

    public void ClearShare(string shareId)
    {
        if (componentsByShare.TryGetValue(shareId, out var components))
        {
            foreach (var component in components)
            {
                component.Dispose();
            }
        }

        componentsByShare.Remove(shareId);
        shares.Remove(shareId);
    }

    public override void Render(GuiElementMap mapElem, float dt)
    {
        foreach (var component in componentsByShare.Values.SelectMany(x => x))
        {
            component.Render(mapElem, dt);
        }
    }

    public override void OnMouseMoveClient(MouseEvent args, GuiElementMap mapElem, StringBuilder hoverText)
    {
        foreach (var component in componentsByShare.Values.SelectMany(x => x))
        {
            if (component.ContainsMouse(args, mapElem))
            {
                // Every component under the cursor adds its own line, so overlapping areas list
                // several names, even two lines from the same share.
                hoverText.AppendLine($"{component.DisplayName} ({component.OwnerName})");
            }
        }
    }

    public override void Dispose()
    {
        ClearAll();
        base.Dispose();
    }

    private void ClearAll()
    {
        foreach (var component in componentsByShare.Values.SelectMany(x => x))
        {
            component.Dispose();
        }

        componentsByShare.Clear();
        shares.Clear();
    }
}
