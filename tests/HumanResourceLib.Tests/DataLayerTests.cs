/*
 * Checks that a SQL error from an edit naming an unknown column comes back as a negative code
 * whose summary names the column, rather than as an exception.
 */
using System.Collections;
using HumanResourceLib.HumanInfo;
using Xunit;

namespace HumanResourceLib.Tests
{
    public class DataLayerTests : DbTest
    {
        [Fact]
        public void SqlErrorComesBackInReturnCode()
        {
            var result = new UserCare().Edit(new Hashtable { ["NoSuchColumn"] = "x" }, 1);
            Assert.True(result.Code < 0);
            Assert.Contains("NoSuchColumn", result.Summary);
        }
    }
}
