/*
 * Carries the full set of shares, replacing every share held before.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace IxmeZo.Shared.ClaimMap;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class ClaimMapSyncPacket
{
    public List<ClaimMapSharePacket> Entries { get; set; } = new();
}
