/*
 * Tests the Version window's splash and the registration check.
 */
using Xunit;

namespace mivoTro.Tests
{
	public class VersionTests
	{
		[Fact]
		public void SplashClosesByItself()
		{
			Focuser F = new Focuser();
			Version V = new Version(F, 1);
			V.ShowDialog();
			Assert.False(V.Visible);
			F.Dispose();
		}

		[Fact]
		public void StoredKeyThatDoesNotMatchLeavesAuthorizedFalse()
		{
			PCsetting P = new PCsetting();
			// Stores a name together with a key that does not match it; the new window reads the
			// name but stays unauthorised.
			Authorise.PutReg("user", 1, 1234567, P.current);
			P.SaveAsXML("");
			Focuser F = new Focuser();
			Assert.False(F.Authorized);
			Assert.Equal("user", F.UserName);
			F.Dispose();
			// Clears the stored registration again so that later tests are unaffected.
			Authorise.PutReg("", -1, 0, P.current);
			P.SaveAsXML("");
		}

		[Fact]
		public void RegisteringWithAWrongKeyStoresNothing()
		{
			Focuser F = new Focuser();
			Version V = new Version(F, 0);
			// A wrong key returns false and stores no name, either in memory or in the saved
			// settings.
			Assert.False(V.register("user", "1234567", "1"));
			Assert.False(F.Authorized);
			Assert.Equal("", F.PCset.current.Name);
			Assert.Equal("", new PCsetting().current.Name);
			V.Dispose();
			F.Dispose();
		}
	}
}
