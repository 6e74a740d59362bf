// Signs in through the stand-in login and posts the page's forms as a browser does: every field
// with its current value, the one button clicked, and the cookies kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace drainscanals.Tests
{
    /// <summary>
    /// One HttpClient with a cookie container is kept per Browser, so the session cookie from
    /// sign-in rides on every later Get and Post. Html and Address always describe the last
    /// response loaded, and Post reads both to rebuild and send the form.
    /// </summary>
    class Browser
    {
        public static readonly string Site = Environment.GetEnvironmentVariable("SITE");
        /// <summary>
        /// HttpClientHandler follows redirects by default, so a redirect to login.aspx lands there.
        /// </summary>
        readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        public string Html;
        public Uri Address;

        public Browser Get(string url)
        {
            // Result blocks until the response arrives, so each call returns with the page already
            // loaded.
            return Load(client.GetAsync(url).Result);
        }

        Browser Load(HttpResponseMessage response)
        {
            // After redirects, RequestMessage.RequestUri is the final address, and relative form
            // actions are resolved against it.
            Address = response.RequestMessage.RequestUri;
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }

        public static Browser SignIn(string level, string ulb)
        {
            return new Browser().Get(new Uri(new Uri(Site), "login.aspx").ToString())
                .Post("btnLogin", ("txtusername", "asha"), ("ddluserlevel", level), ("txtulb", ulb));
        }

        public Browser Post(string button, params (string name, string value)[] changes)
        {
            // Starting from Fields keeps every hidden value the page sent back; changes then
            // overwrite fields by name, and the clicked button's name is added.
            var form = Fields();
            foreach (var (name, value) in changes) form[name] = value;
            if (button != null) form[button] = "x";
            // Takes the first form tag's action; decoding turns &amp; back into &. A missing
            // action gives an empty string, which posts back to Address.
            var action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value;
            return Load(client.PostAsync(new Uri(Address, WebUtility.HtmlDecode(action)), new FormUrlEncodedContent(form)).Result);
        }

        // What the form would send now: text and hidden inputs, ticked boxes, each list's selected option.
        public Dictionary<string, string> Fields()
        {
            var form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input\\s[^>]*>"))
            {
                // A checkbox without a value sends "on", as browsers do.
                string type = Attribute(input.Value, "type") ?? "text", name = Attribute(input.Value, "name");
                // Unnamed inputs, submit and image buttons, and unticked boxes are left out.
                if (name == null || type == "submit" || type == "image" || (type == "checkbox" || type == "radio") && Attribute(input.Value, "checked") == null)
                    continue;
                form[name] = Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match select in Regex.Matches(Html, "<select\\s[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var options = Regex.Matches(select.Groups[2].Value, "<option[^>]*>").Select(o => o.Value).ToList();
                // With no option marked selected the first one counts, and an empty list adds no
                // field.
                var chosen = options.FirstOrDefault(o => Attribute(o, "selected") != null) ?? options.FirstOrDefault();
                if (chosen != null) form[select.Groups[1].Value] = Attribute(chosen, "value");
            }
            return form;
        }

        public List<string> Options(string list)
        {
            // The list name goes into the pattern as it is, and a missing list gives an empty
            // result.
            var select = Regex.Match(Html, "<select\\s[^>]*name=\"" + list + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(select, "<option[^>]*>([^<]*)</option>").Select(o => WebUtility.HtmlDecode(o.Groups[1].Value)).ToList();
        }

        static string Attribute(string tag, string name)
        {
            // Only name="value" forms are found, so a bare boolean attribute counts as absent; the
            // leading whitespace stops "type" from matching "data-type".
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }
    }
}
