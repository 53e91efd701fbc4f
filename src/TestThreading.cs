/*
 * Each frame fills randomfloats either on the main thread or, when ProcessMain is off, through the
 * coroutine passed to MagicThread.Start. threaddone stays false from starting a run until that
 * coroutine's end, so no new run starts meanwhile.
 */
using UnityEngine;
using UniExtensions.Async;
using System.Collections;

public class TestThreading : MonoBehaviour {
	public bool ProcessMain;
	public int StressAmount=99;
	float[] randomfloats;
	bool threaddone;
	System.Random rnd;
	// Use this for initialization
	void Start () {
		rnd=new System.Random();
		threaddone=true;
	}
	
	// Update is called once per frame
	void Update () {
		if(ProcessMain){
			mainthreadd();
		}
		else{
			if(threaddone){
				MagicThread.Start(ThisIsAMagicalThread(),true);
				threaddone=false;
			}
		}
	}
	void mainthreadd(){
		randomfloats=new float[StressAmount];
		for(int i=0;i<StressAmount;i++){
			// Next(0,100) gives 0 to 99, so 40 becomes 400, then root 20, stored as 2000.
			randomfloats[i]=10*rnd.Next(0,100);
			randomfloats[i]=(float)System.Math.Sqrt(randomfloats[i])*100.0f;
		}
	}
	IEnumerator ThisIsAMagicalThread(){
		
		randomfloats=new float[StressAmount];

		for(int i=0;i<StressAmount;i++){
			randomfloats[i]=10*rnd.Next(0,100);
			//simulate longer
			randomfloats[i]=(float)System.Math.Sqrt(randomfloats[i])*100.0f;
		}
		yield return new ForegroundTask();
		yield return new WaitForSeconds(0.0f);
		yield return new BackgroundTask();
		threaddone=true;
	}
}
