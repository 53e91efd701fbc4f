using UnityEngine;

//Sets the sphere occule shader's current sphere to have a sphere's position and Scale
//May or may not be useful to everyone
[ExecuteInEditMode]
public class SphereOcclude : MonoBehaviour {

    void Start() {

    }

    void Update() {
        Shader.SetGlobalVector("SpherePos", transform.position);
        // Half the x scale, so scale 4 gives radius 2.
        Shader.SetGlobalFloat("SphereScale", transform.localScale.x / 2f);
    }
}
