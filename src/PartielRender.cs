/*
 * Builds a mesh animation by simulating pieces and later draws it as many short decal effects.
 * Start spawns Amount copies of Particle as children, each given a random direction and speed, or
 * takes PhysicsMeshes as the pieces. While BakeParticles is on, each Update moves the pieces,
 * combines them into one Mesh and appends it to MeshAnimations, growing AnimFrames and AnimTime.
 * SpawnParticle queues entries that Update draws with Graphics.DrawMesh, picking each entry's
 * frame from its PlayTime, so drawing relies on frames already baked into MeshAnimations.
 */
using UnityEngine;
using System.Collections.Generic;
public class PartielRender : MonoBehaviour {
	/// <summary>
	/// Motion state of one simulated piece; MyGrav is its current downward speed and myspeed its
	/// speed along Direction.
	/// </summary>
	[System.Serializable]
	public class MYParticle{
		public Transform ParticleTransform;
		public bool Grounded;
		public float MyGrav;
		public float myspeed;
		public Vector3 Direction;
	}
	/// <summary>
	/// One queued playback of the baked animation at a point; PlayTime counts seconds since
	/// spawning and CurrentFrame indexes MeshAnimations.
	/// </summary>
	[System.Serializable]
	public class ParticleTrans{
		public Vector3 Position;
		public Quaternion Rotation;
		public Vector3 Norm;
		public float PlayTime=0.0f;
		public int CurrentFrame=0;
		public bool Stay;
		public float CamDist;
		public bool IsGrounded;
	}
	public GameObject Particle;
	public int Amount;
	public float StartingForce=10.0f;
	public float StartingRotationForce=10.0f;
	public bool LockZ;
	public bool NoGround;
	public float StartingScaleForce;
	public float GroundHeight=0.5f;
	public float AirResistance=0.5f;
	public float MaxFall=20.0f;
	public Vector3 DirectionForce;
	List<MYParticle> AllParticles;
	public float RenderIdleDistance=30.0f;
	public Transform Cam;
	public int MaxDecals=200;
	public bool BakeParticles=false;
	public int FPS=30;
	public float CaptureTime=2.0f;
	public float FrameTime=0.1f;
	float delt;
	private Vector3 cpos;
	
	public bool MeshPhysics=false;
	public List<Transform> PhysicsMeshes;
	float ftimer;
	public float ctimer;
	//Animation Vars
	public List<Mesh> MeshAnimations;
	public float AnimTime;
	public int AnimFrames;
	public bool SpawnTest;
	public Material mat;
	private List<ParticleTrans> ParticleTransforms;
	float tdelt;
	public int TotalDecals;
	// Use this for initialization
	void Start () {
		Vector3 pos=transform.position;
		// The emitter is moved to y -400 before spawning, so all pieces start at that height plus
		// GroundHeight.
		pos.y=-400.0f;
		transform.position=pos;
		Cam=Camera.main.transform;
		FrameTime=1.0f/FPS;
		if(!MeshPhysics){
			mat=Particle.GetComponent<Renderer>().sharedMaterial;
		}
		delt=1.0f/FPS;
		ParticleTransforms=new List<ParticleTrans>();
		AllParticles=new List<MYParticle>();
		MeshAnimations=new List<Mesh>();
		Vector3 pp=transform.position;
		pp.y+=GroundHeight;
		Quaternion pr=transform.rotation;
		
		if(!MeshPhysics){
			for(int i=0;i<Amount;i++){
				AllParticles.Add(new MYParticle());
				GameObject piece=Instantiate(Particle,pp,pr);
				piece.transform.parent=transform;
				AllParticles[i].ParticleTransform=piece.transform;
				// A random direction inside the unit cube, normalized, then offset by
				// DirectionForce, so the result is not unit length when DirectionForce is
				// non-zero.
				Vector3 fv3=new Vector3(-1.0f+Random.value*2.0f,-1.0f+Random.value*2.0f,-1.0f+Random.value*2.0f).normalized+DirectionForce;
				Vector3 fv32=fv3;
				// Only the facing uses the flattened vector; Direction keeps its y, so the piece
				// still moves vertically.
				if(LockZ){
					fv32.y=0;
					
				}
				// Speed lies between StartingForce and twice StartingForce, e.g. 10 to 20 with the
				// default.
				AllParticles[i].myspeed=(StartingForce)*(1.0f+Random.value);
				piece.transform.rotation=Quaternion.LookRotation(fv32);
				AllParticles[i].Direction=fv3;
			}
		}
		else{
			for(int i=0;i<PhysicsMeshes.Count;i++){
				AllParticles.Add(new MYParticle());
				AllParticles[i].ParticleTransform=PhysicsMeshes[i];
			}
		}
	}
	
	
	//Main Function Spawn Particles
	public void SpawnParticle(Vector3 Position,bool Stay,float CamDst,Vector3 GroundNorm,Quaternion Rotation){
		// Requests at or beyond RenderIdleDistance are dropped without any entry.
		if(CamDst<RenderIdleDistance){
			ParticleTrans fd=new ParticleTrans();
			fd.Stay=Stay;
			fd.Norm=GroundNorm;
			fd.Position=Position;
			// Pieces are laid so their up axis matches the ground normal; with MeshPhysics the
			// caller's rotation is kept.
			if(!MeshPhysics){
				fd.Rotation=(Quaternion.FromToRotation(Vector3.up,GroundNorm));
			}
			else{
				fd.Rotation=Rotation;
			}
			ParticleTransforms.Add(fd);
			// Each call adds one entry, so one removal normally brings the count back to
			// MaxDecals; up to five oldest entries can go per call.
			if(ParticleTransforms.Count>MaxDecals){
				ParticleTransforms.RemoveAt(0);
				if(ParticleTransforms.Count>MaxDecals){
					ParticleTransforms.RemoveAt(0);
					if(ParticleTransforms.Count>MaxDecals){
						ParticleTransforms.RemoveAt(0);
						if(ParticleTransforms.Count>MaxDecals){
							ParticleTransforms.RemoveAt(0);
							if(ParticleTransforms.Count>MaxDecals){
								ParticleTransforms.RemoveAt(0);
							}
						}
					}
				}
				
			}
			TotalDecals=ParticleTransforms.Count;
		}
	}
	// Update is called once per frame
	void Update () {
		cpos=Cam.position;
		tdelt=Time.deltaTime;
		//some testing
		if(SpawnTest){
			Vector3 p1=transform.position;
			p1.z+=-1.0f+Random.value*2.0f;
			p1.x+=-1.0f+Random.value*2.0f;
			SpawnParticle(p1,false,0.0f,new Vector3(0,0,0.0f),transform.rotation);
			SpawnTest=false;
		}
		//check if there is particles to be processed
		if(ParticleTransforms.Count>0){
			for(int i=0;i<ParticleTransforms.Count;i++){
				bool ignore=false;
				//get the current frame of animation to play
				if(ParticleTransforms[i].PlayTime<AnimTime){
					// Frame equals PlayTime/AnimTime*AnimFrames, clamped to the last frame; with
					// 60 frames over 2 s, PlayTime 0.5 gives frame 15. Once PlayTime reaches
					// AnimTime this stops updating, so kept entries stay on their last frame.
					ParticleTransforms[i].CurrentFrame=(int)(Mathf.Min(ParticleTransforms[i].PlayTime/AnimTime*AnimFrames,AnimFrames-1));
				}
				//update the time
				ParticleTransforms[i].PlayTime+=tdelt;
				//render the particles
				if(!ignore){
					Graphics.DrawMesh(MeshAnimations[ParticleTransforms[i].CurrentFrame],ParticleTransforms[i].Position,ParticleTransforms[i].Rotation,mat,0, null,0, null, false,false);
				}
				//check if time has been expired
				if(ParticleTransforms[i].PlayTime>=AnimTime){
					// The ground snap runs once per entry; IsGrounded marks it done.
					if(ParticleTransforms[i].IsGrounded==false){
						ParticleTransforms[i].IsGrounded=true;
						int gs=UnitGrid.GetGridPosition(ParticleTransforms[i].Position);
						ParticleTransforms[i].Position.y=UnitGrid.TheGrid[gs].GroundHeight+UnitGrid.TheGrid[gs].GroundBoost*0.25f;
					}
					// Expired entries on steep ground, where the normal's x or z exceeds 0.5, are
					// removed even when Stay is set.
					if(Mathf.Abs(ParticleTransforms[i].Norm.x)>0.5f || Mathf.Abs(ParticleTransforms[i].Norm.z)>0.5f){
						// After a removal the loop index steps back, so the following entry is
						// not skipped this frame.
						ParticleTransforms.RemoveAt(i);
						i--;
					}
					else if(!ParticleTransforms[i].Stay){
						ParticleTransforms.RemoveAt(i);
						i--;
					}
				}
			}
		}
		//check if the particles are to be baked
		
		//bake particles
		if(BakeParticles){
			bool finished=true;
			List<CombineInstance> parts=new List<CombineInstance>();
			//update all the particles
			for(int i=0;i<AllParticles.Count;i++){
				if(!MeshPhysics){
					// With NoGround, grounded pieces keep moving, but only ungrounded ones keep
					// the bake from finishing.
					if(!AllParticles[i].Grounded || NoGround){
						if(AllParticles[i].Grounded==false){
							finished=false;
						}
						Vector3 pos=AllParticles[i].ParticleTransform.position;
						Vector3 rot=AllParticles[i].ParticleTransform.eulerAngles;
						rot+=AllParticles[i].Direction*StartingRotationForce*delt;
					
						pos+=AllParticles[i].Direction*AllParticles[i].myspeed*delt;
						// Steps use the fixed delt of 1/FPS, not the real frame time, so each
						// baked frame is one simulation step; at 30 FPS gravity speed grows 0.3
						// per step up to MaxFall.
						AllParticles[i].MyGrav+=9.0f*delt;
						AllParticles[i].MyGrav=Mathf.Min(MaxFall,AllParticles[i].MyGrav);
						pos.y-=AllParticles[i].MyGrav*delt;
						Vector3 sca=AllParticles[i].ParticleTransform.localScale;
						sca.x+=StartingScaleForce*delt;
						sca.y+=StartingScaleForce*delt;
						sca.z+=StartingScaleForce*delt;
						AllParticles[i].ParticleTransform.localScale=sca;
						// The floor is 0.05 above the emitter; unless NoGround, a piece reaching
						// it is pinned there and laid flat with x 90 and a random yaw below 200.
						if(pos.y<transform.position.y+0.05f){
							AllParticles[i].Grounded=true;
							if(!NoGround){
								pos.y=transform.position.y+0.05f;
								rot.z=0.0f;
								rot.y=Random.value*200.0f;
								rot.x=90;
							}
						}
						
						
						AllParticles[i].ParticleTransform.position=pos;
						AllParticles[i].myspeed-=AirResistance*delt;
						AllParticles[i].myspeed=Mathf.Max(0.0f,AllParticles[i].myspeed);
						AllParticles[i].ParticleTransform.eulerAngles=rot;
					}
				}
				// Without MeshPhysics ftimer never changes, so a frame is captured every Update.
				if(ftimer==0.0f){
					CombineInstance part;
					part=new CombineInstance();
					Mesh partMesh;
					partMesh=AllParticles[i].ParticleTransform.GetComponent<MeshFilter>().mesh;
					part.mesh=partMesh;
					Vector3 partPos=AllParticles[i].ParticleTransform.localPosition;
					Vector3 partScale=AllParticles[i].ParticleTransform.lossyScale;
					// The local offset is scaled by the emitter's lossy scale, while rotation and
					// scale come from the piece's world values.
					partPos.x*=transform.lossyScale.x;
					partPos.y*=transform.lossyScale.y;
					partPos.z*=transform.lossyScale.z;
					Matrix4x4 gm=Matrix4x4.TRS(partPos,AllParticles[i].ParticleTransform.rotation,partScale);
					part.transform=gm;
					parts.Add(part);
				}
			}
			// With MeshPhysics the bake never counts as finished and ends only after CaptureTime
			// seconds.
			if(MeshPhysics){
				ctimer+=Time.deltaTime;
				finished=false;
			}
			if(finished || ctimer>CaptureTime){
				BakeParticles=false;
			}
			if(ftimer==0.0f){
				CombineInstance[] partArray=parts.ToArray();
				Mesh frameMesh=new Mesh();
				frameMesh.CombineMeshes(partArray);
				MeshAnimations.Add(frameMesh);
				AnimFrames+=1;
				// AnimTime is frames divided by FPS, e.g. 45 frames at 30 FPS give 1.5 seconds.
				AnimTime=AnimFrames*(1.0f/FPS);
			}
			// Frames are captured only when ftimer is zero, so with MeshPhysics one capture
			// happens each time ftimer passes FrameTime and resets.
			if(MeshPhysics){
				ftimer+=Time.deltaTime;
				if(ftimer>FrameTime){
					ftimer=0.0f;
				}
			}
		}
	}
	
}
