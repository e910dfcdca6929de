using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using syrevik.types;
using syrevik.utils;
using Xunit;

namespace syrevik.tests
{
    /// <summary>
    /// Tests for the Utils helpers: number and sum spelling, argument guards, encoding, XML, zip,
    /// config, IP, hashing, cipher, random and validation.
    /// </summary>
    public class UtilsTests
    {
        /// <summary>
        /// Routes a value through IntToTextFormatProvider with the custom "text" format, the path
        /// that spells numbers out in words.
        /// </summary>
        private static string Text(object n)
        {
            return string.Format(new Utils.IntToTextFormatProvider(), "{0:text}", n);
        }

        [Fact]
        public void NumbersBecomeLithuanianWords()
        {
            // The expected words show the noun form following the count: 1 takes the singular
            // (tūkstantis), 2 to 9 the plural (tūkstančiai), and 10 to 19 and round tens the
            // genitive plural (tūkstančių, milijonų). Zero groups such as the thousands in
            // 40000001 are dropped.
            Assert.Equal("nulis", Text(0));
            Assert.Equal("vienuolika", Text((short)11));
            Assert.Equal("dvidešimt vienas", Text(21));
            Assert.Equal("šimtas dešimt", Text(110));
            Assert.Equal("trys šimtai devyniolika", Text(319));
            Assert.Equal("vienas tūkstantis", Text(1000));
            Assert.Equal("du tūkstančiai penki", Text(2005));
            Assert.Equal("dvylika tūkstančių", Text(12000));
            Assert.Equal("keturiasdešimt milijonų vienas", Text(40000001L));
            Assert.Equal("dvidešimt vienas milijardas trys milijonai", Text(21003000000L));
            // Without the "text" format, and with a standard format such as D3, the provider
            // behaves like ordinary formatting. A non-numeric argument comes back unchanged.
            Assert.Equal("999999999999", string.Format(new Utils.IntToTextFormatProvider(), "{0}", 999999999999L));
            Assert.Equal("005", string.Format(new Utils.IntToTextFormatProvider(), "{0:D3}", 5));
            Assert.Equal("x", string.Format(new Utils.IntToTextFormatProvider(), "{0:text}", "x"));
            // 999999999999 is the largest number that can be spelled. One trillion is out of
            // range.
            Assert.Throws<ArgumentOutOfRangeException>(() => Text(1000000000000L));
        }

        [Fact]
        public void SumsBecomeWordsWithCurrencyAndCents()
        {
            // Whole units are spelled and cents stay as two digits, each word declined by its own
            // count: 21 takes Litas, 12 takes Litų, and 15 takes Centų.
            Assert.Equal("dvidešimt vienas Litas 01 Centas", string.Format(new Utils.SumToTextFormatProvider(), "{0:text}", 21.01m));
            Assert.Equal("dvylika Litų 15 Centų", string.Format(new Utils.SumToTextFormatProvider(), "{0:text}", 12.15m));
            // The constructor takes the cents word first and the currency second, while SumToText
            // below takes the currency first.
            Assert.Equal("du Eur 02 ct", string.Format(new Utils.SumToTextFormatProvider("ct", "Eur"), "{0:text}", 2.02m));
            // Non-"text" formats fall through. Replace removes the culture's decimal comma so the
            // assertion holds in any locale.
            Assert.Equal("2.50", string.Format(new Utils.SumToTextFormatProvider(), "{0:0.00}", 2.5m).Replace(',', '.'));
            Assert.Equal("vienas tūkstantis du šimtai Eur 30 ct", Utils.SumToTextFormatProvider.SumToText(1200.3m, "Eur", "ct"));
            // The long overload with one unit word spells whole units only, with no cents part.
            Assert.Equal("penki Eur", Utils.SumToTextFormatProvider.SumToText(5L, "Eur"));
            // Negative sums and sums with more than two decimals both throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.SumToTextFormatProvider.SumToText(-1m, "Eur", "ct"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.SumToTextFormatProvider.SumToText(1.234m, "Eur", "ct"));
            // A dictionary with only the singular nominative form is rejected, because sums like 3
            // need another case.
            var incomplete = new Dictionary<Utils.Declension, string>() { { Utils.Declension.SingularNominative, "Eur" } };
            Assert.Throws<ArgumentException>(() => Utils.SumToTextFormatProvider.SumToText(3L, incomplete));
        }

        [Fact]
        public void GuardThrowsWhatItSays()
        {
            // The name passed in becomes ParamName. Without a name, the method still throws.
            Assert.Equal("a", Assert.Throws<ArgumentNullException>(() => Utils.Guard.ArgumentNotNull(null, "a")).ParamName);
            Assert.Throws<ArgumentNullException>(() => Utils.Guard.ArgumentNotNull(null));
            // A value inside the allowed set passes without throwing.
            Utils.Guard.ArgumentIsInRange(2, new[] { 1, 2 }, "b");
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.Guard.ArgumentIsInRange(3, new[] { 1, 2 }));
            // The upper bound 9 is inclusive, so 10 is the first value that fails.
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.Guard.ArgumentIsInRangeInclusive(10, 1, 9, "c"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.Guard.ArgumentGreaterOrEqualTo(-1, 0, "d"));
            // Equal is not lower, so 5 fails against 5. The message names the limit.
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.Guard.ArgumentLowerThan(5, 5, "e"));
            var e = Assert.Throws<ArgumentOutOfRangeException>(() => Utils.Guard.ArgumentLowerThan(5m, 5m, "f"));
            Assert.StartsWith("Argument value must be lower than 5", e.Message);
        }

        [Fact]
        public void Base64StringComesBackAsGiven()
        {
            // Non-ASCII letters survive the round trip, so the encoding must handle characters
            // outside ASCII.
            Assert.Equal("abc žąsis", Utils.stringFromBase64String(Utils.stringToBase64String("abc žąsis")));
        }

        [Fact]
        public void ObjectSerializesToIndentedXml()
        {
            string xml = Utils.SerializeObjectToFormattedXml(new Types.SetSize { rowCount = 7 }, false);
            Assert.StartsWith("<SetSize", xml);
            // Child elements are indented by two spaces. Removing \r makes the check independent
            // of the platform's line ending.
            Assert.Contains("\n  <rowCount>7</rowCount>", xml.Replace("\r", ""));
            string html = Utils.SerializeObjectToFormattedXml(new Types.SetSize { rowCount = 7 }, true);
            // With true, the markup is HTML-escaped and wrapped in pre tags.
            Assert.StartsWith("<pre>&lt;SetSize", html);
            Assert.EndsWith("&lt;/SetSize&gt;</pre>", html);
        }

        [Fact]
        public void FolderZipsAndUnzips()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string target = folder + "-out";
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "zipped");
            // The archive name is resolved inside the zipped folder itself, which is why UnZip
            // reads it from there.
            Utils.ZipFolder(folder, "a.zip");
            Utils.UnZip(target, Path.Combine(folder, "a.zip"));
            Assert.Equal("zipped", File.ReadAllText(Path.Combine(target, "a.txt")));
        }

        [Fact]
        public void ConnectionStringComesFromAnyConfigFile()
        {
            // GetTempFileName creates an empty file. Appending .config gives a new path, and only
            // that path is written.
            string path = Path.GetTempFileName() + ".config";
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><connectionStrings>" +
                "<add name=\"connectionString_DEBUG\" connectionString=\"Data Source=here\" /></connectionStrings></configuration>");
            Dictionary<string, string> section = Utils.GetSectionInAnyConfigFile("connectionStrings", path);
            // Expects the DEBUG key, so this test assumes a Debug build.
            string key = Utils.GetConnectionStringKeyForBuild();
            Assert.Equal("connectionString_DEBUG", key);
            // A plain, unencrypted value passes through the decipher call unchanged.
            Assert.Equal("Data Source=here", Utils.GetConnectionStringDecyphered(section[key]));
        }

        [Fact]
        public void IpAddressConvertsToNumberAndBack()
        {
            // 192·2^24 + 168·2^16 + 1·256 + 1 = 3232235777. Conversely, 10·2^24 + 1 = 167772161.
            Assert.Equal(3232235777L, Utils.ipToInt("192.168.1.1"));
            Assert.Equal("10.0.0.1", Utils.ipToAddr(167772161));
        }

        [Fact]
        public void HashesAreRipemd160Hex()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            // The file hash is uppercase hex with no separators.
            Assert.Equal("8EB208F7E05D987A9B044A8E98C6B087F15A0BFC", Utils.computeFileHash(new FileInfo(path)));
            // The second hash succeeds while another read handle is open, so computeFileHash must
            // open the file in a shared read mode.
            using (File.OpenRead(path)) // open elsewhere
                Assert.Equal("8EB208F7E05D987A9B044A8E98C6B087F15A0BFC", Utils.computeFileHash(new FileInfo(path)));
            // Rebuilds the expected two-round hash by hand. The first round hashes the UTF-16
            // bytes of the string, and the second hashes the raw bytes of the first result, not
            // its hex text.
            byte[] once = RIPEMD160.Create().ComputeHash(Encoding.Unicode.GetBytes("abc"));
            string twice = BitConverter.ToString(RIPEMD160.Create().ComputeHash(once)).Replace("-", "");
            Assert.Equal(twice, Utils.computeStringHash("abc", 2));
        }

        [Fact]
        public void CipherDecryptsWhatItEncrypts()
        {
            string first = Utils.StringCipher.Encrypt("Data Source=x;Password=ą");
            // Two encryptions of the same text differ, yet each decrypts, so every output carries
            // its own random element.
            Assert.NotEqual(first, Utils.StringCipher.Encrypt("Data Source=x;Password=ą"));
            Assert.Equal("Data Source=x;Password=ą", Utils.StringCipher.Decrypt(first));
        }

        [Fact]
        public void RandomAndValidationHelpers()
        {
            Assert.NotEqual(Utils.cryptographicallyStrongRandomInteger(), Utils.cryptographicallyStrongRandomInteger());
            // Exactly 40 characters, drawn only from ASCII letters and digits.
            Assert.Matches("^[a-zA-Z0-9]{40}$", Utils.GetRandomString(40));
            Assert.True(Utils.IsDigitsOnly("0123"));
            Assert.False(Utils.IsDigitsOnly("12a"));
            // The pattern is anchored, so "12ab" fails even though it contains letters and digits.
            Assert.True(Utils.isExpressionValid("ab12", "^[a-z]+[0-9]+$"));
            Assert.False(Utils.isExpressionValid("12ab", "^[a-z]+[0-9]+$"));
        }
    }
}
