/*
 * Tests GoogleImage and Web against a local HTTP server on a loopback port. The class fixture runs
 * GoogleImageSearch.Serve on a background thread over the listener and installs the listener as
 * WebRequest.DefaultWebProxy, so search requests are answered locally. Disposing the fixture
 * restores the previous proxy and stops the listener. Because the proxy setting is process-wide,
 * test parallelization is switched off for the whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lorlarix.Stubs;
using Xunit;

// the stand-in is reached through the process-wide default proxy
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorlarix.Tests
{
    /// <summary>
    /// The image search stand-in on a free loopback port, set as the default proxy for the tests of one class.
    /// </summary>
    public sealed class ImageSearchStandIn : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Captured when the fixture is constructed, so that Dispose can put back whatever proxy
        /// was in force before.
        /// </summary>
        readonly IWebProxy before = WebRequest.DefaultWebProxy;

        public ImageSearchStandIn()
        {
            listener.Start();
            new Thread(() => GoogleImageSearch.Serve(listener)) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://" + listener.LocalEndpoint);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = before;
            listener.Stop();
        }
    }

    public class GoogleImageTests : IClassFixture<ImageSearchStandIn>
    {
        [Fact]
        public void GetImagesPagesToCount()
        {
            // GetGoogleURI asks for 8 results per request, so 10 results need a second page. Ten
            // distinct image ids show the pages did not repeat, and the lowercase title check
            // follows the query being lowercased.
            var images = GoogleImage.GetImages("Flower", 10);
            Assert.Equal(10, images.Select(i => i.imageId).Distinct().Count());
            Assert.All(images, i => Assert.Contains("flower", i.title));
        }

        [Fact]
        public void GetImagesNarrowsByColourAndEndsAtTheLastMatch()
        {
            // Only three red results exist, so GetImages stops at the last match instead of
            // reaching 20. Likewise, asking for 50 unfiltered results ends at 11.
            Assert.Equal(new[] { "red rose flower", "red tulip flower", "red poppy flower drawing" },
                GoogleImage.GetImages("flower", 20, color: "red").Select(i => i.title));
            Assert.Equal(11, GoogleImage.GetImages("flower", 50).Count);
        }

        [Fact]
        public void GetImagesThrowsOnBadOptions()
        {
            // Assert.Throws needs exactly Exception, not a subclass, so an unknown type must raise
            // the plain type.
            Assert.Throws<Exception>(() => GoogleImage.GetImages("flower", 5, type: "cartoon"));
        }

        [Fact]
        public void GetStringFromURIAndDownloadFileReadAResult()
        {
            // Single() fails the test unless exactly one red apple comes back.
            string url = GoogleImage.GetImages("apple", 1, color: "red").Single().url;
            byte[] image = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", "red.png"));
            // GetStringFromURI returns the response body as text, so the expected value is the
            // PNG's bytes decoded as UTF-8.
            Assert.Equal(Encoding.UTF8.GetString(image), Web.GetStringFromURI(url));
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "rote Blüte");
            // A file URI goes through the same method, here with non-ASCII content.
            Assert.Equal("rote Blüte", Web.GetStringFromURI(new Uri(text).AbsoluteUri));
            string saved = Path.GetTempFileName();
            Assert.True(Web.DownloadFile(url, saved));
            Assert.Equal(image, File.ReadAllBytes(saved));
        }
    }
}
