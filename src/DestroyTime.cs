using UnityEngine;

/// <summary>
/// Destroys its object after DestroyIn seconds and keeps the audio pitch in step with
/// Time.timeScale, so sound slows down with slow motion.
/// </summary>
public class DestroyTime : MonoBehaviour
{
	private float timer;
	public float DestroyIn = 20;

	public AudioSource Volume;
	public float VolBoost;
    // Start is called before the first frame update
    void Start()
    {
		if (Volume)
		{
			Volume.volume = VolBoost;
		}
    }

    // Update is called once per frame
    void Update()
    {
		timer += Time.deltaTime;
		if (timer > DestroyIn)
		{

			Destroy(gameObject);
		}
		if (Volume)
		{
			Volume.pitch = Time.timeScale;
		}
    }
}
