/*
 * Defines the protobuf Header message: muid, product and fn are always written, while module and
 * version are optional. Each optional field keeps a nullable backing value and a *Specified
 * property. protobuf-net calls the private ShouldSerialize* and Reset* methods by name to decide
 * whether to write the field and to clear it.
 */
namespace PRWS
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Header")]
  public class Header : global::ProtoBuf.IExtensible
  {
    private byte[] _muid;
    private uint _product;
    /// <summary>
    /// Null means the optional module field is absent, which is what moduleSpecified reports.
    /// </summary>
    private uint? _module = null;
    private uint _fn;
    private byte[] _version;
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    private global::ProtoBuf.IExtension extensionObject;

    public Header() {}

    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"muid", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public byte[] muid
    {
      get { return _muid; }
      set { _muid = value; }
    }

    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"product", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint product
    {
      get { return _product; }
      set { _product = value; }
    }

    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"module", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint module
    {
      // Returns 0 when unset, so a 0 here is ambiguous; check moduleSpecified to tell an explicit
      // 0 from absence.
      get { return _module ?? default(uint); }
      set { _module = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool moduleSpecified
    {
      get { return _module != null; }
      // Acts only when the requested state differs from the current one. Setting true on an unset
      // module stores 0, the getter's default, and setting false drops the value back to null.
      set { if (value == (_module == null)) _module = value ? this.module : (uint?)null; }
    }
    private bool ShouldSerializemodule() { return this.moduleSpecified; }
    private void Resetmodule() { this.moduleSpecified = false; }

    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"fn", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint fn
    {
      get { return _fn; }
      set { _fn = value; }
    }

    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"version", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public byte[] version
    {
      get { return _version ?? default(byte[]); }
      set { _version = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool versionSpecified
    {
      get { return _version != null; }
      set { if (value == (_version == null)) _version = value ? this.version : (byte[])null; }
    }
    private bool ShouldSerializeversion() { return this.versionSpecified; }
    /// <summary>
    /// Clearing sets _version to null, so the field is omitted on the next serialization.
    /// </summary>
    private void Resetversion() { this.versionSpecified = false; }

    #region IExtensible/discriminator
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    #endregion
  }
}
