/*
 * Supplies the iOS Facebook implementation, taken from FBComponentFactory, as this component's fb.
 */
using UnityEngine;
using FB=Facebook.MiniJSON;
using Facebook;

namespace Facebook {
    public class IOSFacebookLoader : global::FB.FacebookComponent {
        protected override IFacebook fb {
            get { return FBComponentFactory.GetComponent<IOSFacebook>(); }
        }
    }
}
