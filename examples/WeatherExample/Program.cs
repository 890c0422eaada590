// Example for WeatherAPI (012): prints a city's current weather and lists a country's cities.
// Usage: WeatherExample <country> <city> [lang]. The library's service URLs are fixed; the
// standard http_proxy setting sends them to stubs/WeatherService.
using System;
using WeatherAPI;

namespace WeatherExample
{
    static class Program
    {
        static void Main(string[] args)
        {
            string szCountry = args[0];
            string szCity = args[1];
            string szLang = args.Length > 2 ? args[2] : "EN";

            bool bFound = UseWeatherAPI.parseCityData(szCountry, szCity);
            Console.WriteLine("parseCityData(" + szCountry + ", " + szCity + "): " + bFound);
            if (bFound)
                Console.WriteLine("  weather " + UseWeatherAPI.weather + ", " + UseWeatherAPI.temperature_C + " C / " + UseWeatherAPI.temperature_F +
                    " F, humidity " + UseWeatherAPI.relative_humidity + ", visibility " + UseWeatherAPI.visibility_km + " km, UV " +
                    UseWeatherAPI.UV + ", wind " + UseWeatherAPI.wind_kph + " km/h");

            Console.WriteLine("parseCountryToCity(" + szCountry + ", " + szLang + "): " + UseWeatherAPI.parseCountryToCity(szCountry, szLang));
            Console.WriteLine("  " + string.Join(", ", UseWeatherAPI.list));
        }
    }
}
