using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TimelineEditor
{
	public class Packet
	{
		public ushort Frame = 0;
		public PacketTypes PacketType = PacketTypes.None;
		public Resource Resource = null;

		/// <summary>
		/// Layout is one PacketType byte, then the resource bytes; an LED off packet carries only
		/// the ID, as the reader takes it. Frame is not written, and Resource must be set.
		/// </summary>
		public byte[] Serialize()
		{
			List<byte> ret = new List<byte>();
			ret.Add((byte)PacketType);
			ret.AddRange(PacketType == PacketTypes.LEDOutputOff ? new byte[] { Resource.ResourceID } : Resource.Serialize());
			return ret.ToArray();
		}
	}

	public abstract class Resource
	{
		public byte ResourceID;
		public virtual byte[] Serialize()
		{
			return new byte[] { };
		}
	}

	public class LEDResource : Resource
	{
		public byte R = 0;
		public byte G = 0;
		public byte B = 0;

		public override byte[] Serialize()
		{
			return new byte[] { ResourceID, R, G, B };
		}
	}

	public class TriggerResource : Resource
	{
		public override byte[] Serialize()
		{
			return new byte[] { ResourceID };
		}
	}

	public class DigitalResource : Resource
	{
		public override byte[] Serialize()
		{
			return new byte[] { ResourceID };
		}
	}

	public class JoystickResource : Resource
	{
		public UInt16 Tween = 0;
		public byte StartValue = 0;
		public byte EndValue = 0;

		public override byte[] Serialize()
		{
			List<byte> ret = new List<byte>();
			ret.Add(ResourceID);
			// All-zero movement writes only the ID. Otherwise 5 bytes are written: ID, Tween in
			// BitConverter byte order, start, end.
			if (Tween != 0 || StartValue != 0 || EndValue != 0)
			{
				ret.AddRange(BitConverter.GetBytes(Tween));
				ret.Add(StartValue);
				ret.Add(EndValue);
			}
			return ret.ToArray();
		}
	}
}
