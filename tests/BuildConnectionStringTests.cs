using System.Data.SqlClient;
using Xunit;

namespace eXtendedLogging
{
    /// <summary>
    /// The rule every connection rests on: trusted connection or SQL login.
    /// </summary>
    public class BuildConnectionStringTests
    {
        [Fact]
        public void TrustedConnectionLeavesTheLoginOutAndSqlLoginPutsItIn()
        {
            var build = new BuildConnectionString();

            // Trusted connection: integrated security, no user or password
            var trusted = new SqlConnectionStringBuilder(build.buildConnection("db01", "eXtendedLogging", true, "sa", "pw"));
            Assert.True(trusted.IntegratedSecurity);
            Assert.Equal("", trusted.UserID);
            Assert.Equal("", trusted.Password);

            // SQL login: user and password in
            var login = new SqlConnectionStringBuilder(build.buildConnection("db01", "eXtendedLogging", false, "sa", "pw"));
            Assert.False(login.IntegratedSecurity);
            Assert.Equal("db01", login.DataSource);
            Assert.Equal("eXtendedLogging", login.InitialCatalog);
            Assert.Equal("sa", login.UserID);
            Assert.Equal("pw", login.Password);
        }
    }
}
