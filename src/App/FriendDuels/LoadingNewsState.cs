/*
 * Downloads an RSS feed from a given URL and turns its item entries into title and link pairs.
 * Load starts the request and records the start time, and Tick polls it on each frame. On success
 * Tick parses the feed and then invokes Finished. A finished request, failed or not, and a
 * timed-out request both make the state remove itself. GetItems returns null until a parse has
 * run, because ParseFeed is the only place that assigns the list.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using Startup;
using UnityEngine;

namespace App.FriendDuels
{
	public class LoadingNewsState : SceneState
	{
		public LoadingNewsState()
		{
			this.request = null;
			this.startTime = 0f;
		}

		public static int MaxItems = 10;

		public static float TimeoutSeconds = 10f;

		public LoadingNewsState.CompletedHandler Finished;

		private float startTime;

		private WWW request;

		private List<LoadingNewsState.NewsItem> items;

		public delegate void CompletedHandler();

		public List<LoadingNewsState.NewsItem> GetItems()
		{
			return this.items;
		}

		private void SetItems( List<LoadingNewsState.NewsItem> q )
		{
			this.items = q;
		}

		public override void Tick()
		{
			base.Tick();
			// Before Load has been called there is no request, so Tick only runs the base logic.
			if ( this.request != null )
			{
				if ( this.request.isDone )
				{
					if ( this.request.error == null )
					{
						Core.Logger.B( LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): loading finished" );
						this.ParseFeed();
						if ( this.Finished != null )
						{
							this.Finished();
						}
					}
					else
					{
						Core.Logger.B( LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): an error occurred (" + this.request.error + ")" );
					}
					// The state is removed after both success and error, but Finished fires only
					// after a successful parse.
					base.RemoveSelf();
				}
				else if ( Core.Logger.i() > this.startTime + LoadingNewsState.TimeoutSeconds )
				{
					// The timeout counts from the value Load stored. For example, a start of 100
					// with the default 10 seconds removes the state once the clock passes 110.
					Core.Logger.B( LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): timed out" );
					base.RemoveSelf();
				}
			}
		}

		public void Load( string q )
		{
			this.request = new WWW( q );
			this.startTime = Core.Logger.i();
			Core.Logger.B( LogCat.STATE, "StateGameMenuLoadingNews.Load(" + q + ")" );
		}

		public void ParseFeed()
		{
			var document = new XmlDocument();
			document.XmlResolver = null;
			// The list is replaced before parsing, so a rejected or broken feed leaves an empty
			// list rather than the old items.
			this.SetItems( new List<LoadingNewsState.NewsItem>() );
			try
			{
				// The prefix test ignores case but must otherwise match exactly, so a feed that
				// begins with an XML declaration or has other root attributes is rejected.
				if ( !this.request.text.StartsWith( "<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\">", true, null ) )
				{
					throw new XmlException( "no valid rss document" );
				}
				document.LoadXml( this.request.text );
				XmlNodeList elementsByTagName = document.GetElementsByTagName( "item" );
				// At most MaxItems entries are read; with 25 items only the first 10 are examined.
				// Entries without a title or link are skipped, so fewer may be kept.
				for ( int num = 0; num < Math.Min( LoadingNewsState.MaxItems, elementsByTagName.Count ); num++ )
				{
					XmlNode xmlNode = elementsByTagName[num];
					LoadingNewsState.NewsItem item = new LoadingNewsState.NewsItem();
					item.Title = string.Empty;
					item.Link = string.Empty;
					XmlNode xmlNode2 = xmlNode.SelectSingleNode( "title" );
					if ( xmlNode2 == null )
					{
						Core.Logger.a( LogCat.STATE, "StateGameMenuLoadNews: no title node in entry " + num );
					}
					else
					{
						item.Title = xmlNode2.InnerText;
						xmlNode2 = xmlNode.SelectSingleNode( "link" );
						if ( xmlNode2 == null )
						{
							Core.Logger.a( LogCat.STATE, "StateGameMenuLoadNews: no link node in entry " + num );
						}
						else
						{
							item.Link = xmlNode2.InnerText;
							this.GetItems().Add( item );
						}
					}
				}
			}
			catch ( XmlException ex )
			{
				// Only XmlException is caught, and items added before the exception stay in the
				// list.
				Core.Logger.A( LogCat.STATE, "StateGameMenuLoadNews: XML Exception (" + ex.Message + ")", ex );
			}
		}

		public class NewsItem
		{
			public string Title;

			public string Link;
		}
	}
}
