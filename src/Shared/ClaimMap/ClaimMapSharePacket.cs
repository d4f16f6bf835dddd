/*
 * One owner's named, coloured set of claimed areas; a later share with the same ShareId replaces
 * it.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace IxmeZo.Shared.ClaimMap;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class ClaimMapSharePacket
{
    public string ShareId { get; set; } = "";
    public string OwnerName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public int Rgba { get; set; }
    public List<ClaimMapAreaPacket> Areas { get; set; } = new();
}
