/*
 * Publishes log containers to a remote logging endpoint. Each non-empty container becomes a form
 * with its timestamp, app name, optional tag, compacted logs and environment, plus the device
 * model, device ID and OS, and a build number when real build info exists. The form is posted from
 * a coroutine.
 */
using System;
using System.Collections;
using Fox;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Services
{
	public class LogglyHandler : Singleton<LogglyHandler>, ILogPublisher
	{
		[UsedImplicitly]
		[SerializeField]
		private string _token = "YOUR_LOGGLY_TOKEN";
		/// <summary>
		/// Form field names, shared so every published log uses the same keys.
		/// </summary>
		private class Fields
		{
			public const string TimeStamp = "TimeStamp";
			public const string AppName = "AppName";
			public const string Tag = "Tag";
			public const string LogSummary = "LogSummary";
			public const string Environment = "Environment";
			public const string DeviceModel = "DeviceModel";
			public const string DeviceId = "DeviceId";
			public const string OS = "OS";
			public const string Build = "Build";
		}

		private IEnumerator SendData(WWWForm form)
		{
			// The coroutine waits until the request finishes, and the using block then disposes of
			// the request.
			using (var sendLog = new WWW($"http://logs-01.loggly.com/inputs/{_token}/tag/Unity3D", form))
			{
				yield return sendLog;
			}
		}

		#region ILogPublisher Members

		public void PublishLogContainer(ILogContainer container)
		{
			// Empty containers are dropped. They are only reported when running in the editor.
			if (!container.ContainsLogs)
			{
				if (Application.isEditor)
				{
					Debug.Log($"Skipping empty log container: {container.Tag}");
				}
				return;
			}

			if (Application.isEditor)
			{
				Debug.Log("Sending log with tag: " + container.Tag);
			}

			var form = new WWWForm();

			// This format gives, for example, "03/07/2024 14:05:09", using a 24-hour clock.
			form.AddField(Fields.TimeStamp, container.TimeStamp.ToString("MM/dd/yyyy HH:mm:ss"));
			form.AddField(Fields.AppName, container.AppName);

			// The Tag field is sent only when it has a value, and Build only when real build info
			// exists.
			if (!string.IsNullOrEmpty(container.Tag))
			{
				form.AddField(Fields.Tag, container.Tag);
			}

			form.AddField(Fields.LogSummary, container.CompactLogs);
			form.AddField(Fields.Environment, container.Environment.ToString());
			form.AddField(Fields.DeviceModel, SystemInfo.deviceModel);
			form.AddField(Fields.DeviceId, SystemInfo.deviceUniqueIdentifier);
			form.AddField(Fields.OS, SystemInfo.operatingSystem);
			if (RuntimeBuildInfo.HasRealInfo)
			{
				form.AddField(Fields.Build, RuntimeBuildInfo.Manifest.BuildNumber);
			}

			StartCoroutine(SendData(form));
		}

		#endregion ILogPublisher Members
	}
}
