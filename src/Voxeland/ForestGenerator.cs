/*
 * Scatters trees over a rectangular area and writes them into voxel data. Generate seeds random
 * positions and then runs several passes in which each tree either dies, with a chance set by the
 * soil type under it, or tries to plant one offspring at least treeDist away from every tree.
 * GetMinDist is the spacing test, and ToData applies the final list through the data's columns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voxeland
{
    [Serializable]
    public class ForestGenerator : BaseGenerator
    {
        public bool guiShowSoilTypes;
        public int initialCount = 300;
        public int iterations = 6;
        public float treeDist = 4f;
        public float[] soilTypes = new float[0];

        /// <summary>
        /// Compares squared distances and takes the single square root at the end; with an empty
        /// list the 10000000 start value gives about 3162.
        /// </summary>
        public float GetMinDist(Vector3 pos, List<Vector3> poses)
        {
            float minDist = 10000000;

            for (int i = 0; i < poses.Count; i++)
            {
                float dist = (pos - poses[i]).sqrMagnitude;
                if (dist < minDist) minDist = dist;
            }

            return Mathf.Sqrt( minDist );
        }

        /// <summary>
        /// Returns world-space positions with y set to the data's top point; seeds are not spaced,
        /// so the distance rule applies only to trees added later.
        /// </summary>
        public List<Vector3> Generate( Data data, int offsetX, int offsetZ, int sizeX, int sizeZ )
        {
            List<Vector3> res = new List<Vector3>();

            for (int i = 0; i < initialCount; i++)
            {
                // Seeds may land on the border cells that offspring are kept away from below.
                Vector3 pos = new Vector3( (int)(UnityEngine.Random.value * sizeX) + offsetX, 0, (int)(UnityEngine.Random.value * sizeZ) + offsetZ);
                pos.y = data.GetTopPoint( (int)pos.x,(int) pos.z );
                res.Add( pos );
            }

            for (int k = 0; k < iterations; k++)
            {
                // Runs backwards, so RemoveAt(j) never shifts an entry still to be visited, and
                // offspring appended at the end wait for the next pass.
                for (int j = res.Count - 1; j >= 0; j--)
                {
                    byte soilType = data.GetTopType( (int)res[j].x, (int)res[j].z );

                    float soilSurv = 0f;
                    // A soil type with no entry in soilTypes gets survival 0, so that tree is
                    // always removed.
                    if (soilType < soilTypes.Length) soilSurv = soilTypes[ soilType ];

                    if (soilSurv > UnityEngine.Random.value)
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            // With treeDist 4, each offset is (int)(r*16 - 8), which truncates
                            // toward zero and gives -7..7.
                            Vector3 newPos = res[j] + new Vector3( (int)(UnityEngine.Random.value * treeDist * 4 - treeDist * 2), 0, (int)(UnityEngine.Random.value * treeDist * 4 - treeDist * 2) );

                            // Keeps offspring at least one cell inside every edge of the area.
                            if (newPos.x < offsetX + 1 || newPos.x > offsetX + sizeX - 2 ||
                                newPos.z < offsetZ + 1 || newPos.z > offsetZ + sizeZ - 2 ) continue;

                            // The list still holds the parent, so the offspring must also be more
                            // than treeDist from it; a failed try costs one of the ten attempts.
                            if (GetMinDist(newPos, res) > treeDist)
                            {
                                newPos.y = data.GetTopPoint( (int)newPos.x, (int)newPos.z );
                                res.Add( newPos );
                                break;
                            }
                        }
                    }
                    else
                    {
                        res.RemoveAt( j );
                    }
                }
            }
            return res;
        }

        public void ToData(Data data, List<Vector3> trees)
        {
             for (int i = 0; i < trees.Count; i++)
             {
                Column column = data.WriteColumn((int)trees[i].x, (int)trees[i].z );

                // One call per list entry, so two trees on the same x,z call AddBlocks twice on
                // that column.
                column.AddBlocks( type, 1 );
             }
        }

    }
}
