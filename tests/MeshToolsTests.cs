/*
 * Builds small meshes, rigs and clips in code and checks the mesh and animation helpers on them.
 * The helpers combine static and unit meshes, merge skinned meshes onto one texture atlas, move a
 * mesh with a bone, render to a texture, mirror bone rotations and play clips. Tri and Part make
 * the objects, and each test runs one or more host frames. The assertions then read back vertices,
 * submeshes, bones, textures and animation states. Rotations are compared through YZ and XY, which
 * each flip two components, and the fixed Off rotation.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MeshToolsTests
{
	/// <summary>
	/// With no arguments the triangle is (0,0,0), (1,0,0), (0,1,0); given vertices still get only
	/// indices 0, 1, 2 in one submesh.
	/// </summary>
	static Mesh Tri(params Vector3[] v) => new Mesh { vertices = v.Length > 0 ? v : new[] { Vector3.zero, new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, triangles = new[] { 0, 1, 2 } };

	static GameObject Part(string name, Transform parent, Vector3 pos, Mesh mesh, params Material[] mats)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.localPosition = pos;
		g.AddComponent<MeshFilter>().sharedMesh = mesh;
		// Without materials no renderer is added, as the unit-mesh test's parts show.
		if (mats.Length > 0) g.AddComponent<MeshRenderer>().sharedMaterials = mats;
		return g;
	}

	static AnimationClip Clip(string name, float length) => Scenes.Clip(name, length);

	[Fact]
	public void CombineMeshes_OneSubmeshPerSharedMaterialSkippingMismatchedRenderers()
	{
		TestWorld.Fresh();
		Material red = new Material(Shader.Find("Diffuse")), blue = new Material(Shader.Find("Diffuse"));
		CombineMeshes c = null;
		Host.Build(() =>
		{
			Transform house = new GameObject("house").transform;
			Part("wall", house, new Vector3(5, 0, 0), Tri(), red);
			Part("roof", house, Vector3.zero, Tri(), blue);
			// The door has two submeshes, 0,1,2 and 1,2,3, to match its two materials, blue and
			// red.
			Mesh two = Tri(Vector3.zero, new Vector3(1, 1, 1), new Vector3(0, 1, 0), new Vector3(1, 0, 0));
			two.SetTriangles(new[] { 1, 2, 3 }, 1);
			Part("door", house, Vector3.zero, two, blue, red);
			Part("bad", house, new Vector3(0, 50, 0), Tri(), red, blue); // two materials, one submesh
			c = new GameObject("combined").AddComponent<CombineMeshes>();
			c.Objects = new[] { house.gameObject };
		});
		c.Combine();
		Mesh m = c.GetComponent<MeshFilter>().sharedMesh;
		// Each material appears once, in the order first met, red from the wall first; the four
		// kept triangles (wall, roof and the door's two) give 12 indices.
		Assert.Equal(new[] { red, blue }, c.GetComponent<MeshRenderer>().sharedMaterials);
		Assert.Equal(2, m.subMeshCount);
		Assert.Equal(12, m.triangles.Length);
		// The wall's (1,0,0) at offset (5,0,0) lands at (6,0,0); nothing of the skipped part at y
		// 50 is included.
		Assert.Contains(m.vertices, v => v == new Vector3(6, 0, 0));
		Assert.DoesNotContain(m.vertices, v => v.y >= 50);
		Assert.Contains(Host.Log, l => l.StartsWith("Mismatch between material count"));
		c.transform.position = new Vector3(0, 0, 3); // combined again away from the origin: the parts stay where they are
		c.Combine();
		// Vertices are relative to the combiner, so (6,0,0) reads (6,0,-3) after it moved to z 3.
		Assert.Contains(c.GetComponent<MeshFilter>().sharedMesh.vertices, v => v == new Vector3(6, 0, -3));
	}

	[Fact]
	public void CombineUnitMeshes_HidesPartsAndWritesThemAsOneMeshOnceOrEveryFrame()
	{
		TestWorld.Fresh();
		CombineUnitMeshes c = null;
		GameObject unit = null, arm = null, rider = null;
		MeshFilter combined = null;
		Host.Build(() =>
		{
			unit = new GameObject("unit");
			c = unit.AddComponent<CombineUnitMeshes>();
			Part("body", unit.transform, Vector3.zero, Tri());
			arm = Part("arm", unit.transform, new Vector3(2, 0, 0), Tri());
			combined = new GameObject("combined").AddComponent<MeshFilter>();
			combined.gameObject.AddComponent<MeshRenderer>();
			c.Combined = combined.transform;
			c.CombineOnce = true;
			// Combined left empty: the rider's own filter draws its parts, under its own transform.
			rider = Part("rider", null, new Vector3(0, 0, 5), null);
			// Combine is set on the rider itself, with the horse as its only part.
			rider.AddComponent<CombineUnitMeshes>().Combine = true;
			Part("horse", rider.transform, new Vector3(2, 0, 0), Tri());
		});
		Host.Frame();
		Assert.True(rider.activeSelf);
		// The horse's first vertex, (0,0,0) at offset (2,0,0), is in rider space and not shifted
		// by the rider's z 5.
		Assert.True(rider.GetComponent<MeshFilter>().sharedMesh.vertices[0] == new Vector3(2, 0, 0));
		Mesh m = combined.sharedMesh;
		Assert.False(arm.activeSelf);
		// CombineOnce builds once, hides the parts and clears itself.
		Assert.False(c.CombineOnce);
		// Body and arm give 6 vertices; index 4 is the arm's (1,0,0) plus its offset, (3,0,0).
		Assert.Equal(6, m.vertexCount);
		Assert.True(m.vertices[4] == new Vector3(3, 0, 0));
		unit.transform.position = new Vector3(0, 0, 10);
		Host.Frame();
		// Moving the unit does not rebuild once the flag is cleared.
		Assert.Same(m, combined.sharedMesh);
		c.Combine = true;
		Host.Frame();
		// With Combine set it rebuilds every frame, so the arm vertex follows the unit to z 10.
		Assert.True(combined.sharedMesh.vertices[4] == new Vector3(3, 0, 10));
		Assert.False(m); // the mesh of the rebuild before is destroyed
	}

	[Fact]
	public void SkinnedMeshCombiner_MergesSkinsWithBonesWeightsAndAtlasUVs()
	{
		TestWorld.Fresh();
		GameObject root = null;
		// The middle part has no texture.
		GameObject[] parts = new GameObject[3];
		Color[] cols = { Color.red, Color.black, Color.blue };
		Host.Build(() =>
		{
			root = new GameObject("dude");
			root.AddComponent<SkinnedMeshCombiner>();
			// Each part gets its own bone and a triangle with uvs between 0.25 and 0.75. It puts
			// full weight on bone 0 and has a 32 by 32 texture of one colour.
			for (int k = 0; k < 3; k++)
			{
				Transform bone = new GameObject("bone" + k).transform;
				bone.parent = root.transform;
				parts[k] = new GameObject("part" + k);
				parts[k].transform.parent = root.transform;
				Mesh mesh = Tri();
				mesh.uv = new[] { new Vector2(.25f, .25f), new Vector2(.75f, .25f), new Vector2(.25f, .75f) };
				mesh.boneWeights = new BoneWeight[3].Select(w => new BoneWeight { weight0 = 1 }).ToArray();
				Texture2D tex = new Texture2D(32, 32);
				tex.SetPixels(Enumerable.Repeat(cols[k], 32 * 32).ToArray());
				SkinnedMeshRenderer smr = parts[k].AddComponent<SkinnedMeshRenderer>();
				smr.sharedMesh = mesh;
				smr.bones = new[] { bone };
				smr.sharedMaterial = new Material(Shader.Find("Diffuse")) { mainTexture = k == 1 ? null : tex };
			}
			root.transform.position = new Vector3(0, 0, 10);
		});
		Host.Frame();
		SkinnedMeshRenderer r = root.GetComponent<SkinnedMeshRenderer>();
		// The parts are destroyed once merged.
		Assert.True(parts[0] == null && parts[1] == null && parts[2] == null);
		Assert.Equal(new[] { "bone0", "bone1", "bone2" }, r.bones.Select(b => b.name));
		// Each part's local bone index 0 becomes that part's place in the merged bone list.
		Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 2, 2, 2 }, r.sharedMesh.boneWeights.Select(w => w.boneIndex0));
		Texture2D atlas = (Texture2D)r.sharedMaterial.mainTexture;
		Vector2[] uv = r.sharedMesh.uv;
		// Each textured vertex's uv must sample its part's colour from the atlas.
		for (int i = 0; i < 9; i++)
			if (i / 3 != 1) Assert.True(cols[i / 3] == atlas.GetPixel((int)(uv[i].x * atlas.width), (int)(uv[i].y * atlas.height)), "vertex " + i);
		// Skinned by its bone and bind pose, each vertex is where its part had it.
		Vector3[] v = r.sharedMesh.vertices;
		Matrix4x4[] bind = r.sharedMesh.bindposes;
		for (int i = 0; i < 9; i++)
			Assert.True(r.bones[i / 3].localToWorldMatrix.MultiplyPoint3x4(bind[i / 3].MultiplyPoint3x4(v[i])) == Tri().vertices[i % 3] + new Vector3(0, 0, 10), "skinned " + i);
	}

	[Fact]
	public void BoneAssign_MovesMeshWithAnimatedTargetOnlyWhilePlaying()
	{
		TestWorld.Fresh();
		MeshFilter mf = null;
		Animation anim = null;
		Host.Build(() =>
		{
			GameObject model = new GameObject("shield");
			mf = model.AddComponent<MeshFilter>();
			mf.sharedMesh = Tri(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));
			anim = model.AddComponent<Animation>();
			anim.clip = Clip("swing", 1);
			Transform hand = new GameObject("hand").transform;
			hand.position = new Vector3(0, 2, 0);
			hand.rotation = Quaternion.Euler(0, 90, 0);
			BoneAssign b = model.AddComponent<BoneAssign>();
			b.rend = mf; b.ModelTarg = hand; b.anim = anim;
		});
		Mesh first = mf.sharedMesh;
		Host.Frame();
		// Without a playing animation the mesh is left as it was.
		Assert.Same(first, mf.sharedMesh);
		anim.Play();
		Host.Frame();
		// While playing, the hand moves the vertices: (1,0,0) turned 90 degrees about y is
		// (0,0,-1), plus the hand's (0,2,0).
		Assert.True(mf.sharedMesh.vertices[0] == new Vector3(0, 2, -1));
		Mesh copy = mf.sharedMesh;
		mf.transform.rotation = Quaternion.Euler(0, 0, 90); // a turned model: its vertices still land where the hand puts them
		Host.Frame();
		Assert.False(copy); // the last frame's copy is destroyed, the shared mesh kept
		Assert.True(first);
		// Vertices are written in the model's local space, so after the model turns they still map
		// to (0,2,-1) in the world.
		Assert.True(mf.transform.TransformPoint(mf.sharedMesh.vertices[0]) == new Vector3(0, 2, -1));
	}

	[Fact]
	public void RenderDude_CameraRendersIntoTextureShownOnMaterial()
	{
		TestWorld.Fresh();
		RenderDude rd = null;
		Host.Build(() =>
		{
			rd = new GameObject("portrait").AddComponent<RenderDude>();
			rd.cam = new GameObject("cam").AddComponent<Camera>();
			rd.mat = new Material(Shader.Find("Unlit/Texture"));
			rd.Res = 64;
		});
		Host.Frame();
		// Start makes a texture Res pixels wide with mipmaps and gives it to both the camera and
		// the material.
		Assert.Same(rd.tex, rd.cam.targetTexture);
		Assert.Same(rd.tex, rd.mat.mainTexture);
		Assert.Equal(64, rd.tex.width);
		Assert.True(rd.tex.useMipMap);
	}

	/// <summary>
	/// Negating y and z reflects a rotation across the YZ plane; XY below negates x and y for the
	/// XY plane.
	/// </summary>
	static Quaternion YZ(Quaternion q) => new Quaternion(q.x, -q.y, -q.z, q.w);
	static Quaternion XY(Quaternion q) => new Quaternion(-q.x, -q.y, q.z, q.w);
	static readonly Quaternion Off = Quaternion.Euler(1, 1, 1); // the default 1-degree offsets

	static Transform Bone(string name, Transform parent, Vector3 euler)
	{
		Transform t = new GameObject(name).transform;
		t.parent = parent;
		t.localRotation = Quaternion.Euler(euler);
		return t;
	}

	[Fact]
	public void SimpleMirrorAnimation_ReflectsCentreBonesAndSwapsLimbsAcrossYZ()
	{
		TestWorld.Fresh();
		SimpleMirrorAnimation m = null;
		Host.Build(() =>
		{
			m = new GameObject("rig").AddComponent<SimpleMirrorAnimation>();
			m.head = Bone("head", m.transform, new Vector3(0, 30, 0));
			m.leftArm = Bone("l", m.transform, new Vector3(10, 20, 30));
			m.rightArm = Bone("r", m.transform, new Vector3(-5, 0, 40));
			m.mirrorYZ = true;
		});
		Host.Frame();
		// Each bone gets its rotation times Off, reflected; the head keeps its own, while the arms
		// trade, the right taking the left's and the left taking the right's.
		Assert.True(m.head.localRotation == YZ(Quaternion.Euler(0, 30, 0) * Off));
		Assert.True(m.rightArm.localRotation == YZ(Quaternion.Euler(10, 20, 30) * Off));
		Assert.True(m.leftArm.localRotation == YZ(Quaternion.Euler(-5, 0, 40) * Off));
	}

	[Fact]
	public void GroupMirrorControl_KeyTogglesXYPlaneOnEveryMirroredChild()
	{
		TestWorld.Fresh();
		SimpleMirrorAnimation[] rigs = new SimpleMirrorAnimation[2];
		Host.Build(() =>
		{
			GroupMirrorControl g = new GameObject("group").AddComponent<GroupMirrorControl>();
			g.mirrorKey = KeyCode.M;
			g.mirrorXY = true;
			for (int i = 0; i < 2; i++)
			{
				rigs[i] = new GameObject("rig" + i).AddComponent<SimpleMirrorAnimation>();
				rigs[i].transform.parent = g.transform;
				rigs[i].head = Bone("head", rigs[i].transform, new Vector3(20, 30, 0));
			}
		});
		// One press turns mirrorXY and mirrorHeadXY on for every child rig and turns mirrorYZ off.
		Host.Key(KeyCode.M, true);
		Host.Frame();
		Assert.All(rigs, r => Assert.True(r.mirrorXY && !r.mirrorYZ && r.mirrorHeadXY));
		Assert.True(rigs[1].head.localRotation == XY(Quaternion.Euler(20, 30, 0) * Off));
		// The key is released with a frame in between, so the second press is a new one and turns
		// mirroring off.
		Host.Key(KeyCode.M, false);
		Host.Frame();
		Host.Key(KeyCode.M, true);
		Host.Frame();
		Assert.All(rigs, r => Assert.False(r.mirrorXY || r.mirrorYZ));
	}

	[Fact]
	public void MecTest_ChangedCurrentAnimPlaysThatClip()
	{
		TestWorld.Fresh();
		AnimationClip walk = Clip("walk", 1), swing = Clip("swing", 1), idle = Clip("idle", 1);
		MecTest t = null;
		Animator anim = null;
		Host.Build(() =>
		{
			GameObject g = new GameObject("dude");
			anim = g.AddComponent<Animator>();
			anim.clips.AddRange(new[] { walk, swing, idle });
			t = g.AddComponent<MecTest>();
			t.Anim = anim; t.Clips = new[] { walk, swing }; t.Idle = idle; t.Speed = 1.5f; t.CrossFade = false;
			t.CurrentAnim = 1;
		});
		Host.Frame();
		// The chosen index plays that clip at Speed 1.5.
		Assert.Same(swing, anim.GetCurrentAnimatorClipInfo(0)[0].clip);
		Assert.Equal(1.5f, anim.speed);
		t.CurrentAnim = 0;
		Host.Frame();
		Assert.Same(walk, anim.GetCurrentAnimatorClipInfo(0)[0].clip);
		// The change logs the new clip's name.
		Assert.Equal("Animation is: walk", Host.Log.Last());
		t.CrossFade = true; // from Idle, still to the chosen clip
		t.CurrentAnim = 1;
		Host.Frame();
		Assert.Same(swing, anim.GetCurrentAnimatorClipInfo(0)[0].clip);
	}

	[Fact]
	public void Run_MoveKeysCrossfadeToRunElseIdle()
	{
		TestWorld.Fresh();
		Animation anim = null;
		Host.Build(() =>
		{
			GameObject g = new GameObject("runner");
			anim = g.AddComponent<Animation>();
			Run r = g.AddComponent<Run>();
			r.run = Clip("run", 2); r.idle = Clip("idle", 1);
			anim.AddClip(r.run, "run");
			anim.AddClip(r.idle, "idle");
		});
		// Holding D crossfades to run at speed 2 with idle off; releasing it goes back to idle.
		Host.Key(KeyCode.D, true);
		Host.Frame();
		Assert.True(anim["run"].enabled && !anim["idle"].enabled);
		Assert.Equal(2f, anim["run"].speed);
		Host.Key(KeyCode.D, false);
		Host.Frame();
		Assert.True(anim["idle"].enabled && !anim["run"].enabled);
	}
}
