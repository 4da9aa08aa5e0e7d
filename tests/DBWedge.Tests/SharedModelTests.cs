/*
 * Checks how the shared Addin and Device models read a version code, and that Device rejects a bad
 * password.
 */
using SharedCore.Exceptions;
using SharedCore.Models;
using SharedCore.Models.Parameters;
using Xunit;

namespace DBWedge.Tests
{
    public class SharedModelTests
    {
        /// <summary>
        /// The part before "_" picks the type ("O" gives Office, "SDC" gives SDC), and the rest is
        /// the version. With no "_", the type is null and the whole code is the version.
        /// </summary>
        [Theory]
        [InlineData("O_1.2", "Office", "1.2")]
        [InlineData("SDC_2.0", "SDC", "2.0")]
        [InlineData("3", null, "3")]
        public void Addin_reads_type_and_version_from_the_version_code(string versionCode, string type, string version)
        {
            var addin = new Addin(new AddinParameters { AddinId = "a1", Name = "Add-in" }, versionCode);

            Assert.Equal(type, addin.AddinType);
            Assert.Equal(version, addin.Version);
        }

        [Fact]
        public void Device_refuses_a_wrong_password()
        {
            var device = new DeviceParameters { DeviceId = "d1", Password = "wrong", DisplayName = "Phone" };

            // The exception message holds the device id in double quotes.
            var refused = Assert.Throws<AuthenticationException>(() => new Device(device, "A_3"));
            Assert.Contains("\"d1\"", refused.Message);
        }
    }
}
