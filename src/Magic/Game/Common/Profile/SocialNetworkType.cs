/*
 * Social network kinds, numbered from 1 so that 0 is not a member.
 */
namespace Magic.Game.Common.Profile {
	public enum SocialNetworkType {
		DEFAULT = 1,
		FACEBOOK = 2,
		GOOGLEPLUS = 3
	}

}
