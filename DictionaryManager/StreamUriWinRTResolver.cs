using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace DictionaryManager
{
    /// <summary>
    /// Serves a WebView's ms-local-stream requests, built with BuildLocalStreamUri("MyTag", url)
    /// from a dictionary url: "id?idx=N" and "id?phrase=T" give the article page, "id?sound=NAME"
    /// plays the sound. Serving an article makes its dictionary current. It answers synchronously;
    /// its events come on the caller's thread.
    /// </summary>
    public sealed partial class StreamUriWinRTResolver : Windows.Web.IUriToStreamResolver
    {
        public event Action<string, string, string> documentLaodedHandler;
        public event Action<string> documentNotFoundHandler;
        public event Action<IRandomAccessStream> playSound;

        /// <summary>
        /// A click on a link with data-sound requests that sound of the same dictionary, so the
        /// article stays; a click on any other link notifies the app of its language and word.
        /// </summary>
        private const string SCRIPT =
            "<script>document.addEventListener('click', function (e) {" +
            " var a = e.target; while (a && a.tagName != 'A') a = a.parentNode; if (!a) return; e.preventDefault();" +
            " var s = a.getAttribute('data-sound');" +
            " if (s) { var r = new XMLHttpRequest(); r.open('GET', dict + '?sound=' + encodeURIComponent(s)); r.send(); }" +
            " else window.external.notify((a.getAttribute('lang') || '') + '__' + a.textContent); });</script>";

        public IAsyncOperation<IInputStream> UriToStreamAsync(Uri uri)
        {
            string request = Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1] + uri.Query);
            int mark = request.IndexOf('?');
            Dictionary d = Dictionary.find(mark < 0 ? request : request.Substring(0, mark));
            string query = mark < 0 ? "" : request.Substring(mark + 1);
            string missing = query.StartsWith("phrase=") ? query.Substring("phrase=".Length) : request;
            byte[] sound = d != null && query.StartsWith("sound=") ? d.sound(query.Substring("sound=".Length)) : null;
            if (sound != null)
            {
                playSound?.Invoke(new MemoryStream(sound).AsRandomAccessStream());
                return Answer(new byte[0]);
            }
            uint index = uint.MaxValue;
            if (d != null && query.StartsWith("idx="))
            {
                uint.TryParse(query.Substring("idx=".Length), out index);
            }
            else if (d != null && query.StartsWith("phrase="))
            {
                List<uint> found = d.find_phrase(missing);
                if (found.Count > 0)
                    index = found[0];
            }
            if (d != null && index < d.phraseCount())
            {
                string page = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><script>var dict = " +
                    HttpUtility.JavaScriptStringEncode(d.id(), true) + ";</script></head><body>" +
                    d.article(index) + SCRIPT + "</body></html>";
                d.makeCurrent();
                documentLaodedHandler?.Invoke(d.phrase(index), d.id(), d.id() + "?idx=" + index);
                return Answer(Encoding.UTF8.GetBytes(page));
            }
            documentNotFoundHandler?.Invoke(missing);
            return Answer(new byte[0]);
        }

        private static IAsyncOperation<IInputStream> Answer(byte[] bytes)
        {
            return Task.FromResult(new MemoryStream(bytes).AsInputStream()).AsAsyncOperation();
        }
    }
}
