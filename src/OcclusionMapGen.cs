/*
 * Bakes a simple occlusion texture in edit mode. Each Update draws the area outline and keeps
 * PlaneOb centred, rotated and scaled over it. Ticking GenerateMap runs CreateGride once, which
 * lays out a length×Width grid of points and marks the border points. It then brightens each point
 * by every border point it can see unobstructed and writes the result onto PlaneOb's material.
 */
using UnityEngine;
using System.Collections.Generic;
[ExecuteInEditMode]
public class OcclusionMapGen : MonoBehaviour {

	public int length=16;
	public int Width=16;
	public float LightAmount=.2f;
	public float CubeSize=.25f;
	public bool GenerateMap;
	private Vector3 Corner;
	public Texture2D Map;
	public Transform PlaneOb;
	public Vector3[] Grid;
	public Color[] Colors;
	public List<Vector3> Outside;
	public bool ShowDebug;
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		float Size=length*CubeSize;
		Vector3 Pos=(transform.position+transform.right*Size/2) ;
		Pos-=(transform.forward*Size/2);
     	Vector3 Pos2=(transform.position-transform.right*Size/2) ;
		Pos2-=(transform.forward*Size/2);
		Debug.DrawRay(Pos, transform.forward*Size);
		 Debug.DrawRay(Pos2, transform.forward*Size);
		  Debug.DrawRay(Pos, -transform.right*Size);
		Pos2+=(transform.forward*Size);
		   Debug.DrawRay(Pos2, transform.right*Size);
		   if(PlaneOb){
		Vector3 PlanePos=transform.position;
		if(!ShowDebug){
			// Without ShowDebug, the preview plane is moved 200 units down, out of view.
			PlanePos.y-=200;
		}
		PlaneOb.transform.position=PlanePos;
		Vector3 rot= transform.eulerAngles;
		rot.x=90;
		rot.y+=180;
		rot.z=rot.z;
		PlaneOb.eulerAngles=rot;
	
		Vector3 scale= new Vector3(length*CubeSize,length*CubeSize,length*CubeSize);
		PlaneOb.localScale=scale;
		
		   }
		  // Corner sits half the grid back and half to the right of this object; CreateGride
		  // starts its grid from this same point.
		  Corner=transform.position;
		  Corner+=-transform.forward*CubeSize*Width/2;
		  Corner+=transform.right*CubeSize*length/2;
		   Debug.DrawLine(transform.position,Corner);
		  if(GenerateMap){
			  CreateGride();
			  GenerateMap=false;
		  }
	}
	/// <summary>
	/// Needs PlaneOb with a Renderer. Points advance by CubeSize along -right. After length points
	/// the row ends, and the position moves one cell forward and back to the start of the row.
	/// </summary>
	void CreateGride(){
		Grid= new Vector3[length*Width];
		Colors= new Color[length*Width];
		Outside= new List<Vector3>();
		Vector3 curPos= Corner;
		curPos=transform.position;
		curPos+=-transform.forward*CubeSize*Width/2;
		  curPos+=transform.right*CubeSize*length/2;
		
		
		
		int counter=0;
		for(int i=0; i< Grid.Length;i++){
			Grid[i]=curPos;
			
		
			// A point counts as border if it starts a row or lies in the first or last row.
			if(counter ==0 || i < length || i >= length*Width-length){
				
				Colors[i]=Color.white;
				Outside.Add(curPos);
				
				}
		counter++;
		curPos+=-transform.right*CubeSize;
		
			// By now curPos has already stepped past the row's last point, so the point one cell
			// beyond the row's end is also added as a border point.
			if(counter>=length){
				Outside.Add(curPos);
				Colors[i]=Color.white;
				curPos+=transform.forward*CubeSize;
				curPos+=transform.right*CubeSize*length;
				counter=0;
			}
		
		}
		Vector3 Amountadd = new Vector3(1f,1f,1f);
		for(int i=0; i < Grid.Length;i++){
			Vector3 Amount=new Vector3(0,0,0);
		for(int o = 0 ; o < Outside.Count; o++ ){
			if(Grid[i] != Outside[o]){
			
			// A hit in either direction blocks the pair. Each visible border point adds
			// LightAmount divided by its distance to all three channels; for example, 0.2 at
			// distance 2 adds 0.1.
			if( !Physics.Linecast(Grid[i],Outside[o])&&!Physics.Linecast(Outside[o],Grid[i])){
					 
				Amount+=(Amountadd*((LightAmount/(Vector3.Distance(Grid[i],Outside[o])))));
			}
			}
		}		
		// Only RGB is written, so border points keep alpha 1 from white, while all other points
		// keep the default alpha of 0.
		Colors[i].r=Amount.x;
		Colors[i].g=Amount.y;
		Colors[i].b=Amount.z;
		}
		
		
		Map= new Texture2D(length,Width,TextureFormat.ARGB32,true);
		Color[] cols = new Color[length*Width];
		for(int itt=0; itt <Colors.Length;itt++){
			cols[itt] = Colors[itt];	
		}
		// After the reversal the first grid point lands on the last texture pixel, since SetPixels
		// fills rows starting from the bottom-left.
		System.Array.Reverse(cols);
		Map.SetPixels(cols);
		Map.Apply();
		PlaneOb.GetComponent<Renderer>().material.mainTexture= Map;
	}
	void OnDrawGizmos(){
		
	}
}
