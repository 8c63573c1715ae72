/*
 * Starts the example app in memory through WebApplicationFactory and checks the exact HTML that
 * each page control renders, using string matches and regular expressions. Read-only checks fetch
 * "/" or "/?page=2", while checks that post go through PostAsync, which first fetches the page for
 * an antiforgery token. The class fixture shares one app across the tests, and the people list is
 * static, so the expected names, ages and rows are fixed.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;

namespace SyreRa.Tests
{
    /// <summary>One test per job, through the example page as a user's request reaches it.</summary>
    public class ExampleTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient _client;

        public ExampleTests(WebApplicationFactory<Program> factory)
        {
            _client = factory.CreateClient();
        }

        /// <summary>
        /// Fields come as alternating names and values, so an odd count throws on fields[i + 1].
        /// Razor Pages rejects a POST without a valid antiforgery token, so the token is read from
        /// a fresh GET, and _client sends back the matching cookie from that GET; both requests
        /// must use the same client.
        /// </summary>
        private async Task<string> PostAsync(string url, params string[] fields)
        {
            var page = await _client.GetStringAsync("/");
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var form = new List<KeyValuePair<string, string>> { new("__RequestVerificationToken", token) };
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new(fields[i], fields[i + 1]));
            var response = await _client.PostAsync(url, new FormUrlEncodedContent(form));
            // A rejected post, such as one with a bad token, fails the test here instead of in the
            // markup checks.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task SelectControlRendersCustomSelectWithModelSelected()
        {
            var html = await _client.GetStringAsync("/");

            var select = Regex.Match(html, "<select class=\"custom-select\" id=\"Color\" name=\"Color\">.*?</select>", RegexOptions.Singleline).Value;
            Assert.Contains("<option selected=\"selected\" value=\"green\">Green</option>", select);
            Assert.Contains("<option value=\"red\">Red</option>", select);
        }

        [Fact]
        public async Task FormFieldFlagsAddTheirAttributes()
        {
            var html = await _client.GetStringAsync("/");

            Assert.Matches("<input [^>]*name=\"Name\" [^>]*autofocus=\"autofocus\" required=\"required\" />", html);
            Assert.Contains("<select class=\"form-control\" id=\"Color\" name=\"Color\" disabled=\"disabled\">", html);
            Assert.Contains("<button class=\"btn btn-outline-secondary\" disabled=\"disabled\">Locked</button>", html);
        }

        [Fact]
        public async Task DropDownControlMarksTheSelectedIndexItem()
        {
            var html = await _client.GetStringAsync("/");

            Assert.Contains("data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\">Actions</button>", html);
            Assert.Contains("<a class=\"dropdown-item \" href=\"#\">Copy</a>", html);
            Assert.Contains("<a class=\"dropdown-item  active\" href=\"#\">Move</a>", html);
            Assert.Contains("<a class=\"dropdown-item \" href=\"#\">Delete</a>", html);
            // Only one item may be active; the items that are not selected keep a trailing space
            // in their class.
            Assert.Single(Regex.Matches(html, "dropdown-item [^\"]*active"));
        }

        [Fact]
        public async Task PagerControlLinksPagesOnThePageUrl()
        {
            var html = await _client.GetStringAsync("/?page=2");

            // The expected hrefs are BaseUrl's sort query with page appended, written with an
            // explicit port 80.
            Assert.Contains("<li class=\"page-item active\"><a class=\"page-link\" href=\"http://localhost:80/?SortField=Name&amp;SortDirection=asc&amp;page=2\" title=\"Click to go to page 2\">2</a>", html);
            // Page 5 is the last page: 23 people at 5 per page.
            Assert.Contains("<li class=\"page-item \"><a class=\"page-link\" href=\"http://localhost:80/?SortField=Name&amp;SortDirection=asc&amp;page=5\" title=\"Click to go to page 5\">5</a>", html);
        }

        [Fact]
        public async Task SliderControlTakesFromAndToFromTheModel()
        {
            var html = await _client.GetStringAsync("/");

            Assert.Contains("<input class=\"js-range-slider\" id=\"Range\" name=\"Range\" type=\"text\">", html);
            // From 20 and to 80 come from the default Range "20;80", split at the semicolon.
            Assert.Matches(@"\$\('#Range'\)\.ionRangeSlider\(\{\s*type: 'double'\s*,min: '0'\s*,max: '100'\s*,from: '20'\s*,to: '80'", html);
        }

        [Fact]
        public async Task TabControlPostsTheChosenTab()
        {
            var html = await _client.GetStringAsync("/");
            Assert.Contains("<input name=\"Tab\" type=\"hidden\" value=\"1\">", html);
            Assert.Contains("<a class=\"nav-link active \" data-toggle=\"tab\" href=\"#\" role=\"tab\" tab-name=\"Tab\" value=\"1\">Second</a>", html);

            // A posted Tab of 2 must come back in the hidden input and make the third tab active.
            html = await PostAsync("/", "Tab", "2", "Range", "20;80");

            Assert.Contains("<input name=\"Tab\" type=\"hidden\" value=\"2\">", html);
            Assert.Contains("<a class=\"nav-link active \" data-toggle=\"tab\" href=\"#\" role=\"tab\" tab-name=\"Tab\" value=\"2\">Third</a>", html);
        }

        [Fact]
        public async Task TableControlListsTheRowsOfThePage()
        {
            var html = await _client.GetStringAsync("/");

            Assert.Contains("<input type=\"hidden\" id=\"SortField\" name=\"SortField\" value=\"Name\"></input><input type=\"hidden\" id=\"SortDirection\" name=\"SortDirection\" value=\"asc\"></input><input type=\"hidden\" id=\"newSortField\" name=\"newSortField\" value=\"Name\"></input><table class=\"table table-striped\">", html);
            // Sorted by name, person 23 leads: (23*7)%23 = 0 gives 'A', and 20 + 299 % 50 = 69;
            // the apostrophe comes out HTML-encoded.
            Assert.Contains("<tr style=\"cursor: pointer;\" onclick=\"window.location='/?id=23'\"><td class=\"align-middle text-center\">A. O&#x27;Neil</td><td class=\"align-middle text-center\">69</td>", html);
            // Five rows, one page of PageSize.
            Assert.Equal(5, Regex.Matches(html, "<tr style").Count);
        }

        [Fact]
        public async Task TableControlSortButtonsSortAndTurnTheDirection()
        {
            var html = await _client.GetStringAsync("/");
            Assert.Contains("<button class=\"btn btn-link \" formaction=\"/?newsortfield=Age&amp;handler=sort\">Age</button>", html);

            // First post: the current field Name differs from Age, so the sort is ascending and
            // age 22 leads. Second post: Age is already ascending, so it turns to descending and
            // the oldest, 69, leads.
            html = await PostAsync("/?handler=sort&newsortfield=Age", "SortField", "Name", "SortDirection", "asc", "Range", "20;80");
            Assert.Contains("Age <i class=\"fas fa-caret-up\"></i>", html);
            Assert.Matches("<tbody>  <tr [^>]*><td [^>]*>[^<]*</td><td [^>]*>22</td>", html);

            html = await PostAsync("/?handler=sort&newsortfield=Age", "SortField", "Age", "SortDirection", "asc", "Range", "20;80");
            Assert.Contains("Age <i class=\"fas fa-caret-down\"></i>", html);
            Assert.Matches("<tbody>  <tr [^>]*><td [^>]*>[^<]*</td><td [^>]*>69</td>", html);
        }
    }
}
