/*
 * Calls UserTree, UserQuery and Utils directly in the test process against the data copy. The
 * tests check which regions and wells each account's tree holds and with what admin access, how
 * group names map to folder paths and back, and how user limits are read and set.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using User_Query;
using Xunit;

namespace Telrelor.Tests
{
    /// <summary>
    /// 008's user tree and group helpers over the account and SCADA stand-ins
    /// </summary>
    public class UserTreeTests
    {
        /// <summary>
        /// Touching Folder sets SCADA_STUB_DATA before any helper reads data.
        /// </summary>
        public UserTreeTests() { _ = StubData.Folder; }

        /// <summary>
        /// Names of all elements of the given level in document order, e.g. "WELL" gives each
        /// well's Name.
        /// </summary>
        static string[] Names(XDocument tree, string level) => tree.Descendants(level).Select(e => e.Element("Name").Value).ToArray();

        [Fact]
        public void AUsersTreeHoldsTheFoldersOfItsGroupsWithViewAccess()
        {
            var tree = UserTree.GetTreeData("operator");
            Assert.Equal(new[] { "NorthAmerica" }, Names(tree, "Region"));
            Assert.Equal(new[] { "Pad7", "Pad9" }, Names(tree, "WELL"));
            var pad7 = tree.Descendants("WELL").First();
            Assert.Equal(("0", "31.95", "-102.08"), (pad7.Element("AdminAccess").Value, pad7.Element("Latitude").Value, pad7.Element("Longitude").Value));
            Assert.Equal("5", tree.Descendants("FIELD").Single().Element("UserLimit").Value);
        }

        [Fact]
        public void AnAdministratorGetsAdminAccessToItsGroupsFoldersOnly()
        {
            var tree = UserTree.GetTreeData("supervisor");
            Assert.Equal(new[] { "NorthAmerica", "Europe" }, Names(tree, "Region"));
            var wells = tree.Descendants("WELL").ToDictionary(w => w.Element("Name").Value, w => w.Element("AdminAccess").Value);
            // The supervisor reaches Pad9 as a plain user and Alpha as an administrator, so only
            // Alpha has AdminAccess 1.
            Assert.Equal(new[] { "Pad9", "Alpha" }, wells.Keys);
            Assert.Equal(("0", "1"), (wells["Pad9"], wells["Alpha"]));
            var permian = tree.Descendants("FIELD").Single(f => f.Element("Name").Value == "Permian");
            Assert.Equal((true, "5"), (System.IO.Directory.Exists(permian.Element("Path").Value), permian.Element("UserLimit").Value));
        }

        [Fact]
        public void AUserWithoutGroupsHasNoTree()
        {
            var e = Assert.Throws<Exception>(() => UserTree.GetTreeData("nobody"));
            Assert.Equal("nobody has no security privileges to use the system.", e.Message);
            Assert.Null(UserQuery.ViewUserPermissions("nosuchuser"));
        }

        [Fact]
        public void GroupNamesAndPathsConvertBothWays()
        {
            string root = StubData.In("REPLICATION");
            Assert.Equal("UP_Users_NorthAmerica_USA", Utils.FormatGroupName("Users", "NorthAmerica_USA"));
            Assert.Equal(@"\NorthAmerica\USA", Utils.FormatGroupPath("NorthAmerica_USA"));
            // The name drops UP_ and the role, each remaining part becomes a folder, and
            // LOGGED_DATA comes after the customer: NorthAmerica, USA, Acme, LOGGED_DATA, Permian.
            Assert.Equal(root + @"\NorthAmerica\USA\Acme\LOGGED_DATA\Permian", Utils.GetPathFromGroupName("UP_Administrators_NorthAmerica_USA_Acme_Permian"));
            Assert.Equal(root + @"\Europe", Utils.GetPathFromGroupName("UP_Users_Europe"));
            Assert.Equal("NorthAmerica_USA", Utils.RemoveUPFromGroupName("UP_Users_NorthAmerica_USA"));
            // A name holding only the role leaves an empty string.
            Assert.Equal("", Utils.RemoveUPFromGroupName("UP_Administrators"));
            // Here the path's last three folders come back, each after an underscore; the drive
            // and the data folder do not.
            Assert.Equal("_Region_Country_Site", Utils.GetGroupNameFromPath(@"d:\data\Region\Country\Site"));
            Assert.Equal(new[] { "ROOT", "REGION", "COUNTRY", "CUSTOMER", "FIELD", "WELL" }, Utils.NodeList());
        }

        [Fact]
        public void UserLimitsAreReadAndSetForCustomersAndAssetGroupsOnly()
        {
            string acme = Utils.GetPathFromGroupName("UP_Users_NorthAmerica_USA_Acme");
            Assert.Equal(5, Utils.GetUserLimit("UP_Users_NorthAmerica_USA_Acme_Permian"));
            // A region-level group yields -1.
            Assert.Equal(-1, Utils.GetUserLimit("UP_Users_NorthAmerica"));

            // Lowering the customer's limit to 0 is refused because the limit is already reached;
            // 4 is accepted and read back.
            var e = Assert.Throws<Exception>(() => Utils.SetUserLimit("UP_Users_NorthAmerica_USA_Acme", acme, "0"));
            Assert.StartsWith("The specified user limit has already been reached", e.Message);
            Utils.SetUserLimit("UP_Users_NorthAmerica_USA_Acme", acme, "4");
            Assert.Equal(4, Utils.GetUserLimit("UP_Users_NorthAmerica_USA_Acme"));
            // Setting a limit on a region leaves the region folder's replication limit at -1.
            Utils.SetUserLimit("UP_Users_NorthAmerica", Utils.GetPathFromGroupName("UP_Users_NorthAmerica"), "2");
            Assert.Equal(-1, Telrelor.Scada.Replication.Replication.GetReplicationUserLimit(".", StubData.In("REPLICATION", "NorthAmerica"), ""));
        }
    }
}
