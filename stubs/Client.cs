// Stand-in for the game's API (Vintagestory.API.Client): what the mod calls, and what a host needs
// to play the game's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace Vintagestory.API.Client;

public interface ICoreClientAPI : ICoreAPI
{
    ClientEvents Event { get; }
    ClientNetwork Network { get; }
    ClientWorld World { get; }
    AmbientManager Ambient { get; }
    ClientRenderer Render { get; }
}

/// <summary>Created by the host; mod configs are JSON files in configFolder.</summary>
public class ClientApi : ICoreClientAPI
{
    private readonly string configFolder;

    public ModLoader ModLoader { get; } = new();
    public ClientEvents Event { get; } = new();
    public ClientNetwork Network { get; } = new();
    public ClientWorld World { get; } = new();
    public AmbientManager Ambient { get; } = new();
    public ClientRenderer Render { get; } = new();

    public ClientApi(string configFolder)
    {
        this.configFolder = configFolder;
        ModLoader.Systems.Add(new WorldMapManager(this));
    }

    public T? LoadModConfig<T>(string filename)
    {
        string path = Path.Combine(configFolder, filename);
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
    }

    public void StoreModConfig<T>(T jsonSerializeableData, string filename)
    {
        Directory.CreateDirectory(configFolder);
        File.WriteAllText(Path.Combine(configFolder, filename), JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
    }
}

public class ClientEvents
{
    private readonly Dictionary<long, TickListener> listeners = new();
    private readonly Queue<Action> mainThreadTasks = new();
    private long lastListenerId;

    public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval)
    {
        listeners[++lastListenerId] = new TickListener(onGameTick, millisecondInterval);
        return lastListenerId;
    }

    public void UnregisterGameTickListener(long listenerId) => listeners.Remove(listenerId);

    public void EnqueueMainThreadTask(Action action, string code) => mainThreadTasks.Enqueue(action);

    public void RunFrame()
    {
        while (mainThreadTasks.TryDequeue(out var task))
        {
            task();
        }
    }

    /// <summary>Each listener fires once for every full interval.</summary>
    public void PassTime(int milliseconds)
    {
        foreach (var listener in listeners.Values.ToList())
        {
            for (listener.Elapsed += milliseconds; listener.Elapsed >= listener.Interval; listener.Elapsed -= listener.Interval)
            {
                listener.OnTick(listener.Interval / 1000f);
            }
        }
    }

    private record TickListener(Action<float> OnTick, int Interval)
    {
        public int Elapsed;
    }
}

public class ClientNetwork
{
    private readonly Dictionary<string, ClientChannel> channels = new();

    public ClientChannel RegisterChannel(string channelName) => channels[channelName] = new ClientChannel();

    public void ReceiveServerPacket(string channelName, object packet) => channels[channelName].Receive(packet);
}

public class ClientChannel
{
    private readonly Dictionary<Type, Delegate?> handlers = new();

    public ClientChannel RegisterMessageType<T>()
    {
        handlers.Add(typeof(T), null);
        return this;
    }

    public ClientChannel SetMessageHandler<T>(Action<T> handler)
    {
        handlers[typeof(T)] = handler;
        return this;
    }

    internal void Receive(object packet)
    {
        // As on the network, the handler gets a copy read back from protobuf bytes.
        var handler = handlers[packet.GetType()];
        using var stream = new MemoryStream();
        Serializer.NonGeneric.Serialize(stream, packet);
        stream.Position = 0;
        handler?.DynamicInvoke(Serializer.NonGeneric.Deserialize(packet.GetType(), stream));
    }
}

public class ClientWorld
{
    public Player? Player { get; set; }
    public GameCalendar Calendar { get; } = new();
}

public class AmbientManager
{
    public AmbientModifier Base { get; } = new() { SceneBrightness = new WeightedFloat { Value = 1, Weight = 1 } };
    public Dictionary<string, AmbientModifier> CurrentModifiers { get; } = new();
}

public class AmbientModifier
{
    public WeightedFloat SceneBrightness = null!;

    public AmbientModifier EnsurePopulated()
    {
        SceneBrightness ??= new WeightedFloat();
        return this;
    }
}

public class WeightedFloat
{
    public float Value;
    public float Weight;

    public void Set(float value, float weight) => (Value, Weight) = (value, weight);
}

public class ClientRenderer
{
    private int lastTextureId;

    public Dictionary<int, LoadedTexture> Textures { get; } = new();

    public List<TextureDraw> Draws { get; } = new();

    /// <summary>
    /// linearMag and clampMode are ignored and the pixel array is only kept, unlike the game, which
    /// uploads the pixels to the graphics card.
    /// </summary>
    public void LoadOrUpdateTextureFromRgba(int[] rgba, bool linearMag, int clampMode, ref LoadedTexture intoTexture)
    {
        if (intoTexture.TextureId == 0)
        {
            intoTexture.TextureId = ++lastTextureId;
        }

        intoTexture.Pixels = rgba;
        Textures[intoTexture.TextureId] = intoTexture;
    }

    /// <summary>
    /// Only records the call, dropping z, unlike the game, which draws the texture on screen.
    /// </summary>
    public void Render2DTexture(int textureid, float posX, float posY, float width, float height, float z) => Draws.Add(new(textureid, posX, posY, width, height));
}

/// <summary>One Render2DTexture call.</summary>
public record TextureDraw(int TextureId, float X, float Y, float Width, float Height);

public class LoadedTexture
{
    private readonly ICoreClientAPI capi;

    public int TextureId;
    public int[] Pixels = Array.Empty<int>();

    /// <summary>
    /// width and height are ignored, unlike the game's LoadedTexture, which keeps them as Width and
    /// Height.
    /// </summary>
    public LoadedTexture(ICoreClientAPI capi, int textureId, int width, int height)
    {
        this.capi = capi;
        TextureId = textureId;
    }

    /// <summary>
    /// Only forgets the texture entry, unlike the game, which deletes the texture on the graphics
    /// card.
    /// </summary>
    public void Dispose() => capi.Render.Textures.Remove(TextureId);
}

public class MouseEvent
{
    public int X { get; }
    public int Y { get; }

    public MouseEvent(int x, int y) => (X, Y) = (x, y);
}

public class ElementBounds
{
    public double renderX;
    public double renderY;
}
