// Stand-in for MadMaps.Common.Collections.Serializable2DByteArray (terrain tools): real row-major 2D byte storage.
using System;

namespace MadMaps.Common.Collections
{
	[Serializable]
	public class Serializable2DByteArray
	{
		public int Width;
		public int Height;
		public byte[] Data;

		public Serializable2DByteArray() : this(0, 0) { }

		public Serializable2DByteArray(int width, int height)
		{
			Width = width;
			Height = height;
			Data = new byte[width * height];
		}

		public byte this[int u, int v]
		{
			get
			{
				if (u < 0 || v < 0 || u >= Width || v >= Height) throw new IndexOutOfRangeException();
				return Data[u + v * Width];
			}
			set
			{
				if (u < 0 || v < 0 || u >= Width || v >= Height) throw new IndexOutOfRangeException();
				Data[u + v * Width] = value;
			}
		}
	}
}
