/*
 * Creates a platform plugin chosen by the runtime platform, initializes it and connects to it, and
 * shuts it down if initialization fails. Tick retries the connection and updates the plugin each
 * frame. isReady is set when activation ends, whatever the outcome.
 */
using System;
using System.Runtime.CompilerServices;
using ClientUpdate;
using UnityEngine;

namespace Startup
{
	public class PluginState : SceneState
	{
		public bool isReady;
		public PlatformPluginBase platformPlugin;
		private bool connected;

		public PluginState()
		{
		}

		public override void OnActivate()
		{
			if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				platformPlugin = new IosPlatformPlugin();
			}
			else if (Application.platform == RuntimePlatform.OSXPlayer)
			{
				platformPlugin = new AndroidPlatformPlugin();
			}
			else if (Application.platform == RuntimePlatform.LinuxPlayer)
			{
				platformPlugin = new WebPlatformPlugin();
			}

			if (platformPlugin != null)
			{
				var initSuccessful = this.platformPlugin.Initialize();
				if (!initSuccessful)
				{
					platformPlugin.Shutdown();
					this.platformPlugin = null; // no more updates, we died
				}
				else
				{
					this.TryConnect();
					new FirstPluginHandler();
					new SecondPluginHandler();
					new ThirdPluginHandler();
					new FourthPluginHandler();
				}
			}

			this.isReady = true;
		}

		public override void Tick()
		{
			base.Tick();

			if (platformPlugin != null)
			{
				if (!connected)
				{
					this.TryConnect();
				}

				platformPlugin.Update();
			}
		}

		private void TryConnect()
		{
			if (connected)
			{
				return;
			}

			// Up to three immediate attempts are made, and the application quits if all of them
			// fail. On success, a non-empty pluginmode value turns plugin mode on.
			for (int attempt = 0; attempt < 3; ++attempt)
			{
				connected = platformPlugin.Connect();
				if (connected)
				{
					break;
				}
			}

			if (connected)
			{
				var s = platformPlugin.GetValue("pluginmode");
				Core.Logger.SetPluginMode(!String.IsNullOrEmpty(s));
			}
			else
			{
				Application.Quit();
			}
		}
	}
}
