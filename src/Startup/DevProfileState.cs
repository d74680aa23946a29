/*
 * Lets a developer fetch a named profile from the profile exchange server. The GUI pass takes the
 * name and starts a request. Tick polls that request, takes the base64 text of the single data
 * element in the XML reply, and writes the decoded bytes to DevProfileFileName under the
 * persistent path before the state removes itself. GestureState reads that same file when startup
 * continues.
 */
using System;
using System.Text;
using System.Xml;
using App.Configuration;
using App2;
using UnityEngine;

namespace Startup
{
	public class DevProfileState : SceneState
	{
		public const string DevProfileFileName = "downloaded_dev_profile";
		private string statusText;
		private WWW request;
		private string profileName = string.Empty;

		public DevProfileState()
		{
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if (GetState<App2.AppContext>().ProfileExchangeServer == null)
			{
				statusText = "Overload MagicApplication.ProfileExchangeServer to enable this feature";
				Core.Logger.LogError(statusText);
			}
		}

		public override void ResetSubstate()
		{
			base.ResetSubstate();
			GUI.Label(new Rect(40, 40, 300, 50), statusText);
			profileName = GUI.TextField(new Rect(40, 100, 300, 50), profileName);

			var enabled = GUI.enabled;
			// Send is disabled while a request is running; GUI.enabled is restored afterwards so
			// Exit stays clickable.
			GUI.enabled = this.request == null; // no running requests
			if (GUI.Button(new Rect(200, 160, 140, 90), "Send"))
			{
				this.request = new WWW(GetState<App2.AppContext>().ProfileExchangeServer + "?cmd=GetProfile&name=" + Uri.EscapeDataString(profileName));
				statusText = "Downloading...";
			}

			GUI.enabled = enabled;

			if (GUI.Button(new Rect(40, 160, 140, 90), "Exit"))
			{
				this.RemoveSelf();
			}
		}

		public override void Tick()
		{
			base.Tick();

			if (this.request == null)
				return;

			if (!String.IsNullOrEmpty(this.request.error))
			{
				statusText = "Download failed, " + this.request.error;
				Core.Logger.LogError(statusText);
				this.request = null;
				return;
			}
			
			if(this.request.isDone)
			{
				var data = this.request.bytes;
				// The request is cleared before parsing, so the failure paths below leave Send
				// enabled for another attempt.
				this.request = null;

				byte[] dev;
				
				try
				{
					var doc = new XmlDocument();
					// A null resolver stops the document from resolving external resources such as
					// DTDs.
					doc.XmlResolver = null;
					doc.Load(new System.IO.StringReader(System.Text.Encoding.UTF8.GetString(data)));

					var nl = doc.GetElementsByTagName("data");
					// Zero or several data elements are both treated as a parse error and reported
					// through the catch below.
					if (nl.Count != 1)
						throw new XmlException("exactly one node named 'data' expected");

					var base64 = nl[0].InnerText;
					if (string.IsNullOrEmpty(base64))
					{
						statusText = "Empty developer profile";
						Core.Logger.LogError(statusText);
						return;
					}

					dev = System.Convert.FromBase64String(base64);
				}
				catch (XmlException ex)
				{
					statusText = "Could not parse developer profile " + ex;
					Core.Logger.LogError(statusText);
					return;
				}
				
				var aux = Core.Logger.GetPersistentPath()+"/"+DevProfileState.DevProfileFileName;
				Core.Logger.WriteAllBytes(aux, dev);
				Core.Logger.Log("developer profile written to file system, path=" + Core.Logger.GetPersistentPath()+"/"+DevProfileState.DevProfileFileName);
				this.RemoveSelf();
			}
		}
	}

}
