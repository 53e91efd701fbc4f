/*
 * Flies the camera with W/S, D/A and Q/E along its own forward, right and up axes. Each axis speed
 * eases toward ±mx with Mathf.Lerp on unscaled time, so the camera keeps moving regardless of
 * Time.timeScale. After moving, Update takes the blended ground height from GetGroundHeight, keeps
 * the camera between 1 and 150 units above it, and clamps x and z to a square around the grid
 * centre. GetGroundHeight also sets slow and norm, and slow damps the next frame's movement.
 */
using UnityEngine;

public class ExtendedFlycam : MonoBehaviour {
	public GameObject Menu;
	public GameObject Slider;
	public GameObject ChuckErr;
	
	
	public MousetimeC ms;
public Vector3 norm;
	public float slow;
	void Start () {
		Screen.lockCursor=true;
	}
	
	float fwdacc;
	float sideacc;
	float vertacc;
	public float Acceleration=1;
	// Update is called once per frame
	void Update () {
		Vector3 oldpos=transform.position;
		if (Input.GetKey (KeyCode.W)) {
			// The Lerp factor is unscaledDeltaTime*normalMoveSpeed*AccelerationBoost. At 60 fps
			// with a speed of 10 that is about 0.17, so fwdacc closes about a sixth of the gap
			// each frame. Mathf.Lerp clamps the factor at 1.
			fwdacc=Mathf.Lerp(fwdacc,mx,Time.unscaledDeltaTime*normalMoveSpeed*AccelerationBoost);

		} else if (Input.GetKey (KeyCode.S)) {
			fwdacc=Mathf.Lerp(fwdacc,-mx,Time.unscaledDeltaTime*normalMoveSpeed*AccelerationBoost);

		}
		else{
			fwdacc=Mathf.Lerp(fwdacc,0,Time.unscaledDeltaTime*normalMoveSpeed*AccelerationBoost);

		}
		
		if (Input.GetKey (KeyCode.D)) {
			sideacc=Mathf.Lerp(sideacc,mx,Time.unscaledDeltaTime*normalMoveSpeed);

		} else if (Input.GetKey (KeyCode.A)) {
			sideacc=Mathf.Lerp(sideacc,-mx,Time.unscaledDeltaTime*normalMoveSpeed);

		}
		else{sideacc=Mathf.Lerp(sideacc,0,Time.unscaledDeltaTime*normalMoveSpeed);}
		
		if (Input.GetKey (KeyCode.Q)) {
			vertacc=Mathf.Lerp(vertacc,mx,Time.unscaledDeltaTime*normalMoveSpeed);

		
		} else if (Input.GetKey (KeyCode.E)) {
			vertacc=Mathf.Lerp(vertacc,-mx,Time.unscaledDeltaTime*normalMoveSpeed);

		}
		else{vertacc=Mathf.Lerp(vertacc,0,Time.unscaledDeltaTime*normalMoveSpeed);}
		
		
		// slow comes from the previous frame's GetGroundHeight, so a camera that dipped below
		// ground+1 moves less now.
		transform.position+=transform.forward*(normalMoveSpeed*fwdacc)*Time.unscaledDeltaTime*slow;
		transform.position+=transform.right*(normalMoveSpeed*sideacc)*Time.unscaledDeltaTime*slow;
		transform.position+=transform.up*(normalMoveSpeed*vertacc)*Time.unscaledDeltaTime*slow;




		if( Input.GetKey (KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			// The Lerps above read mx, so a change of Shift applies from the next frame.
			mx=fastMoveFactor;
		}
		else 
		{
			mx=1;
		}
		
		
		
		
		
		Vector3 pos = transform.position;
		
	int gridPoint=UnitGrid.GetGridPosition(pos);
		
		float gs=UnitGrid.gs/2;
		Vector3 grid_Center=UnitGrid.GridCenter;
		grid_Center.x+=gs;
		grid_Center.z+=gs;
		float tempheight=GetGroundHeight(gridPoint,pos);
		// Example: with ground 20, y 10 becomes 21 and y 500 becomes 170.
		pos.y = Mathf.Min (tempheight+150, Mathf.Max (pos.y, tempheight+1));

			// Half-width of the allowed square: half of UnitGrid.gs times UnitGrid.us, minus
			// CamRestrict.
			float range=(UnitGrid.gs*UnitGrid.us)/2 - CamRestrict;
		float distb=pos.x-grid_Center.x;
		if(distb>range)
		{
		Debug.Log (distb+" "+grid_Center.x);
		Debug.DrawLine(transform.position,grid_Center);
			pos.x=grid_Center.x+range;
		}
		if(distb<-range)
		{
			pos.x=grid_Center.x-range;
		}
		distb=pos.z-grid_Center.z;
		if(distb>range)
		{
			pos.z=grid_Center.z+range;
		}
		if(distb<-range)
		{
			pos.z=grid_Center.z-range;
		}

		transform.position=pos;



		

		
		if(Input.GetKeyDown(KeyCode.Home))
		{
			Screen.lockCursor=Screen.lockCursor?false:true;
		}
	}
	public void LoadMenu()
	{
		Application.LoadLevel(1);
	}

	private float GetGroundHeight(int GridPoint,Vector3 pos)
	{
	float height=UnitGrid.TheGrid[GridPoint].GroundHeight;
		if(GridPoint!=0)
		{
		float boost=0;
		for(int i=0;i<8;i++)
		{
		// Horizontal distance to neighbour i, measured in UnitGrid.us. The neighbour's Position.y
		// serves as world z, and pos.y is reused so that height is ignored.
		float dist=Vector3.Distance(pos,new Vector3(UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].Position.x,pos.y,UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].Position.y))/UnitGrid.us;
			dist=Mathf.Min(1,dist);
			// Weight is 1 at the neighbour and 0 at one UnitGrid.us or farther.
			dist=1-dist;
			boost=Mathf.Lerp(boost,UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].GroundBoost,dist);
			// Only neighbours within 2 units of the running height are blended in, so steep drops
			// do not pull it.
			if(Mathf.Abs(UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].GroundHeight-height)<2)
			{
				height=Mathf.Lerp(height,UnitGrid.TheGrid[UnitGrid.TheGrid[GridPoint].Connections[i]].GroundHeight,dist);
			}
				

		}
		height+=boost;
		if(pos.y<height+1)
		{
			norm=UnitGrid.TheGrid[GridPoint].GroundNorm;
		}
		else{norm=new Vector3(0,0,0);}
		}

		// slow is 1 at or above height+1, 0 at or below height, and linear in between, for example
		// 0.5 at height+0.5.
		slow=1-Mathf.Min(1,Mathf.Max(0,height+1-pos.y));
		
		return height;
	}

    public float cameraSensitivity = 90;
    public float climbSpeed = 4;
    public float normalMoveSpeed = 10;
    public float slowMoveFactor = 0.25f;
    public float fastMoveFactor = 3;

    public float AccelerationBoost=1;
    public float CamRestrict=100;
	private float rotationX = 0.0f;
    private float rotationY = 0.0f;
	float mx=1;
}
