/*
 * Checks the small single-purpose behaviours one scene at a time. Each test starts from
 * TestWorld.Fresh and wires objects and fields inside Host.Build. It then advances the world with
 * Host.Frame, with Host.Frames (a count and optionally a frame length) or with Host.Press for a
 * key, and asserts on transforms, active flags and component fields. Make is the shared shortcut
 * that creates a named GameObject and returns one new component on it.
 */
using UnityEngine;
using Xunit;

public class SmallScriptsTests
{
	static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

	[Fact]
	public void Spin_TurnsTwoDegreesEveryHalfSecond()
	{
		TestWorld.Fresh();
		spin s = null;
		Host.Build(() => s = new GameObject("spinner").AddComponent<spin>());
		// Six frames of 0.3 s cover 1.8 s, which holds three whole half-second steps, so the
		// expected yaw is 3 x 2 = 6 degrees and not a per-second rate scaled by the frame length.
		Host.Frames(6, 0.3f);
		Assert.Equal(6f, s.transform.eulerAngles.y, 3);
	}

	[Fact]
	public void SwivelAndPoshand_FollowTheHead()
	{
		TestWorld.Fresh();
		Swivel sw = null;
		Poshand hand = null;
		Host.Build(() =>
		{
			Transform head = new GameObject("head").transform;
			head.position = new Vector3(0, 1.7f, 0);
			head.eulerAngles = new Vector3(0, 90, 0);
			sw = Make<Swivel>("sign");
			sw.Cam = head;
			sw.transform.eulerAngles = new Vector3(10, 0, 0);
			hand = Make<Poshand>("hand");
			hand.HeadPos = head;
			hand.transform.parent = Make<Transform>("rig");
		});
		Host.Frame();
		// The head faces yaw 90 and the sign turns to 90 + 180 = 270, opposite the head, while the
		// 10-degree pitch set at build time is kept.
		Assert.Equal(270f, sw.transform.eulerAngles.y, 3);
		Assert.Equal(10f, sw.transform.eulerAngles.x, 3);
		Assert.Null(hand.transform.parent);
		// The hand is detached from the rig and placed at the head's (0, 1.7, 0), moved 0.3 down
		// and 0.3 along world -z, so the offset does not turn with the head's 90-degree yaw.
		Assert.True(hand.transform.position == new Vector3(0, 1.4f, -0.3f));
	}

	[Fact]
	public void NorotAndStaticRoot_UndoOtherChangesInLateUpdate()
	{
		TestWorld.Fresh();
		norot nr = null;
		StaticRoot sr = null;
		Host.Build(() =>
		{
			nr = Make<norot>("flag");
			nr.transform.eulerAngles = new Vector3(10, 0, 20);
			sr = Make<StaticRoot>("root");
			sr.transform.parent = Make<Transform>("dude");
			sr.transform.localPosition = new Vector3(1, 2, 3);
		});
		Host.Frame();
		// These edits land between frames; the next frame puts back the flag's starting x and z
		// angles (10 and 20) but keeps the new yaw of 50, and returns the root to local (1, 2, 3).
		nr.transform.eulerAngles = new Vector3(40, 50, 60);
		sr.transform.localPosition = new Vector3(5, 5, 5);
		Host.Frame();
		Vector3 e = nr.transform.eulerAngles;
		Assert.Equal(10f, e.x, 3); Assert.Equal(50f, e.y, 3); Assert.Equal(20f, e.z, 3);
		Assert.True(sr.transform.localPosition == new Vector3(1, 2, 3));
	}

	[Fact]
	public void FreezRotation_UprightDuringListedClipsElseStartRotation()
	{
		TestWorld.Fresh();
		AnimationClip aim = new AnimationClip { name = "aim" }, walk = new AnimationClip { name = "walk" };
		FreezRotation f = null;
		Host.Build(() =>
		{
			f = Make<FreezRotation>("torso");
			f.anim = f.gameObject.AddComponent<Animator>();
			f.anim.clips.AddRange(new[] { aim, walk });
			f.Animations = new[] { aim };
			f.transform.localEulerAngles = new Vector3(30, 45, 10);
		});
		f.anim.Play("aim", 1, 0);
		Host.Frame();
		Vector3 e = f.transform.eulerAngles;
		Assert.Equal(0f, e.x, 3); Assert.Equal(45f, e.y, 3); Assert.Equal(0f, e.z, 3);
		f.anim.Play("walk", 1, 0);
		Host.Frame();
		// walk is not listed in Animations, so the torso goes back to its starting local rotation;
		// during aim it was held upright with only its yaw of 45 kept.
		Assert.True(f.transform.localRotation == Quaternion.Euler(30, 45, 10));
	}

	[Fact]
	public void JointLook_TurnsSmoothlyAwayFromTarget()
	{
		TestWorld.Fresh();
		JointLook j = null;
		Host.Build(() =>
		{
			j = Make<JointLook>("neck");
			j.Target = new GameObject("enemy").transform;
			j.Target.position = new Vector3(0, 0, 5);
		});
		Host.Frames(30);
		// Thirty frames settle the neck facing exactly away from a target on +z; one frame after
		// the target jumps to +x covers only part of the turn.
		Assert.True(j.transform.forward == new Vector3(0, 0, -1));
		j.Target.position = new Vector3(5, 0, 0);
		Host.Frame();
		Assert.InRange(Vector3.Dot(j.transform.forward, new Vector3(-1, 0, 0)), 0.2f, 0.6f); // 8 x dt = 0.27 of the 90-degree turn
		Host.Frames(30);
		Assert.True(Vector3.Dot(j.transform.forward, new Vector3(-1, 0, 0)) > 0.9999f);
	}

	[Fact]
	public void RotateView_RecentresRigOnStartAndOnYawJumpNotOnATurnAcrossNorth()
	{
		TestWorld.Fresh();
		Transform rig = null, head = null;
		Host.Build(() =>
		{
			RotateView rv = Make<RotateView>("rig");
			rig = rv.transform;
			head = Make<Transform>("head");
			head.parent = rig;
			head.localEulerAngles = new Vector3(0, 30, 0);
			rv.Head = head;
		});
		Host.Frame();
		// On start the rig turns so the head's world yaw is 270: with a local yaw of 30 the rig
		// takes 240, the value the next two checks hold it at.
		Assert.Equal(270f, head.eulerAngles.y, 2);
		head.localEulerAngles = new Vector3(0, 50, 0); // a small turn is left alone
		Host.Frame();
		Assert.Equal(240f, rig.eulerAngles.y, 2);
		head.localEulerAngles = new Vector3(0, 130, 0); // on across north, from 270 to 10: a 100-degree turn
		Host.Frame();
		Assert.Equal(240f, rig.eulerAngles.y, 2);
		head.localEulerAngles = new Vector3(0, 200, 0); // a recentre jump
		Host.Frame();
		// After the jump the rig is set again so the head's world yaw is 270, which with a local
		// yaw of 200 puts the rig at 70.
		Assert.Equal(270f, head.eulerAngles.y, 2);
	}

	[Fact]
	public void ScaleMin_ShrinksIconAlongParentsLongerAxis()
	{
		TestWorld.Fresh();
		RectTransform icon = null;
		Host.Build(() =>
		{
			RectTransform panel = Make<RectTransform>("panel");
			panel.localScale = new Vector3(2, 1, 1);
			icon = Make<RectTransform>("icon");
			icon.parent = panel;
			ScaleMin s = Make<ScaleMin>("scaler");
			s.ParTrans = panel; s.MyTrans = icon;
		});
		Host.Frame();
		// A uniform world scale under a 2 x 1 x 1 parent means the icon's own x scale is half of
		// its y and z: 0.395 against 0.79.
		Assert.True(icon.lossyScale == new Vector3(0.79f, 0.79f, 0.79f));
	}

	[Fact]
	public void DestroyTime_DestroysAfterDestroyInAndPitchFollowsTimeScale()
	{
		TestWorld.Fresh();
		DestroyTime d = null;
		AudioSource src = null;
		Host.Build(() =>
		{
			d = Make<DestroyTime>("boom");
			src = d.gameObject.AddComponent<AudioSource>();
			d.Volume = src; d.VolBoost = 0.5f; d.DestroyIn = 1;
		});
		Time.timeScale = 0.5f;
		// Read at a time scale of 0.5, fifteen 0.1 s frames are 0.75 s of scaled time, short of
		// DestroyIn = 1, and six more reach 1.05 s, past it.
		Host.Frames(15, 0.1f);
		Assert.True(d.gameObject);
		Assert.Equal(0.5f, src.pitch);
		Assert.Equal(0.5f, src.volume);
		Host.Frames(6, 0.1f);
		Assert.True(d == null);
	}

	[Fact]
	public void DisableAtStart_SwitchesObjectAndChildrenOffOnThirteenthFrame()
	{
		TestWorld.Fresh();
		GameObject g = null, child = null;
		Host.Build(() =>
		{
			g = Make<DisableAtStart>("loader").gameObject;
			child = new GameObject("child");
			child.transform.parent = g.transform;
		});
		Host.Frames(12);
		Assert.True(g.activeSelf);
		Host.Frame();
		// The child's own activeSelf is false too, so each object is switched off itself, not only
		// hidden through its parent.
		Assert.False(g.activeSelf || child.activeSelf);
	}

	[Fact]
	public void EnableFrames_SwitchesPartAndRendererOnAfterEnableAtThenItselfOff()
	{
		TestWorld.Fresh();
		EnableFrames e = null;
		Host.Build(() =>
		{
			e = Make<EnableFrames>("fx");
			e.Part = new GameObject("sparks");
			e.Part.SetActive(false);
			e.PartScript = Make<PartielRender>("blood");
			e.PartScript.enabled = false;
			e.EnableAt = 3;
		});
		Host.Frames(3);
		Assert.False(e.Part.activeSelf || e.PartScript.enabled);
		Host.Frame();
		Assert.True(e.Part.activeSelf && e.PartScript.enabled && !e.enabled);
	}

	[Fact]
	public void GroupOnOff_Keys567ToggleTheirObjects()
	{
		TestWorld.Fresh();
		GroupOnOff g = null;
		Host.Build(() =>
		{
			g = Make<GroupOnOff>("toggles");
			g.object1 = new GameObject("a"); g.object2 = new GameObject("b"); g.object3 = new GameObject("c");
			g.object2.SetActive(false);
		});
		Host.Press(KeyCode.Alpha5);
		Host.Press(KeyCode.Alpha6);
		Host.Press(KeyCode.Alpha7);
		Assert.False(g.object1.activeSelf);
		Assert.True(g.object2.activeSelf);
		Assert.False(g.object3.activeSelf);
		Host.Press(KeyCode.Alpha5);
		// Each key flips its own object: object2 began off, so 6 turns it on, and a second 5 turns
		// object1 back on.
		Assert.True(g.object1.activeSelf);
	}
}
