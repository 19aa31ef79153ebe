using System;

/// <summary>
/// Holds one packet's bytes, either in a new buffer of maxPacketSize (1450) bytes or in a caller's
/// array, with length bounding what bytes and allBytesTuple expose; the length setter throws above
/// the buffer size.
/// </summary>
public class PacketChunk {
	public const int maxPacketSize = 1450;
	int _length = 0;
	public int length {
		get { return _length; }
		set {
			if (value > _bytes.Length) throw new Exception();
			_length = value;
		}
	}

	byte[] _bytes;
	public Span<byte> bytes => new Span<byte>(_bytes, 0, length);
	public Tuple<byte[], int> allBytesTuple => new Tuple<byte[], int>(_bytes, length);

    public PacketChunk(byte[] bytesIn = null) {
		if (bytesIn != null) {
			_bytes = bytesIn;
			length = _bytes.Length;
		} else _bytes = new byte[maxPacketSize];
	}

	public PacketChunk(Int32 size) : this(null) {
		length = size;
		if (length > maxPacketSize) {
			throw new Exception("packet size too big!");
		}
	}

	/// <summary>
	/// The first byte is read as the type, and an empty chunk is Invalid.
	/// </summary>
	public PacketType getPacketType() {
		if (length < 1) return PacketType.Invalid;
		return (PacketType)bytes[0];
	}
}
