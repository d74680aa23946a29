// Stands in for the native web view plugin. There is no embedded browser: the page is handed to Application.OpenURL and the view reports itself closed.
using System;
using UnityEngine;

namespace Plugins.WebView {
    public static class WebViewPlugin {
        public static void Open(string url, Action onClosed) {
            Application.OpenURL(url);
            onClosed();
        }
    }
}
