/*
 * Drives the web app end to end through an in-memory test server, checking the OData-style query
 * options, create, partial update, delete and the HTML home page. Helper methods send requests,
 * assert the expected status code and then parse the JSON body, so a failed request shows up as a
 * status mismatch rather than a parse error. Each write test first creates its own record with
 * PostTest and then reads it back by Id through a $filter query.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Xunit;

namespace KenodGridWithOData.Tests
{
    /// <summary>
    /// The controllers' stores are static, so each test works on records no other test changes.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own server and
        /// client, yet the static stores persist across them.
        /// </summary>
        private readonly HttpClient _client =
            new TestServer(WebHost.CreateDefaultBuilder().UseStartup<Startup>()).CreateClient();

        private async Task<JsonElement> GetJson(string url)
        {
            var response = await _client.GetAsync(url);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// Reads the Id of each entity in the "value" array and throws if one lacks it, so any
        /// query using $select must keep Id.
        /// </summary>
        private static int[] Ids(JsonElement root) =>
            root.GetProperty("value").EnumerateArray().Select(e => e.GetProperty("Id").GetInt32()).ToArray();

        private static StringContent Json(string body) =>
            new StringContent(body, Encoding.UTF8, "application/json");

        /// <summary>
        /// A successful create must answer 201 Created, and the Id returned is the one the server
        /// assigned, not one sent in the body.
        /// </summary>
        private async Task<int> PostTest(string body)
        {
            var response = await _client.PostAsync("/Services/Test", Json(body));
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("Id").GetInt32();
        }

        [Fact]
        public async Task GetTestAppliesFilterOrderBySelectCountAndPaging()
        {
            // The filter leaves three records, and the count must agree with the filtered rows,
            // not the whole set.
            var root = await GetJson("/Services/Test?$filter=Property3 eq true and Id le 5&$orderby=Id desc&$select=Id,Property1&$count=true");
            Assert.Equal(3, root.GetProperty("@odata.count").GetInt32());
            Assert.Equal(new[] { 5, 3, 1 }, Ids(root));
            var first = root.GetProperty("value")[0];
            Assert.Equal("test5", first.GetProperty("Property1").GetString());
            // $select must trim each entity to exactly Id and Property1, in that order.
            Assert.Equal(new[] { "Id", "Property1" }, first.EnumerateObject().Select(p => p.Name).ToArray());

            // Paging runs after ordering: ascending Ids 1 to 5, skip 1 and take 2, gives 2 and 3.
            var page = await GetJson("/Services/Test?$filter=Id le 5&$orderby=Id&$top=2&$skip=1");
            Assert.Equal(new[] { 2, 3 }, Ids(page));
        }

        [Fact]
        public async Task GetDetailAppliesFilter()
        {
            var root = await GetJson("/Services/Detail?$filter=Name eq 'detail 2'");
            Assert.Equal(new[] { 2 }, Ids(root));
        }

        [Fact]
        public async Task PostTestGivesMaximumIdPlusOne()
        {
            // The current highest Id is taken from a descending sort limited to one row.
            int max = Ids(await GetJson("/Services/Test?$orderby=Id desc&$top=1"))[0];

            // The body sends Id 1, but the server is expected to ignore it and use max plus 1.
            int id = await PostTest("{\"Id\":1,\"Property1\":\"posted\",\"Property3\":true}");

            Assert.Equal(max + 1, id);
            var root = await GetJson($"/Services/Test?$filter=Id eq {id}");
            Assert.Equal("posted", root.GetProperty("value")[0].GetProperty("Property1").GetString());
        }

        [Fact]
        public async Task PatchTestChangesOnlyNamedProperties()
        {
            int id = await PostTest("{\"Property1\":\"before\",\"Property2\":\"detail 2\",\"Property3\":true}");

            // Only Property1 and Property4 are sent, so Property2 and Property3 must keep the
            // values set at creation.
            var response = await _client.PatchAsync($"/Services/Test({id})",
                Json("{\"Property1\":\"changed\",\"Property4\":\"2026-12-13T10:00:00+02:00\"}"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The response must carry the return=representation preference, matching the entity
            // returned in its body.
            Assert.Equal("return=representation", response.Headers.GetValues("Prefer").Single());
            var patched = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
            var stored = (await GetJson($"/Services/Test?$filter=Id eq {id}")).GetProperty("value")[0];
            // Both the PATCH response and a fresh read are checked, so the change must be stored
            // and not only echoed.
            foreach (var entity in new[] { patched, stored })
            {
                Assert.Equal("changed", entity.GetProperty("Property1").GetString());
                Assert.Equal(DateTimeOffset.Parse("2026-12-13T10:00:00+02:00"), entity.GetProperty("Property4").GetDateTimeOffset());
                Assert.Equal("detail 2", entity.GetProperty("Property2").GetString());
                Assert.True(entity.GetProperty("Property3").GetBoolean());
            }
        }

        [Fact]
        public async Task PatchTestWithMalformedBodyIsRejected()
        {
            int id = await PostTest("{\"Property1\":\"kept\"}");

            // The body is cut off mid-object, so it must fail with 400 and leave the stored
            // Property1 unchanged.
            var response = await _client.PatchAsync($"/Services/Test({id})", Json("{\"Property1\":"));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            var root = await GetJson($"/Services/Test?$filter=Id eq {id}");
            Assert.Equal("kept", root.GetProperty("value")[0].GetProperty("Property1").GetString());
        }

        [Fact]
        public async Task DeleteTestRemovesRecord()
        {
            int id = await PostTest("{\"Property1\":\"doomed\"}");

            var response = await _client.DeleteAsync($"/Services/Test({id})");

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            // After deletion, filtering on the Id must give an empty "value" array rather than an
            // error.
            Assert.Empty(Ids(await GetJson($"/Services/Test?$filter=Id eq {id}")));
        }

        [Fact]
        public async Task HomePageLinksToEntitySets()
        {
            var response = await _client.GetAsync("/");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            string html = await response.Content.ReadAsStringAsync();
            Assert.Contains("href=\"/Services/Test\"", html);
            Assert.Contains("href=\"/Services/Detail\"", html);
        }
    }
}
