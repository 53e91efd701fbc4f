/*
 * On a press of mirrorKey, each SimpleMirrorAnimation collected under this object in Start has its
 * mirror flag for the group's chosen plane flipped, with its other plane flag cleared. If neither
 * group flag is set, the key changes nothing.
 */
using UnityEngine;

public class GroupMirrorControl : MonoBehaviour {
    
	public KeyCode	mirrorKey;
	public bool  mirrorYZ;
	public bool  mirrorXY;
	public Component[] mirrorComponents;
	
	void  Start (){
		mirrorComponents = GetComponentsInChildren<SimpleMirrorAnimation>();
	}
	
	void  Update (){
		// If both flags are ticked, YZ wins, because XY is cleared before it is checked.
		if(mirrorYZ)	mirrorXY = false;
		if(mirrorXY)	mirrorYZ = false;
		
		if(Input.GetKeyDown(mirrorKey)){
			foreach(SimpleMirrorAnimation mirrorAnimation in mirrorComponents){
				if (mirrorYZ && mirrorAnimation.mirrorYZ == false){
					mirrorAnimation.mirrorXY = false;
					mirrorAnimation.mirrorYZ = true;
				}else if (mirrorYZ && mirrorAnimation.mirrorYZ == true){
					mirrorAnimation.mirrorXY = false;
					mirrorAnimation.mirrorYZ = false;
				}else if  (mirrorXY && mirrorAnimation.mirrorXY == false){
					mirrorAnimation.mirrorYZ = false;
					mirrorAnimation.mirrorXY = true;
				}else if  (mirrorXY && mirrorAnimation.mirrorXY == true){
					mirrorAnimation.mirrorYZ = false;
					mirrorAnimation.mirrorXY = false;
				}
			}
		}
	}
}
