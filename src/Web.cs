/*
 * Thin wrappers over WebClient for fetching text or files, and over DataContractJsonSerializer for
 * turning objects into JSON and back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Lorlarix
{
    public class Web
    {
        public static string GetStringFromURI(string uri)
        {
            using (WebClient wc = new WebClient())
            {
                var data = wc.DownloadData(uri);
                // Bytes are always decoded as UTF-8, ignoring any charset the server declares.
                return Encoding.UTF8.GetString(data);
            }
        }

        public static bool DownloadFile(string uri, string filepath)
        {
            try
            {
                using (WebClient wc = new WebClient())
                    wc.DownloadFile(new Uri(uri), filepath);
                return true;
            }
            catch (Exception)
            {
                // Any failure yields false rather than an exception.
                return false;            
            }
        }

        public static string SerializeJSON<T>(T o)
        {
            try
            {
                var ser = new DataContractJsonSerializer(typeof(T));
                using (var ms = new MemoryStream())
                {
                    ser.WriteObject(ms, o);
                    // The serializer writes UTF-8 by default, so the bytes are decoded the same
                    // way.
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static T DeserializeJSON<T>(string json)
        {
            try
            {
                // T needs a public parameterless constructor; this throwaway instance only
                // supplies the runtime type for the serializer and is then replaced.
                T value = Activator.CreateInstance<T>();
                // The JSON string is re-encoded as UTF-16, which the serializer detects when
                // reading.
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    var serializer = new DataContractJsonSerializer(value.GetType());
                    value = (T)serializer.ReadObject(stream);
                }
                return value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
