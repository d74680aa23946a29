/*
 * Protocol Buffers record of a timestamp, version and revision, tagged 1 to 3.
 */
namespace App {

using ProtoBuf;
using System;

[ProtoContract]
public class SyncRecord {
  [ProtoMember(1)]
  public DateTime Timestamp;
  [ProtoMember(2)]
  public int Version;
  [ProtoMember(3)]
  public int Revision;
}

}
