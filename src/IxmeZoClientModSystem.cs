/*
 * Runs only on the client and does two separate jobs. Claim-map packets arrive on one network
 * channel, are moved onto the main thread and are handed to the single ClaimMapLayer registered
 * with the world map; all are held as one full sync until that layer can be found. A one-second tick
 * checks the player's season and, in winter, installs an ambient modifier that raises scene
 * brightness, removing it otherwise. Dispose stops both ticks and drops the modifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxmeZo.Client.ClaimMap;
using IxmeZo.Shared.ClaimMap;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IxmeZo.Client;

public class IxmeZoClientModSystem : ModSystem
{
    private ICoreClientAPI? capi;
    private WorldMapManager? mapmgr;
    private WinterVisibilityConfig? visibilityConfig;
    private ClaimMapLayer? layer;
    /// <summary>
    /// Latest full sync not yet applied, with the shares and clears that came after it. A newer sync
    /// overwrites it, and ApplyPendingSync clears it only after the layer has taken it.
    /// </summary>
    private ClaimMapSyncPacket? pendingSync;
    private long resolveTickId;
    private long winterVisibilityTickId;
    private const string WinterVisibilityModifierKey = "ixmezo-winter-visibility";
    private const string WinterVisibilityConfigFileName = "ixmezoclient.json";

    public override bool ShouldLoad(EnumAppSide forSide)
    {
        return forSide == EnumAppSide.Client;
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        capi = api;
        visibilityConfig = api.LoadModConfig<WinterVisibilityConfig>(WinterVisibilityConfigFileName) ?? new WinterVisibilityConfig();
        // Saving straight after loading writes out the default values when no config file existed.
        api.StoreModConfig(visibilityConfig, WinterVisibilityConfigFileName);
        winterVisibilityTickId = api.Event.RegisterGameTickListener(_ => UpdateWinterVisibility(), 1000);
        mapmgr = api.ModLoader.GetModSystem<WorldMapManager>();
        mapmgr.RegisterMapLayer<ClaimMapLayer>("Galrinor Claims", 2.0);
        ResolveLayer();
        // Retries a held sync every 1000 ms in case no ClaimMapLayer was in MapLayers yet when the
        // packet arrived.
        resolveTickId = api.Event.RegisterGameTickListener(_ => ApplyPendingSync(), 1000);
        api.Network
            .RegisterChannel("ixmezo.claimmap")
            .RegisterMessageType<ClaimMapSharePacket>()
            .RegisterMessageType<ClaimMapClearPacket>()
            .RegisterMessageType<ClaimMapSyncPacket>()
            .SetMessageHandler<ClaimMapSharePacket>(OnShare)
            .SetMessageHandler<ClaimMapClearPacket>(OnClear)
            .SetMessageHandler<ClaimMapSyncPacket>(OnSync);
    }

    private void OnShare(ClaimMapSharePacket packet)
    {
        capi!.Event.EnqueueMainThreadTask(() =>
        {
            ApplyPendingSync();
            if (ResolveLayer() == null)
            {
                HoldWithout(packet.ShareId).Add(packet);
            }

            layer?.SetShare(packet);
        }, "ixmezo-claimmap-share");
    }

    private void OnClear(ClaimMapClearPacket packet)
    {
        capi!.Event.EnqueueMainThreadTask(() =>
        {
            ApplyPendingSync();
            if (ResolveLayer() == null)
            {
                HoldWithout(packet.ShareId);
            }

            layer?.ClearShare(packet.ShareId);
        }, "ixmezo-claimmap-clear");
    }

    private void OnSync(ClaimMapSyncPacket packet)
    {
        capi!.Event.EnqueueMainThreadTask(() =>
        {
            pendingSync = packet;
            ApplyPendingSync();
        }, "ixmezo-claimmap-sync");
    }

    /// <summary>Drops the share from the held sync, started if none is held; returns its entries.</summary>
    private List<ClaimMapSharePacket> HoldWithout(string shareId)
    {
        pendingSync ??= new ClaimMapSyncPacket();
        pendingSync.Entries.RemoveAll(entry => entry.ShareId == shareId);
        return pendingSync.Entries;
    }

    private ClaimMapLayer? ResolveLayer()
    {
        // Caches the first ClaimMapLayer found; while none exists, each call searches again and
        // returns null.
        layer ??= mapmgr!.MapLayers.OfType<ClaimMapLayer>().FirstOrDefault();
        return layer;
    }

    private void ApplyPendingSync()
    {
        if (pendingSync == null)
        {
            return;
        }

        // Without a layer the packet stays pending for the next tick instead of being lost.
        var resolved = ResolveLayer();
        if (resolved == null)
        {
            return;
        }

        resolved.ReplaceAll(pendingSync.Entries);
        pendingSync = null;
    }

    public override void Dispose()
    {
        if (resolveTickId != 0)
        {
            capi!.Event.UnregisterGameTickListener(resolveTickId);
        }

        pendingSync = null;
        layer = null;
        if (winterVisibilityTickId != 0)
        {
            capi!.Event.UnregisterGameTickListener(winterVisibilityTickId);
        }

        capi!.Ambient.CurrentModifiers.Remove(WinterVisibilityModifierKey);
        base.Dispose();
    }

    private void UpdateWinterVisibility()
    {
        if (!visibilityConfig!.EnableWinterVisibility || capi!.World.Player?.Entity == null)
        {
            capi!.Ambient.CurrentModifiers.Remove(WinterVisibilityModifierKey);
            return;
        }

        if (capi.World.Calendar.GetSeason(capi.World.Player.Entity.Pos.AsBlockPos) != EnumSeason.Winter)
        {
            capi.Ambient.CurrentModifiers.Remove(WinterVisibilityModifierKey);
            return;
        }

        float vanillaSceneBrightness = GetVanillaSceneBrightness();
        // The factor is held to 1–2 and the result to 0–2. A blended brightness of 0.8 with the
        // default 1.15 gives 0.92, while a factor of 3 is cut to 2, giving 1.6.
        float multiplier = Math.Clamp(visibilityConfig.WinterSceneBrightnessMultiplier, 1f, 2f);
        float targetSceneBrightness = Math.Clamp(vanillaSceneBrightness * multiplier, 0f, 2f);
        var modifier = new AmbientModifier().EnsurePopulated();
        // Under the blending rule mirrored in GetVanillaSceneBrightness, weight 1 makes this value
        // replace the brightness the other modifiers produce.
        modifier.SceneBrightness.Set(targetSceneBrightness, 1f);
        capi.Ambient.CurrentModifiers[WinterVisibilityModifierKey] = modifier;
    }

    /// <summary>
    /// Rebuilds the brightness the scene would have without this mod. It starts from the base value
    /// and lets each other modifier pull it toward its own value by its clamped weight. For
    /// example, base 1.0 and a modifier of 0.5 at weight 0.4 give 0.4·0.5 + 0.6·1.0 = 0.8.
    /// </summary>
    private float GetVanillaSceneBrightness()
    {
        float sceneBrightness = capi!.Ambient.Base.SceneBrightness.Value;
        foreach (var pair in capi.Ambient.CurrentModifiers)
        {
            // Skipping this mod's own entry keeps the multiplier from compounding on every tick.
            if (pair.Key == WinterVisibilityModifierKey)
            {
                continue;
            }

            var modifier = pair.Value.SceneBrightness;
            float weight = Math.Clamp(modifier.Weight, 0f, 1f);
            sceneBrightness = weight * modifier.Value + (1f - weight) * sceneBrightness;
        }

        return sceneBrightness;
    }
}

public class WinterVisibilityConfig
{
    public bool EnableWinterVisibility = true;
    public float WinterSceneBrightnessMultiplier = 1.15f;
}
