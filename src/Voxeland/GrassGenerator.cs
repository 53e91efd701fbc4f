/*
 * Builds a grass map the size of a height map and writes it into voxel data. Generate layers four
 * passes onto one Matrix2: patches around tree positions, a random chance that falls as height
 * rises, fractal noise patches, and a spread step that copies grass cells onto their neighbours.
 * Every pass only writes the generator's type or a copied cell value, so later passes add grass
 * and never clear it. ToData then copies each x row into a one-wide matrix and writes it as a
 * grass column.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voxeland
{
    [Serializable]
    public class GrassGenerator : BaseGenerator
    {
        public float heightMinHeight = 50f;
        public float heightMaxHeight = 100f;
        public float heightMinChance = 0.01f;
        public float heightMaxChance = 0.2f;

        public int spreadIterations = 10000;
        public float noiseSize = 40;
        public float noiseDensity = 0.25f;


        public Matrix2<byte> Generate(Matrix2<float> heights, List<Vector3> trees)
        {
            Matrix2<byte> grass = new Matrix2<byte>( heights );

            // Trees are optional; with null the map starts with no tree patches.
            if (trees != null)
            {
                for (int i = 0; i < trees.Count; i++)
                {
                    int posX = (int)trees[i].x;
                    int posZ = (int)trees[i].z;

                    grass[posX, posZ] = type;

                    // Edge cells are skipped because the next and prev setters reach one cell
                    // outside them.
                    if (grass.IsOnEdge( posX, posZ )) continue;

                    // SetPos must come first; nextX, nextZ, prevX and prevZ act relative to it.
                    grass.SetPos( posX, posZ );

                    if (Noise.FastRandom() > 0.5f) grass.nextX = type;
                    if (Noise.FastRandom() > 0.5f) grass.nextZ = type;
                    if (Noise.FastRandom() > 0.5f) grass.prevX = type;
                    if (Noise.FastRandom() > 0.5f) grass.prevZ = type;
                }
            }

            for (int i = heights.offsetX; i < heights.offsetX + heights.sizeX; i++)
                for (int j = heights.offsetZ; j < heights.offsetZ +  heights.sizeZ; j++)
                {
                    // With min 50 and max 100, height 100 gives 0, which is then clamped to 0.01.
                    float h = 1 - (heights[i, j] - heightMinHeight) / (heightMaxHeight - heightMinHeight);
                    // A height of 95 gives 0.1 and passes unchanged, while 50 gives 1 and is
                    // clamped to heightMaxChance.
                    h = Mathf.Clamp( h, heightMinChance, heightMaxChance );

                    if (h > Noise.FastRandom()) grass[i, j] = type;
                }


            
            for (int i = grass.offsetX; i < grass.offsetX + grass.sizeX; i++)
                for (int j = grass.offsetZ; j < grass.offsetZ + grass.sizeZ; j++)
                {
                    // With noiseDensity 0.25 a cell gets grass where the fractal exceeds 0.75.
                    if (Noise.Fractal( i, j, noiseSize, 0.5f ) > 1 - noiseDensity) grass[i, j] = type;
                }



            for (int t = 0; t < spreadIterations; t++)
            {
                // Picks a random flat index, then scans forward to the first non-zero cell,
                // stopping at the last index so the scan never leaves the array.
                int posInd = (int)(Noise.FastRandom() * grass.array.Length);

                while (grass.array[posInd] == 0 && posInd < grass.array.Length - 1) posInd++;

                // The edge test here takes the flat index; an edge hit skips this iteration.
                if(grass.IsOnEdge( posInd ))continue;

                grass.pos = posInd;

                // Copies the current cell's value outward, so repeated hits grow existing patches.
                byte g = grass.current;

                grass.nextX = g;
                grass.nextZ = g;
                grass.prevX = g;
                grass.prevZ = g;
            }

            
            return grass;
        }

        public void ToData(Data data, Matrix2<byte> grass, int margins = 0)
        {
            // The matrix is reused for every x row; each row overwrites all sizeZ - 2*margins
            // entries.
            Matrix3<byte> matrix3 = new Matrix3<byte>( 1, grass.sizeZ - margins*2, 1 );

            for (int i = grass.offsetX + margins; i < grass.offsetX + grass.sizeX - margins; i++)
            {
                for (int j = grass.offsetZ + margins; j < grass.offsetZ + grass.sizeZ - margins; j++)
                {
                    // With margins 2 and sizeZ 20, j runs from offsetZ+2 to offsetZ+17 and fills
                    // indices 0..15.
                    matrix3[0, j - grass.offsetZ - margins, 0] = grass[i, j];
                }

                // The column is keyed by its first z inside the margins, matching index 0 of the
                // matrix.
                Column column = data.WriteGrassColumn(i, grass.offsetZ + margins );
                column.FromMatrix( matrix3, 0, 0 );
            }
        }

    }
}
