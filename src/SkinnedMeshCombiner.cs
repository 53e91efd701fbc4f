using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Merges all child skinned meshes into one renderer with one texture atlas and one bone list,
/// destroying the originals.
/// </summary>
public class SkinnedMeshCombiner : MonoBehaviour{
    void Start(){
        // Fetch all skinned mesh renderer
        SkinnedMeshRenderer[] smrs=GetComponentsInChildren<SkinnedMeshRenderer>();
        List<Transform> bones = new List<Transform>(); 
        List<BoneWeight> boneWeights = new List<BoneWeight>(); 
        List<CombineInstance> combineInstances = new List<CombineInstance>(); 
        List<Texture2D> textures=new List<Texture2D>();
        int SubMeshCount=0;
        foreach(SkinnedMeshRenderer smr in smrs) 
            SubMeshCount+=smr.sharedMesh.subMeshCount;

        int[] UVs=new int[ SubMeshCount ];

        int b=0;
        for(int u=0;u<smrs.Length;u++){
            SkinnedMeshRenderer smr=smrs[u];
            // BoneWeights
            BoneWeight[] meshBoneweight = smr.sharedMesh.boneWeights; 

            foreach(BoneWeight bw in meshBoneweight){
                BoneWeight bWeight = bw;
                // Bone indices are offset by the bones already added, so they point into the
                // merged bone list.
                bWeight.boneIndex0 += b; 
                bWeight.boneIndex1 += b; 
                bWeight.boneIndex2 += b; 
                bWeight.boneIndex3 += b;
                boneWeights.Add(bWeight);
            }

            // The offset must grow after this mesh's weights are shifted, matching the bone order
            // appended below.
            b+=smr.bones.Length;


            Transform[] meshBones = smr.bones; 
            foreach(Transform bone in meshBones){ 
                bones.Add(bone); 
            }

            //check for a texture 
            if(smr.sharedMaterial.mainTexture!=null){
                textures.Add(smr.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D);
            }
            else{
                // A blank area of its own keeps the atlas areas in line with the meshes.
                textures.Add(new Texture2D(1,1));
            }

            // CombineInstance 
            CombineInstance ci = new CombineInstance(); 
            ci.mesh = smr.sharedMesh; 

            // Each mesh's vertex count marks where its UV range ends in the combined mesh.
            UVs[u] = ci.mesh.vertexCount;

            // Vertices go into this object's space, where the new renderer's mesh lives.
            ci.transform=transform.worldToLocalMatrix*smr.transform.localToWorldMatrix; 
            combineInstances.Add(ci); 

            // Destroy is deferred to end of frame, so smr stays usable for the rest of this loop.
            Destroy(smr.gameObject); 

        }

        // Bindposes 
        List<Matrix4x4> bindposes = new List<Matrix4x4>(); 
        for (int i = 0 ; i < bones.Count ; i++) { 
            // Bindposes come from current bone poses, so the rig must be in its bind pose when
            // Start runs.
            bindposes.Add(bones[i].worldToLocalMatrix * transform.localToWorldMatrix); 
        } 

        // Add new skinned mesh renderer 
        SkinnedMeshRenderer r = transform.gameObject.AddComponent<SkinnedMeshRenderer>(); 
        r.sharedMesh = new Mesh(); 
        // Sub-meshes are merged into one, which matches the single material assigned below.
        r.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
        Texture2D atlas=new Texture2D(128,128);
        //check all textures
        
        Rect[] packingResult=atlas.PackTextures(textures.ToArray(),0);
        Vector2[] oldUV = r.sharedMesh.uv; //load old UV's 
        Vector2[] newUV = new Vector2[oldUV.Length]; //NewUV's are stored here
        int objectNum = 0; //The object number
        int UVStart = 0; //Starting points of the UV's
        for(int i = 0; i < newUV.Length; i++){ 
            // Maps each UV into its mesh's atlas rectangle, e.g. UV 0.5 in a rectangle 0.25 to 0.5
            // becomes 0.375.
            newUV[i].x = Mathf.Lerp(packingResult[0+objectNum].xMin,packingResult[0+objectNum].xMax,oldUV[i].x); //lerp x UV
            newUV[i].y = Mathf.Lerp(packingResult[0+objectNum].yMin,packingResult[0+objectNum].yMax,oldUV[i].y); //lerp y UV
            //+1 to the loop

            if(i+1>=(UVs[0+objectNum])+UVStart){
                UVStart+=UVs[0+objectNum];
                objectNum+=1;
            }
        }

        // Shader.Find returns null if the shader is not included in the build.
        Material mt=new Material(Shader.Find("Diffuse"));
        mt.mainTexture=atlas;
        r.sharedMesh.uv=newUV;
        r.sharedMaterial=mt;
        r.bones = bones.ToArray(); 
        r.sharedMesh.boneWeights = boneWeights.ToArray(); 
        r.sharedMesh.bindposes = bindposes.ToArray(); 
        r.sharedMesh.RecalculateBounds(); 
    }
}
