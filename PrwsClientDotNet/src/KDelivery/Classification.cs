/*
 * Declares the wire-level classification enum. Each member's protobuf name and number are fixed by
 * its ProtoEnum attribute, and UNK, being 0, is the default value.
 */
namespace KDelivery
{
  [global::ProtoBuf.ProtoContract(Name=@"Classification")]
  public enum Classification
  {

    [global::ProtoBuf.ProtoEnum(Name=@"UNK", Value=0)]
    UNK = 0,

    [global::ProtoBuf.ProtoEnum(Name=@"GW", Value=1)]
    GW = 1,

    [global::ProtoBuf.ProtoEnum(Name=@"MW", Value=2)]
    MW = 2,

    [global::ProtoBuf.ProtoEnum(Name=@"SUSPECT", Value=3)]
    SUSPECT = 3,

    [global::ProtoBuf.ProtoEnum(Name=@"COMPROMISED", Value=4)]
    COMPROMISED = 4
  }

}
