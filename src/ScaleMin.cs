using UnityEngine;

public class ScaleMin : MonoBehaviour {

	public RectTransform ParTrans;
	public RectTransform MyTrans;
	public float rat;
	public float rat2;

	void Update () {

		rat = ParTrans.lossyScale.x/ParTrans.lossyScale.y;
		rat2 = ParTrans.lossyScale.y/ParTrans.lossyScale.x;

		// The parent's longer axis is shrunk by its aspect ratio, keeping this 0.79-scaled child
		// undistorted inside a non-uniform parent.
		MyTrans.localScale = new Vector3(.79f * Mathf.Min(1,rat2),.79f * Mathf.Min(1,rat),.79f);

	}
}
