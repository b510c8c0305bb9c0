using Xunit;

namespace Logic.Tests
{
    public class SatelTests
    {
        [Fact]
        public void Placeholder() { }
    }
}
