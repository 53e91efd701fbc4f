/*
 * Merges the meshes under the listed objects into one mesh on this object, with one submesh for
 * each distinct shared material. Combine walks every MeshFilter that has a matching MeshRenderer
 * and files each submesh into a list for its material. It merges each list into a temporary
 * single-submesh mesh, then stacks those meshes as submeshes of the final mesh. The material list
 * and the per-material lists share indices, so submesh m of the result draws with material m.
 */
using UnityEngine;
using System.Collections;

public class CombineMeshes : MonoBehaviour {

    // Attach objects to CombineMeshes here
    public GameObject[] Objects;

    void Start() {
    }

    [ContextMenu("Combine")]
    public void Combine() {
        // materials and combineInstanceArrays always grow together, so index i in one matches
        // index i in the other.
        ArrayList materials = new ArrayList();
        ArrayList combineInstanceArrays = new ArrayList();

        foreach ( GameObject go in Objects ) {
            // Unity's null check also skips slots whose object has been destroyed.
            if ( !go ) {
                continue;
            }
            MeshFilter[] meshFilters = go.GetComponentsInChildren<MeshFilter>();

            foreach ( MeshFilter meshFilter in meshFilters ) {
                MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();

                if ( !meshRenderer ) {
                    Debug.LogError( "MeshFilter does not have a coresponding MeshRenderer." );
                    continue;
                }
                else
                if (meshRenderer.sharedMaterials.Length != meshFilter.sharedMesh.subMeshCount ) {
                    // A renderer whose material count differs from the submesh count is skipped,
                    // since submesh s is paired with material s.
                    Debug.LogError( "Mismatch between material count and submesh count. Is this the correct MeshRenderer?" );
                    continue;
                }

                for ( int s = 0; s < meshFilter.sharedMesh.subMeshCount; s++ ) {
                    int materialArrayIndex = 0;
                    // Searches by reference; if no match is found, materialArrayIndex ends equal
                    // to materials.Count. For example, with two materials stored and a new one,
                    // the loop ends at 2 and the new material is added at index 2.
                    for ( materialArrayIndex = 0; materialArrayIndex < materials.Count; materialArrayIndex++ ) {
                        if ( materials[materialArrayIndex] == meshRenderer.sharedMaterials[s] ) {
                            break;
                        }
                    }
                
                    if ( materialArrayIndex == materials.Count ) {
                        materials.Add( meshRenderer.sharedMaterials[s] );
                        combineInstanceArrays.Add( new ArrayList() );
                    }
                
                    CombineInstance combineInstance = new CombineInstance();
                    // Vertices are taken from world space into this object's space, where the
                    // combined mesh is drawn.
                    combineInstance.transform = transform.worldToLocalMatrix * meshRenderer.transform.localToWorldMatrix;
                    // Only submesh s of the shared mesh is taken, so its triangles join the list
                    // for material s.
                    combineInstance.subMeshIndex = s;
                    combineInstance.mesh = meshFilter.sharedMesh;
                    (combineInstanceArrays[materialArrayIndex] as ArrayList).Add( combineInstance );
                }
            }
        }
    
        // Get / Create mesh filter
        MeshFilter meshFilterCombine = gameObject.GetComponent<MeshFilter>();
        if ( !meshFilterCombine ) {
            meshFilterCombine = gameObject.AddComponent<MeshFilter>();
        }
        
        // Combine by material index into per-material meshes
        // also, Create CombineInstance array for next step
        Mesh[] meshes = new Mesh[materials.Count];
        CombineInstance[] combineInstances = new CombineInstance[materials.Count];
        
        for ( int m = 0; m < materials.Count; m++ ) {
            CombineInstance[] combineInstanceArray = (combineInstanceArrays[m] as ArrayList).ToArray( typeof( CombineInstance ) ) as CombineInstance[];
            meshes[m] = new Mesh();
            // Passing true for mergeSubMeshes flattens every entry into one submesh, and true for
            // useMatrices applies each transform.
            meshes[m].CombineMeshes( combineInstanceArray, true, true );
        
            combineInstances[m] = new CombineInstance();
            combineInstances[m].mesh = meshes[m];
            combineInstances[m].subMeshIndex = 0;
        }
        
        // Combine into one, destroying the mesh an earlier Combine made
        DestroyImmediate( meshFilterCombine.sharedMesh );
        meshFilterCombine.sharedMesh = new Mesh();
        // Passing false keeps each per-material mesh as its own submesh and skips the matrices,
        // which were already applied.
        meshFilterCombine.sharedMesh.CombineMeshes( combineInstances, false, false );

        // Destroy other meshes
        foreach ( Mesh mesh in meshes ) {
            // The temporary meshes are freed once the final mesh has been built from them.
            mesh.Clear();
            DestroyImmediate( mesh );
        }
        
        // Get / Create mesh renderer
        MeshRenderer meshRendererCombine = gameObject.GetComponent<MeshRenderer>();
        if ( !meshRendererCombine ) {
            meshRendererCombine = gameObject.AddComponent<MeshRenderer>();
        }

        // Assign materials
        meshRendererCombine.materials = materials.ToArray( typeof(Material) ) as Material[];
    }
}
