using ProtoBuf;

namespace IxmeZo.Shared.ClaimMap;

/// <summary>One claimed area; the block bounds are inclusive.</summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class ClaimMapAreaPacket
{
    public int MinX { get; set; }
    public int MinZ { get; set; }
    public int MaxX { get; set; }
    public int MaxZ { get; set; }
}
