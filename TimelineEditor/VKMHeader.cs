/*
 * Builds and reads the fixed 512-byte header of a macro file. Serialize fills the buffer with
 * 0xFF, then writes each field at a fixed offset, padding or cutting text to that field's byte
 * width. DeSerialize reads the same offsets back and strips NUL padding from text.
 */
using System;
using System.Text;

namespace TimelineEditor
{
	public class VKMHeader
	{
		public const int HeaderSize = 512;

		public byte Version = 1;
		/// <summary>
		/// The MM/dd/yyyy format with the invariant culture is exactly 10 characters, the full
		/// width of the date field.
		/// </summary>
		public string Date = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
		public string DeviceCaptureID = string.Empty;
		public float SpeedMultiplier = 1.0f;
		public UInt32 MacroDataSize = 0;

		public string FileName = VKMHelper.UntitledVKM;
		public string Author = string.Empty;
		public string Comments = string.Empty;
		/// <summary>
		/// 85 is 0x55, which is the four axis bitmasks below ORed together, so both axes of both
		/// sticks are set.
		/// </summary>
		public byte JoystickAxisModes = 85;
		public byte LoopSettings;
				
		public static byte LEFT_STICK_X_AXIS_BITMASK = 1;
		public static byte LEFT_STICK_Y_AXIS_BITMASK = 4;
		public static byte LEFT_STICK_BOTH_AXIS_BITMASK = (byte)(LEFT_STICK_X_AXIS_BITMASK | LEFT_STICK_Y_AXIS_BITMASK);
		public static byte RIGHT_STICK_X_AXIS_BITMASK = 16;
		public static byte RIGHT_STICK_Y_AXIS_BITMASK = 64;
		public static byte RIGHT_STICK_BOTH_AXIS_BITMASK = (byte)(RIGHT_STICK_X_AXIS_BITMASK | RIGHT_STICK_Y_AXIS_BITMASK);

		public byte[] Serialize()
		{
			byte[] data = new byte[HeaderSize];
			int index;
			for (index = 0; index < data.Length; index++)
				data[index] = 0xFF;
			
			byte[] temp = null;
			UTF8Encoding encoding = new UTF8Encoding();

			temp = new byte[1] { Version };
			// index is reset to 0 here and then advanced by each previous field's width. This
			// gives offsets 1, 11, 31, 35, 39, 103, 135, 391 and 392, the ones DeSerialize reads,
			// and bytes 393–511 keep 0xFF.
			Array.Copy(temp, 0, data, index=0, temp.Length);

			temp = encoding.GetBytes(Date);
			Array.Copy(temp, 0, data, ++index, temp.Length<=10?temp.Length:10);

			temp = encoding.GetBytes(DeviceCaptureID);
			byte[] temp2 = new byte[20];
			// Text is copied into a zeroed buffer of the field's size, so shorter text is
			// NUL-padded. Longer text is cut at that byte count, which can split a multi-byte
			// UTF-8 character.
			Array.Copy(temp, temp2, temp.Length<=20?temp.Length:20);
			Array.Copy(temp2, 0, data, index+=10, temp2.Length);
			temp = BitConverter.GetBytes(SpeedMultiplier);
			Array.Copy(temp, 0, data, index+=20, temp.Length);
			temp = BitConverter.GetBytes(MacroDataSize);
			Array.Copy(temp, 0, data, index+=4, temp.Length);

			temp = encoding.GetBytes(FileName);
			temp2 = new byte[64];
			Array.Copy(temp, temp2, temp.Length<=64?temp.Length:64);
			Array.Copy(temp2, 0, data, index+=4, temp2.Length);
			temp = encoding.GetBytes(Author);
			temp2 = new byte[32];
			Array.Copy(temp, temp2, temp.Length<=32?temp.Length:32);
			Array.Copy(temp2, 0, data, index+=64, temp2.Length);
			temp = encoding.GetBytes(Comments);
			temp2 = new byte[256];
			Array.Copy(temp, temp2, temp.Length<=256?temp.Length:256);
			Array.Copy(temp2, 0, data, index+=32, temp2.Length);
			temp = new byte[1] { JoystickAxisModes };
			Array.Copy(temp, 0, data, index+=256, temp.Length);
			temp = new byte[1] { LoopSettings };
			Array.Copy(temp, 0, data, ++index, temp.Length);

			return data;
		}

		/// <summary>
		/// bytes must hold at least 393 bytes. The float and the size are read in BitConverter's
		/// machine byte order, the same order Serialize writes.
		/// </summary>
		public void DeSerialize(byte[] bytes)
		{		
			UTF8Encoding encoding = new UTF8Encoding();

			Version = bytes[0];
			Date = encoding.GetString(bytes, 1, 10).Replace("\0", "");
			DeviceCaptureID = encoding.GetString(bytes, 11, 20).Replace("\0", "");
			SpeedMultiplier = BitConverter.ToSingle(bytes, 31);
			MacroDataSize = BitConverter.ToUInt32(bytes, 35);
			FileName = encoding.GetString(bytes, 39, 64).Replace("\0", "");
			Author = encoding.GetString(bytes, 103, 32).Replace("\0", "");
			Comments = encoding.GetString(bytes, 135, 256).Replace("\0", "");
			JoystickAxisModes = bytes[391];
			// A 0xFF here, the value Serialize fills with, reads as 0.
			if (bytes[392] != Byte.MaxValue)
				LoopSettings = bytes[392];
			else
				LoopSettings = 0;
		}
	}
}
