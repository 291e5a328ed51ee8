/*
 * Unity component whose Start coroutine asks ContentManager for its async resource loads and
 * starts one HandleLoadAsync coroutine per request to record progress. It logs the average
 * progress each frame until every request is done. It then hands the same list to FinishAsyncInit
 * and logs the elapsed time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.Core
{
	public class Preloader : FoxBase
	{
		private readonly Dictionary<ResourceRequest, float> _progress = new Dictionary<ResourceRequest, float>();

		private float CurrentProgress
		{
			get
			{
				// Example: 4 requests with recorded progress 0.5, 0.5 and 0.9 give 1.9 / 4 =
				// 0.475.
				return _progress.Sum(i => i.Value) / _totalProgress;
			}
		}

		private bool IsDone
		{
			get
			{
				return _progress.All(p => p.Key.isDone);
			}
		}

		private float _totalProgress;

		private IEnumerator Start()
		{
			List<ResourceRequest> loaders = ContentManager.InitializeAsync();
			
			_totalProgress = loaders.Count;
			var start = Time.time;

			foreach ( ResourceRequest loader in loaders )
			{
				StartCoroutine(HandleLoadAsync, loader);
			}

			while ( !IsDone )
			{
				Debug.Log(CurrentProgress);
				yield return new WaitForEndOfFrame();
			}

			ContentManager.FinishAsyncInit(loaders);
			Debug.Log("Done: " + (Time.time - start));
		}

		private IEnumerator HandleLoadAsync(ResourceRequest request)
		{
			while ( !request.isDone )
			{
				_progress[request] = request.progress;
				yield return null;
			}
		}
	}
}
