using Microsoft.AspNetCore.Mvc.Testing;

namespace SyreRa.Tests
{
    public class ExampleTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public ExampleTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task SelectControlRendersCustomSelect()
        {
            var html = await _factory.CreateClient().GetStringAsync("/");

            Assert.Contains("<select class=\"custom-select\"", html);
        }
    }
}
