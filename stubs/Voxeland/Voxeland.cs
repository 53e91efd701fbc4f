// Stand-in for the terrain plug-in's data, matrix and noise types, a small working replacement written from the calls in src/.
using System;
using System.Collections.Generic;

namespace Voxeland
{
	[Serializable]
	public class BaseGenerator
	{
		public byte type;
	}

	// Terrain as columns of stacked blocks, plus a grass layer of one byte per cell; any coordinates.
	public class Data
	{
		internal readonly Dictionary<(int, int), List<byte>> columns = new Dictionary<(int, int), List<byte>>();
		internal readonly Dictionary<(int, int), byte> grass = new Dictionary<(int, int), byte>();

		public Data() { }

		// Height of the column's top face: the number of blocks stacked there (0 when empty).
		public int GetTopPoint(int x, int z)
		{
			return columns.TryGetValue((x, z), out List<byte> c) ? c.Count : 0;
		}

		// Type of the column's top block (0 when empty).
		public byte GetTopType(int x, int z)
		{
			return columns.TryGetValue((x, z), out List<byte> c) && c.Count > 0 ? c[c.Count - 1] : (byte)0;
		}

		public Column WriteColumn(int x, int z)
		{
			return new Column(this, x, z, false);
		}

		// The grass-layer cells from (x, z) on along z.
		public Column WriteGrassColumn(int x, int z)
		{
			return new Column(this, x, z, true);
		}

		public byte GetGrass(int x, int z)
		{
			return grass.TryGetValue((x, z), out byte g) ? g : (byte)0;
		}
	}

	public class Column
	{
		readonly Data data;
		readonly int x, z;
		readonly bool grassLayer;

		internal Column(Data data, int x, int z, bool grassLayer)
		{
			this.data = data; this.x = x; this.z = z; this.grassLayer = grassLayer;
		}

		// Stacks count blocks of the type on top of a terrain column; on a grass column it fills cells along z.
		public void AddBlocks(byte type, int count)
		{
			if (grassLayer) {
				for (int i = 0; i < count; i++) data.grass[(x, z + i)] = type;
				return;
			}
			if (!data.columns.TryGetValue((x, z), out List<byte> c)) {
				c = new List<byte>();
				data.columns[(x, z)] = c;
			}
			for (int i = 0; i < count; i++) c.Add(type);
		}

		// Copies the matrix's line along y at (mx, mz): into the grass cells along z, or as the terrain column's blocks bottom up.
		public void FromMatrix(Matrix3<byte> matrix, int mx, int mz)
		{
			if (grassLayer) {
				for (int y = 0; y < matrix.sizeY; y++) data.grass[(x, z + y)] = matrix[mx, y, mz];
				return;
			}
			List<byte> c = new List<byte>();
			for (int y = 0; y < matrix.sizeY; y++) c.Add(matrix[mx, y, mz]);
			while (c.Count > 0 && c[c.Count - 1] == 0) c.RemoveAt(c.Count - 1);
			data.columns[(x, z)] = c;
		}
	}

	// A rectangle of cells in world coordinates, stored row by row along x, with a cursor pos (flat index).
	public class MatrixBase
	{
		public int offsetX, offsetZ, sizeX, sizeZ;
		public int pos;

		public void SetPos(int x, int z)
		{
			pos = (z - offsetZ) * sizeX + (x - offsetX);
		}

		public bool IsOnEdge(int x, int z)
		{
			return x == offsetX || x == offsetX + sizeX - 1 || z == offsetZ || z == offsetZ + sizeZ - 1;
		}

		public bool IsOnEdge(int flatIndex)
		{
			return IsOnEdge(offsetX + flatIndex % sizeX, offsetZ + flatIndex / sizeX);
		}
	}

	public class Matrix2<T> : MatrixBase
	{
		public T[] array;

		public Matrix2(int offsetX, int offsetZ, int sizeX, int sizeZ)
		{
			this.offsetX = offsetX; this.offsetZ = offsetZ; this.sizeX = sizeX; this.sizeZ = sizeZ;
			array = new T[sizeX * sizeZ];
		}

		// Same rectangle as the other matrix, empty cells.
		public Matrix2(MatrixBase rect) : this(rect.offsetX, rect.offsetZ, rect.sizeX, rect.sizeZ) { }

		public T this[int x, int z]
		{
			get { return array[(z - offsetZ) * sizeX + (x - offsetX)]; }
			set { array[(z - offsetZ) * sizeX + (x - offsetX)] = value; }
		}

		public T current { get { return array[pos]; } set { array[pos] = value; } }
		public T nextX { get { return array[pos + 1]; } set { array[pos + 1] = value; } }
		public T prevX { get { return array[pos - 1]; } set { array[pos - 1] = value; } }
		public T nextZ { get { return array[pos + sizeX]; } set { array[pos + sizeX] = value; } }
		public T prevZ { get { return array[pos - sizeX]; } set { array[pos - sizeX] = value; } }
	}

	public class Matrix3<T>
	{
		internal readonly int sizeX, sizeY, sizeZ;
		internal readonly T[] array;

		public Matrix3(int sizeX, int sizeY, int sizeZ)
		{
			this.sizeX = sizeX; this.sizeY = sizeY; this.sizeZ = sizeZ;
			array = new T[sizeX * sizeY * sizeZ];
		}

		public T this[int x, int y, int z]
		{
			get { return array[(z * sizeY + y) * sizeX + x]; }
			set { array[(z * sizeY + y) * sizeX + x] = value; }
		}
	}

	public static class Noise
	{
		static uint state = 2463534242;

		// Xorshift, fixed seed: a float in [0,1).
		public static float FastRandom()
		{
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return (state >> 8) * (1f / 16777216f);
		}

		// Fractal value noise in [0,1]: octaves of smoothly blended lattice values, the first with cells of the given size,
		// each next one half the size and detail times the weight.
		public static float Fractal(int x, int z, float size, float detail = 0.5f)
		{
			float sum = 0, weight = 1, total = 0;
			for (float s = size; s >= 1f; s /= 2) {
				sum += Lattice(x / s, z / s) * weight;
				total += weight;
				weight *= detail;
			}
			return total > 0 ? sum / total : Lattice(x, z);
		}

		static float Lattice(float fx, float fz)
		{
			int x0 = (int)Math.Floor(fx), z0 = (int)Math.Floor(fz);
			float tx = fx - x0, tz = fz - z0;
			tx = tx * tx * (3 - 2 * tx);
			tz = tz * tz * (3 - 2 * tz);
			float a = Hash(x0, z0) + (Hash(x0 + 1, z0) - Hash(x0, z0)) * tx;
			float b = Hash(x0, z0 + 1) + (Hash(x0 + 1, z0 + 1) - Hash(x0, z0 + 1)) * tx;
			return a + (b - a) * tz;
		}

		static float Hash(int x, int z)
		{
			uint h = (uint)x * 374761393u + (uint)z * 668265263u;
			h = (h ^ (h >> 13)) * 1274126177u;
			h ^= h >> 16;
			return (h & 0xFFFFFF) * (1f / 16777215f);
		}
	}
}
