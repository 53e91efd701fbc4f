/*
 * Lets a UI marker be dragged and turned on a map panel, and each frame converts its local
 * position into map coordinates. When ScaleArmy is set it does neither; it copies position and
 * rotation from Parent instead. OnDrag moves the marker with the left button and turns it with the
 * right, measuring the turn against the mouse height that Update last recorded.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragArmy : MonoBehaviour {

	public RectTransform MyTrans;

	public RectTransform Father;
	public Vector2 MapCord;

	public float Facing;
    float lf;
    float lasty;

    public bool ScaleArmy;
    public Transform Parent;
    public float scale;

    void Start()
    {
        MyTrans = GetComponent<RectTransform>();
        Facing = MyTrans.localEulerAngles.z + 180;
        lf = MyTrans.localEulerAngles.z;
    }

	void Update () {

        if (!ScaleArmy)
        {
            // Position is divided by Father's size, shifted by 0.5 and doubled. For example, x =
            // 150 on a width of 200 gives (0.75 - 0.5) * 2 = 0.5.
            MapCord = new Vector2(((MyTrans.localPosition.x / Father.sizeDelta.x) - .5f) * 2, ((MyTrans.localPosition.y / Father.sizeDelta.y) - .5f) * 2);
            scale = .025f / Father.localScale.x;

            lasty = Input.mousePosition.y;
        }
        else
        {
            MyTrans.localPosition = Parent.localPosition;
            MyTrans.localEulerAngles = Parent.localEulerAngles;
        }

	}

	public void OnDrag()
    {
        if (!ScaleArmy)
        {
            if (Input.GetKey(KeyCode.Mouse0))
            {
                transform.position = Input.mousePosition;


                Vector3 s = MyTrans.localPosition;

                MyTrans.localPosition = s;


            }

            if (Input.GetKey(KeyCode.Mouse1))
            {
                Vector3 s = MyTrans.eulerAngles;
                // Vertical mouse travel since lasty was last recorded in Update becomes degrees of
                // turn, added onto the angle kept in lf.
                s.z = lf - (Input.mousePosition.y - lasty);
                MyTrans.localEulerAngles = s;
                lf = MyTrans.eulerAngles.z;
                Facing = MyTrans.eulerAngles.z + 180;

            }
        }

    }
}
