/*
 * Runs a command-line pipeline. It searches for images on the joined arguments, downloads the
 * first hit and saves a 32x32 crop of it as a uniquely named JPEG in the temp folder. It then
 * uploads that file over FTP, using a server and login taken from the app settings, and lists the
 * files on the server. Each checked failure returns exit code 1 through Stop, and a full run
 * returns 0.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;

namespace Lorlarix.Example
{
    /// <summary>
    /// Searches images for the terms on the command line, makes a thumbnail of the first and uploads it to FTP.
    /// </summary>
    public class Program
    {
        static int Main(string[] args)
        {
            // The arguments become one query joined by single spaces, and at most 3 results are
            // asked for.
            var images = GoogleImage.GetImages(string.Join(" ", args), 3);
            Console.WriteLine("Found " + images.Count + " images");
            if (images.Count == 0) return Stop("nothing found");
            foreach (var image in images)
                Console.WriteLine("  " + image.title + " " + image.width + "x" + image.height + " " + image.url);

            string download = Path.Combine(Path.GetTempPath(), Path.GetFileName(images[0].url));
            if (!Web.DownloadFile(images[0].url, download)) return Stop("download failed");
            Console.WriteLine("Downloaded " + download);

            Bitmap thumbnail;
            // CropTo must run inside the using block, because the downloaded bitmap is disposed
            // when the block ends.
            using (var bitmap = new Bitmap(download))
                thumbnail = Image.CropTo(bitmap, 32, 32);
            FileInfo saved = Image.SaveBitmap(thumbnail, Path.Combine(Path.GetTempPath(), "thumbnail-" + Misc.GetNewGUIDString() + ".jpg"), 90);
            Console.WriteLine("Saved a " + thumbnail.Width + "x" + thumbnail.Height + " thumbnail to " + saved.FullName);

            var settings = ConfigurationManager.AppSettings;
            // Keys missing from the config come back from AppSettings as null and are passed on
            // unchanged.
            var ftp = new FTPManager(settings["FtpServer"], settings["FtpUser"], settings["FtpPassword"]);
            ftp.Upload(saved);
            Console.WriteLine("Uploaded " + saved.Name + " to " + ftp.ServerPath);

            // GetFileList returns null instead of throwing when the listing fails, as with a wrong
            // password, so null is checked before the loop.
            var files = ftp.GetFileList("");
            if (files == null) return Stop("listing failed");
            Console.WriteLine("Files on the server:");
            foreach (string file in files)
                Console.WriteLine("  " + file);
            return 0;
        }

        static int Stop(string reason)
        {
            Console.WriteLine("Stopped: " + reason);
            return 1;
        }
    }
}
