/*
 * Defines protobuf-net message contracts for two request/response exchanges. In the first, a query
 * lists file names and the response gives each file's name, version and download path. In the
 * second, a query carries a timestamp and the response returns a server timestamp and a list of
 * commands. Every class implements IExtensible, so fields not declared here are kept in a
 * per-object extension holder when read and are written back on serialization. Repeated fields are
 * getter-only properties over readonly lists, so callers and the deserializer add items to the
 * existing list instead of replacing it.
 */
namespace PManteinance
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ProductFileInfoQuery")]
  public class ProductFileInfoQuery : global::ProtoBuf.IExtensible
  {

    /// <summary>
    /// The list is created with the object and can never be replaced, so FileNames is never null.
    /// An empty list writes nothing for field 1.
    /// </summary>
    private readonly global::System.Collections.Generic.List<string> _FileNames = new global::System.Collections.Generic.List<string>();
    [global::ProtoBuf.ProtoMember(1, Name=@"FileNames", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<string> FileNames
    {
      get { return _FileNames; }
    }

    #region IExtensible/discriminator
    /// <summary>
    /// Holds unknown fields so they survive a round trip. XmlIgnore and Browsable(false) keep it
    /// out of XML serialization and property grids.
    /// </summary>
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Implemented explicitly so it stays off the public surface. With createIfMissing false it
    /// returns the current holder, which is null until something creates it.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    #endregion
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ProductFileInfoResponse")]
  public class ProductFileInfoResponse : global::ProtoBuf.IExtensible
  {

    /// <summary>
    /// Each entry is a nested FileInfo message under tag 1. Like FileNames, this list is never null
    /// and starts empty.
    /// </summary>
    private readonly global::System.Collections.Generic.List<ProductFileInfoResponse.FileInfo> _Files = new global::System.Collections.Generic.List<ProductFileInfoResponse.FileInfo>();
    [global::ProtoBuf.ProtoMember(1, Name=@"Files", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<ProductFileInfoResponse.FileInfo> Files
    {
      get { return _Files; }
    }
    /// <summary>
    /// Its three string fields have no initializer, so each stays null until set. All three are
    /// marked IsRequired in the contract.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FileInfo")]
    public class FileInfo : global::ProtoBuf.IExtensible
    {

      private string _Name;
      [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"Name", DataFormat = global::ProtoBuf.DataFormat.Default)]
      public string Name
      {
        get { return _Name; }
        set { _Name = value; }
      }

      private string _Version;
      [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"Version", DataFormat = global::ProtoBuf.DataFormat.Default)]
      public string Version
      {
        get { return _Version; }
        set { _Version = value; }
      }

      private string _DownloadPath;
      [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"DownloadPath", DataFormat = global::ProtoBuf.DataFormat.Default)]
      public string DownloadPath
      {
        get { return _DownloadPath; }
        set { _DownloadPath = value; }
      }

      #region IExtensible/discriminator
      [global::System.Xml.Serialization.XmlIgnore]
      [global::System.ComponentModel.Browsable(false)]
      private global::ProtoBuf.IExtension extensionObject;
      global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
      #endregion
    }

    #region IExtensible/discriminator
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    #endregion
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PendingCommandsQuery")]
  public class PendingCommandsQuery : global::ProtoBuf.IExtensible
  {

    /// <summary>
    /// FixedSize encodes the value as a fixed32, which always takes four bytes: 0 and 4000000000
    /// both take four, where a varint would take one and five. IsRequired means it is written even
    /// when it is 0.
    /// </summary>
    private uint _LastRequestTimeStamp;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"LastRequestTimeStamp", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint LastRequestTimeStamp
    {
      get { return _LastRequestTimeStamp; }
      set { _LastRequestTimeStamp = value; }
    }

    #region IExtensible/discriminator
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    #endregion
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PendingCommandsResponse")]
  public class PendingCommandsResponse : global::ProtoBuf.IExtensible
  {

    /// <summary>
    /// Uses the same fixed32, always-written encoding as LastRequestTimeStamp.
    /// </summary>
    private uint _ServerTimeStamp;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"ServerTimeStamp", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint ServerTimeStamp
    {
      get { return _ServerTimeStamp; }
      set { _ServerTimeStamp = value; }
    }

    /// <summary>
    /// An empty list writes no field 2, and a message without field 2 deserializes to an empty
    /// list, not null.
    /// </summary>
    private readonly global::System.Collections.Generic.List<PendingCommandsResponse.Command> _Commands = new global::System.Collections.Generic.List<PendingCommandsResponse.Command>();
    [global::ProtoBuf.ProtoMember(2, Name=@"Commands", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<PendingCommandsResponse.Command> Commands
    {
      get { return _Commands; }
    }
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Command")]
    public class Command : global::ProtoBuf.IExtensible
    {

      /// <summary>
      /// Required fixed32 identifier, written even when it is 0.
      /// </summary>
      private uint _CommandId;
      [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"CommandId", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
      public uint CommandId
      {
        get { return _CommandId; }
        set { _CommandId = value; }
      }

      /// <summary>
      /// Starts as "" and carries DefaultValue(""), so protobuf-net skips writing it when it equals
      /// "". A message lacking field 2 reads back as "" rather than null.
      /// </summary>
      private string _Params = "";
      [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"Params", DataFormat = global::ProtoBuf.DataFormat.Default)]
      [global::System.ComponentModel.DefaultValue("")]
      public string Params
      {
        get { return _Params; }
        set { _Params = value; }
      }

      #region IExtensible/discriminator
      [global::System.Xml.Serialization.XmlIgnore]
      [global::System.ComponentModel.Browsable(false)]
      private global::ProtoBuf.IExtension extensionObject;
      global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
      #endregion
    }

    #region IExtensible/discriminator
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    #endregion
  }

}
