/*
 * Pages through a JSON image-search web service until a requested number of results is gathered.
 * GetImages validates the options with IsValidParams and builds each page URL with GetGoogleURI.
 * It fetches and deserializes each reply through Web into the data-contract classes below,
 * appending results until the count is met or a page comes back empty. Options are plain strings
 * compared case-insensitively against fixed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lorlarix
{
    /// <summary>
    /// Provides Google Image Search utilities.
    /// </summary>
    public class GoogleImage
    {
        /// <summary>
        /// Gets images from the google.
        /// </summary>
        /// <param name="searchTerms">Search terms to feed google.</param>
        /// <param name="startOffset">Index of first image to start from.</param>
        /// <param name="count">Total images to return.</param>
        /// <param name="color">Default any: black, blue, brown, gray, green, orange, pink, purple, red, teal, white, yellow.</param>
        /// <param name="type">Default any: face, photo, clipart, lineart.</param>
        /// <param name="safe">Default moderate: off, moderate, active.</param>
        /// <param name="rights">Default any: publicdomain, attribute, sharealike, noncommercial, nonderived, commercialwithmodification</param>
        /// <param name="size">Default any: icon, small, medium, large, xlarge, xxlarge, huge, reasonable</param>
        /// <returns>List of GoogleImageObjects.</returns>
        public static List<GoogleImageObject> GetImages(
            string searchTerms, int count, 
            string color="any", string type="any", string safe="moderate", 
            string rights="any", int startOffset=0, string size="any")
        {
            // validate parameters
            if (!IsValidParams(count, color, type, safe, rights, size))
                throw new Exception("Invalid Parameter!");
            // get images
            List<GoogleImageObject> results = new List<GoogleImageObject>();
            // Each pass requests the page that starts at startOffset plus the results already
            // gathered; with count 20 and startOffset 0 the pages start at 0, 8 and 16, and only 4
            // of the third page's 8 results are kept.
            while (results.Count < count)
            {
                // get uri string
                string googleEndPoint = 
                    GetGoogleURI(searchTerms, results.Count+startOffset, color, type, safe, rights, size);              
                // Writes each request URL to the console as a trace of the pages fetched.
                Console.Out.WriteLine(googleEndPoint);
                // deserialize results
                GoogleImageQuery query = 
                    Web.DeserializeJSON<GoogleImageQuery>(Web.GetStringFromURI(googleEndPoint));
                // hit the end of the list
                if (query.responseData == null || query.responseData.results.Count <= 0)
                    break;
                // add results to list
                foreach (var r in query.responseData.results)
                {
                    // Stops mid-page once count is reached so the list never exceeds count; the
                    // outer loop then ends as well.
                    if (results.Count >= count) break;
                    results.Add(r);                
                }
            }
            // May hold fewer than count items when the service runs out of results.
            return results;
        }

        public static string GetGoogleURI(
            string searchTerms, int index, 
            string color, string type, string safe, string rights, string sizes)
        {
            // Parameters are not validated here; GetImages calls IsValidParams first, and a null
            // option would throw at ToLower.
            List<string> queryStrings = new List<string>();
            // query terms
            queryStrings.Add("q=" + System.Web.HttpUtility.UrlEncode(searchTerms.ToLower()));
            // rsz = size of return.  8 is max.  https://developers.google.com/image-search/v1/jsondevguide#json_wrapping_result_cursors_and_searchcomplete
            queryStrings.Add("rsz=8");
            // index to start
            queryStrings.Add("start=" + index.ToString());
            // color
            if (color.ToLower() != "any")
                queryStrings.Add("imgcolor=" + color.ToLower());
            // type
            if (type.ToLower() != "any")
                queryStrings.Add("imgtype=" + type.ToLower());
            // safe search
            queryStrings.Add("safe=" + safe.ToLower());
            // rights (Valid values: cc_publicdomain, cc_attribute, cc_sharealike, cc_noncommercial, cc_nonderived)
            if (rights.ToLower() != "any")
            {
                // commercialwithmodification becomes a compound expression of rights codes, while
                // every other name just gains the cc_ prefix, so "publicdomain" becomes
                // "cc_publicdomain"; neither form is URL-encoded.
                if (rights.ToLower() == "commercialwithmodification")
                    rights = "(cc_publicdomain|cc_attribute|cc_sharealike).-(cc_noncommercial|cc_nonderived)";
                else
                    rights = "cc_" + rights;
                // ToLower leaves the expanded forms unchanged, since they are already lowercase.
                queryStrings.Add("as_rights=" + rights.ToLower());
            }
            // size of images
            if (sizes.ToLower() != "any")
            {
                // reasonable expands to three sizes joined by '|', sent as one imgsz value.
                if (sizes.ToLower() == "reasonable")
                    sizes = "medium|large|xlarge";
                queryStrings.Add("imgsz=" + sizes.ToLower());
            }
            // format uri
            return "http://ajax.googleapis.com/ajax/services/search/images?v=1.0&" + string.Join("&", queryStrings.ToArray());
        }

        /// <summary>
        /// Accepts count from 1 through 2000, and each option only if its lowercase form is in its
        /// list; safe has no "any" value, so it must be off, moderate or active.
        /// </summary>
        public static bool IsValidParams(int count, string color, string type, string safe, string rights, string size)
        {
            // defaults
            List<string> validColors = new List<string>() {
                "any", "black", "blue", "brown", "gray", "green", "orange", "pink", "purple", "red", "teal", "white", "yellow"
            };
            List<string> validRights = new List<string>() {
                "any", "publicdomain", "attribute", "sharealike", "noncommercial", "nonderived", "commercialwithmodification"
            };
            List<string> validSafeSearch = new List<string>() {
                "off", "moderate", "active"
            };
            List<string> validType = new List<string>() {
                "any", "face", "photo", "clipart", "lineart"
            };
            List<string> validSizes = new List<string>() {
                "any", "icon", "small", "medium", "large", "xlarge", "xxlarge", "huge", "reasonable"
            };
            // check options
            if (count <= 0 || count > 2000) return false;
            if (!validColors.Contains(color.ToLower())) return false;
            if (!validRights.Contains(rights.ToLower())) return false;
            if (!validSafeSearch.Contains(safe.ToLower())) return false;
            if (!validType.Contains(type.ToLower())) return false;
            if (!validSizes.Contains(size.ToLower())) return false;
            // valid
            return true;
        }
    }

    #region Data Contracts

    /// <summary>
    /// Wraps the results array of a reply's responseData object.
    /// </summary>
    [DataContractAttribute]
    public class GoogleImageQueryResult
    {
        [DataMember]
        public List<GoogleImageObject> results { get; set; }
    }

    /// <summary>
    /// Top-level reply shape; a null responseData is how GetImages detects that no further page
    /// exists.
    /// </summary>
    [DataContractAttribute]
    public class GoogleImageQuery
    {
        [DataMember]
        public GoogleImageQueryResult responseData { get; set; }

        /// <summary>
        /// The status and details fields are deserialized but never read by GetImages.
        /// </summary>
        [DataMember]
        public string responseDetails { get; set; }

        [DataMember]
        public string responseStatus { get; set; }
    }

    /// <summary>
    /// One image hit. DataMember without a Name maps each property to a JSON key spelled exactly
    /// like the property, so renaming a property breaks deserialization; dimensions are declared as
    /// strings.
    /// </summary>
    [DataContractAttribute]
    public class GoogleImageObject
    {
        [DataMember]
        public string GsearchResultClass { get; set; }

        [DataMember]
        public string width { get; set; }

        [DataMember]
        public string height { get; set; }

        [DataMember]
        public string tbWidth { get; set; }

        [DataMember]
        public string tbHeight { get; set; }

        [DataMember]
        public string imageId { get; set; }

        [DataMember]
        public string unescapedUrl { get; set; }

        [DataMember]
        public string url { get; set; }

        [DataMember]
        public string visibleUrl { get; set; }

        [DataMember]
        public string title { get; set; }

        [DataMember]
        public string titleNoFormatting { get; set; }

        [DataMember]
        public string originalContextUrl { get; set; }

        [DataMember]
        public string content { get; set; }

        [DataMember]
        public string contentNoFormatting { get; set; }

        [DataMember]
        public string tbUrl { get; set; }
    }

    #endregion
}
