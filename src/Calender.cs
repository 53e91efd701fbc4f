using UnityEngine;

/// <summary>
/// Builds a 24-hour weather plan each day and hands it to the WeatherSystem on the same GameObject.
/// Months are 30 days and the year wraps after 12 months, so the inspector arrays need 12 entries.
/// </summary>
public class Calender : MonoBehaviour 
{
	//current month in the yearly cycle. Used to lookup elements in the temperature and weather arrays that control daily weather for every month.
	public int CurrentMonth = 0;
	//Used for resetting monthly calender to count 30 days per month. This is the current day.
	public int CurrentDayMonth = 0;
	//Private variable used to test new dayLast frame for new day startup code.
	private int lastmday = 0;
	//The DayNightCycle's hour last frame, to see its midnight wrap.
	private float lasthour = 0;

	//Sets the min and max temperature for every month
	public Vector2[] MonthTempProbabilities;
	//Sets the weather probabilities per month for every month. The first probability is the desired probablity for HDR weather. Secind is the desired probability for LDR weather. And the third is for neither HDR or LDR
	public Vector4[] MonthWeatherProbabilities;
	//The names of months for the calender
	public string[] MonthNames; 
    public float[] temptest;
    private bool starting;

    private void Awake()
    {
        // Forces the first generated hour to be written straight into WeatherSystem as its current
        // state instead of only the schedule.
        starting = true;
        GenerateDayWeather();
    }
	
	// Update is called once per frame

	void Update () 
	{
		//if key pressed, add a month
		if(Input.GetKeyUp(KeyCode.P))
		{
            starting = true;
			AddMonth();		
		}
		//detect if new day is detected from DayNightCycle.CurrentHour script. if so, advance one day, generate weather for the new day, and detect if a month has finished to reset.
		DayNightCycle mydaynight = (DayNightCycle)GetComponent("DayNightCycle");
		if(lasthour-mydaynight.CurrentHour>12)
		{
			CurrentDayMonth++;
		}
		lasthour = mydaynight.CurrentHour;
		if(lastmday!=CurrentDayMonth)
		{
			// Regenerating before the month rollover means the day that triggers rollover is also
			// generated again, under the new month, inside AddMonth.
			GenerateDayWeather();
			if(CurrentDayMonth>29)
			{
				AddMonth();
				CurrentDayMonth=0;	
			}
			// Stored after any reset so the zeroed day does not count as a further change next
			// frame.
			lastmday = CurrentDayMonth;
		}
	}
	//add a new month and generate day weather for it.
	public void AddMonth()
	{
		CurrentMonth++;
		if(CurrentMonth>11)
		{
			CurrentMonth=0;
		}	
		GenerateDayWeather();
	}
	//Add a day manually
	public void AddDay()
	{
		CurrentDayMonth++;
		if(CurrentDayMonth>29)
		{
			AddMonth();
			CurrentDayMonth=0;	
		}	
		GenerateDayWeather();
	}

	void OnGUI()
	{
	}

	private void GenerateDayWeather()
	{
		//initialize new weather schedual general purpose data for WeatherSystem to handle
		Vector4[] weatherSchedual = new Vector4[24];
        temptest = new float[24];

		// Calculate Current temp from a randomized montly average set in the inspector
		float tdiff = MonthTempProbabilities[CurrentMonth].y - MonthTempProbabilities[CurrentMonth].x;
		// Base temperature falls only in the lower half of the month's range. Example: min 10, max
		// 20 gives 10 to 15.
		float currenttemp = MonthTempProbabilities[CurrentMonth].x + ((tdiff*Random.value)*0.5f);
		
		float hiddenWeather = 0;
		// Alternates 0,1,0,1 so a weather class is picked on even hours and held for the following
		// odd hour.
		int hold = 0;
		//Do a 24-hour cycle and generate an hour by hour schedual for temp
		for(int i=0;i<weatherSchedual.Length;i++)
		{
			if(hold ==0)
			{
				float ch1 = Random.value * MonthWeatherProbabilities[CurrentMonth].x;
				float ch2 = Random.value * MonthWeatherProbabilities[CurrentMonth].y;
				float ch3 = Random.value * MonthWeatherProbabilities[CurrentMonth].z;
				// Strict comparisons mean a tie keeps the previous hour's class, and the first
				// hour falls back to 0.
				if(ch1 > ch2 && ch1 > ch3)
				{
					hiddenWeather =0 ;			
				}
				if(ch2 > ch1 && ch2 > ch3)
				{
					hiddenWeather =1 ;			
				}
				if(ch3 > ch1 && ch3 > ch2)
				{
					hiddenWeather =2 ;			
				}
			}
			hold++;
			if(hold>1)
			{
				hold=0;
			}
			//calculate a general day temp randomly
			float time = i*0.5f;
			// Adds half a degree per hour plus up to 2 random. Example: hour 10 gives base +5 to
			// +7.
			float tmpscl = time + (2*Random.value);
			float tmp = (currenttemp + tmpscl);
			//Make afternoons warmer than nights
			if(i>15)
			{
				float tmpnist = time + (2*Random.value);
				// After hour 15 two random draws of the same hour offset cancel the time term,
				// leaving a swing of roughly -2 to +2 around the base.
				tmp = currenttemp + (tmpscl - tmpnist);
			}
			//Make afternoons warmer than nights with HDR weather
			if(hiddenWeather==0)
			{
				if(i>6)
				{
					if(i<19)
					{
						// Class 0 adds 4 degrees for hours 7 to 18.
						tmp = tmp+4;
					}
				}
			}
			float rainscl = 0;
			//Adjust rain per hour for general HDR weather
			if(hiddenWeather==0)
			{
				rainscl = Random.value*1.5f;	
			}
			//Adjust rain per hour for general LDR weather
			else
			{
				// Any class other than 0 gets rain 1 to 4, against 0 to 1.5 for class 0.
				rainscl = Random.value*3+1;
			}
			//Send values to the array and WeatherSys
			temptest[i]=hiddenWeather;
			weatherSchedual[i].y = tmp;
			weatherSchedual[i].x = hiddenWeather;
			weatherSchedual[i].z = rainscl;
		}
		WeatherSystem ws = (WeatherSystem)GetComponent("WeatherSystem");
		ws.Scheduale = weatherSchedual;
        if (starting)
        {
            ws.CurrentWeather = (int)weatherSchedual[0].x;
            // Casting to int truncates the temperature toward zero.
            ws.CurrentTemp = (int)weatherSchedual[0].y;
            ws.GoalTemp = (int)weatherSchedual[0].y;
            starting = false;
        }

    }
}
