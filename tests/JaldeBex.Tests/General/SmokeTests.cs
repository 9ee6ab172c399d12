using Xunit;
namespace JaldeBex.Tests.General { public class SmokeTests { [Fact] public void Runs() { Assert.True(true); } } }
