// Stand-in for the game's API (Vintagestory.API.MathTools): only what the mod calls.
namespace Vintagestory.API.MathTools;

public class Vec2f
{
    public float X, Y;
}

public class Vec3d
{
    public double X, Y, Z;

    public Vec3d(double x, double y, double z) => (X, Y, Z) = (x, y, z);
}

public class BlockPos
{
    public int X, Y, Z;

    public BlockPos(int x, int y, int z) => (X, Y, Z) = (x, y, z);
}
