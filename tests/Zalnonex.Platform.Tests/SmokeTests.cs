using Xunit;
namespace Zalnonex.Platform.Tests { public class SmokeTests { [Fact] public void Builds() { Assert.True(true); } } }
