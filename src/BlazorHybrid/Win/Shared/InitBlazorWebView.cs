using Microsoft.Web.WebView2.Wpf;
using System;
using System.Threading.Tasks;

namespace BlazorHybrid.Win.Shared
{
    /// <summary>
    /// Joins the page in the web view to LocalService.Bridge, its host object "bridge", and calls
    /// back after each page that loads.
    /// </summary>
    public class InitBlazorWebView
    {
        public InitBlazorWebView(WebView2 webView, Func<Task> onPageLoaded)
        {
            webView.CoreWebView2InitializationCompleted += (s, e) =>
            {
                if (e.IsSuccess)
                {
                    webView.CoreWebView2.AddHostObjectToScript("bridge", new LocalService.Bridge());
                }
            };
            webView.NavigationCompleted += async (s, e) =>
            {
                if (e.IsSuccess)
                {
                    await onPageLoaded();
                }
            };
            _ = webView.EnsureCoreWebView2Async();
        }
    }
}
