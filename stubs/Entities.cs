// Stand-in for the game's API (Vintagestory.API.Common.Entities): only what the mod calls.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities;

public class Entity
{
    public EntityPos Pos { get; } = new();
}

public class EntityPos
{
    public double X, Y, Z;

    public BlockPos AsBlockPos => new((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));
}
