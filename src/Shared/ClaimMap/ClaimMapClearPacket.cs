/*
 * Carries the id of one share to remove from the claim map.
 */
using ProtoBuf;

namespace IxmeZo.Shared.ClaimMap;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class ClaimMapClearPacket
{
    public string ShareId { get; set; } = "";
}
