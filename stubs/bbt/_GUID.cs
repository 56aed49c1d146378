// Stand-in for the native graph engine's GUID (Windows' GUID layout, 16 bytes); see stubs/bbt in the README.
namespace bbt.directshow
{
	public unsafe struct _GUID
	{
		public uint Data1;
		public ushort Data2;
		public ushort Data3;
		public fixed byte Data4[8];

		// A FOURCC media subtype is {FOURCC-0000-0010-8000-00AA00389B71}; the major types share that base.
		internal static _GUID FromFourCC(uint fourcc)
		{
			_GUID guid = new _GUID { Data1 = fourcc, Data2 = 0x0000, Data3 = 0x0010 };
			byte[] tail = { 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71 };
			for (int i = 0; i < 8; i++)
			{
				guid.Data4[i] = tail[i];
			}
			return guid;
		}
	}
}
