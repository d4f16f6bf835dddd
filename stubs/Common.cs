// Stand-in for the game's API (Vintagestory.API.Common): only what the mod calls.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common;

public enum EnumAppSide { Server, Client }

public enum EnumSeason { Spring, Summer, Fall, Winter }

public abstract class ModSystem
{
    public virtual bool ShouldLoad(EnumAppSide forSide) => true;

    public virtual void StartClientSide(ICoreClientAPI api) { }

    public virtual void Dispose() { }
}

public interface ICoreAPI
{
    ModLoader ModLoader { get; }

    T? LoadModConfig<T>(string filename);

    void StoreModConfig<T>(T jsonSerializeableData, string filename);
}

public class ModLoader
{
    public List<ModSystem> Systems { get; } = new();

    public T GetModSystem<T>() where T : ModSystem => Systems.OfType<T>().First();
}

public class Player
{
    public Entity Entity { get; } = new();
}

/// <summary>The host sets the season.</summary>
public class GameCalendar
{
    public EnumSeason Season { get; set; }

    /// <summary>
    /// Ignores the position, unlike the game, whose season depends on the position's hemisphere.
    /// </summary>
    public EnumSeason GetSeason(BlockPos pos) => Season;
}
