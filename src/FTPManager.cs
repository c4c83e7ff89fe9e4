/*
 * Performs FTP directory listing, download and upload against one server whose address and
 * credentials are fixed at construction. Each call builds a fresh FtpWebRequest from ServerPath
 * joined with a relative path and sends it with KeepAlive off, so no control connection is reused.
 * Data is streamed in 2048-byte chunks. Listing swallows failures and returns null, while download
 * and upload rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace Lorlarix
{
    public class FTPManager
    {
        #region Properties

        public string ServerPath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }


        #endregion

        #region Constructor

        public FTPManager(string serverPath, string username, string password)
        {
            this.ServerPath = serverPath;
            this.Username = username;
            this.Password = password;
        }

        #endregion

        #region Actions
        
        public List<string> GetFileList(string relPath)
        {
            List<string> results = new List<string>();
            try
            {
                // The joined string must parse as an absolute Uri, so ServerPath has to carry the
                // ftp scheme; a rooted relPath makes Path.Combine drop ServerPath entirely.
                string url = Path.Combine(ServerPath, relPath);
                FtpWebRequest request = WebRequest.Create(new Uri(url)) as FtpWebRequest;
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(this.Username, this.Password);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Proxy = null;
                request.KeepAlive = false;                
                // Active mode with no proxy: the server opens the data connection back to this
                // machine.
                request.UsePassive = false;
                // ListDirectory returns bare names, one per line, which are collected in the order
                // the server sends them.
                using (var stream = request.GetResponse().GetResponseStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        results.Add(line);
                        line = reader.ReadLine();
                    }
                }
                return results;
            }
            catch (Exception)
            {
                // Null, not an empty list, signals any failure, so callers must check for it
                // before iterating.
                return null;            
            }
        }

        public void Download(string savePath, string filePath, bool overwrite=false)
        {
            try
            {
                string uri = Path.Combine(ServerPath, filePath);
                FtpWebRequest request = WebRequest.Create(new Uri(uri)) as FtpWebRequest;
                request.Credentials = new NetworkCredential(this.Username, this.Password);
                request.KeepAlive = false;        
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.UseBinary = true;
                request.Proxy = null;
                request.UsePassive = false;
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream file = new FileStream(savePath, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    int bufferSize = 2048; int readCount;
                    byte[] buffer = new byte[bufferSize];
                    readCount = stream.Read(buffer, 0, bufferSize);
                    // Read returning 0 marks the end of the stream; only readCount bytes are
                    // written because the last chunk is usually partial.
                    while (readCount > 0)
                    {
                        file.Write(buffer, 0, readCount);
                        readCount = stream.Read(buffer, 0, bufferSize);
                    }
                }
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            { 
                throw ex;            
            }
        }

        public void Upload(string filename)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filename);
                this.Upload(fileInfo);
            }
            catch (Exception ex)
            { 
                throw ex;            
            }
        }

        public void Upload(FileInfo fileInfo)
        {
            // Only the file name is used, so the upload always lands directly under ServerPath,
            // whatever folder the local file sits in.
            var url = Path.Combine(ServerPath, fileInfo.Name);
            // Unlike listing and download, this request keeps the default passive mode and proxy
            // settings.
            FtpWebRequest request = WebRequest.Create(new Uri(url)) as FtpWebRequest;            
            request.Credentials = new NetworkCredential(this.Username, this.Password);
            request.KeepAlive = false;        
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.UseBinary = true;            
            // Announces the exact byte count to the server before the body is streamed from the
            // open file.
            request.ContentLength = fileInfo.Length;
            int bufferSize = 2048;
            byte[] buffer = new byte[bufferSize];
            try
            {
                using (var fileStream = fileInfo.OpenRead())
                using (var requestStream = request.GetRequestStream())
                {
                    int readCount = fileStream.Read(buffer, 0, bufferSize);
                    while (readCount != 0)
                    {
                        requestStream.Write(buffer, 0, readCount);
                        readCount = fileStream.Read(buffer, 0, bufferSize);
                    }
                }
            }
            catch (Exception ex)
            { 
                throw ex;            
            }
        }

        #endregion
    }
}
