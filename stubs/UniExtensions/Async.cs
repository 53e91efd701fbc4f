// Stand-in for the outside helper UniExtensions.Async (job runners), written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniExtensions.Async
{
	// Yield markers: a job yields them to say where it goes on; here every job runs on the main thread.
	public class BackgroundTask { }
	public class ForegroundTask { }

	public static class MagicThread { public static bool RestartThread1; public static void Start(IEnumerator job, bool background) { Jobs.Add(job, 1); } }
	public static class MagicThread2 { public static bool RestartThread2; public static void Start(IEnumerator job, bool background) { Jobs.Add(job, 2); } }
	public static class MagicThread3 { public static bool RestartThread3; public static void Start(IEnumerator job, bool background) { Jobs.Add(job, 3); } }
	public static class MagicThread4 { public static bool RestartThread4; public static void Start(IEnumerator job, bool background) { Jobs.Add(job, 4); } }
	public static class MagicThread5 { public static bool RestartThread5; public static void Start(IEnumerator job, bool background) { Jobs.Add(job, 5); } }
	public static class MagicThread6 { public static bool RestartThread6; public static void Start(IEnumerator job, bool background) { Jobs.Add(job, 6); } }
	public static class MagicThread7 { public static bool RestartThread7; public static void Start(IEnumerator job, bool background) { Jobs.Add(job, 7); } }

	// Start only queues a job; the host runs the queue once per frame after LateUpdate.
	internal static class Jobs
	{
		static readonly Queue<(IEnumerator job, int runner)> queue = new Queue<(IEnumerator, int)>();

		internal static void Add(IEnumerator job, int runner)
		{
			queue.Enqueue((job, runner));
		}

		// Runs each job queued before this call to its end, in the order started; jobs started meanwhile wait for the next frame.
		internal static void RunPending()
		{
			int count = queue.Count;
			for (int i = 0; i < count; i++) {
				var (job, runner) = queue.Dequeue();
				try {
					while (job.MoveNext()) { }
				} catch (Exception e) {
					Debug.LogError(e);
					SetRestart(runner);
				}
			}
		}

		internal static void Reset()
		{
			queue.Clear();
		}

		static void SetRestart(int runner)
		{
			switch (runner) {
			case 1: MagicThread.RestartThread1 = true; break;
			case 2: MagicThread2.RestartThread2 = true; break;
			case 3: MagicThread3.RestartThread3 = true; break;
			case 4: MagicThread4.RestartThread4 = true; break;
			case 5: MagicThread5.RestartThread5 = true; break;
			case 6: MagicThread6.RestartThread6 = true; break;
			case 7: MagicThread7.RestartThread7 = true; break;
			}
		}
	}
}
