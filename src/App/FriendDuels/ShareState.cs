/*
 * Menu for inviting others to the game. The email and SMS buttons open a mailto or sms URL built
 * from translated texts, and the friends button opens a FacebookInviteHandler child. When a
 * FacebookConnectHandler child closes while connected, the invite handler is opened at that point.
 * Back, like OnOpened, removes the state, and the menu bar is notified on deactivation.
 */
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Core;
using Startup;
using Ads;
using Client;
using App2;

namespace App.FriendDuels
{
	public class ShareState : OnlineProfileSyncer
	{
		public ShareState()
		{
		}

		protected override void OnOpened()
		{
			// Back calls this, so leaving the menu and opening it through OnOpened both only
			// remove the state.
			base.RemoveSelf();
		}

		public override void OnChildRemoved( ControlNode q )
		{
			base.OnChildRemoved( q );
			// The invite is opened only when the connect handler reports a connection.
			if ( q is FacebookConnectHandler && ( q as FacebookConnectHandler ).IsConnected() )
			{
				this.PreUpdate<FacebookInviteHandler>();
			}
		}

		public override void OnDeactivate()
		{
			SceneState.TickGuarded<MenuBarManager>().RequestStateChange( this );
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this.KeepActive = true;
			SceneState.TickGuarded<MenuBarManager>().ChangeToState( this );
			base.ChangeActiveSubstate( (GuiLayout)GuiReader.A( this, "StateMenuShare", null ) );
			this.ButtonEmail.aQm = new System.Action<Button>( this.OnEmailClicked );
			this.ButtonSms.aQm = new System.Action<Button>( this.OnSmsClicked );
			this.ButtonFriends.aQm = new System.Action<Button>( this.OnFriendsClicked );
			this.ButtonBack.aQm = new System.Action<Button>( this.OnBackClicked );
		}

		private void SendMail()
		{
			string text = StringTable.Translate( "StateMenuShare.MailSubject" );
			// The subject uses Translate, while a missing body translation gives an empty body.
			string text2 = StringTable.TranslateOrDefault( "StateMenuShare.MailBody", string.Empty );
			text2 = WWW.EscapeURL( text2 );
			text = WWW.EscapeURL( text );
			// EscapeURL encodes spaces as '+', but mailto and sms URLs expect %20. For example,
			// "Hi there" becomes "Hi+there" and then "Hi%20there".
			text2 = text2.Replace( "+", "%20" );
			text = text.Replace( "+", "%20" );
			string text3 = "mailto:?subject=" + text + "&body=" + text2;
			Core.Logger.B( LogCat.DEFAULT, "triggering send mail " + text3 );
			Application.OpenURL( text3 );
		}

		private void SendSms()
		{
			string text = StringTable.TranslateOrDefault( "StateMenuShare.SmsBody", string.Empty );
			text = WWW.EscapeURL( text );
			text = text.Replace( "+", "%20" );
			string url = "sms:?body=" + text;
			Application.OpenURL( url );
		}

		private void InviteFriends()
		{
			this.PreUpdate<FacebookInviteHandler>();
		}

		private void OnEmailClicked( Button q )
		{
			this.SendMail();
		}

		private void OnSmsClicked( Button q )
		{
			this.SendSms();
		}

		private void OnFriendsClicked( Button q )
		{
			this.InviteFriends();
		}

		private void OnBackClicked( Button q )
		{
			this.OnOpened();
		}

		public Button ButtonBack;

		public Button ButtonEmail;

		public Button ButtonFriends;

		public Button ButtonSms;

		public Text Text;
	}
}
