/*
 * Unit tests of the library's helpers, grouped by class: Email, Misc, XTEA with BaseConverter, Web
 * serialization, GoogleImage URL building, and the validation attributes in Lorlarix.Annotations.
 * Most cases pair a valid input with inputs that each break one rule. The attribute tests run the
 * DataAnnotations Validator over small model classes and compare the names of the members it
 * reports as invalid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using Lorlarix.Annotations;
using Xunit;

namespace Lorlarix.Tests
{
    public class LibraryTests
    {
        #region Email

        [Fact]
        public void ValidateEmailAddressTellsAddressesFromText()
        {
            Assert.True(Email.ValidateEmailAddress("jane.doe@example.com"));
            Assert.False(Email.ValidateEmailAddress("jane.doe at example"));
        }

        #endregion

        #region Misc

        [Fact]
        public void ToFriendlyDistanceGivesFeetUnderAMileAndMilesOver()
        {
            // The invariant culture fixes the thousands separator as a comma, whatever the
            // machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // 0.5 miles is 0.5 * 5280 = 2,640 feet, while 1234.4 miles is shown as whole miles:
            // 1,234.
            Assert.Equal("2,640 feet", Misc.ToFriendlyDistance(0.5));
            Assert.Equal("1,234 miles", Misc.ToFriendlyDistance(1234.4));
        }

        [Fact]
        public void GetMD5HashesTheUtf16Bytes()
        {
            // MD5 of "abc" as UTF-16LE bytes 61 00 62 00 63 00
            Assert.Equal("CE1473CF80C6B3FDA8E3DFC006ADC315", Misc.GetMD5("abc"));
        }

        [Fact]
        public void TruncateStringCutsLongTextOnly()
        {
            // Without the flag the text is cut to 5 characters. With true, "..." follows the cut,
            // and text already within the limit is returned unchanged.
            Assert.Equal("hello", Misc.TruncateString("hello world", 5));
            Assert.Equal("hello...", Misc.TruncateString("hello world", 5, true));
            Assert.Equal("hi", Misc.TruncateString("hi", 5, true));
        }

        [Fact]
        public void CreateFileWritesRandomOrEmptyKilobytesAndRefusesZero()
        {
            string random = Path.GetTempFileName(), empty = Path.GetTempFileName();
            Misc.CreateFile(random, 2, true);
            Misc.CreateFile(empty, 3);
            // Sizes are in kilobytes of 1024 bytes. Size 2 with true gives 2048 bytes that are not
            // all zero, size 3 without the flag gives 3072 zero bytes, and size 0 is refused.
            Assert.Equal(2048, File.ReadAllBytes(random).Length);
            Assert.Contains(File.ReadAllBytes(random), b => b != 0);
            Assert.Equal(new byte[3072], File.ReadAllBytes(empty));
            Assert.Throws<ArgumentOutOfRangeException>(() => Misc.CreateFile(empty, 0));
        }

        [Fact]
        public void GetNewGUIDStringGivesNewHexStrings()
        {
            string guid = Misc.GetNewGUIDString();
            // 32 lowercase hex digits, with no hyphens or braces.
            Assert.Matches("^[0-9a-f]{32}$", guid);
            Assert.NotEqual(guid, Misc.GetNewGUIDString());
        }

        [Fact]
        public void GreatCircleDistanceInMilesOfOneDegreeOnTheEquator()
        {
            // 2 * pi * 3960 / 360
            Assert.Equal(69.115, Misc.GreatCircleDistanceInMiles(0, 0, 0, 1), 3);
        }

        [Fact]
        public void IsVINValidChecksLengthAndCheckDigit()
        {
            // weighted sum of 1M8GDM9A?KP042788 is 351, 351 mod 11 = 10: check digit X
            Assert.True(Misc.IsVINValid("1M8GDM9AXKP042788"));
            Assert.False(Misc.IsVINValid("1M8GDM9A1KP042788"));
            Assert.False(Misc.IsVINValid("1M8GDM9AXKP04278"));
            Assert.False(Misc.IsVINValid("IM8GDM9AXKP042788"));
            // Null is accepted as valid, not rejected.
            Assert.True(Misc.IsVINValid(null));
        }

        #endregion

        #region XTEA

        [Fact]
        public void EncryptAndDecryptRoundTripAnId()
        {
            // Decrypt inverts Encrypt for the 64-bit value. The ulong.MaxValue case checks the
            // round trip at the top of the range.
            Assert.Equal(10770848346809969699UL, XTEA.Encrypt(1));
            Assert.Equal(1UL, XTEA.Decrypt(10770848346809969699UL));
            Assert.Equal(ulong.MaxValue, XTEA.Decrypt(XTEA.Encrypt(ulong.MaxValue)));
        }

        [Fact]
        public void StringEncryptAndDecryptRoundTripInBase62()
        {
            // StringDecrypt reads back the 11-character letters-and-digits form. Eleven base-62
            // digits cover any ulong, since 62^11 ≈ 5.2e19 exceeds 2^64 ≈ 1.8e19.
            Assert.Equal("cPEBbf1usG7", XTEA.StringEncrypt(1));
            Assert.Equal(1UL, XTEA.StringDecrypt("cPEBbf1usG7"));
        }

        [Fact]
        public void BaseConverterRefusesBadRadixAndDigits()
        {
            // A radix of 1 and a radix of 200 are refused, as are a '!' and a euro sign placed
            // inside an otherwise valid encrypted string.
            Assert.Throws<ArgumentException>(() => BaseConverter.Convert(5UL, 1));
            Assert.Throws<ArgumentException>(() => BaseConverter.Convert("10", 200));
            Assert.Throws<ArgumentException>(() => XTEA.StringDecrypt("cPEB!f1usG7"));
            Assert.Throws<ArgumentException>(() => XTEA.StringDecrypt("cPEB\u20acf1usG7"));
        }

        #endregion

        #region Web

        [Fact]
        public void SerializeAndDeserializeJSONOfDataContracts()
        {
            var image = new GoogleImageObject { title = "red flower", width = "120" };
            string json = Web.SerializeJSON(image);
            Assert.Contains("\"title\":\"red flower\"", json);
            Assert.Equal("120", Web.DeserializeJSON<GoogleImageObject>(json).width);
            Assert.Contains("\"title\":\"rote Blüte\"", Web.SerializeJSON(new GoogleImageObject { title = "rote Blüte" }));
            // Nested data contracts deserialize, so responseData.results holds the one entry with
            // its url.
            var query = Web.DeserializeJSON<GoogleImageQuery>(
                "{\"responseData\":{\"results\":[{\"url\":\"http://x/a.png\"}]},\"responseStatus\":\"200\"}");
            Assert.Equal("http://x/a.png", query.responseData.results.Single().url);
        }

        [Fact]
        public void DownloadFileIsFalseWhereNothingAnswers()
        {
            // FreePort gives a port nothing listens on, so the connection fails and DownloadFile
            // reports false instead of throwing.
            Assert.False(Web.DownloadFile("http://127.0.0.1:" + FtpServer.FreePort() + "/a.png", Path.GetTempFileName()));
        }

        #endregion

        #region GoogleImage

        [Fact]
        public void GetGoogleURIWritesTheOptions()
        {
            // The query and colour are lowercased, and spaces become +. The second argument is the
            // start offset, while rsz stays at 8.
            Assert.Equal(
                "http://ajax.googleapis.com/ajax/services/search/images?v=1.0&q=red+apple&rsz=8&start=8&imgcolor=red&imgtype=photo&safe=off&as_rights=cc_nonderived&imgsz=icon",
                GoogleImage.GetGoogleURI("Red Apple", 8, "Red", "photo", "off", "nonderived", "icon"));
            // The value any drops imgcolor and imgtype. Composite choices expand:
            // commercialwithmodification becomes a rights expression and reasonable becomes three
            // sizes. The & in the query is escaped as %26.
            string expanded = GoogleImage.GetGoogleURI("apple", 0, "any", "any", "moderate", "commercialwithmodification", "reasonable");
            Assert.EndsWith("&safe=moderate&as_rights=(cc_publicdomain|cc_attribute|cc_sharealike).-(cc_noncommercial|cc_nonderived)&imgsz=medium|large|xlarge", expanded);
            Assert.EndsWith("?v=1.0&q=fish+%26+chips&rsz=8&start=0&safe=off&as_rights=cc_publicdomain",
                GoogleImage.GetGoogleURI("Fish & Chips", 0, "any", "any", "off", "publicdomain", "any"));
        }

        [Fact]
        public void IsValidParamsRefusesBadCountAndOptions()
        {
            // Colour is matched regardless of case, so Blue passes. A count of 0 and an unknown
            // colour fail.
            Assert.True(GoogleImage.IsValidParams(8, "Blue", "face", "active", "any", "huge"));
            Assert.False(GoogleImage.IsValidParams(0, "any", "any", "off", "any", "any"));
            Assert.False(GoogleImage.IsValidParams(8, "plaid", "any", "off", "any", "any"));
        }

        #endregion

        #region Annotations

        class Person
        {
            [IsValidEmail] public string Email { get; set; }
            [IsValidVIN] public string Vin { get; set; }
        }

        class Contact
        {
            [IsValidPhone] public string Phone { get; set; }
            [IsValidTollFree] public string TollFree { get; set; }
            [IsValidName] public string Name { get; set; }
        }

        static List<string> Invalid(object model)
        {
            var results = new List<ValidationResult>();
            // With validateAllProperties set to true, every property attribute is evaluated, not
            // just Required ones, and the failing member names are flattened into one list.
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            return results.SelectMany(r => r.MemberNames).ToList();
        }

        [Fact]
        public void IsValidEmailAndIsValidVINMarkBadProperties()
        {
            Assert.Empty(Invalid(new Person { Email = "jane@example.com", Vin = "1M8GDM9AXKP042788" }));
            Assert.Equal(new[] { "Email", "Vin" }, Invalid(new Person { Email = "jane", Vin = "1M8GDM9AIKP042788" }));
        }

        [Fact]
        public void IsValidPhoneTakesNorthAmericanNumbers()
        {
            // A leading 1, brackets, dashes and dots are accepted. An area code starting with 1
            // and an exchange starting with 0 are not.
            Assert.Empty(Invalid(new Contact { Phone = "1 (212) 555-0123" }));
            Assert.Empty(Invalid(new Contact { Phone = "212.555.0123" }));
            Assert.Equal(new[] { "Phone" }, Invalid(new Contact { Phone = "hello" }));
            Assert.Equal(new[] { "Phone" }, Invalid(new Contact { Phone = "(112) 555-0123" }));
            Assert.Equal(new[] { "Phone" }, Invalid(new Contact { Phone = "212-055-0123" }));
        }

        [Fact]
        public void IsValidTollFreeTakesTollFreeAreaCodesOnly()
        {
            Assert.Empty(Invalid(new Contact { TollFree = "1-800-555-0123" }));
            // A geographic area code such as 212 is refused even though the number is well formed.
            Assert.Equal(new[] { "TollFree" }, Invalid(new Contact { TollFree = "(212) 555-0123" }));
        }

        [Fact]
        public void IsValidNameTakesLettersWithSingleSeparators()
        {
            // Accented letters, an apostrophe and a hyphen between letters pass. A doubled space
            // fails, and so does whitespace alone.
            Assert.Empty(Invalid(new Contact { Name = "Zoë O'Brien-Smith" }));
            Assert.Equal(new[] { "Name" }, Invalid(new Contact { Name = "R2  D2" }));
            Assert.Equal(new[] { "Name" }, Invalid(new Contact { Name = " " }));
        }

        #endregion
    }
}
