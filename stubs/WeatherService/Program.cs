// Stand-in for the weather service that WeatherAPI (012) calls, which cannot be reached from
// here. It listens on 127.0.0.1 and takes the library's requests as a proxy would, in absolute
// form (GET http://api.wunderground.com/api/<key>/conditions/...). It looks places up in
// places.xml and answers in the service's XML: a known city with its current_observation, an
// inexact city with a results list of <l> links, a country with its <city> list, and anything
// else with an <error>.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace WeatherService
{
    /// <summary>
    /// Serves one connection at a time and reads only the request line, so the method, headers, API
    /// key and any lang: segment are ignored: every key is accepted and the text is the same in
    /// every language, where the real service checks the key and returns text in the language lang
    /// asks for.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 8090;
            XElement places = XElement.Load(Path.Combine(AppContext.BaseDirectory, "places.xml"));
            TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            Console.WriteLine("Weather stand-in listening on 127.0.0.1:" + iPort);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    string szUrl = requestLine.Length > 1 ? requestLine[1] : "";
                    byte[] body = Encoding.UTF8.GetBytes(Answer(places, szUrl).ToString());
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=UTF-8\r\n" +
                        "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                    Console.WriteLine(szUrl);
                }
            }
        }

        /// <summary>
        /// Answers /api/key/conditions[/lang:xx]/q/query.xml, where the query is zmw:id, a
        /// country, or a country and a city.
        /// </summary>
        static XElement Answer(XElement places, string szUrl)
        {
            string szPath = Uri.UnescapeDataString(szUrl.StartsWith("/") ? szUrl : new Uri(szUrl).AbsolutePath);
            int iQuery = szPath.IndexOf("/q/");
            if (!szPath.StartsWith("/api/") || iQuery < 0 || !szPath.EndsWith(".xml"))
                return Error();
            string[] query = szPath.Substring(iQuery + 3, szPath.Length - iQuery - 7).Split('/');

            if (query.Length == 1 && query[0].StartsWith("zmw:"))
            {
                XElement place = places.Descendants("city").FirstOrDefault(c => "zmw:" + (string)c.Attribute("zmw") == query[0]);
                return place == null ? Error() : Observation(place);
            }
            XElement country = places.Elements("country").FirstOrDefault(c => Same(c, query[0]));
            if (country == null || query.Length > 2)
                return Error();
            if (query.Length == 1)
                return new XElement("response", new XElement("results", country.Elements("city").Select(c =>
                    new XElement("result", new XElement("city", (string)c.Attribute("name")), new XElement("country", (string)country.Attribute("name"))))));

            XElement city = country.Elements("city").FirstOrDefault(c => Same(c, query[1]));
            if (city != null)
                return Observation(city);
            XElement[] matches = country.Elements("city")
                .Where(c => ((string)c.Attribute("name")).IndexOf(query[1], StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            if (matches.Length == 0)
                return Error();
            return new XElement("response", new XElement("results", matches.Select(c =>
                new XElement("result", new XElement("name", (string)c.Attribute("name")), new XElement("l", "/q/zmw:" + (string)c.Attribute("zmw"))))));
        }

        static bool Same(XElement place, string szName)
        {
            return string.Equals((string)place.Attribute("name"), szName, StringComparison.OrdinalIgnoreCase);
        }

        static XElement Observation(XElement city)
        {
            // Unlike the real service, which reports temp_f itself, this works it out from temp_c:
            // 20.0 gives 20 * 9 / 5 + 32 = 68.0.
            double dCelsius = double.Parse((string)city.Attribute("temp_c"), CultureInfo.InvariantCulture);
            return new XElement("response", new XElement("current_observation",
                new XElement("icon", (string)city.Attribute("icon")),
                new XElement("temp_f", (dCelsius * 9 / 5 + 32).ToString("0.0", CultureInfo.InvariantCulture)),
                new XElement("temp_c", dCelsius.ToString("0.0", CultureInfo.InvariantCulture)),
                new XElement("relative_humidity", (string)city.Attribute("relative_humidity")),
                new XElement("visibility_km", (string)city.Attribute("visibility_km")),
                new XElement("UV", (string)city.Attribute("UV")),
                new XElement("wind_kph", (string)city.Attribute("wind_kph"))));
        }

        static XElement Error()
        {
            return new XElement("response", new XElement("error",
                new XElement("type", "querynotfound"), new XElement("description", "No cities match your search query")));
        }
    }
}
