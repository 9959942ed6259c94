using System.Text.Json;

using Xunit;

using QLogFetch.Models;

namespace QLogFetch.Tests
{
    public class FusionLogsRequestTests
    {
        [Fact]
        public void ToJsonStrParsesWithItsDayAndDomains()
        {
            string json = new FusionLogsRequest { Day = "2026-12-01", Domains = "a.example.com;b.example.com" }.ToJsonStr();

            JsonElement body = JsonDocument.Parse(json).RootElement;

            Assert.Equal("2026-12-01", body.GetProperty("day").GetString());
            Assert.Equal("a.example.com;b.example.com", body.GetProperty("domains").GetString());
        }
    }
}
