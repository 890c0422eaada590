/*
 * Runs UseWeatherAPI's city and country lookups against canned XML that LoopbackProxy serves at
 * the library's fixed service URLs, then checks the static fields and list the library fills. Each
 * test registers its own URL and body pairs through Answer, which drops the pairs of earlier
 * tests, so no answer leaks from one test into the next. The key set in the constructor is the
 * segment that appears in every expected URL.
 */
using Xunit;

namespace WeatherAPI.Tests
{
    /// <summary>
    /// The library keeps its results in static fields, so these tests run one after another in
    /// one class.
    /// </summary>
    public class UseWeatherAPITests
    {
        /// <summary>
        /// The proxy matches whole absolute URLs, so this must equal what the library builds after
        /// SetKey("TESTKEY"); any other key or path gets a 404.
        /// </summary>
        private const string BASE = "http://api.wunderground.com/api/TESTKEY/conditions";
        /// <summary>
        /// All seven fields are present, and temp_f 68.0 agrees with temp_c 20.0.
        /// </summary>
        private const string TOKYO = "<response><current_observation><icon>clear</icon><temp_f>68.0</temp_f>" +
            "<temp_c>20.0</temp_c><relative_humidity>45%</relative_humidity><visibility_km>10.0</visibility_km>" +
            "<UV>3</UV><wind_kph>11</wind_kph></current_observation></response>";
        /// <summary>
        /// Only the first link gets a registered answer in these tests; following the second would
        /// get a 404 and fail the test.
        /// </summary>
        private const string SUGGESTION = "<response><results><result><l>/q/zmw:00000.1.47662</l></result>" +
            "<result><l>/q/zmw:00000.9.99999</l></result></results></response>";
        private const string ERROR = "<response><error><type>querynotfound</type></error></response>";

        /// <summary>
        /// Taking Instance here starts the listener and sets the default web proxy before the first
        /// request any test makes.
        /// </summary>
        private readonly LoopbackProxy m_Proxy = LoopbackProxy.Instance;

        public UseWeatherAPITests()
        {
            UseWeatherAPI.SetKey("TESTKEY");
        }

        /// <summary>
        /// Failure paths must leave every field empty rather than keep the values of an earlier
        /// successful lookup.
        /// </summary>
        private static void AssertCleared()
        {
            Assert.Equal("", UseWeatherAPI.weather);
            Assert.Equal("", UseWeatherAPI.temperature_F);
            Assert.Equal("", UseWeatherAPI.temperature_C);
            Assert.Equal("", UseWeatherAPI.relative_humidity);
            Assert.Equal("", UseWeatherAPI.visibility_km);
            Assert.Equal("", UseWeatherAPI.UV);
            Assert.Equal("", UseWeatherAPI.wind_kph);
        }

        [Fact]
        public void ParseCityData_KnownCity_FillsEveryField()
        {
            m_Proxy.Answer(BASE + "/q/Japan/Tokyo.xml", TOKYO);

            Assert.True(UseWeatherAPI.parseCityData("Japan", "Tokyo"));
            Assert.Equal("clear", UseWeatherAPI.weather);
            Assert.Equal("68.0", UseWeatherAPI.temperature_F);
            Assert.Equal("20.0", UseWeatherAPI.temperature_C);
            Assert.Equal("45%", UseWeatherAPI.relative_humidity);
            Assert.Equal("10.0", UseWeatherAPI.visibility_km);
            Assert.Equal("3", UseWeatherAPI.UV);
            Assert.Equal("11", UseWeatherAPI.wind_kph);
        }

        [Fact]
        public void ParseCityData_InexactCity_FollowsFirstSuggestion()
        {
            // The inexact query yields the suggestion list; the library then requests the first
            // link with .xml appended, under the same BASE.
            m_Proxy.Answer(BASE + "/q/Japan/Tok.xml", SUGGESTION, BASE + "/q/zmw:00000.1.47662.xml", TOKYO);

            Assert.True(UseWeatherAPI.parseCityData("Japan", "Tok"));
            Assert.Equal("clear", UseWeatherAPI.weather);
            Assert.Equal("20.0", UseWeatherAPI.temperature_C);
        }

        [Fact]
        public void ParseCityData_ErrorElement_ReturnsFalseAndClearsEarlierValues()
        {
            m_Proxy.Answer(BASE + "/q/Japan/Tokyo.xml", TOKYO, BASE + "/q/Japan/Nowhere.xml", ERROR);
            // Filling the fields first is what lets AssertCleared show that the failing call
            // cleared them.
            Assert.True(UseWeatherAPI.parseCityData("Japan", "Tokyo"));

            Assert.False(UseWeatherAPI.parseCityData("Japan", "Nowhere"));
            AssertCleared();
        }

        [Fact]
        public void ParseCityData_MissingFieldWithoutSuggestion_ReturnsFalse()
        {
            // temp_c, visibility_km and wind_kph are missing, and there is no results list to fall
            // back on.
            m_Proxy.Answer(BASE + "/q/Japan/Tokyo.xml",
                "<response><current_observation><icon>clear</icon><temp_f>68.0</temp_f>" +
                "<relative_humidity>45%</relative_humidity><UV>3</UV></current_observation></response>");

            Assert.False(UseWeatherAPI.parseCityData("Japan", "Tokyo"));
            AssertCleared();
        }

        [Fact]
        public void ParseCityData_SuggestionWithoutWeather_ReturnsFalse()
        {
            // The suggestion is found, but its answer has only an icon, so following it still
            // fails.
            m_Proxy.Answer(BASE + "/q/Japan/Tok.xml", SUGGESTION,
                BASE + "/q/zmw:00000.1.47662.xml", "<response><current_observation><icon>clear</icon></current_observation></response>");

            Assert.False(UseWeatherAPI.parseCityData("Japan", "Tok"));
            AssertCleared();
        }

        [Fact]
        public void ParseCityData_UnreachableService_ReturnsFalse()
        {
            // With no pairs registered, every request gets a 404, which must come back as false
            // with cleared fields.
            m_Proxy.Answer();

            Assert.False(UseWeatherAPI.parseCityData("Japan", "Tokyo"));
            AssertCleared();
        }

        [Fact]
        public void ParseCountryToCity_ListsCitiesInOrder()
        {
            // The language goes before /q/ as a lang: segment.
            m_Proxy.Answer(BASE + "/lang:JP/q/Japan.xml",
                "<response><results><result><city>Tokyo</city></result><result><city>Osaka</city></result></results></response>");

            Assert.True(UseWeatherAPI.parseCountryToCity("Japan", "JP"));
            Assert.Equal(new[] { "Tokyo", "Osaka" }, UseWeatherAPI.list);
        }

        [Fact]
        public void ParseCountryToCity_ErrorAfterCities_ReturnsFalseWithEmptyList()
        {
            // A city is listed, yet the error element makes the whole call fail and leaves the
            // list empty.
            m_Proxy.Answer(BASE + "/lang:EN/q/Atlantis.xml",
                "<response><results><result><city>Poseidonia</city></result></results>" +
                "<error><type>querynotfound</type></error></response>");

            Assert.False(UseWeatherAPI.parseCountryToCity("Atlantis", "EN"));
            Assert.Empty(UseWeatherAPI.list);
        }
    }
}
