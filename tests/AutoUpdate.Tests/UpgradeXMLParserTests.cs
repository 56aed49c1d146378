/*
 * Tests the update XML parser. Each case is written to a temp file inside an Updates element, and
 * the test asserts on the list the parser fills. The cases cover version filtering and order,
 * language matching and description choice, file and execute entries, and an unreadable path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalneVio.AutoUpdate.Common;
using Xunit;

namespace AutoUpdate.Tests
{
    public class UpgradeXMLParserTests
    {
        /// <summary>
        /// The arguments are the installed version, the language LCID, and whether only newer
        /// updates are kept. The temp file is deleted in finally even if parsing throws.
        /// </summary>
        private static List<UpgradeXMLParser._UpdateInfo> Parse(string updates, string installed, string language, bool newerOnly)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Updates>" + updates + "</Updates>");
            List<UpgradeXMLParser._UpdateInfo> list = new List<UpgradeXMLParser._UpdateInfo>();
            try
            {
                new UpgradeXMLParser().ParseUpgradeXML(path, list, installed, language, newerOnly);
            }
            finally
            {
                File.Delete(path);
            }
            return list;
        }

        [Fact]
        public void KeepsOnlyNewerVersionsComparedByNumber()
        {
            string updates = "<Update Name='a' Version='1.9.0.0'/><Update Name='b' Version='1.10.0.0'/><Update Name='c' Version='1.2.0.0'/>";

            Assert.Equal(new[] { "b", "a" }, Parse(updates, "1.9.0.0", "1033", false).Take(2).Select(u => u.Name));
            Assert.Equal(new[] { "b" }, Parse(updates, "1.9.0.0", "1033", true).Select(u => u.Name));
            // The short "2.0" compares with the four-part versions and is above all of them.
            Assert.Empty(Parse(updates, "2.0", "1033", true));
        }

        [Fact]
        public void MatchesTheLanguageAndPrefersAMatchingUpdate()
        {
            string updates = "<Update Name='fr' Version='2.0' Languages='1036'><Description LCID='1036'>fr</Description></Update>"
                + "<Update Name='en' Version='1.5' Languages='1033 2057'><Description LCID='2057'>uk</Description><Description LCID='1033'>us</Description></Update>"
                + "<Update Name='all' Version='1.1'><Description LCID='1036'>only fr</Description></Update>";

            List<UpgradeXMLParser._UpdateInfo> found = Parse(updates, "1.0", "1033", true);

            // Updates whose languages match come first, even above the newer fr. An update with no
            // Languages attribute counts as a match.
            Assert.Equal(new[] { "en", "all", "fr" }, found.Select(u => u.Name));
            Assert.Equal(new[] { true, true, false }, found.Select(u => u.LanguageMatched));
            // en gets the 1033 description, though 2057 is listed first. all has only a 1036
            // description and falls back to it.
            Assert.Equal(new[] { "us", "only fr", "fr" }, found.Select(u => u.FormattedDescription));
        }

        [Fact]
        public void ReadsTheFilesAndWhatToExecute()
        {
            UpgradeXMLParser._UpdateInfo update = Parse("<Update Version='2.0'><File RemotePath='http://x/a.msp' LocalName='a.msp'>"
                + "<Execute Type='msp' Params='/q'/><Execute Path='run.exe' Install='false'/></File></Update>", "1.0", "1033", true).Single();

            UpgradeXMLParser._FileInfo file = update._ListInfo.Single();
            Assert.Equal("a.msp", file.LocalName);
            // The lower-case Type 'msp' reads as MSP. An Execute with a Path and no Type reads as
            // EXE.
            Assert.Equal(new[] { UpgradeXMLParser._UpdateType.MSP, UpgradeXMLParser._UpdateType.EXE }, file._ListExeAttr.Select(e => e.UpdateType).ToArray());
            // Install defaults to true when the attribute is absent.
            Assert.Equal(new[] { true, false }, file._ListExeAttr.Select(e => e.Install));
            Assert.Equal("run.exe", file._ListExeAttr[1].Path);
        }

        [Fact]
        public void AnUnreadableFileHasNoUpdates()
        {
            // A path that can't be read makes ParseUpgradeXML return false.
            Assert.False(new UpgradeXMLParser().ParseUpgradeXML("/nonexistent/update.xml", new List<UpgradeXMLParser._UpdateInfo>(), "1.0", "1033", true));
        }
    }
}
