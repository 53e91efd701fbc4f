/*
 * Tests the Voxeland forest and grass generators on small hand-made inputs. Terrain fills a Data
 * with a flat soil slab; ForestGenerator.Generate scatters tree points over a rectangle of it, and
 * ToData writes them back as blocks. GrassGenerator.Generate turns a height matrix and a tree list
 * into a matrix of grass types, which its ToData copies into Data inside a margin. Count tallies
 * one type in a matrix for the density checks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Voxeland;
using Xunit;

public class VoxelandTests
{
	// Flat terrain 3 blocks of soil type 1 over the area (10,20)-(69,79).
	static Data Terrain()
	{
		Data data = new Data();
		for (int x = 10; x < 70; x++)
			for (int z = 20; z < 80; z++) data.WriteColumn(x, z).AddBlocks(1, 3);
		return data;
	}

	[Fact]
	public void ForestGenerator_ScattersSeedsByTreeDistAndCullsBySoil()
	{
		TestWorld.Fresh();
		Data data = Terrain();
		ForestGenerator forest = new ForestGenerator { initialCount = 5, iterations = 3, treeDist = 4, soilTypes = new float[] { 0, 1 }, type = 9 };
		List<Vector3> trees = forest.Generate(data, 10, 20, 60, 60);

		Assert.True(trees.Count > 5);
		// Every tree stands on the slab's top, height 3, from the three blocks each column was
		// given.
		Assert.All(trees, t => Assert.Equal(3f, t.y));
		Assert.All(trees, t => Assert.InRange(t.x, 10, 69));
		// The first five points are the initialCount seeds and may lie anywhere on the area; each
		// later one keeps one cell in from every edge and lies more than treeDist = 4 from all
		// earlier points, the distance GetMinDist must report.
		for (int i = 5; i < trees.Count; i++)
		{
			Assert.InRange(trees[i].x, 11, 68);
			Assert.InRange(trees[i].z, 21, 78);
			float nearest = Enumerable.Range(0, i).Min(j => Vector3.Distance(trees[i], trees[j]));
			Assert.True(nearest > 4);
			Assert.Equal(nearest, forest.GetMinDist(trees[i], trees.Take(i).ToList()), 3);
		}

		forest.ToData(data, trees);
		Assert.All(trees, t => Assert.Equal((byte)9, data.GetTopType((int)t.x, (int)t.z)));
		// ToData puts one block of type 9 on the slab, lifting that column's top from 3 to 4.
		Assert.Equal(4, data.GetTopPoint((int)trees[5].x, (int)trees[5].z));

		forest.soilTypes = new float[] { 1, 0 };
		// Swapping the entries gives soil type 1 the value 0, and no tree survives on terrain that
		// is all type 1.
		Assert.Empty(forest.Generate(Terrain(), 10, 20, 60, 60));
	}

	static int Count(Matrix2<byte> g, byte type) { return g.array.Count(b => b == type); }

	[Fact]
	public void GrassGenerator_GrowsUnderTreesByHeightAndSpreadsForItsIterations()
	{
		TestWorld.Fresh();
		// 20x20 cells at (5,7); the band z < 10 is low ground, the rest high.
		Matrix2<float> heights = new Matrix2<float>(5, 7, 20, 20);
		for (int x = 5; x < 25; x++)
			for (int z = 7; z < 27; z++) heights[x, z] = z < 10 ? 0 : 1000;
		List<Vector3> trees = new List<Vector3> { new Vector3(15, 0, 20) };
		GrassGenerator gen = new GrassGenerator { type = 4, heightMinChance = 0, heightMaxChance = 1, noiseDensity = 0, spreadIterations = 0 };

		Matrix2<byte> grass = gen.Generate(heights, trees);
		Assert.Equal(4, grass[15, 20]);
		for (int x = 5; x < 25; x++) Assert.Equal(4, grass[x, 8]);
		Assert.Equal(0, grass[20, 20]);
		int planted = Count(grass, 4);
		// The low band holds 20 x 3 = 60 cells (z 7 to 9), and the single tree adds 1 to 5 more,
		// giving the 61 to 65 range.
		Assert.InRange(planted, 61, 65);

		gen.spreadIterations = 20;
		int spread = Count(gen.Generate(heights, trees), 4);
		Assert.InRange(spread, planted + 1, 399);

		gen.heightMaxChance = 0; gen.noiseDensity = 1;
		Assert.True(Count(gen.Generate(heights, null), 4) > 300);
	}

	[Fact]
	public void GrassGenerator_ToDataWritesEachRowInsideTheMargins()
	{
		TestWorld.Fresh();
		Matrix2<byte> grass = new Matrix2<byte>(5, 7, 10, 10);
		for (int x = 5; x < 15; x++)
			for (int z = 7; z < 17; z++) grass[x, z] = (byte)(1 + (x * 3 + z) % 5);
		Data data = new Data();
		// Grass already there past the interior's last row stays.
		data.WriteGrassColumn(8, 15).AddBlocks(9, 2);

		// With margin 2, the 10 x 10 matrix at (5, 7) writes only x 7 to 12 and z 9 to 14, so (6,
		// 9), inside the margin, stays 0.
		new GrassGenerator().ToData(data, grass, 2);

		for (int x = 7; x < 13; x++)
			for (int z = 9; z < 15; z++) Assert.Equal(grass[x, z], data.GetGrass(x, z));
		Assert.Equal(0, data.GetGrass(6, 9));
		Assert.Equal(new byte[] { 9, 9 }, new[] { data.GetGrass(8, 15), data.GetGrass(8, 16) });
	}
}
