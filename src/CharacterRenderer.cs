/*
 * Bakes a character's animations into one static mesh per sampled frame at startup, then draws
 * many copies of those frames every frame with Graphics.DrawMesh. Start registers a CharacterClass
 * in the static AllCharacters list, whose index becomes myid, and collects each LOD's materials.
 * During baking, Update moves the legacy Animation or Animator components to each sample time and
 * raises am; LateUpdate, which runs after the rig is posed, calls AddMeshFrame to snapshot every
 * LOD. After the last animation, renderall turns false and Update calls RenderAll, which advances
 * each registered CharacterTransform's playback, picks its LOD, adds crowd-sound totals and passes
 * it to RenderMesh.
 */
using System.Collections.Generic;
using UnityEngine;
public class CharacterRenderer : MonoBehaviour
{
    /// <summary>
    /// When set, Awake copies clip references, names, frame rates and crossfade settings from
    /// CopyAnims index by index. The loop walks CopyAnims' Animations, so this renderer's
    /// Animations must be at least as long.
    /// </summary>
    public CharacterRenderer CopyAnims;
    /// <summary>
    /// Height added to Root's stored start position each time LateUpdate pins Root.
    /// </summary>
    public float GroundBoost;
    /// <summary>
    /// LateUpdate moves this transform back to its Start position, plus GroundBoost, every frame.
    /// </summary>
    public Transform Root;
    /// <summary>
    /// When true, RenderAll ignores AnimationsToCross and switches animations without drawing a
    /// baked crossfade.
    /// </summary>
    public bool NoCrossFades;
    /// <summary>
    /// One material category. Materials holds the choices picked by a character's SelectedMaterial,
    /// and Awake fills Highlights with four tinted copies of each material.
    /// </summary>
    [System.Serializable]
    public class RandomMaterials
    {
        public Material[] Materials;
        /// <summary>
        /// Laid out in blocks of four per material, in the order red, green, yellow, white.
        /// Material 2 therefore occupies indices 8 to 11.
        /// </summary>
        public Material[] Highlights;

    }
    /// <summary>
    /// Enables RenderAll's staggered LOD and crowd-sound pass.
    /// </summary>
    public bool TestDistance = true;
    /// <summary>
    /// When false, Update never calls RenderAll, even after baking.
    /// </summary>
    public bool RenderAllCharacters = true;
    /// <summary>
    /// Makes RenderMesh store a CombineInstance in Combined instead of drawing, and makes Update
    /// rebuild combinedmesh.
    /// </summary>
    public bool CombineMeshes;
    /// <summary>
    /// Freezes playback. RenderAll then skips crossfade detection, LOD selection and time
    /// advancement, and draws each entry at its current PlayTime.
    /// </summary>
    public bool DisableAnimation;
    /// <summary>
    /// Unity layer passed to every DrawMesh call.
    /// </summary>
    public int Layer;
    /// <summary>
    /// Refreshed each Update with the number of entries registered under this renderer's id.
    /// </summary>
    public int TotalCharactersRendering;
    public bool CastShadows;
    /// <summary>
    /// Entries whose Lod exceeds this draw without shadows. Start raises it to 99 when shadow
    /// quality is 5.
    /// </summary>
    public int MaxShadowLOD;
    /// <summary>
    /// Defaults to the main camera's transform in Start.
    /// </summary>
    public Transform Cam;

    /// <summary>
    /// Target of DrawMesh when OnlyRenderToCam is set. Awake defaults it to Camera.main.
    /// </summary>
    public Camera RenderToCam;
    /// <summary>
    /// Draws every entry to RenderToCam only, and that path uses no highlight materials.
    /// </summary>
    public bool OnlyRenderToCam;
    bool BakeComplete;
    [System.Serializable]
    public class BoneTrack
    {
        public Transform Bone;
        public List<Vector3> FramePositions;
    }
    public int SpriteLod = -1;
    public int FrameRate = 90;
    public float PlaySpeed = 1.0f;
    /// <summary>
    /// Multiplier on playback speed when TestPlay advances CurrentFrameTest.
    /// </summary>
    public float AnimationTestPlaySpeed = 1.0f;

    /// <summary>
    /// The source rig: the legacy Animation or Mecanim Animator components driven while baking, the
    /// renderers captured for each LOD, and the animations to bake.
    /// </summary>
    [System.Serializable]
    public class Character
    {
        public string CharacterName;
        /// <summary>
        /// The second legacy component plays TheAnimation2 and FromAnimation2 at the same
        /// normalized position as the first component's clips.
        /// </summary>
        public Animation CharacterAnimator;
        public Animation CharacterAnimator2;
        /// <summary>
        /// Animators driven by normalized time. During crossfades, layer 1 carries the target state
        /// and layer 0 the source state.
        /// </summary>
        public Animator CharacterAnimatorMec;
        public Animator CharacterAnimatorMec2;
        /// <summary>
        /// One entry per LOD level; its index is the Lod value stored per character.
        /// </summary>
        public SkinnedRenderers[] CharacterMeshLOD;
        /// <summary>
        /// Baked in array order; an entry's index is the Animation value stored per character.
        /// </summary>
        public SolidAnimation[] Animations;
        public int RandomMaterialAmount;
    }
    public Character TheDude;
    public Transform SquadDir;
    public Material mat;
    public Vector2[] Frames;
    public bool Draw;
    public bool PlayRandom;
    public bool PlayAll;

    /// <summary>
    /// One LOD level: the renderers captured each frame, and the distance beyond which RenderAll
    /// chooses this level. Start scales the distance by GraphicsSettings.CharacterLOD.
    /// </summary>
    [System.Serializable]
    public class SkinnedRenderers
    {
        public SkinnedMeshes[] CharacterMeshs;
        public float LODDistance;
    }
    /// <summary>
    /// One captured mesh of a LOD. Its source is checked in order: MMesh first, then CombineSkins
    /// or CombineSolids, then CMesh. Its index within the LOD is also its mesh index in every baked
    /// frame.
    /// </summary>
    [System.Serializable]
    public class SkinnedMeshes
    {
        public SkinnedMeshRenderer CMesh;
        public Renderer MMesh;
        /// <summary>
        /// Skinned renderers that are baked and then combined with CombineSolids into one mesh per
        /// frame, skins first.
        /// </summary>
        public SkinnedMeshRenderer[] CombineSkins;
        public Vector3[] Offset;
        /// <summary>
        /// When skins are present, AllMaterials comes from the first solid rather than the first
        /// skin.
        /// </summary>
        public bool SolidsDominateMaterial;
        public Renderer[] CombineSolids;
        /// <summary>
        /// When set, Start fills RenderMaterials with every index of AllMaterials; for example, 3
        /// materials give 0, 1, 2.
        /// </summary>
        public bool RenderAllMaterials;
        /// <summary>
        /// Moves all of a baked skin's triangles into sub-mesh 0 before combining.
        /// </summary>
        public bool MergeSubs;
        /// <summary>
        /// Sub-mesh indices to draw. Each value selects both the sub-mesh and its entry in
        /// AllMaterials.
        /// </summary>
        public int[] RenderMaterials;
        public Material[] AllMaterials;
        /// <summary>
        /// Four tinted copies of one material (red, green, yellow, white), created by RenderMesh
        /// the first time a highlight is needed.
        /// </summary>
        public Material[] Highlights;
        public bool UseRandomMaterial;
        /// <summary>
        /// Index into MyRandMats, used when UseRandomMaterial is set.
        /// </summary>
        public int MaterialCategory;
        public int RandomMat;
    }

    /// <summary>
    /// One animation to bake. Crossfade entries sample a blend from FromAnimation to TheAnimation;
    /// LOD and TotalFrames are written during baking.
    /// </summary>
    [System.Serializable]
    public class SolidAnimation
    {
        public string AnimationName;
        public AnimationClip FromAnimation;
        public AnimationClip FromAnimation2;
        /// <summary>
        /// Each vector maps x, the previous animation index, to y, the index of a baked crossfade
        /// to play first. For example, (2, 5) draws animation 5 whenever a character switches from
        /// animation 2 to this one.
        /// </summary>
        public Vector2[] AnimationsToCross;
        public AnimationClip TheAnimation;
        public AnimationClip TheAnimation2;

        /// <summary>
        /// Number of samples per clip. Start multiplies it by GraphicsSettings.animationResolution,
        /// so 90 at 0.5 gives 45. Playback also advances this many frames per second.
        /// </summary>
        public int FrameRate = 90;
        /// <summary>
        /// Indexed first by LOD, then by frame, then by the LOD's mesh index.
        /// </summary>
        public List<MeshFrames> LOD;
        /// <summary>
        /// Number of baked frames, recorded when baking of this animation ends.
        /// </summary>
        public int TotalFrames;
        public bool SaveLastFrame;

        /// <summary>
        /// Bakes only the fade: CrossFadeTime times the frame count, with the blend weight ramping
        /// from 0 to 1.
        /// </summary>
        public bool IsCrossFade;
        /// <summary>
        /// Bakes the whole clip, fading in over the first CrossFadeTime fraction of frames and back
        /// out over the last.
        /// </summary>
        public bool CrossPlayThrough;
        /// <summary>
        /// Fraction of the frame count spent fading; 0.25 of 90 frames gives 22 frames.
        /// </summary>
        public float CrossFadeTime;
    }
    /// <summary>
    /// All frames of one LOD; each SubMeshes element is one baked frame.
    /// </summary>
    [System.Serializable]
    public class MeshFrames
    {
        public List<SubMeshes> Meshes;
    }
    /// <summary>
    /// One frame: a mesh for each SkinnedMeshes entry of the LOD, in the same order.
    /// </summary>
    [System.Serializable]
    public class SubMeshes
    {
        public List<Mesh> Mesh;
    }
    bool gett;

    /// <summary>
    /// Frame count of the animation being baked, copied from its FrameRate by InitalizeAnimation.
    /// </summary>
    public int frames;
    /// <summary>
    /// Current bake step. It starts at the field default 0 for the first animation and is reset to
    /// 1 for each later one.
    /// </summary>
    public int f;
    /// <summary>
    /// Index of the animation currently being baked.
    /// </summary>
    public int an;
    /// <summary>
    /// Counts Update calls; baking waits until this exceeds 4.
    /// </summary>
    int initalize;

    /// <summary>
    /// True while baking. Start sets it and Update clears it after the last animation.
    /// </summary>
    public bool renderall;
    /// <summary>
    /// Draws LodTest, AnimationTest and CurrentFrameTest one unit to this object's right on every
    /// Update.
    /// </summary>
    public bool TestRender;
    public bool TestPlay;
    public int LodTest;
    public int AnimationTest;
    public float CurrentFrameTest;
    public List<Mesh> WalkCycle;
    public float currentwalk;
    /// <summary>
    /// Per-instance state of one drawn character, kept in AllCharacters[id].CharacterRenders and
    /// updated by RenderAll and RenderMesh.
    /// </summary>
    [System.Serializable]
    public class CharacterTransform
    {
        public Vector3 Position;
        public Vector3 FuturePosition;
        public Quaternion Rotation;
        public float CWidth;
        public float CWeight;
        public int GridPoint;
        public int LastGridPoint;

        /// <summary>
        /// RenderAll skips entries with this false.
        /// </summary>
        public bool RenderCharacter;
        /// <summary>
        /// Current LOD index, refreshed only on this entry's LodTest turn.
        /// </summary>
        public int Lod;
        public int Animation;
        /// <summary>
        /// Compared with Animation on each RenderAll call to detect a switch; it is updated right
        /// after the check.
        /// </summary>
        public int LastAnimation;
        public int LastCross;
        public int NextAnimation;
        /// <summary>
        /// While true, RenderAll draws CrossFadeId in place of Animation until PlayTime reaches the
        /// crossfade's TotalFrames.
        /// </summary>
        public bool CrossFading;
        public int CrossFadeFrom;
        public int CrossFadeId;


        public bool AnimationLooped;
        public bool PlayingCross;

        /// <summary>
        /// Fraction of the loop to jump to when ApplyOffset is set; 0.5 with max 89 gives frame 44.
        /// </summary>
        public float OffSet;
        public bool StartOffset;
        public float Speed;
        /// <summary>
        /// Plays once and clears itself at the end. Reset restarts the animation from frame 0
        /// first.
        /// </summary>
        public bool PlayOnce;
        public bool Loop;
        public bool Reset;
        public bool ApplyOffset;
        /// <summary>
        /// Current frame as a float, truncated to pick a baked frame.
        /// </summary>
        public float PlayTime;
        public float MaxPlay;
        public SpriteManager.Soldier Sold;
        /// <summary>
        /// Which of lodcount's five turns (0 to 4) refreshes this entry's Lod and sound totals.
        /// </summary>
        public int LodTest;
        /// <summary>
        /// Compared with each LOD's LODDistance and with the 220-unit sound range.
        /// </summary>
        public float PlayerDistance;
        public List<Material> Materials;
        /// <summary>
        /// Index into the random material category's Materials and, times four, into its
        /// Highlights.
        /// </summary>
        public int SelectedMaterial;
        public float CurrentGrav;
        public bool DeathOnLand;
        public bool Grounded;

        /// <summary>
        /// Indexed by LOD. At that LOD, the mesh whose index equals Renderer is skipped unless
        /// EnableDisabled is true.
        /// </summary>
        public RendererDisable[] RendererToDisable;
        public bool EnableDisabled;

        public Vector3 GroundNorm;
        public bool Groundmaxed;
        /// <summary>
        /// IsPlayer, AttackingPlayer, a non-null Sold.Leader and Sold.PlayerSelected each make
        /// RenderMesh use highlight materials.
        /// </summary>
        public bool IsPlayer;

        public bool AttackingPlayer;
    }
    [System.Serializable]
    public class RendererDisable
    {
        public int Lod;
        public int Renderer;
    }
    /// <summary>
    /// Registry entry for one renderer: its name, whether baking finished, its draw entries and its
    /// random material categories.
    /// </summary>
    [System.Serializable]
    public class CharacterClass
    {
        public string CharacterName;
        public bool IsComplete;
        public List<CharacterTransform> CharacterRenders;
        public RandomMaterials[] RandMats;
    }
    /// <summary>
    /// Shared by all renderers and replaced by every Awake. Each Start appends one entry, and that
    /// entry's index is the renderer's myid.
    /// </summary>
    public static List<CharacterClass> AllCharacters;
    int myid;
    static bool threaddone;

    /// <summary>
    /// Cached in Update so GetAnimationFrame advances by this frame's time.
    /// </summary>
    float deltatime;
    Quaternion myrot;
    Vector3 myposs;
    float camy;
    MaterialPropertyBlock props;
    /// <summary>
    /// Tints written to the material color property "select" for highlights.
    /// </summary>
    Color rd;
    Color grn;
    Color wht;
    Color yell;
    void Awake()
    {
        // Multiplying a Color also scales its alpha, so each tint sets alpha back to 1.
        rd = Color.red * 0.5f;
        rd.a = 1;
        grn = Color.green * 0.5f;
        grn.a = 1;
        wht = Color.white * 0.4f;
        wht.a = 1;
        yell = Color.yellow * 0.5f;
        yell.a = 1;
        // Builds four tinted copies of each material in each category; 3 materials give 12
        // Highlights.
        for (int i = 0; i < MyRandMats.Length; i++)
        {
            MyRandMats[i].Highlights = new Material[MyRandMats[i].Materials.Length * 4];
            for (int j = 0; j < MyRandMats[i].Materials.Length; j++)
            {
                // def = j * 4 is where material j's block of four starts.
                int def = j * 4;
                MyRandMats[i].Highlights[def] = new Material(MyRandMats[i].Materials[j]);
                MyRandMats[i].Highlights[def].SetColor("select", rd);
                MyRandMats[i].Highlights[def + 1] = new Material(MyRandMats[i].Materials[j]);
                MyRandMats[i].Highlights[def + 1].SetColor("select", grn);
                MyRandMats[i].Highlights[def + 2] = new Material(MyRandMats[i].Materials[j]);
                MyRandMats[i].Highlights[def + 2].SetColor("select", yell);
                MyRandMats[i].Highlights[def + 3] = new Material(MyRandMats[i].Materials[j]);
                MyRandMats[i].Highlights[def + 3].SetColor("select", wht);
            }
        }
        props = new MaterialPropertyBlock();
        if (!RenderToCam)
        {
            RenderToCam = Camera.main;
        }
        // Copies only clip and crossfade setup; LOD lists and TotalFrames stay this renderer's
        // own.
        if (CopyAnims)
        {
            for (int i = 0; i < CopyAnims.TheDude.Animations.Length; i++)
            {
                TheDude.Animations[i].AnimationsToCross = CopyAnims.TheDude.Animations[i].AnimationsToCross;
                TheDude.Animations[i].FromAnimation = CopyAnims.TheDude.Animations[i].FromAnimation;
                TheDude.Animations[i].FromAnimation2 = CopyAnims.TheDude.Animations[i].FromAnimation2;
                TheDude.Animations[i].TheAnimation = CopyAnims.TheDude.Animations[i].TheAnimation;
                TheDude.Animations[i].TheAnimation2 = CopyAnims.TheDude.Animations[i].TheAnimation2;
                TheDude.Animations[i].FrameRate = CopyAnims.TheDude.Animations[i].FrameRate;
                TheDude.Animations[i].AnimationName = CopyAnims.TheDude.Animations[i].AnimationName;
                TheDude.Animations[i].IsCrossFade = CopyAnims.TheDude.Animations[i].IsCrossFade;
                TheDude.Animations[i].CrossPlayThrough = CopyAnims.TheDude.Animations[i].CrossPlayThrough;
                TheDude.Animations[i].CrossFadeTime = CopyAnims.TheDude.Animations[i].CrossFadeTime;
            }
        }
        // Because the list is replaced here, every renderer's Awake has to run before any Start
        // registers, or entries added earlier are lost.
        AllCharacters = new List<CharacterClass>();
    }
    private void Start()
    {
        // Shadow quality 5 turns on shadows for every LOD.
        if (GraphicsSettings.ShadowQual == 5)
        {
            MaxShadowLOD = 99;
            CastShadows = true;
        }
        if (Root)
        {
            // Saved so LateUpdate can hold Root at this position.
            rpos = Root.position;
        }
        combinedmesh = new Mesh();
        frm = new Mesh();
        // Scales each sample count once; InitalizeAnimation later copies the scaled value into
        // frames.
        for (int i = 0; i < TheDude.Animations.Length; i++)
        {
            TheDude.Animations[i].FrameRate = (int)(TheDude.Animations[i].FrameRate * GraphicsSettings.animationResolution);
        }
        threaddone = true;
        if (!Cam)
        {
            Cam = Camera.main.transform;
        }
        myrot = transform.rotation;
        myposs = transform.position;
        // Puts each driven component on the first animation at time 0, so the rig is posed before
        // baking begins.
        if (TheDude.CharacterAnimatorMec)
        {
            TheDude.CharacterAnimatorMec.Play(TheDude.Animations[0].TheAnimation.name, 0, 0);
        }
        if (TheDude.CharacterAnimatorMec2)
        {
            TheDude.CharacterAnimatorMec2.Play(TheDude.Animations[0].TheAnimation2.name, 0, 0);
        }
        if (TheDude.CharacterAnimator)
        {

            // A near-zero speed keeps the clip from advancing on its own, because Update sets its
            // time directly.
            TheDude.CharacterAnimator[TheDude.Animations[0].TheAnimation.name].speed = 0.001f;
            TheDude.CharacterAnimator[TheDude.Animations[0].TheAnimation.name].time = 0;
            TheDude.CharacterAnimator.Play();
            if (TheDude.CharacterAnimator2)
            {
                TheDude.CharacterAnimator2[TheDude.Animations[0].TheAnimation2.name].time = 0;
                TheDude.CharacterAnimator2[TheDude.Animations[0].TheAnimation2.name].speed = 0.001f;
                TheDude.CharacterAnimator2.Play();
            }
        }

        CharacterClass newclass = new CharacterClass();
        newclass.CharacterName = TheDude.CharacterName;
        newclass.CharacterRenders = new List<CharacterTransform>();
        // myid is the count before adding, so it is this entry's index.
        myid = AllCharacters.Count;
        newclass.RandMats = MyRandMats;
        AllCharacters.Add(newclass);
        // Sized so slot myid exists for RenderMesh's combine path.
        Combined = new CombineInstance[myid + 1];

        for (int i = 0; i < TheDude.CharacterMeshLOD.Length; i++)
        {
            // Scales the switch distance once by the quality setting.
            TheDude.CharacterMeshLOD[i].LODDistance *= GraphicsSettings.CharacterLOD;
            for (int j = 0; j < TheDude.CharacterMeshLOD[i].CharacterMeshs.Length; j++)
            {
                // AllMaterials comes from the same source that AddMeshFrame captures, so material
                // indices line up with the captured sub-meshes. Renderer.materials returns this
                // renderer's own material instances.
                if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].MMesh)
                {
                    TheDude.CharacterMeshLOD[i].CharacterMeshs[j].AllMaterials = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].MMesh.materials;
                }
                else if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins.Length > 0 || TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids.Length > 0)
                {

                    if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins.Length > 0)
                    {
                        // Combined meshes put skins before solids, and this flag picks which part
                        // supplies the material list.
                        if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].SolidsDominateMaterial)
                        {

                            TheDude.CharacterMeshLOD[i].CharacterMeshs[j].AllMaterials = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[0].materials;

                        }
                        else
                        {
                            TheDude.CharacterMeshLOD[i].CharacterMeshs[j].AllMaterials = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins[0].materials;

                        }
                    }
                    else
                    {
                        TheDude.CharacterMeshLOD[i].CharacterMeshs[j].AllMaterials = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[0].materials;

                    }
                }
                else
                {
                    TheDude.CharacterMeshLOD[i].CharacterMeshs[j].AllMaterials = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CMesh.materials;
                }


                // Without this flag, RenderMaterials keeps its serialized values.
                if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].RenderAllMaterials)
                {
                    TheDude.CharacterMeshLOD[i].CharacterMeshs[j].RenderMaterials = new int[TheDude.CharacterMeshLOD[i].CharacterMeshs[j].AllMaterials.Length];
                    for (int z = 0; z < TheDude.CharacterMeshLOD[i].CharacterMeshs[j].AllMaterials.Length; z++)
                    {
                        TheDude.CharacterMeshLOD[i].CharacterMeshs[j].RenderMaterials[z] = z;
                    }
                }

            }
        }
        gett = true;
        renderall = true;
        // Prepares animation 0; the first bake step then runs on the fifth Update.
        InitalizeAnimation(0);
    }

    int lodcount;
    // Update is called once per frame
    void Update()
    {
        // deltatime is cached first because RenderAll and the test playback advance frames with
        // it.
        camy = Cam.transform.eulerAngles.y;
        deltatime = Time.deltaTime;
        // Baking starts once this passes 4, leaving the rig a few frames after Start.
        ++initalize;
        TotalCharactersRendering = AllCharacters[myid].CharacterRenders.Count;
        if (renderall && initalize > 4)
        {
            //If we only need to generate a single
            //baked frame sequence, then generate it!
            int bakeframes = frames;
            float cfade = 0;

            // With 90 frames and CrossFadeTime 0.25, cfadeframes is 22. IsCrossFade then bakes 22
            // frames, and cfade rises by 1/22 per step until it reaches 1.
            if (TheDude.Animations[an].IsCrossFade || TheDude.Animations[an].CrossPlayThrough)
            {
                int cfadeframes = (int)(frames * TheDude.Animations[an].CrossFadeTime);
                if (TheDude.Animations[an].IsCrossFade)
                {
                    bakeframes = cfadeframes;
                }
                cfade = Mathf.Min(1, (float)f / (float)cfadeframes);
                // For CrossPlayThrough, the final cfadeframes steps ramp the weight back down;
                // step 80 of 90 gives (90 - 82) / 22, about 0.36.
                if (f + 2 >= frames - cfadeframes)
                {
                    if (TheDude.Animations[an].CrossPlayThrough)
                    {
                        cfade = Mathf.Min(1, (float)(frames - (f + 2)) / (float)cfadeframes);
                    }
                }
                // Blend with a fade length of 0 sets both weights at once, so this frame's pose
                // uses them.
                if (TheDude.CharacterAnimator)
                {
                    TheDude.CharacterAnimator.Blend(TheDude.Animations[an].TheAnimation.name, cfade, 0);
                    TheDude.CharacterAnimator.Blend(TheDude.Animations[an].FromAnimation.name, (1 - cfade), 0);
                }
            }
            if (f < frames + 1)
            {
              
                // The sample position is stretched by 1 + 3 / FrameRate. With 90 frames, step 45
                // maps to 46.5 / 90 of the clip and step 90 maps to 93 / 90, slightly past the
                // end.
                float ff = f;
                float frsc = 1 + (3f / (TheDude.Animations[an].FrameRate));
                ff *= frsc;
           
                float rangetime = ff / frames;
                rangetime *=  TheDude.Animations[an].TheAnimation.length;
                //Set the animation to the new framerate
                if (TheDude.CharacterAnimator)
                {
            
                    TheDude.CharacterAnimator[TheDude.Animations[an].TheAnimation.name].time = rangetime;
                }
                if (TheDude.CharacterAnimatorMec)
                {
                    // Speed 0.01 keeps the Animator nearly still, so the normalized time passed to
                    // Play decides the pose.
                    TheDude.CharacterAnimatorMec.speed = 0.01f;
                    if ((TheDude.Animations[an].IsCrossFade || TheDude.Animations[an].CrossPlayThrough))
                    {
                        // Layer 1 plays the target state at weight cfade, and layer 0 keeps the
                        // source state that InitalizeAnimation started, at weight 1 - cfade.
                        TheDude.CharacterAnimatorMec.SetLayerWeight(1, cfade);
                        TheDude.CharacterAnimatorMec.SetLayerWeight(0, 1 - cfade);

                        TheDude.CharacterAnimatorMec.Play(TheDude.Animations[an].TheAnimation.name, 1, rangetime / TheDude.Animations[an].TheAnimation.length);
                        TheDude.CharacterAnimatorMec.speed = 0.01f;
                    }
                    else
                    {
                        TheDude.CharacterAnimatorMec.Play(TheDude.Animations[an].TheAnimation.name, 0, rangetime / TheDude.Animations[an].TheAnimation.length);
                        TheDude.CharacterAnimatorMec.speed = 0.01f;
                    }

                }



                if (TheDude.CharacterAnimatorMec2)
                {
                    // Recomputed against TheAnimation2's length, so both rigs sit at the same
                    // normalized position.
                    rangetime = ff / frames;
                    rangetime *= TheDude.Animations[an].TheAnimation2.length;
                    TheDude.CharacterAnimatorMec2.speed = 0.01f;
                    if ((TheDude.Animations[an].IsCrossFade || TheDude.Animations[an].CrossPlayThrough))
                    {
                        TheDude.CharacterAnimatorMec2.SetLayerWeight(1, cfade);
                        TheDude.CharacterAnimatorMec2.SetLayerWeight(0, 1 - cfade);
                        TheDude.CharacterAnimatorMec2.Play(TheDude.Animations[an].TheAnimation2.name, 1, rangetime / TheDude.Animations[an].TheAnimation2.length);
                        TheDude.CharacterAnimatorMec2.speed = 0.01f;
                    }
                    else
                    {
                        TheDude.CharacterAnimatorMec2.Play(TheDude.Animations[an].TheAnimation2.name, 0, rangetime / TheDude.Animations[an].TheAnimation2.length);
                        TheDude.CharacterAnimatorMec2.speed = 0.01f;
                    }
                }
                if (TheDude.CharacterAnimator2)
                {
                    rangetime = ff / frames;
                    rangetime *= TheDude.Animations[an].TheAnimation2.length;
                    TheDude.CharacterAnimator2[TheDude.Animations[an].TheAnimation2.name].time = rangetime;
                }
                //Then lastly save it
                am = true;
            }
            // f advances every step. Once it passes bakeframes, this animation is finished and its
            // TotalFrames is recorded.
            ++f;
            if (f > bakeframes)
            {
                TheDude.Animations[an].TotalFrames = bakeframes;
                // After the last animation, baking stops and Update starts drawing entries.
                if (an >= TheDude.Animations.Length - 1)
                {
                    renderall = false;
                    AllCharacters[myid].IsComplete = true;
                }
                else
                {
                    an++;
                    {
                        // Later animations start at step 1. Layer weights are reset so the
                        // previous crossfade does not carry into the next bake.
                        f = 1;
                        if (TheDude.CharacterAnimatorMec)
                        {
                            TheDude.CharacterAnimatorMec.SetLayerWeight(1, 0);
                            TheDude.CharacterAnimatorMec.SetLayerWeight(0, 1);
                        }
                        if (TheDude.CharacterAnimatorMec2)
                        {
                            TheDude.CharacterAnimatorMec2.SetLayerWeight(1, 0);
                            TheDude.CharacterAnimatorMec2.SetLayerWeight(0, 1);
                        }
                        // Also replaces this animation's LOD list with empty frame lists, ready
                        // for AddMeshFrame.
                        InitalizeAnimation(an);
                        if (TheDude.CharacterAnimator)
                        {
                            TheDude.CharacterAnimator[TheDude.Animations[an].TheAnimation.name].time = 0;
                        }
                        if (TheDude.CharacterAnimator2)
                        {
                            TheDude.CharacterAnimator2[TheDude.Animations[an].TheAnimation2.name].time = 0;
                        }
                    }
                }
            }
        }
        if (TestRender)
        {
            if (TestPlay)
            {
                // max is AnimationTest's TotalFrames; the looping advance wraps the test frame
                // back to 1.
                float max = GetMaxAnimationFrame(AnimationTest, AnimationTestPlaySpeed, CurrentFrameTest, true);
                CurrentFrameTest = GetAnimationFrame(AnimationTest, AnimationTestPlaySpeed, CurrentFrameTest, true, max);
            }
            Vector3 movey = transform.position;
            movey += transform.right;
            RenderMesh(LodTest, AnimationTest, (int)CurrentFrameTest, movey, transform.rotation, CastShadows, myid, 0);
        }
        //If we are only generating meshes, dont render in game... we arnt using those mesh frames anyways. Save some CPU!
        if (RenderAllCharacters && !renderall)
        {
            if (threaddone)
            {
                threaddone = false;
            }
            // Runs only after baking, since renderall stays true until the last animation is done.
            RenderAll();
            if (CombineMeshes)
            {
                RenderCombined();
            }
        }
    }
    void RenderAll()
    {
        Vector3 camrender = Cam.position;
        int llodd = TheDude.CharacterMeshLOD.Length;

        int llen = AllCharacters[myid].CharacterRenders.Count;

        for (int j = 0; j < llen; j++)
        {
            // llast keeps PlayTime from before this call's advance; it stays 99999 when animation
            // is disabled.
            float llast = 99999;
            if (AllCharacters[myid].CharacterRenders[j].RenderCharacter)
            {
                if (!DisableAnimation)
                {
                    //Handle play backs and transitions
                    llast = AllCharacters[myid].CharacterRenders[j].PlayTime;
                    // A changed Animation starts a crossfade when any AnimationsToCross entry
                    // names the previous animation.
                    if (AllCharacters[myid].CharacterRenders[j].LastAnimation != AllCharacters[myid].CharacterRenders[j].Animation)
                    {

                        if (TheDude.Animations[AllCharacters[myid].CharacterRenders[j].Animation].AnimationsToCross.Length > 0)
                        {
                            for (int i = 0; i < TheDude.Animations[AllCharacters[myid].CharacterRenders[j].Animation].AnimationsToCross.Length; i++)
                            {
                                if ((int)TheDude.Animations[AllCharacters[myid].CharacterRenders[j].Animation].AnimationsToCross[i].x == AllCharacters[myid].CharacterRenders[j].LastAnimation && !NoCrossFades)
                                {
                                    AllCharacters[myid].CharacterRenders[j].LastCross = AllCharacters[myid].CharacterRenders[j].LastAnimation;
                                    AllCharacters[myid].CharacterRenders[j].CrossFading = true;
                                    AllCharacters[myid].CharacterRenders[j].CrossFadeId = (int)TheDude.Animations[AllCharacters[myid].CharacterRenders[j].Animation].AnimationsToCross[i].y;
                                    // Restarts at frame 0 so the crossfade is drawn from its
                                    // beginning.
                                    AllCharacters[myid].CharacterRenders[j].PlayTime = 0;
                                }
                            }
                        }
                        // Recorded even when no crossfade matched, so the check fires only once
                        // per switch.
                        AllCharacters[myid].CharacterRenders[j].LastAnimation = AllCharacters[myid].CharacterRenders[j].Animation;
                    }
                    // max is the last frame index; 90 baked frames give 89.
                    float max = (TheDude.Animations[AllCharacters[myid].CharacterRenders[j].Animation].TotalFrames - 1);
                    AllCharacters[myid].CharacterRenders[j].MaxPlay = max;
                        // lodcount cycles from 0 to 4, so each entry is refreshed on one call in
                        // five, chosen by its LodTest. LodTest values outside 0 to 4 never match.
                        if (lodcount == AllCharacters[myid].CharacterRenders[j].LodTest && (TestDistance))
                        {
                            //Add my characters position to the 'Listen' range of the crowd group.
                            float my = 1;
                            // Only soldiers with HP above 0 are counted. Within 220 units the
                            // volume falls off linearly, so a distance of 55 adds 0.75.
                            if (AllCharacters[myid].CharacterRenders[j].Sold.HP > 0)
                            {
                                CrowdSounds.AverageTotal++;

                                if (AllCharacters[myid].CharacterRenders[j].PlayerDistance < 220)
                                {
                                    float vols = (1 - Mathf.Min(1, (AllCharacters[myid].CharacterRenders[j].PlayerDistance / 220)));
                                    CrowdSounds.AverageVolume += vols;
                                    CrowdSounds.UnitsInRange++;

                                    CrowdSounds.AveragePosition += AllCharacters[myid].CharacterRenders[j].Position * my;
                                }
                            }
                            //Generate Lod distance for units. This only needs to occour, when their on 'screen'
                            for (int k = 0; k < llodd; k++)
                            {

                                // LODs are checked in order and the last one whose LODDistance is
                                // below PlayerDistance wins. With distances 0, 30 and 80 and
                                // PlayerDistance 50, Lod becomes 1; if none is below, Lod keeps
                                // its old value.
                                if (AllCharacters[myid].CharacterRenders[j].PlayerDistance > TheDude.CharacterMeshLOD[k].LODDistance)
                                {
                                    AllCharacters[myid].CharacterRenders[j].Lod = k;
                                }
                            }
                        }
                    if (AllCharacters[myid].CharacterRenders[j].Loop)
                    {
                        // One-shot jump into the loop, e.g. OffSet 0.25 with max 89 sets PlayTime
                        // to 22.
                        if (AllCharacters[myid].CharacterRenders[j].ApplyOffset)
                        {
                            AllCharacters[myid].CharacterRenders[j].ApplyOffset = false;
                            float applyoffsetmax = max - 1;
                            applyoffsetmax *= AllCharacters[myid].CharacterRenders[j].OffSet;
                            AllCharacters[myid].CharacterRenders[j].PlayTime = applyoffsetmax;
                        }
                        float speed = AllCharacters[myid].CharacterRenders[j].Speed;
                        AllCharacters[myid].CharacterRenders[j].PlayTime = GetAnimationFrame(AllCharacters[myid].CharacterRenders[j].Animation, speed, AllCharacters[myid].CharacterRenders[j].PlayTime, true, max);
                    }
                    if (AllCharacters[myid].CharacterRenders[j].PlayOnce)
                    {
                        if (AllCharacters[myid].CharacterRenders[j].Reset)
                        {
                            AllCharacters[myid].CharacterRenders[j].Reset = false;
                            AllCharacters[myid].CharacterRenders[j].PlayTime = 0;
                        }
                        // Computed without looping, so the result clamps at max instead of
                        // wrapping.
                        float nextplay = GetAnimationFrame(AllCharacters[myid].CharacterRenders[j].Animation, AllCharacters[myid].CharacterRenders[j].Speed, AllCharacters[myid].CharacterRenders[j].PlayTime, false, max);
                        float endplay = max - 1;
                        // Past max - 1 the one-shot ends: PlayOnce is cleared and PlayTime keeps
                        // its previous value, so the entry holds its last reached frame. With max
                        // 29, a PlayTime of 27.5 advanced to 29 stops on frame 27.
                        if (nextplay > endplay)
                        {
                            nextplay = endplay + 1;
                            AllCharacters[myid].CharacterRenders[j].PlayOnce = false;
                        }
                        else
                        {
                            AllCharacters[myid].CharacterRenders[j].PlayTime = nextplay;
                        }
                    }
                }
                Quaternion unitrot = AllCharacters[myid].CharacterRenders[j].Rotation;

                bool shadowss = CastShadows;
                // Distant LODs above MaxShadowLOD cast no shadows.
                if (AllCharacters[myid].CharacterRenders[j].Lod > MaxShadowLOD)
                {
                    shadowss = false;
                }
                int ans = AllCharacters[myid].CharacterRenders[j].Animation; ;
                // A lower PlayTime than before the advance means playback wrapped or was reset.
                if (llast > AllCharacters[myid].CharacterRenders[j].PlayTime)
                {
                    AllCharacters[myid].CharacterRenders[j].AnimationLooped = true;
                }
                if (AllCharacters[myid].CharacterRenders[j].CrossFading)
                {
                    // The crossfade is drawn while PlayTime, advanced with Animation's FrameRate
                    // and max, is below the crossfade's own TotalFrames. After that the entry
                    // falls back to Animation.
                    if (AllCharacters[myid].CharacterRenders[j].PlayTime < TheDude.Animations[AllCharacters[myid].CharacterRenders[j].CrossFadeId].TotalFrames)
                    {
                        ans = AllCharacters[myid].CharacterRenders[j].CrossFadeId;
                    }
                    else
                    {
                        AllCharacters[myid].CharacterRenders[j].CrossFading = false;
                    }
                }
                // PlayTime is truncated to an int to index the baked frame.
                RenderMesh(AllCharacters[myid].CharacterRenders[j].Lod, ans, (int)AllCharacters[myid].CharacterRenders[j].PlayTime, AllCharacters[myid].CharacterRenders[j].Position, unitrot, shadowss, myid, j);
                AllCharacters[myid].CharacterRenders[j].AnimationLooped = false;
            }
        }
        // Steps the five-way LOD turn once per RenderAll call.
        if (lodcount < 4)
            ++lodcount;
        else {
            lodcount = 0;
        }
    }

    /// <summary>
    /// One slot per registered id; RenderMesh writes only slot CharId.
    /// </summary>
    CombineInstance[] Combined;
    /// <summary>
    /// Rebuilds combinedmesh from the current contents of Combined.
    /// </summary>
    void RenderCombined()
    { //combine the meshes.
        combinedmesh.CombineMeshes(Combined);
    }
    /// <summary>
    /// Random material categories, indexed by SkinnedMeshes.MaterialCategory and also exposed
    /// through CharacterClass.RandMats.
    /// </summary>
    public RandomMaterials[] MyRandMats;
    public Vector3 campos;
    /// <summary>
    /// Incremented once per LOD for each baked frame.
    /// </summary>
    public int MeshesGenerated;
    public int FramesCompressed;
    public Mesh frm;
    Mesh combinedmesh;
    Vector3 rpos;
    MeshFrames frms;
    SubMeshes sm;
    CombineInstance newcom;

    void RenderMesh(int lod, int Animate, int Frame, Vector3 Position, Quaternion Rotation, bool Shadows, int CharId, int I)
    {
        for (int i = 0; i < TheDude.CharacterMeshLOD[lod].CharacterMeshs.Length; i++)
        {
            for (int j = 0; j < TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].RenderMaterials.Length; j++)
            {
                // matpos is both the AllMaterials index and the sub-mesh index passed to DrawMesh.
                int matpos = TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].RenderMaterials[j];
                mat = TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].AllMaterials[matpos];
                // A random material replaces the slot's material with the category entry at
                // SelectedMaterial.
                if (TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].UseRandomMaterial)
                {
                    mat = MyRandMats[TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].MaterialCategory].Materials[AllCharacters[CharId].CharacterRenders[I].SelectedMaterial];
                }
                bool disabled = false;
                // Applies only when RendererToDisable has an entry at this LOD index; that entry's
                // Renderer names the mesh index to skip.
                if (!AllCharacters[CharId].CharacterRenders[I].EnableDisabled && AllCharacters[CharId].CharacterRenders[I].RendererToDisable.Length > 0 && AllCharacters[CharId].CharacterRenders[I].RendererToDisable.Length > lod)
                {
                    if (AllCharacters[CharId].CharacterRenders[I].RendererToDisable[lod].Renderer == i)
                    {
                        disabled = true;
                    }
                }
                // Frames at or beyond TotalFrames are not drawn.
                if (Frame < TheDude.Animations[Animate].TotalFrames && !disabled)
                {
                    if (!CombineMeshes)
                    {
             
                        if (OnlyRenderToCam)
                        {
                            // Baked meshes are indexed by animation, LOD, frame and then mesh
                            // index i.
                            Graphics.DrawMesh(TheDude.Animations[Animate].LOD[lod].Meshes[Frame].Mesh[i], Position, Rotation, mat, Layer, RenderToCam, matpos, null, Shadows, false);
                        }
                        else
                        {
                        
                            // Ordinary characters draw to every camera (camera null), without
                            // receiving shadows or using light probes.
                            if (!AllCharacters[CharId].CharacterRenders[I].IsPlayer && !AllCharacters[CharId].CharacterRenders[I].AttackingPlayer &&  AllCharacters[CharId].CharacterRenders[I].Sold.Leader ==null && !AllCharacters[CharId].CharacterRenders[I].Sold.PlayerSelected )
                            {
                                Graphics.DrawMesh(TheDude.Animations[Animate].LOD[lod].Meshes[Frame].Mesh[i], Position, Rotation, mat, Layer, null, matpos, null, Shadows, false, false);
                            }
                            else
                            { //Set highlights
                              
                                // Created once per mesh entry from whichever material is current
                                // at first use, then shared by all of that entry's material slots.
                                if (TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights.Length<=0)
                                {
                                    TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights = new Material[4];
                                    for(int z=0;z<TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights.Length;z++)
                                    {
                                        TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[z] = new Material(mat);
                                        if (z == 0)
                                        {
                                            TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[z].SetColor("select", rd);
                                        }

                                        if (z == 1)
                                        {
                                            TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[z].SetColor("select", grn);
                                        }

                                        if (z == 2)
                                        {
                                            TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[z].SetColor("select", yell);
                                        }
                                        if (z == 3)
                                        {
                                            TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[z].SetColor("select", wht);
                                        }
                                    }
                                }
                                // The four checks run in order and each overwrites mat. IsPlayer
                                // (white) therefore wins over PlayerSelected (yellow), which wins
                                // over having a leader (green), which wins over AttackingPlayer
                                // (red).
                                if (AllCharacters[CharId].CharacterRenders[I].AttackingPlayer)
                                {
                                    if (!TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].UseRandomMaterial)
                                    {
                                        mat = TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[0];
                                    }
                                    else
                                    { 
                                        // SelectedMaterial 2 selects block 8 to 11; the offset +0
                                        // is the red copy.
                                        mat = MyRandMats[TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].MaterialCategory].Highlights[AllCharacters[CharId].CharacterRenders[I].SelectedMaterial*4];
                                    }
                                }

                                if (AllCharacters[CharId].CharacterRenders[I].Sold.Leader != null)
                                {
                                    if (!TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].UseRandomMaterial)
                                    {
                                        mat = TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[1];
                                    }
                                    else
                                    {
                                        mat = MyRandMats[TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].MaterialCategory].Highlights[AllCharacters[CharId].CharacterRenders[I].SelectedMaterial * 4+1];
                                    }
                                }
                                if (AllCharacters[CharId].CharacterRenders[I].Sold.PlayerSelected)
                                {
                                    if (!TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].UseRandomMaterial)
                                    {
                                        mat = TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[2];
                                    }
                                    else
                                    {
                                        mat = MyRandMats[TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].MaterialCategory].Highlights[AllCharacters[CharId].CharacterRenders[I].SelectedMaterial * 4 +2];
                                    }
                                }
                                if (AllCharacters[CharId].CharacterRenders[I].IsPlayer)
                                {
                                    if (!TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].UseRandomMaterial)
                                    {
                                        mat = TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].Highlights[3];
                                    }
                                    else
                                    {
                                        mat = MyRandMats[TheDude.CharacterMeshLOD[lod].CharacterMeshs[i].MaterialCategory].Highlights[AllCharacters[CharId].CharacterRenders[I].SelectedMaterial * 4+3];
                                    }
                                }
                                Graphics.DrawMesh(TheDude.Animations[Animate].LOD[lod].Meshes[Frame].Mesh[i], Position, Rotation, mat, Layer, null, matpos, null, Shadows, false, false);
                            }
                        }
                    }
                    else {
                        // In combine mode, the frame mesh and a unit-scale transform go into
                        // Combined instead of being drawn.
                        newcom = new CombineInstance();
                        newcom.mesh = TheDude.Animations[Animate].LOD[lod].Meshes[Frame].Mesh[i];
                        Matrix4x4 trans = Matrix4x4.TRS(Position, Rotation, new Vector3(1, 1, 1));

                        newcom.transform = trans;
                        // Each call overwrites slot CharId, so the slot holds the latest instance.
                        Combined[CharId] = newcom;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns TotalFrames; Speed is not used.
    /// </summary>
    float GetLastFrame(int Anim, float Speed)
    {

        return TheDude.Animations[Anim].TotalFrames;
    }
    /// <summary>
    /// Returns TotalFrames; the speed, time and loop arguments are not used.
    /// </summary>
    float GetMaxAnimationFrame(int Anim, float Speed, float CurrentTime, bool loop)
    {
        return TheDude.Animations[Anim].TotalFrames;
    }
    /// <summary>
    /// Advances CurrentTime by FrameRate * deltatime * Speed while it is below max; FrameRate 45,
    /// deltatime 0.02 and Speed 1 add 0.9. When looping, any time at or past max returns to frame
    /// 1, not 0. Without looping it clamps to max.
    /// </summary>
    float GetAnimationFrame(int Anim, float Speed, float CurrentTime, bool loop, float max)
    {
        if (CurrentTime < max)
        {
            // A non-crossfade animation bakes FrameRate frames across its whole clip, so at Speed
            // 1 it plays through in about one second whatever the clip's length.
            float advance = TheDude.Animations[Anim].FrameRate * deltatime;
            advance *= Speed;
            CurrentTime += advance;
        }
        else
        {
            if (loop)
            {
                CurrentTime = 1;
            }
            else
            {
                CurrentTime = max;
            }
        }
        // Overshoot after advancing, e.g. max 29 with 28.5 + 0.9 = 29.4 wraps to 1 when looping.
        if (CurrentTime > max)
        {
            if (loop)
            {
                CurrentTime = 1;
            }
        }
        if (CurrentTime > max)
        {
            if (!loop)
            {
                CurrentTime = max;
            }
        }
        return CurrentTime;
    }
    /// <summary>
    /// Sets frames for the animation about to be baked and starts the source clips at time 0 with
    /// speed 0, so only Update's time settings move them. It then replaces the animation's LOD list
    /// with one empty frame list per LOD level.
    /// </summary>
    void InitalizeAnimation(int animation)
    {
        frames = TheDude.Animations[animation].FrameRate;
        if (TheDude.CharacterAnimator)
        {
            // For crossfades, the legacy component's default clip becomes FromAnimation, and the
            // target state starts at time 0.
            if (TheDude.Animations[animation].IsCrossFade || TheDude.Animations[animation].CrossPlayThrough)
            {
                if (TheDude.CharacterAnimator)
                {
                    TheDude.CharacterAnimator.clip = TheDude.Animations[animation].FromAnimation;
                    TheDude.CharacterAnimator.Play();
                    TheDude.CharacterAnimator[TheDude.Animations[animation].TheAnimation.name].time = 0;
                    TheDude.CharacterAnimator[TheDude.Animations[animation].TheAnimation.name].speed = 0;
                }
                if (TheDude.CharacterAnimator2)
                {
                    TheDude.CharacterAnimator2.clip = TheDude.Animations[animation].FromAnimation2;
                    TheDude.CharacterAnimator2.Play();
                    TheDude.CharacterAnimator2[TheDude.Animations[animation].TheAnimation2.name].time = 0;
                    TheDude.CharacterAnimator2[TheDude.Animations[animation].TheAnimation2.name].speed = 0;
                }
            }
            else
            {
                TheDude.CharacterAnimator.clip = TheDude.Animations[animation].TheAnimation;
            }
            if (TheDude.CharacterAnimator)
            {
                // IsCrossFade skips Play here, keeping the From clip started above; the target
                // state is still set to time 0 and speed 0.
                if (!TheDude.Animations[animation].IsCrossFade)
                {
                    TheDude.CharacterAnimator.Play();
                }
                TheDude.CharacterAnimator[TheDude.Animations[animation].TheAnimation.name].time = 0;
                TheDude.CharacterAnimator[TheDude.Animations[animation].TheAnimation.name].speed = 0;

                if (TheDude.CharacterAnimator2)
                {
                    // The second component's clip is set to TheAnimation2 here in every case.
                    TheDude.CharacterAnimator2.clip = TheDude.Animations[animation].TheAnimation2;
                    TheDude.CharacterAnimator2.Play();
                    TheDude.CharacterAnimator2[TheDude.Animations[animation].TheAnimation2.name].time = 0;
                    TheDude.CharacterAnimator2[TheDude.Animations[animation].TheAnimation2.name].speed = 0;
                }
            }
        }
        if (TheDude.Animations[animation].IsCrossFade || TheDude.Animations[animation].CrossPlayThrough)
        {
            if (TheDude.CharacterAnimatorMec)
            {
                // Both layers start on the source state; each bake step then plays the target
                // state on layer 1.
                TheDude.CharacterAnimatorMec.Play(TheDude.Animations[animation].FromAnimation.name, 0, 0.001f);
                TheDude.CharacterAnimatorMec.Play(TheDude.Animations[animation].FromAnimation.name, 1, 0.001f);
                TheDude.CharacterAnimatorMec.speed = 0.01f;
            }
            if (TheDude.CharacterAnimatorMec2)
            {
                TheDude.CharacterAnimatorMec2.Play(TheDude.Animations[animation].FromAnimation2.name, 0, 0.001f);
                TheDude.CharacterAnimatorMec2.Play(TheDude.Animations[animation].FromAnimation2.name, 1, 0.001f);
                TheDude.CharacterAnimatorMec2.speed = 0.01f;
            }
        }
        else if (TheDude.CharacterAnimatorMec2)
        {
            // For non-crossfades, only the second Animator is started here; the first is played by
            // Update on the next bake step.
            TheDude.CharacterAnimatorMec2.Play(TheDude.Animations[animation].TheAnimation2.name, 0, 0.001f);
            TheDude.CharacterAnimatorMec2.speed = 0.01f;
        }
        // One MeshFrames per LOD level, in CharacterMeshLOD order, so LOD[i] matches the Lod
        // index.
        TheDude.Animations[animation].LOD = new List<MeshFrames>();
        for (int i = 0; i < TheDude.CharacterMeshLOD.Length; i++)
        {
            frms = new MeshFrames();
            frms.Meshes = new List<SubMeshes>();
            TheDude.Animations[animation].LOD.Add(frms);
            TheDude.Animations[animation].LOD[i].Meshes = new List<SubMeshes>();
        }
    }
    /// <summary>
    /// Captures the current pose of every LOD as one new frame: for each LOD, one mesh per
    /// SkinnedMeshes entry, in order, appended to Animations[animation].LOD[i].Meshes. LateUpdate
    /// calls it after the pose set during Update has been applied.
    /// </summary>
    void AddMeshFrame(int animation)
    {
        for (int i = 0; i < TheDude.CharacterMeshLOD.Length; i++)
        {
            sm = new SubMeshes();
            sm.Mesh = new List<Mesh>();
            for (int j = 0; j < TheDude.CharacterMeshLOD[i].CharacterMeshs.Length; j++)
            {
                if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].MMesh)
                {
                    // MeshFilter.mesh returns the filter's own mesh instance, so every frame
                    // stores a reference to that same mesh rather than a snapshot.
                    frm = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].MMesh.GetComponent<MeshFilter>().mesh;
                }
                else if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins.Length > 0 || TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids.Length > 0)
                {
                    List<CombineInstance> combinelist = new List<CombineInstance>();
                    for (int k = 0; k < TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins.Length; k++)
                    {
                        newcom = new CombineInstance();
                        Mesh baked = new Mesh();
                        // BakeMesh copies the skin's current deformed pose into a new mesh.
                        TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins[k].BakeMesh(baked);
                        if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].MergeSubs)
                        {
                            newcom.subMeshIndex = 0;
                            // Mesh.triangles returns the indices of all sub-meshes, so setting
                            // them on sub-mesh 0 collects every triangle there.
                            baked.SetTriangles(baked.triangles, 0);
                        }
                        newcom.mesh = baked;
                        // Skins are placed by their local position, rotation and scale relative to
                        // their parent.
                        Vector3 poss = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins[k].transform.localPosition;
                        Quaternion roty = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins[k].transform.localRotation;
                        if (TheDude.CharacterMeshLOD[i].CharacterMeshs[j].Offset.Length > k)
                        {
                        }
                        Matrix4x4 trans = Matrix4x4.TRS(poss, roty, TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins[k].transform.localScale);
                        newcom.transform = trans;
                        combinelist.Add(newcom);
                    }

                    for (int k = 0; k < TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids.Length; k++)
                    {
                        CombineInstance solidcom;
                        solidcom = new CombineInstance();
                        solidcom.mesh = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[k].GetComponent<MeshFilter>().mesh;
                        Transform oldparent;
                        // The solid is parented under this object only long enough to read its
                        // pose in this object's space; its old parent is restored afterward.
                        oldparent = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[k].transform.parent;
                        TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[k].transform.parent = transform;
                        Vector3 poss = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[k].transform.localPosition;
                        Vector3 scale = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[k].transform.lossyScale;
                        Quaternion roty = TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[k].transform.localRotation;
                        // The local position is multiplied by this object's world scale component
                        // by component, matching the lossyScale used as the solid's scale.
                        poss.x *= transform.lossyScale.x;
                        poss.y *= transform.lossyScale.y;
                        poss.z *= transform.lossyScale.z;
                        Matrix4x4 trans = Matrix4x4.TRS(poss, roty, scale);
                        solidcom.transform = trans;
                        combinelist.Add(solidcom);
                        TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSolids[k].transform.parent = oldparent;
                    }
                    CombineInstance[] combinearray = combinelist.ToArray();
                    frm = new Mesh();
                    // With mergeSubMeshes false, each instance becomes its own sub-mesh, skins
                    // first. Two skins and one solid give three sub-meshes, which RenderMaterials
                    // indexes.
                    frm.CombineMeshes(combinearray, false);
                    // The baked skins, first in combinearray, were only the combine's input.
                    for (int k = 0; k < TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CombineSkins.Length; k++)
                    {
                        Destroy(combinearray[k].mesh);
                    }
                    combinearray = new CombineInstance[0];
               
                }
                else
                {
                    // A plain skinned source is baked straight into a new frame mesh.
                    frm = new Mesh();
                    TheDude.CharacterMeshLOD[i].CharacterMeshs[j].CMesh.BakeMesh(frm);
                }
                sm.Mesh.Add(frm);
            }
            // Counted once per LOD, not once per mesh.
            MeshesGenerated++;
            TheDude.Animations[animation].LOD[i].Meshes.Add(sm);
        }
    }
    bool am;
    void LateUpdate()
    {
        // Set by Update on each bake step, so exactly one frame is captured per step, after
        // animation evaluation.
        if (am)
        {
            am = false;
            AddMeshFrame(an);
        }
        // The snapshot above is taken before Root is moved back to its pinned position in this
        // call.
        if (Root)
        {
            Vector3 rootpos = rpos;
            rootpos.y += GroundBoost;
            Root.position= rootpos;
        }
    }
    /// <summary>
    /// Destroys every mesh held in each animation's baked frame lists, since meshes created at
    /// runtime are not released along with the component.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < TheDude.Animations.Length; i++)
        {
            for (int j = 0; j < TheDude.Animations[i].LOD.Count; j++)
            {
                for (int k = 0; k < TheDude.Animations[i].LOD[j].Meshes.Count; k++)
                {
                    for (int z = 0; z < TheDude.Animations[i].LOD[j].Meshes[k].Mesh.Count; z++)
                    {
                        Destroy(TheDude.Animations[i].LOD[j].Meshes[k].Mesh[z]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Groups a mesh and a material with an array of model matrices and a count.
    /// </summary>
    public class FinalInstanced
    {
        public Mesh TheMesh;
        public Material mat;
        public Matrix4x4[] models;
        public int mcount;
    }
}
