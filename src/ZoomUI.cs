/*
 * Zooms a UI element with the scroll wheel, changing its scale by half the scroll amount times the
 * current scale and keeping it within 1.1 to 20. It then shifts the element's position by a pivot
 * estimated from its offset inside parent.
 */
using UnityEngine;

public class ZoomUI : MonoBehaviour
{

    public RectTransform mytrans;
    public float Scale;
    Vector3 spos;
    public RectTransform parent;
    public RectTransform Canv;
    public Vector2 Piv;

    void Start()
    {
        Scale = mytrans.localScale.x;

        spos = mytrans.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        float r = Input.GetAxis("Mouse ScrollWheel");
        // A step that would reach 20 or more is skipped entirely, not clamped. With Scale 10 and r
        // 0.1, Scale becomes 10.5.
        if (Scale + r * Scale * .5f < 20)
        {
            Scale += r * Scale * .5f;
            Scale = Mathf.Max(1.1f, Scale);
            Scale = Mathf.Min(20, Scale);
            mytrans.localScale = new Vector3(Scale, Scale, Scale);

            // Position is divided by (scale - 1), capped at -0.2, negated and normalized by the
            // parent's width, so piv1x is at least 0.2 / width.
            float piv1x = -Mathf.Min(-.2f,mytrans.localPosition.x/(mytrans.localScale.x-1))/parent.sizeDelta.x;
            float piv1y = -Mathf.Min(-.2f, (mytrans.localPosition.y + parent.sizeDelta.y / 2) / (mytrans.localScale.y - 1)) / parent.sizeDelta.y;

            piv1y = Mathf.Max(0, piv1y);
            float gt = mytrans.sizeDelta.x;
            float g2 = mytrans.localScale.x * (Canv.localScale.x-.2f) / 2;


            Piv = new Vector2(piv1x, piv1y);
            // At the 1.1 floor no shift is applied.
            if (Scale > 1.1f)
            {
                mytrans.position -= new Vector3(Piv.x * r * gt * g2, Piv.y * r * gt * g2, 0);
            }



        }



    }
}
