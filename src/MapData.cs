/*
 * Editor-only tool: it runs in edit mode, does nothing while playing, and acts when one of two
 * inspector flags is ticked. UpdateMapInfo centers this object and an orthographic top-down camera
 * over MapGrid and copies the results into MapDataPrefab. UpdateMapImage reuses CenterPos and
 * MapWidth to render the camera's view and save it as a PNG, so map info should be updated first.
 * Each flag clears itself after one run.
 */
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class MapData : MonoBehaviour {

    public string MapName = "Map";

    public string SceneName = "DesertCity";

    public int MapTexRes = 4096;
    public bool UpdateMapImage;
    public bool UpdateMapInfo;

    public MapData MapDataPrefab;
    public UnitGrid MapGrid;

    public Vector3 CenterPos;
    public float MapWidth;
    public Texture2D MapImage;
    public Sprite MapSprite;

    public Texture2D MapImageFile;
    public Camera CameraMap;
	
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
        if (!Application.isPlaying)
        {
            if (UpdateMapInfo)
            {
                // The grid is taken to extend from its transform along +x and +z. GridSize 1000
                // gives MapWidth 500 and a center 500 units along each axis.
                MapWidth = MapGrid.GridSize/ 2;
                CenterPos = MapGrid.transform.position;
                CenterPos.x = CenterPos.x + MapWidth;
                CenterPos.z = CenterPos.z + MapWidth;
                transform.position = CenterPos;

                CameraMap.orthographic = true;
                // orthographicSize is half the view height, so MapWidth frames the whole grid on a
                // square target.
                CameraMap.orthographicSize = MapWidth;
                CameraMap.GetComponent<Transform>().rotation = Quaternion.LookRotation(Vector3.down);

                Vector3 campos = CenterPos;
                // The camera sits 200 units above the center, looking straight down.
                campos.y = campos.y +200;

                CameraMap.GetComponent<Transform>().position = campos;

                MapDataPrefab.CenterPos = CenterPos;
                MapDataPrefab.MapName = MapName;
                MapDataPrefab.MapImageFile = MapImageFile;
    
                MapDataPrefab.MapWidth = MapWidth;
                UpdateMapInfo = false;
            }

            if (UpdateMapImage)
            {
                CameraMap.orthographic = true;
                CameraMap.orthographicSize = MapWidth;
                CameraMap.GetComponent<Transform>().rotation = Quaternion.LookRotation(Vector3.down);
                Vector3 campos = CenterPos;
                campos.y = campos.y + 200;

                CameraMap.GetComponent<Transform>().position = campos;

                Texture2D m_Texture2D = new Texture2D(CameraMap.targetTexture.width, CameraMap.targetTexture.width);
                // ReadPixels copies from the active RenderTexture, so the camera's target has to
                // be made active first, and rendered from the place the camera was just moved to.
                RenderTexture.active = CameraMap.targetTexture;
                CameraMap.Render();
                m_Texture2D.ReadPixels(new Rect(0, 0, CameraMap.targetTexture.width, CameraMap.targetTexture.height), 0, 0);
                m_Texture2D.Apply();
                byte[] bytes = m_Texture2D.EncodeToPNG();

                // The PNG is named after MapName under MapsUEBS in the data path;
                // File.WriteAllBytes overwrites an existing file and throws if the folder is
                // missing.
                File.WriteAllBytes(Application.dataPath + "/MapsUEBS/" + MapName + ".png", bytes);

                MapImage = m_Texture2D;

                UpdateMapImage = false;
            }
        }
	}
}
